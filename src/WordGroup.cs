/*
 * An ordered list of words filled with Add and read by position; GetWord throws for any index
 * outside 0 to Count()-1.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 一组词汇
/// </summary>
class WordGroup
{
    List<string> groupList;
    public WordGroup()
    {
        groupList = new List<string>();
    }

    public void Add(string word)
    {
        groupList.Add(word);
    }

    public int Count()
    {
        return groupList.Count;
    }

    public string GetWord(int index)
    {
        return this.groupList[index];
    }
}
