/*
 * Wrappers that let Unity's serializer store collections it cannot store directly. There is a list
 * wrapper, a dictionary wrapper that splits into parallel key and value lists, and a bit array
 * wrapper stored as a string of '0' and '1'. Wrap the object, serialize the wrapper, and after
 * deserializing read the result back with ToList, ToDictionary or ToBitArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class Serialization<T>
{
    [SerializeField]
    List<T> target;
    
    public Serialization(List<T> target)  {  this.target = target;  }
    
    public List<T> ToList() { return target; }
}

[Serializable]
public class Serialization<TKey, TValue> : ISerializationCallbackReceiver
{
    [SerializeField]
    List<TKey> keys;
    
    [SerializeField]
    List<TValue> values;

    Dictionary<TKey, TValue> target;
    
    public Serialization(Dictionary<TKey, TValue> target)  {  this.target = target;    }
    
    public Dictionary<TKey, TValue> ToDictionary()  {   return target;  }

    public void OnBeforeSerialize()
    {
        // Keys and Values enumerate in the same order, so index i in both lists is one pair.
        keys = new List<TKey>(target.Keys);
        values = new List<TValue>(target.Values);
    }

    public void OnAfterDeserialize()
    {
        // If the lists differ in length, the extra entries are dropped; a duplicate key makes Add
        // throw.
        var count = Math.Min(keys.Count, values.Count);
        target = new Dictionary<TKey, TValue>(count);
        for (var i = 0; i < count; ++i)
        {
            target.Add(keys[i], values[i]);
        }
    }
}

[Serializable]
public class SerializationBitArray : ISerializationCallbackReceiver
{
    [SerializeField]
    private string flags;

    private BitArray target;

    public SerializationBitArray(BitArray target) { this.target = target; }

    public BitArray ToBitArray() { return target; }

    public void OnBeforeSerialize()
    {
        var sb = new System.Text.StringBuilder(target.Length);
        for (int i = 0; i < target.Length; i++)
        {
            // Inserting at the front puts the highest index first, so bits [true, false, false]
            // become "001".
            sb.Insert(0, target[i] ? '1' : '0');
        }

        flags = sb.ToString();
    }

    public void OnAfterDeserialize()
    {
        target = new BitArray(flags.Length);
        for (int i = 0; i < flags.Length; i++)
        {
            // Reverses the write order: character i maps to bit Length-1-i, so "001" restores bit
            // 0 as true.
            target.Set((flags.Length - 1) - i, flags[i] == '1');
        }
    }
}
