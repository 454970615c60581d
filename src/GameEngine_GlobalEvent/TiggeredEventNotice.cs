namespace GameEngine_GlobalEvent
{
	/// <summary>
	/// A notice triggered by something that happened in battle (named by CoreGameSystem's alias
	/// TiggeredEvent).
	/// </summary>
	public class TiggeredEventNotice : GlobalEvent
	{
	}
}
