using System;

/// <summary>
/// A float kept masked in memory (its bits are masked, so the round trip is exact): converts to and
/// from float, compares and hashes by its value, and prints as the float does.
/// </summary>
[Serializable]
public struct SecretFloat : IEquatable<SecretFloat>, IComparable<SecretFloat>
{
	private int mask;
	private int masked;

	public SecretFloat(float value)
	{
		mask = SecretMask.Next();
		masked = BitConverter.SingleToInt32Bits(value) ^ mask;
	}

	public float Value
	{
		get { return BitConverter.Int32BitsToSingle(masked ^ mask); }
		set
		{
			mask = SecretMask.Next();
			masked = BitConverter.SingleToInt32Bits(value) ^ mask;
		}
	}

	public static implicit operator SecretFloat(float value)
	{
		return new SecretFloat(value);
	}

	public static implicit operator float(SecretFloat value)
	{
		return value.Value;
	}

	public bool Equals(SecretFloat other)
	{
		return Value.Equals(other.Value);
	}

	public override bool Equals(object obj)
	{
		if (obj is SecretFloat)
			return Equals((SecretFloat)obj);
		if (obj is float)
			return Value.Equals((float)obj);
		return false;
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	public int CompareTo(SecretFloat other)
	{
		return Value.CompareTo(other.Value);
	}

	public override string ToString()
	{
		return Value.ToString();
	}
}
