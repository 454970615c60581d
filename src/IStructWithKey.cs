/// <summary>
/// A setting or record kept in an InfoManagerOf table under the key it generates.
/// </summary>
public interface IStructWithKey
{
	string GenKey();
}
