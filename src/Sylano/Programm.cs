/*
 * Counts the space-separated words of a text file, orders the counts by frequency descending with
 * ties ordered by word ascending, and prints the result. Main builds the counts once and hands the
 * same dictionary to two ordering methods, Sort1 using LINQ grouping and Sort2 using a manual list
 * sort and grouping. It times each with a Stopwatch, and neither method changes its input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Sylano
{
    public class Programm
    {
        private const string fileNamePath = @"C:\strings.txt";

        private static Dictionary<string, int> PopulateDictionary(string text)
        {
            char[] delimiterChars = { ' ' };
            // Only the space character splits words, so tabs, newlines and punctuation stay inside
            // words, and counting is case-sensitive. RemoveEmptyEntries drops runs of spaces, and
            // empty text gives an empty dictionary.
            string[] words = text.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            var result = new Dictionary<string, int>();
            for (var i = 0; i < words.Length; i++)
            {
                if (result.ContainsKey(words[i]))
                {
                    result[words[i]]++;
                }
                else
                {
                    result.Add(words[i], 1);
                }
            }
            return result;
        }

        private static void PrintDictionary(Dictionary<string, int> dictionary)
        {
            foreach (var word in dictionary)
            {
                // Prints each entry as word,count on its own line, in the dictionary's enumeration
                // order.
                Console.Write(word.Key + "," + word.Value + "\n");
            }
        }

        // Linq
        private static Dictionary<string, int> Sort1(Dictionary<string, int> words)
        {
            var result = new Dictionary<string, int>();
            // GroupBy keeps groups in the order their keys first appear, so after the descending
            // sort the groups run from the highest count to the lowest.
            var groupsByValue = words.OrderByDescending(entry => entry.Value)
                .GroupBy(f => f.Value)
                .ToDictionary(pair => pair.Key, pair => pair.ToList());

            foreach (var pair in groupsByValue)
            {
                // Words sharing one count are ordered ascending and then added, so {b:2, a:2, c:5}
                // is added as c, a, b.
                var sortedByKeyAscending = pair.Value.OrderBy(entry => entry.Key).ToDictionary(p => p.Key, p => p.Value);
                foreach (var variable in sortedByKeyAscending)
                {
                    result.Add(variable.Key, variable.Value);
                }
            }
            return result;
        }

        private static Dictionary<string, int> Sort2(Dictionary<string, int> words)
        {
            var result = new List<KeyValuePair<string, int>>();
            var preDict = new List<KeyValuePair<string, int>>();
            preDict.AddRange(words);
            preDict.Sort(CompareByValueDescending);
            var similarValueGroup = new List<KeyValuePair<string, int>>();
            // Walks the count-sorted list and collects equal counts. When the next count differs
            // or the list ends, the group is sorted by word and appended, which gives the same
            // order as Sort1.
            for (var i = 0; i < preDict.Count; i++)
            {
                similarValueGroup.Add(new KeyValuePair<string, int>(preDict[i].Key, preDict[i].Value));
                if (i + 1 < preDict.Count)
                {
                    if (preDict[i].Value != preDict[i + 1].Value)
                    {
                        similarValueGroup.Sort(CompareByKeyAscending);
                        result.AddRange(similarValueGroup);
                        similarValueGroup.Clear();
                    }
                }
                else if ((i + 1 == preDict.Count))
                {
                    similarValueGroup.Sort(CompareByKeyAscending);
                    result.AddRange(similarValueGroup);
                    similarValueGroup.Clear();
                }
            }
            return result.ToDictionary(x => x.Key, x => x.Value);
        }

        private static int CompareByValueDescending(KeyValuePair<string, int> a, KeyValuePair<string, int> b)
        {
            return -a.Value.CompareTo(b.Value);
        }

        private static int CompareByKeyAscending(KeyValuePair<string, int> a, KeyValuePair<string, int> b)
        {
            // string.CompareTo compares culture-sensitively, so word order follows the current
            // culture's rules.
            return a.Key.CompareTo(b.Key);
        }

        public static void Main(string[] args)
        {
            Dictionary<string, int> words = PopulateDictionary(Helper.TextFiles.GetFileContent(fileNamePath));
            var stopWatch1 = Stopwatch.StartNew();
            var result1 = Sort1(words);
            stopWatch1.Stop();
            PrintDictionary(result1);

            var stopWatch2 = Stopwatch.StartNew();
            var result2 = Sort2(words);
            stopWatch2.Stop();
        }
    }
}
