namespace GameEngine_GlobalEvent
{
	/// <summary>
	/// A notice popped over the battle, named by its event name, which is also the key of its text.
	/// </summary>
	public class GlobalEvent
	{
		public const string REASON_BOSS_NOT_KILL = "REASON_BOSS_NOT_KILL";

		public string eventName = string.Empty;

		public GlobalEvent()
		{
		}

		public GlobalEvent(string eventName)
		{
			this.eventName = eventName;
		}
	}
}
