/*
 * Provides file read and write helpers and builds text out of random lowercase words.
 * TextWithRandomWords picks each word's length with RandomInt, which seeds a new Random from four
 * cryptographic bytes on every call. It then fills the word's letters in RandomString from one
 * shared Random.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sylano
{
    public class Helper
    {
        public Helper() { }

        public static class TextFiles
        {
            public static string GetFileContent(string filePath)
            {
                // Reads the whole file into one string, and the using block disposes the reader
                // before the value is returned.
                using (StreamReader streamReader = new StreamReader(filePath))
                {
                    return streamReader.ReadToEnd();
                }
            }

            public static void WriteFile(string filePath, string fileContent)
            {
                // A StreamWriter built from a path alone replaces any existing file instead of
                // appending to it.
                using (StreamWriter streamWriter = new StreamWriter(filePath))
                {
                    streamWriter.Write(fileContent);
                }
            }
        }

        public static class RandomGenerator
        {
            private const string chars = @"abcdefghijklmnopqrstuvwxyz";
            private static readonly Random rng = new Random();

            private static int RandomInt(int min, int max)
            {
                RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
                var buffer = new byte[4];
                provider.GetBytes(buffer);

                var result = BitConverter.ToInt32(buffer, 0);
                var rnd = new Random(result);
                // Next excludes max, so RandomInt(2, 5) yields 2, 3 or 4, and a min greater than
                // max throws ArgumentOutOfRangeException.
                return rnd.Next(min, max);
            }

            private static string RandomString(int size)
            {
                var result = new char[size];
                for (int i = 0; i < size; i++)
                {
                    result[i] = chars[rng.Next(chars.Length)];
                }
                return new string(result);
            }

            public static string TextWithRandomWords(int wordsCount, int wordMinLen, int wordMaxLen, string wordsSeparator)
            {
                var builder = new StringBuilder();
                // Appends wordsCount - 1 words, each followed by the separator, and then one final
                // word with no separator. For example, 3 words joined by " " look like "ab xyz
                // abcd", and a wordsCount of 0 or less still yields one word.
                for (var i = 0; i < wordsCount - 1; i++)
                {
                    builder.Append(RandomString(RandomInt(wordMinLen, wordMaxLen)) + wordsSeparator);
                }
                builder.Append(RandomString(RandomInt(wordMinLen, wordMaxLen)));

                return builder.ToString();
            }
        }
    }
}
