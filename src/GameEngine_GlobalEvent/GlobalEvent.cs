namespace GameEngine_GlobalEvent
{
	/// <summary>
	/// A notice popped over the battle (break, round limit, win, lose...), named by one of the
	/// event names below, which are also the keys of its text.
	/// </summary>
	public class GlobalEvent
	{
		public const string R_BREAK = "R_BREAK";
		public const string R_ROUND = "R_ROUND";
		public const string J_WIN = "J_WIN";
		public const string L_LOOSE = "L_LOOSE";
		public const string NO_CONTINUE_FOR_TOTURO = "NO_CONTINUE_FOR_TOTURO";
		public const string REASON_BOSS_NOT_KILL = "REASON_BOSS_NOT_KILL";
		public const string REASON_SURRENDER = "REASON_SURRENDER";

		public string eventName = string.Empty;
		public GlobalEventType type = GlobalEventType.Normal;

		public GlobalEvent()
		{
		}

		public GlobalEvent(string eventName)
		{
			this.eventName = eventName;
		}

		public GlobalEvent(string eventName, GlobalEventType type)
		{
			this.eventName = eventName;
			this.type = type;
		}
	}
}
