/// <summary>
/// How an online reward step's reward is given: the count of a normal item, or a list of items.
/// </summary>
public enum ItemCategory
{
	NormalItemCount,
	ItemList,
}
