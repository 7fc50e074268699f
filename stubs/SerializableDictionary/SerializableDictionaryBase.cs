// Stand-in for the SerializableDictionary package: SerializableDictionaryBase is a plain Dictionary.
using System;
using System.Collections.Generic;

[Serializable]
public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue> { }
