/// <summary>
/// Subspace stage difficulty; the number is the stage's position in the server's stage arrays.
/// </summary>
public enum SubspaceDifficulty
{
	Normal = 0,
	Hard = 1,
	Inferno = 2,
}
