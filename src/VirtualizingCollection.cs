/*
 * Read-only list that loads items from an IItemsProvider in fixed-size pages on demand and drops
 * pages that have not been touched for longer than a timeout. The indexer maps an index to a page
 * and an offset, requests that page and possibly a neighbour, runs cleanup, and then reads from
 * the cached page. RequestPage records a touch time and loads synchronously through LoadPage,
 * FetchPage and PopulatePage, and the derived members can override the first and second of these.
 * Count is asked from the provider once and then cached, and every mutating member throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MelviRix.WPF.Controls.Monitor
{
    public class VirtualizingCollection<T> : IList<T>, IList
    {
        public IItemsProvider<T> ItemsProvider { get { return itemsProvider; } }
        public int PageSize { get { return pageSize; } }
        public long PageTimeout { get { return pageTimeout; } }

        /// <summary>
        /// When unset, IndexOf returns -1 for every item.
        /// </summary>
        public GetIndex<T> GetItemIndex; 

        /// <summary>
        /// The defaults are 100 items per page and a 10000 ms timeout; the longer constructors
        /// override them.
        /// </summary>
        private readonly int pageSize = 100;
        private readonly long pageTimeout = 10000; // milliseconds

        /// <summary>
        /// -1 means the count has not yet been fetched.
        /// </summary>
        int count = -1;
        /// <summary>
        /// A null value marks a page that has been requested but not yet populated.
        /// </summary>
        Dictionary<int, IList<T>> pages = new Dictionary<int, IList<T>>();
        Dictionary<int, DateTime> pageTouchTimes = new Dictionary<int, DateTime>();

        IItemsProvider<T> itemsProvider;
        /// <summary>
        /// The last page the indexer served from; GetEnumeratorRange centres the enumerated window
        /// on it.
        /// </summary>
        int currentPageIndex;

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize, int pageTimeout)
        {
            this.itemsProvider = itemsProvider;
            this.pageSize = pageSize;
            this.pageTimeout = pageTimeout;
        }

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize)
        {
            this.itemsProvider = itemsProvider;
            this.pageSize = pageSize;
        }
        public VirtualizingCollection(IItemsProvider<T> itemsProvider)
        {
            this.itemsProvider = itemsProvider;
        }

        public void CleanUpPages()
        {
            // The keys are copied first, because removing entries while enumerating the
            // dictionary's own key collection would throw InvalidOperationException.
            foreach (int i in new List<int>(pageTouchTimes.Keys))
            {
                // Page 0 is never evicted.
                if (i == 0)
                    continue;

                if ((DateTime.Now - pageTouchTimes[i]).TotalMilliseconds > PageTimeout)
                {
                    pages.Remove(i);
                    pageTouchTimes.Remove(i);
                }
            }
        }


        public virtual int Count
        {
            get
            {
                if (count == -1)
                    count = ItemsProvider.GetCount();
                return count;
            }
            protected set
            {
                count = value;
            }
        }


        public T this[int index]
        {
            get
            {
                // With PageSize 100, index 250 gives page 2 and offset 50.
                int pageIndex = index / PageSize;
                int pageOffset = index % PageSize;

                RequestPage(pageIndex);
                
                // Prefetches the next page past the midpoint. Only pages below Count / PageSize
                // qualify: with Count 250 that limit is 2, so index 180 (page 1, offset 80) loads
                // page 2, but index 280 loads no page 3. An offset of exactly 50 loads neither
                // neighbour.
                if (pageOffset > PageSize / 2 && pageIndex < Count / PageSize)
                    RequestPage(pageIndex + 1);
                if (pageOffset < PageSize / 2 && pageIndex > 0)
                    RequestPage(pageIndex - 1);

                // Cleanup runs after the requests, so the pages just touched carry fresh times and
                // survive it.
                CleanUpPages();

                // The entry stays null if the provider returned null. The caller then gets
                // default(T), and currentPageIndex is left unchanged.
                if (pages[pageIndex] == null)
                {

                    return default(T);
                }
                else
                {
                    currentPageIndex = pageIndex;
                    // Requires the fetched list to hold at least pageOffset + 1 items.
                    return pages[pageIndex][pageOffset];
                }
               
            }
            set { throw new NotSupportedException(); }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Yields Count items, but only indices in the window around currentPageIndex go
            // through the indexer and load pages; all others yield default(T). With
            // currentPageIndex 3 and pageSize 100, indices 200 to 400 inclusive are real.
            int start, end;
            GetEnumeratorRange(out start, out end);
            for (int i = 0; i < Count; i++)
            {
                if (i >= start && i <= end)
                {
                    yield return this[i];
                }
                else
                {
                    yield return default(T);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            return Contains((T)value);
        }

        public bool Contains(T item)
        {
            // Returns false for every item.
            return false;
        }

        public void Clear()
        {
            // The cached count is kept; only pages and touch times are dropped, so later reads
            // fetch the pages again.
            pages.Clear();
            pageTouchTimes.Clear();
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        public int IndexOf(T item)
        {
            int index = -1;
            if (GetItemIndex != null)
            {
                index = GetItemIndex(item);
            }
            return index;
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        protected virtual void PopulatePage(int pageIndex, IList<T> page)
        {
            // Stores the page only if its key still exists, so a page removed by CleanUpPages or
            // Clear before its data arrives is not re-added.
            if (pages.ContainsKey(pageIndex))
            {
                pages[pageIndex] = page;
            }
        }

        protected virtual void RequestPage(int pageIndex)
        {
            // The placeholder is added before loading so that PopulatePage's ContainsKey check
            // passes.
            if (!pages.ContainsKey(pageIndex))
            {
                pages.Add(pageIndex, null);
                pageTouchTimes.Add(pageIndex, DateTime.Now);
                LoadPage(pageIndex);
            }
            else
            {
                // A cached page is not fetched again; only its touch time is refreshed, which
                // delays its eviction.
                pageTouchTimes[pageIndex] = DateTime.Now;
            }
        }

        protected virtual void LoadPage(int pageIndex)
        {
            PopulatePage(pageIndex, FetchPage(pageIndex));
        }

        protected IList<T> FetchPage(int pageIndex)
        {
            // Page 2 with size 100 asks for GetRange(200, 100). For the last page the range can
            // run past Count, and the provider decides what to return.
            return ItemsProvider.GetRange(pageIndex * PageSize, PageSize);
        }

        private void GetEnumeratorRange(out int start, out int end)
        {
            // If currentPageIndex is 0, the window is 0 to pageSize. Otherwise it starts one page
            // before the current page.
            start = 0;
            end = 0;
            if (currentPageIndex > 0)
            {
                start = (currentPageIndex - 1) * pageSize;
            }
            end = (currentPageIndex + 1) * pageSize;
        }
    }
}
