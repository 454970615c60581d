/// <summary>
/// Why a PvP reward cannot be exchanged.
/// </summary>
public enum PvPExchangeError
{
	PEE_None,
	PEE_Rank,
	PEE_Quantity,
	PEE_Expired,
	PEE_MAX,
}
