using System;

/// <summary>
/// A string kept masked in memory (each char masked, so the round trip is exact): converts to and
/// from string and compares by its value.
/// </summary>
[Serializable]
public struct SecretString : IEquatable<SecretString>
{
	private int mask;
	private char[] masked;

	public SecretString(string value)
	{
		mask = 0;
		masked = null;
		Value = value;
	}

	public string Value
	{
		get
		{
			if (masked == null)
				return null;
			char[] plain = new char[masked.Length];
			for (int i = 0; i < plain.Length; i++)
				plain[i] = (char)(masked[i] ^ (char)(mask + i));
			return new string(plain);
		}
		set
		{
			if (value == null)
			{
				masked = null;
				return;
			}
			mask = SecretMask.Next();
			masked = new char[value.Length];
			for (int i = 0; i < masked.Length; i++)
				masked[i] = (char)(value[i] ^ (char)(mask + i));
		}
	}

	public static implicit operator SecretString(string value)
	{
		return new SecretString(value);
	}

	public static implicit operator string(SecretString value)
	{
		return value.Value;
	}

	public bool Equals(SecretString other)
	{
		return Value == other.Value;
	}

	public override bool Equals(object obj)
	{
		if (obj is SecretString)
			return Equals((SecretString)obj);
		if (obj is string)
			return Value == (string)obj;
		return false;
	}

	public override int GetHashCode()
	{
		string value = Value;
		return value == null ? 0 : value.GetHashCode();
	}

	public override string ToString()
	{
		return Value;
	}
}
