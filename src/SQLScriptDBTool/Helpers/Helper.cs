/*
 * Writes a progress percentage to the console and recursively gathers every file path under a
 * directory tree. The path order it produces decides the order in which scripts are executed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SQLScriptDBTool.Helpers
{
    public class Helper
    {
        public static void ShowPercentProgress(string message, int currElementIndex, int totalElementCount)
        {
            if (currElementIndex < 0 || currElementIndex >= totalElementCount)
                throw new InvalidOperationException("currElement out of range");

            // Integer division rounds down. For example, index 2 of 4 gives 100*3/4 = 75, and the
            // last index always gives 100.
            int intPercent = (100 * (currElementIndex + 1)) / totalElementCount;
            // The leading \r returns to the start of the line, so each call overwrites the
            // previous percentage.
            Console.Write("\r{0}{1}% complete", message, intPercent);
            if (currElementIndex == totalElementCount - 1)
            {
                Console.WriteLine(Environment.NewLine);
            }
        }

        public static class SqlFiles
        {
            /// <summary>
            /// This static list is never cleared, so a second GetFiles call returns the earlier
            /// paths again plus the new ones.
            /// </summary>
            private static readonly List<string> Files = new List<string>();

            public static List<string> GetFiles(string dir)
            {
                DirSearch(dir);
                return Files;
            }

            private static void DirSearch(string dir)
            {
                try
                {
                    // Ordinal sorting makes the order fixed: a directory's own files come first,
                    // then its subdirectories depth-first. Every file is collected, whatever its
                    // extension.
                    foreach (string f in Directory.GetFiles(dir).OrderBy(name => name, StringComparer.Ordinal))
                    {
                        Files.Add(f);
                    }

                    foreach (string d in Directory.GetDirectories(dir).OrderBy(name => name, StringComparer.Ordinal))
                    {
                        DirSearch(d);
                    }
                }
                catch (System.Exception exc)
                {
                    Console.WriteLine(exc.Message);
                    // Rethrows after printing, so an unreadable directory stops the whole search.
                    throw;
                }
            }
        }
    }
}
