// Stand-in for the Nutaku SDK: RestApiResult, the entries a REST call gave.
using System.Collections.Generic;

namespace Nutaku.Unity
{
	public class RestApiResult<T>
	{
		readonly List<T> entries;

		internal RestApiResult(params T[] entries) { this.entries = new List<T>(entries); }

		public T GetFirstEntry() { return entries.Count > 0 ? entries[0] : default(T); }
	}
}
