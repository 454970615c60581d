using System;

/// <summary>
/// An int kept masked in memory: converts to and from int exactly, compares and hashes by its value.
/// </summary>
[Serializable]
public struct SecretInt : IEquatable<SecretInt>, IComparable<SecretInt>
{
	private int mask;
	private int masked;

	public SecretInt(int value)
	{
		mask = SecretMask.Next();
		masked = value ^ mask;
	}

	public int Value
	{
		get { return masked ^ mask; }
		set
		{
			mask = SecretMask.Next();
			masked = value ^ mask;
		}
	}

	public static implicit operator SecretInt(int value)
	{
		return new SecretInt(value);
	}

	/// <summary>
	/// A float is truncated toward zero, as an int cast does.
	/// </summary>
	public static implicit operator SecretInt(float value)
	{
		return new SecretInt((int)value);
	}

	public static implicit operator int(SecretInt value)
	{
		return value.Value;
	}

	public static SecretInt operator ++(SecretInt value)
	{
		return new SecretInt(value.Value + 1);
	}

	public static SecretInt operator --(SecretInt value)
	{
		return new SecretInt(value.Value - 1);
	}

	public bool Equals(SecretInt other)
	{
		return Value == other.Value;
	}

	public override bool Equals(object obj)
	{
		if (obj is SecretInt)
			return Equals((SecretInt)obj);
		if (obj is int)
			return Value == (int)obj;
		return false;
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	public int CompareTo(SecretInt other)
	{
		return Value.CompareTo(other.Value);
	}

	public override string ToString()
	{
		return Value.ToString();
	}
}
