/*
 * Tests a word-count program and a random-text helper. The first test switches the current
 * directory to a temporary folder, writes the input through Helper.TextFiles, redirects
 * Console.Out and runs Programm.Main. Parallel test runs are disabled for the assembly because
 * that test changes the process-wide current directory and console output.
 */
using System;
using System.IO;
using System.Linq;
using Sylano;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    public class WordFrequencyTests
    {
        [Fact]
        public void MainPrintsCountsMostFrequentFirstThenByWord()
        {
            var previousDirectory = Directory.GetCurrentDirectory();
            var previousOut = Console.Out;
            var folder = Directory.CreateTempSubdirectory().FullName;
            var output = new StringWriter();
            try
            {
                Directory.SetCurrentDirectory(folder);
                Helper.TextFiles.WriteFile(@"C:\strings.txt", "pear apple pear fig apple pear kiwi");
                Console.SetOut(output);

                Programm.Main(new string[0]);
            }
            finally
            {
                // These are restored in finally so that later tests see the original console and
                // directory even if Main throws.
                Console.SetOut(previousOut);
                Directory.SetCurrentDirectory(previousDirectory);
                Directory.Delete(folder, true);
            }

            // Counts are in descending order, and ties are ordered by word: fig and kiwi both have
            // 1, and fig comes first.
            Assert.Equal("pear,3\napple,2\nfig,1\nkiwi,1\n", output.ToString());
        }

        [Fact]
        public void TextWithRandomWordsMakesLowercaseWordsWithinBoundsJoinedBySeparator()
        {
            var text = Helper.RandomGenerator.TextWithRandomWords(200, 2, 5, "|");

            var words = text.Split('|');
            Assert.Equal(200, words.Length);
            Assert.All(words, word =>
            {
                // Arguments 2 and 5 give lengths 2 to 4, so the upper bound is exclusive. The
                // checks below show that both ends occur in 200 words.
                Assert.InRange(word.Length, 2, 4);
                Assert.All(word, letter => Assert.InRange(letter, 'a', 'z'));
            });
            Assert.Contains(words, word => word.Length == 2);
            Assert.Contains(words, word => word.Length == 4);
        }
    }
}
