// Stands in for the maker's MelviRix.Data.Core library part: display settings (DisplaySetting, GroupSetting, WaveSetting) and the marks they keep.
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Data.Core
{
    public class DisplaySetting
    {
        public GroupSetting[] groups;
        public Dictionary<int, DataMark> dataMarks = new Dictionary<int, DataMark>();
        public LabelMode labelMode;
        // 0: absolute time, 1: elapsed time (TimeMode).
        public int timeMode;
        public bool autoX;
        public bool autoY;
        public bool isLink;
        public bool showAlarm;
        public bool dimensionAutoConvert;

        // Stores the mark and returns its number. A mark with a negative MarkNo gets the next
        // free number (from 0) written into it; a mark with a number replaces the one stored under it.
        public int AddMark(DataMark mark)
        {
            if (mark.MarkNo < 0)
                mark.MarkNo = dataMarks.Count == 0 ? 0 : dataMarks.Keys.Max() + 1;
            dataMarks[mark.MarkNo] = mark;
            return mark.MarkNo;
        }

        public void DeleteMark(DataMark mark)
        {
            dataMarks.Remove(mark.MarkNo);
        }

        // Removes the marks of the masked groups whose data number lies between start and end (inclusive).
        public void DeleteMark(long groupMask, long start, long end)
        {
            long from = System.Math.Min(start, end), to = System.Math.Max(start, end);
            foreach (int key in dataMarks.Where(m => (m.Value.groupMask & groupMask) != 0 && m.Value.dataNo >= from && m.Value.dataNo <= to).Select(m => m.Key).ToList())
                dataMarks.Remove(key);
        }
    }

    public class GroupSetting
    {
        public bool use;
        public string groupName;
        public WaveSetting[] waves;
        public int dataPerLine;
        public int lineWidth;
        public int zoneMode;
        public bool showCursorValue;
        public long cursorA;
        public long cursorB;
    }

    public class WaveSetting
    {
        public bool use;
        public short index;
        public int logicalChNo;
        public ColorValue color;
        public YAxisSetting yAxis;
        public double scaleMin;
        public double scaleMax;
    }

    // The y axis a wave is drawn on: no is the index of the wave that owns the axis.
    public struct YAxisSetting
    {
        public int no;
    }
}
