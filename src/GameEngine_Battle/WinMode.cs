namespace GameEngine_Battle
{
	/// <summary>
	/// How a stage is won; read from mode_type of the battle meta (0 is the usual win by defeating
	/// the waves).
	/// </summary>
	public enum WinMode
	{
		energy = 1,
	}
}
