// Stands in for the maker's MelviRix.Data.Core library part: DataMark, a mark stored in a DisplaySetting.
using System;

namespace MelviRix.Data.Core
{
    public class DataMark
    {
        public int MarkNo { get; set; }
        public long dataNo;
        public long groupMask;
        public string label;
        public DateTime time;
        public DateTime dataTime;
    }
}
