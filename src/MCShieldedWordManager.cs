/*
 * Masks blocked words in text with asterisks, using a word list loaded once into a shared
 * singleton. CheckShieldedWord gathers every loaded word found in the input and sets aside words
 * that are substrings of another found word. It then replaces the remaining longer words first and
 * the set-aside shorter ones afterwards. Mask length grows with word length, up to three
 * asterisks.
 */
using System;
using System.Collections.Generic;

public class MCShieldedWordManager
{
    private string m_sFilePath1;
    private Dictionary<string, int> m_ShieldedWordDictionary;
    private string[] m_strShieldWordArray;

    static MCShieldedWordManager Instance = new MCShieldedWordManager();

    const int nMax = 4;
    Dictionary<string, int> m_CurShieldedWordDic;
    Dictionary<string, int> m_DuplicateShieldedWordDic;

    private MCShieldedWordManager()
    {
        m_ShieldedWordDictionary = new Dictionary<string, int>();
        m_CurShieldedWordDic = new Dictionary<string, int>();
        m_DuplicateShieldedWordDic = new Dictionary<string, int>();
        // Index 0 is left unset; GetShieldedWord maps a word length of 1, 2, or 3 and above to
        // one, two or three asterisks.
        m_strShieldWordArray = new string[nMax];

        m_strShieldWordArray[1] = "*";
        m_strShieldWordArray[2] = "**";
        m_strShieldWordArray[3] = "***";
    }

    public static MCShieldedWordManager GetInstance()
    {
        if (Instance == null)
        {
            Instance = new MCShieldedWordManager();
        }
        return Instance;
    }

    public void LoadShieldedWord(string[] totalWord)
    {
        if (totalWord == null)
            return;

        for (int i = 0; i < totalWord.Length; i++)
        {
            // When AppConst.Language is EN, a single-space entry is skipped so spaces are never
            // masked.
            if (LuaFramework.AppConst.Language == (int)LuaFramework.LanguageType.EN && totalWord[i] == " ")
                continue;

            string str = totalWord[i];

            int nLength = str.Length;

            if (!m_ShieldedWordDictionary.ContainsKey(str))
            {
                // Stores each word with its length; a word listed twice keeps its first entry.
                m_ShieldedWordDictionary.Add(str, nLength);
            }
        }
    }

    public bool HasLoad()
    {
        return m_ShieldedWordDictionary.Count != 0;
    }

    public string CheckShieldedWord(string str)
    {
        string ret = string.Empty;
        if (str.Equals(string.Empty))
            return str;

        m_CurShieldedWordDic.Clear();

        foreach (KeyValuePair<string, int> item in m_ShieldedWordDictionary)
        {
            // Empty words are skipped, since an empty string is contained in any text.
            if (str.Contains(item.Key) && !string.Equals(string.Empty, item.Key) && !m_CurShieldedWordDic.ContainsKey(item.Key))
            {
                m_CurShieldedWordDic.Add(item.Key, item.Value);
            }
        }

        RemoveDuplicateWords();

        foreach (KeyValuePair<string, int> item in m_CurShieldedWordDic)
        {
            ret = GetShieldedWord(item.Value);
            str = str.Replace(item.Key, ret);
        }

        // Shorter words run last, so they only mask what the longer replacements left intact.
        foreach (KeyValuePair<string, int> item in m_DuplicateShieldedWordDic)
        {
            ret = GetShieldedWord(item.Value);
            str = str.Replace(item.Key, ret);
        }

        return str;
    }

    private void RemoveDuplicateWords()
    {
        m_DuplicateShieldedWordDic.Clear();

        /// 1. 首先找到重复的关键字。
        foreach (KeyValuePair<string, int> item in m_CurShieldedWordDic)
        {
            foreach (KeyValuePair<string, int> item1 in m_CurShieldedWordDic)
            {
                // For example, with 'ab' and 'abc' both found, 'ab' lies inside 'abc' and moves to
                // the duplicate set. 'xabcx' then becomes 'x***x' before 'ab' is looked for, and
                // 'ab' no longer matches.
                if (!item.Key.Equals(item1.Key) && item.Key.Contains(item1.Key) && !m_DuplicateShieldedWordDic.ContainsKey(item1.Key))
                {
                    m_DuplicateShieldedWordDic.Add(item1.Key, item1.Value);
                }
            }
        }

        /// 2. 去除当前字典的重复字符。
        foreach (KeyValuePair<string, int> item in m_DuplicateShieldedWordDic)
        {
            m_CurShieldedWordDic.Remove(item.Key);
        }
    }

    private string GetShieldedWord(int nLength)
    {
        string ret = string.Empty;
        if (nLength >= nMax)
        {
            ret = m_strShieldWordArray[3];
        }
        else
        {
            ret = m_strShieldWordArray[nLength];
        }
        return ret;
    }
}
