// Stand-in for the DeltaDNA analytics SDK: GameEvent, a named event with its parameters.
using System.Collections.Generic;

namespace DeltaDNA
{
	public class GameEvent
	{
		readonly string name;
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public GameEvent(string name) { this.name = name; }

		public GameEvent AddParam(string key, object value)
		{
			parameters[key] = value;
			return this;
		}
	}
}
