/*
 * Collects the distinct characters of a text file and writes them, in the dictionary's enumeration
 * order, to a file named after the source with Result.txt appended. The Remove overloads drop
 * characters from the set before saving.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;


public class TextScan
{
    public Dictionary<char, int> charDict = new Dictionary<char, int>();
    public string _fileName               = string.Empty;

    public void SaveFile()
    {
        StringBuilder builder = new StringBuilder();

        foreach (var item in charDict)
        {
            builder.Append(item.Key);
        }

        string result = builder.ToString();

        File.WriteAllText(_fileName + "Result.txt", result);
    }

    public void Process(string fileName)
    {
        _fileName = fileName;

        StreamReader sr = new StreamReader(fileName);

        string text = sr.ReadToEnd();

        foreach (var character in text)
        {
            // The first occurrence stores 0, so each value is the number of occurrences minus one:
            // reading "aab" gives a = 1 and b = 0.
            if (!charDict.ContainsKey(character))
            {
                charDict.Add(character, 0);
            }
            else
            {
                charDict[character]++;
            }
        }
    }

    public void Remove(char remove)
    {
        charDict.Remove(remove);
    }

    public void Remove(Dictionary<char, int> remove)
    {
        foreach (var character in remove)
        {
            charDict.Remove(character.Key);
        }
    }
}
