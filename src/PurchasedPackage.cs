/// <summary>
/// The player's purchase record of one shop package, read from the package record answers.
/// </summary>
public class PurchasedPackage
{
	public int purchaseCount;
	public long expiryTime;
}
