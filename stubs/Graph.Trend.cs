// Stands in for the maker's MelviRix.Graph.Trend library part: the trend's update mode, its range and
// mode delegates, the marks it shows (data carriers built from a DataMark) and its cursor.
using System.Collections.Generic;
using MelviRix.Data.Core;

namespace MelviRix.Graph.Trend
{
    public enum UpdateMode { Default, Fix }

    public delegate void RangeChangedHandler(long rangeA, long rangeB);
    public delegate void UpdateModeChangedHander(UpdateMode mode);

    // A mark on the trend: its number, the data number it stands at, the mask of the display groups
    // it belongs to and its parameter text (the DataMark label).
    public abstract class MarkBase
    {
        internal readonly int markNo;

        public long Group { get; }
        public long DataNo { get; internal set; }
        public string Param { get; set; }

        protected MarkBase(DataMark mark)
        {
            markNo = mark.MarkNo;
            Group = mark.groupMask;
            DataNo = mark.dataNo;
            Param = mark.label;
        }

        public DataMark GetDataMark()
        {
            return new DataMark { MarkNo = markNo, groupMask = Group, dataNo = DataNo, label = Param };
        }

        // The mark of the kind whose parameter text the label is; a label of no other kind is a group mark.
        internal static MarkBase Create(DataMark mark)
        {
            string param = mark.label;
            int waveNo = 0, x = 0, y = 0;
            string text = null;
            bool b1 = false, b2 = false, b3 = false, b4 = false;
            long cursor;
            double d1, d2;
            List<int> list1, list2;
            MarkLVRTParam lvrt;
            if (DataMarkHelper.TryParseMarkNoteParam(param, ref waveNo, ref x, ref y, ref text, ref b1, ref b2, ref b3, ref b4))
                return new MarkNote(mark);
            if (DataMarkHelper.TryParseMarkCursorParam(param, out cursor, out text, out d1, out b1, out b2))
                return new MarkCursor(mark);
            if (DataMarkHelper.TryParseMarkVerticalParam(param, out waveNo, out d1, out d2, out text, out b1))
                return new MarkVertical(mark);
            if (DataMarkHelper.TryParseMarkChannelParam(param, out list1, out list2, out b1, out b2, out b3))
                return new MarkChannel(mark);
            if (DataMarkHelper.TryParseMarkLVRTParam(param, out waveNo, out d1, out lvrt))
                return new MarkLVRT(mark);
            return new Mark(mark);
        }
    }

    // A group mark: a label that is not a mark parameter is its bare text, shown without time and unlocked.
    public class Mark : MarkBase
    {
        public string Text { get; set; }
        public bool ShowTime { get; set; }
        public bool LockMark { get; set; }

        public Mark(DataMark mark) : base(mark)
        {
            string text = null;
            bool showTime = false, lockMark = false;
            if (!DataMarkHelper.TryParseMarkParam(mark.label, ref text, ref showTime, ref lockMark))
            {
                text = mark.label;
                showTime = false;
                lockMark = false;
            }
            Text = text;
            ShowTime = showTime;
            LockMark = lockMark;
        }
    }

    public class MarkNote : MarkBase
    {
        public MarkNote(DataMark mark) : base(mark) { }
    }

    public class MarkCursor : MarkBase
    {
        public MarkCursor(DataMark mark) : base(mark) { }
    }

    public class MarkVertical : MarkBase
    {
        public MarkVertical(DataMark mark) : base(mark) { }
    }

    public class MarkChannel : MarkBase
    {
        public MarkChannel(DataMark mark) : base(mark) { }
    }

    public class MarkLVRT : MarkBase
    {
        public MarkLVRT(DataMark mark) : base(mark) { }
    }

    public class MarkLVRTStatistics : MarkBase
    {
        public MarkLVRTStatistics(DataMark mark) : base(mark) { }
    }

    // The trend's cursor, the sender of its context menu request.
    public class TrendCursor
    {
    }
}
