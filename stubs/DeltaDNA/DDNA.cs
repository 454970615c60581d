// Stand-in for the DeltaDNA analytics SDK: events are taken and dropped; nothing is sent.
namespace DeltaDNA
{
	public class DDNA
	{
		public static readonly DDNA Instance = new DDNA();

		public void RecordEvent(GameEvent gameEvent) { }
	}
}
