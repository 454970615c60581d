namespace GameEngine_GlobalEvent
{
	/// <summary>
	/// A notice triggered by something that happened in battle: besides its event it may run a
	/// callback once shown, keep showing until hidden, and stay for a given time (0 for the
	/// notice's own time).
	/// </summary>
	public class TiggeredEventNotice : GlobalEvent
	{
		public System.Action onShown;
		public bool keepShowing;
		public float showTime;

		public TiggeredEventNotice(string eventName, GlobalEventType type, System.Action onShown, bool keepShowing, float showTime) : base(eventName, type)
		{
			this.onShown = onShown;
			this.keepShowing = keepShowing;
			this.showTime = showTime;
		}
	}
}
