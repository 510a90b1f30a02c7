using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dictionary kept as two parallel lists so the inspector and serialization can hold it. An
/// unknown key throws, as a Dictionary does.
/// </summary>
[Serializable]
public class GenericDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
    /// <summary>
    /// Invariant: keys[i] pairs with values[i]. Only Add appends, and it appends to both lists, so
    /// their lengths stay equal.
    /// </summary>
    [SerializeField] private List<TKey> keys = new List<TKey>();
    [SerializeField] private List<TValue> values = new List<TValue>();

    public TValue this[TKey key]
    {
        get
        {
            // Lookup is a linear IndexOf by Equals, so cost grows with the number of keys.
            int index = keys.IndexOf(key);
            if (index < 0) throw new KeyNotFoundException($"The key '{key}' was not present in the dictionary.");
            return values[index];
        }
        set
        {
            int index = keys.IndexOf(key);
            // Setting a missing key adds it rather than throwing. Only the getter throws on an
            // unknown key.
            if (index < 0) Add(key, value);
            else values[index] = value;
        }
    }

    /// <summary>
    /// The read-only view is live: it reflects later adds.
    /// </summary>
    public ICollection<TKey> Keys => keys.AsReadOnly();

    public bool ContainsKey(TKey key) => keys.Contains(key);

    public void Add(TKey key, TValue value)
    {
        if (keys.Contains(key)) throw new ArgumentException($"An item with the same key has already been added. Key: {key}");
        keys.Add(key);
        values.Add(value);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        // Enumeration follows insertion order.
        for (int i = 0; i < keys.Count; i++)
        {
            yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
