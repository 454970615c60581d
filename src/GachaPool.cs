/// <summary>
/// Kind of summon pool a draw machine belongs to; the number is the server's type_id.
/// </summary>
public enum GachaPool
{
}
