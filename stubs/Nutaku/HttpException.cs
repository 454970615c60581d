// Stand-in for the Nutaku SDK: HttpException, a failed call to a Nutaku server.
using System;

namespace Nutaku.Unity
{
	public class HttpException : Exception
	{
	}
}
