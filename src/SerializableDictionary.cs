using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary the inspector fills (animation speed and transform settings); read like any
/// dictionary.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
