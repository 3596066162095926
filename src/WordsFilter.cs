/*
 * Masks blocked words in a string. The first DoFiter call loads the word list from a Resources
 * text asset, one word per line, lower-cased and grouped by first character. DoFiter then walks
 * the text left to right, replaces the longest blocked word that starts at each position with as
 * many asterisks, and passes the result to the callback before returning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 屏蔽字过滤
/// </summary>
public class WordsFilter
{
    /// <summary>
    /// Blocked words grouped by their first letter (lower case); read once from Resources.
    /// </summary>
    private static Dictionary<char, WordGroup> _groups;

    private static void Load()
    {
        _groups = new Dictionary<char, WordGroup>();
        string list = Resources.Load<TextAsset>("Words/blocked").text;
        foreach (var line in list.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Words are lower-cased here and DoFiter matches them against a lower-cased copy of
            // the text, so matching ignores case. A line of only spaces becomes empty and is
            // skipped.
            string word = line.Trim().ToLowerInvariant();
            if (word.Length == 0) continue;
            WordGroup group;
            if (!_groups.TryGetValue(word[0], out group))
            {
                group = new WordGroup();
                _groups.Add(word[0], group);
            }
            group.Add(word);
        }
    }

    /// <summary>
    /// 每个屏蔽字替换成同样多的'*', 结果交给callback
    /// </summary>
    public static void DoFiter(string text, Action<string> callback)
    {
        if (_groups == null) Load();
        // ToLowerInvariant maps each char to exactly one char, so indexes in lower line up with
        // those in sb, where the masking is written. Unmasked characters keep their original case.
        string lower = text.ToLowerInvariant();
        var sb = new StringBuilder(text);
        int i = 0;
        while (i < lower.Length)
        {
            // The longest blocked word starting here is masked.
            int length = 0;
            WordGroup group;
            if (_groups.TryGetValue(lower[i], out group))
            {
                for (int j = 0; j < group.Count(); j++)
                {
                    string word = group.GetWord(j);
                    // CompareOrdinal compares no more than what is left of lower, so a word longer
                    // than the rest of the text never matches. For example, text "ab" and word
                    // "abc" at index 0 compare "ab" with "abc" and differ.
                    if (word.Length > length && string.CompareOrdinal(lower, i, word, 0, word.Length) == 0)
                    {
                        length = word.Length;
                    }
                }
            }
            if (length > 0)
            {
                for (int k = 0; k < length; k++) sb[i + k] = '*';
                // Skipping the masked span means no match is sought inside one already masked:
                // with "ab" and "abc" blocked, "xabcd" becomes "x***d".
                i += length;
            }
            else
            {
                i++;
            }
        }
        callback(sb.ToString());
    }
}
