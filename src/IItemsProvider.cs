using System.Collections.Generic;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Paged source: callers read GetCount, then fetch slices with GetRange(startIndex, count).
    /// </summary>
    public interface IItemsProvider<T>
    {
        /// <summary> Get total item count. </summary>
        int GetCount();
        /// <summary> Get specified item. </summary>
        IList<T> GetRange(int startIndex, int count);
    }
}
