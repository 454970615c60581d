// Stand-in for the DeltaDNA analytics SDK: GameEvent, a named event with its parameters (nothing reads them here, as nothing is sent).
namespace DeltaDNA
{
	public class GameEvent
	{
		public GameEvent(string name) { }

		// Returns the event itself, so that calls chain.
		public GameEvent AddParam(string key, object value) { return this; }
	}
}
