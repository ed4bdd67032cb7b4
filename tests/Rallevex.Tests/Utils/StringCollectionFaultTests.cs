/*
 * Checks that GetFirstWord stops at whichever separator comes first in the text, and that
 * TopologicalSort places what a record depends on before the record. It also checks,
 * statistically, that ArrayUtil.Shuffle makes each of the six orders of three items about equally
 * likely.
 */
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Xunit;

namespace Rallevex.Tests.Utils
{
    /// <summary>Runs alone: Shuffle draws from the process-wide MathUtil.Random.</summary>
    [Collection("Logging")]
    public class StringCollectionFaultTests
    {
        [Fact]
        public void GetFirstWordStopsAtTheFirstSeparatorInTheText()
        {
            // The space at index 1 comes before the comma, so the result is "a" even though the
            // comma is passed first.
            Assert.Equal("a", StringUtil.GetFirstWord("a b,c", ',', ' '));
            Assert.Equal("a", StringUtil.GetFirstWord("a b,c", ",", " "));
        }

        [Fact]
        public void TopologicalSortPutsWhatARecordDependsOnFirst()
        {
            var a = new TopologicalRec<string>("A");
            var b = new TopologicalRec<string>("B");
            var c = new TopologicalRec<string>("C");
            a.DependsOn.Add(b);
            b.DependsOn.Add(c);

            // A depends on B and B depends on C, so the order is C, then B, then A.
            Assert.Equal(new[] { "C", "B", "A" }, TopologicalSort.Sort(new[] { a, b, c }));
        }

        [Fact]
        public void ShuffleGivesEveryOrderAlike()
        {
            // 30000 shuffles of three: 5000 per order expected (sd about 65); a biased shuffle gives 6667 and 3333.
            int[] counts = Enumerable.Range(0, 30000)
                .Select(i => { char[] arr = "abc".ToCharArray(); ArrayUtil.Shuffle(arr); return new string(arr); })
                .GroupBy(x => x).Select(g => g.Count()).ToArray();

            // All six orders of three letters must occur.
            Assert.Equal(6, counts.Length);
            // A margin of 1000 around 5000 is about 15 standard deviations, so a fair shuffle
            // should practically never fall outside it.
            Assert.All(counts, n => Assert.InRange(n, 4000, 6000));
        }
    }
}
