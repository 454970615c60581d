/// <summary>
/// Lists two destruction kinds, Normal and ReachBottom, numbered 0 and 1.
/// </summary>
public enum DestructionType
{
	Normal,
	ReachBottom,
}
