using System.Threading;

/// <summary>
/// Gives the masks that SecretInt, SecretFloat and SecretString keep their values under.
/// </summary>
internal static class SecretMask
{
	private static int seed = System.Environment.TickCount;

	public static int Next()
	{
		return unchecked(Interlocked.Add(ref seed, unchecked((int)0x9E3779B9)) * 1103515245 + 12345);
	}
}
