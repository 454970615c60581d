/// <summary>
/// State of a subspace gacha step reward; the number is the server's record value.
/// </summary>
public enum SubspaceStepRewardStatus
{
	cannotClaim = 0,
	canClaim = 1,
	claimed = 2,
}
