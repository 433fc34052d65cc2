/*
 * Checks VirtualizingCollection's paging: Count is asked of the provider once, reading an index
 * fetches pages through GetRange, and IndexOf answers only through GetItemIndex.
 */
using System.Collections.Generic;
using System.Linq;
using MelviRix.WPF.Controls.Monitor;
using Xunit;

namespace MelviRix.WPF.Controls.Monitor.Tests
{
    public class VirtualizingCollectionTests
    {
        class NumberProvider : IItemsProvider<int>
        {
            public int CountCalls;
            public List<int> Offsets = new List<int>();

            public int GetCount()
            {
                CountCalls++;
                return 250;
            }

            public IList<int> GetRange(int startIndex, int count)
            {
                Offsets.Add(startIndex);
                return Enumerable.Range(startIndex, System.Math.Min(count, 250 - startIndex)).ToList();
            }
        }

        [Fact]
        public void PagesItemsFromTheProviderAndAnswersIndexOfThroughGetItemIndex()
        {
            var provider = new NumberProvider();
            // Page size 100, so index i lies in the page that starts at i / 100 × 100, e.g. 249 in
            // page 200.
            var list = new VirtualizingCollection<int>(provider, 100);

            Assert.Equal(250, list.Count);
            Assert.Equal(250, list.Count);
            // Count is kept after the first read, so the second read does not call GetCount.
            Assert.Equal(1, provider.CountCalls);

            Assert.Equal(249, list[249]);
            // Reading index 249 fetched its page at 200 and then the page at 100 before it.
            Assert.Equal(new[] { 200, 100 }, provider.Offsets);
            Assert.Equal(120, list[120]);
            // Index 120 lies in page 100, already fetched, so only page 0 is asked for.
            Assert.Equal(new[] { 200, 100, 0 }, provider.Offsets);

            // Without GetItemIndex, IndexOf gives -1 even though 7 sits in the fetched page 0.
            Assert.Equal(-1, list.IndexOf(7));
            list.GetItemIndex = item => item * 2;
            // With GetItemIndex set, IndexOf returns its answer (7 × 2 = 14), not the item's
            // position.
            Assert.Equal(14, list.IndexOf(7));
        }
    }
}
