// Stands in for the maker's MelviRix.Data.Core library part: the data provider contract (IDataProvider, IChannel),
// tags (TagInfo, ChannelInfo), alarms (AlarmInfo, AlarmType, DataAlarm) and the data status and display modes.
using System;
using System.Collections.Generic;

namespace MelviRix.Data.Core
{
    // The host's measured data: samples are numbered OriginNo .. NextNo - 1, taken every Interval seconds from OriginTime.
    public interface IDataProvider
    {
        List<TagInfo> Tags { get; }
        int TagNum { get; }
        double Interval { get; }
        DateTime OriginTime { get; }
        long OriginNo { get; }
        long NextNo { get; }
        int DataNum { get; }
        IChannel GetChannel(int tagIndex);
        // status: bits 8-11 carry the DataStatus, the low bits the DataAlarm flags.
        void GetData(int tagIndex, long dataNo, out double value, out ushort status);
        void GetTime(long dataNo, out DateTime time);
        long GetDataNo(DateTime time);
        bool GetAlarmHold();
    }

    public interface IChannel
    {
        TagInfo GetTagInfo();
        double GetMin(out long dataNo);
        double GetMax(out long dataNo);
        // status: high nibble the DataStatus of the min value, low nibble that of the max value.
        void GetNormalMinMax(long startNo, long endNo, ref double min, ref double max, ref DataStatus status, ref byte alarm);
    }

    public class ChannelInfo
    {
        public int no;
        public string unit;
    }

    public class TagInfo
    {
        public int index;
        public string tagNo;
        public string tagComment;
        public int devChNo;
        public int decimalPoint;
        public ChannelInfo channelInfo = new ChannelInfo();
    }

    public class AlarmInfo
    {
        public TagInfo TagInfo { get; set; }
        public int AlarmLevel { get; set; }
        public AlarmType AlarmType { get; set; }
        public DateTime AlarmOnTime { get; set; }
        public long AlarmOnDataNo { get; set; }
        public DateTime AlarmOffTime { get; set; }
        public long AlarmOffDataNo { get; set; }
        public bool AlarmOnGoing { get; set; }
        public double Interval { get; set; }
    }

    public enum AlarmType { None, High, Low, DifferenceH, DifferenceL, RateH, RateL, DelayH, DelayL }

    [Flags]
    public enum DataAlarm { Warn01 = 0x01, Warn02 = 0x02, Warn03 = 0x04, Warn04 = 0x08 }

    public enum DataStatus { Normal = 0, OverMax = 1, UnderMin = 2 }

    public enum LabelMode { TagNo, TagComment, TagNoAndComment }

    public enum TimeMode { Absolute = 0, Elapsed = 1 }
}
