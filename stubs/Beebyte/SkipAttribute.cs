// Stand-in for the Beebyte obfuscator: Skip, which marks code the obfuscator must leave alone (no effect here).
using System;

namespace Beebyte.Obfuscator
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public class SkipAttribute : Attribute
	{
	}
}
