namespace GameEngine_GlobalEvent
{
	/// <summary>
	/// How a battle notice is shown: a normal event banner or a hint.
	/// </summary>
	public enum GlobalEventType
	{
		Normal = 0,
		Hint = 1,
	}
}
