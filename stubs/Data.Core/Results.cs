// Stands in for the maker's MelviRix.Data.Core library part: statistic results (StatisticResult, SChannelStatisticResult).
using System;
using System.Collections.Generic;

namespace MelviRix.Data.Core
{
    // The statistics of one monitor group between two cursors: one entry per channel.
    public class StatisticResult
    {
        public bool Valid { get; set; }
        public int MonitorGroupNo { get; set; }
        public double Interval { get; set; }
        public long CursorA { get; set; }
        public long CursorB { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public List<SChannelStatisticResult> StatisticList { get; set; } = new List<SChannelStatisticResult>();
    }

    // The statistics of one channel; a default value (Valid false) means "no result".
    public struct SChannelStatisticResult
    {
        public TagInfo TagInfo { get; set; }
        public bool Valid { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public double Average { get; set; }
        public double RMS { get; set; }
        public double Percent95 { get; set; }

        // Clears the values and marks the result invalid; the channel (TagInfo) is kept.
        public void Reset()
        {
            Valid = false;
            Max = Min = Average = RMS = Percent95 = 0;
        }
    }
}
