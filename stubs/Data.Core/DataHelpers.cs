// Stands in for the maker's MelviRix.Data.Core library part: the formatting and checking helpers
// (DataHelper, DataStatusHelper, TagInfoUtility, DataUtility, DisplaySettingHelper).
using System;
using System.Globalization;
using System.Linq;

namespace MelviRix.Data.Core
{
    public static class DataHelper
    {
        // Set by a host that formats values itself (value, unit) -> text; null for the built-in formatting.
        public static Func<double, string, string> ValueFormater;

        private static readonly string[] prefixes = { "n", "μ", "m", "", "k", "M", "G" };

        // Formats a value for display: the status label for a non-normal status, otherwise the
        // value with an SI prefix (1 <= |scaled| < 1000) and decimalPoint + extraDigits digits, followed by prefix and unit.
        public static string ConvertValueToString(double value, DataStatus status, int decimalPoint, string unit, int extraDigits = 0)
        {
            if (status != DataStatus.Normal)
                return DataStatusHelper.GetStatusLabel(status);
            if (ValueFormater != null)
                return ValueFormater(value, unit);
            int exp = 0;
            if (value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
                exp = Math.Max(-3, Math.Min(3, (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3)));
            string prefixUnit = prefixes[exp + 3] + (unit ?? "");
            string number = (value / Math.Pow(1000, exp)).ToString("F" + Math.Max(0, decimalPoint + extraDigits));
            return prefixUnit.Length > 0 ? number + " " + prefixUnit : number;
        }
    }

    public static class DataStatusHelper
    {
        public static string GetStatusLabel(DataStatus status)
        {
            switch (status)
            {
                case DataStatus.Normal: return "";
                case DataStatus.OverMax: return "+OVER";
                case DataStatus.UnderMin: return "-OVER";
                default: return "ERROR";
            }
        }
    }

    public static class TagInfoUtility
    {
        // Set by a host that shows channel numbers its own way; null for "CH" and the number.
        public static Func<TagInfo, string> ChannelNoConvertor;

        public static string GetTagDisplayTitle(TagInfo tag, LabelMode labelMode)
        {
            switch (labelMode)
            {
                case LabelMode.TagComment: return tag.tagComment;
                case LabelMode.TagNoAndComment: return string.IsNullOrEmpty(tag.tagComment) ? tag.tagNo : tag.tagNo + " : " + tag.tagComment;
                default: return tag.tagNo;
            }
        }
    }

    public static class DataUtility
    {
        // timeMode 0: the absolute time; otherwise the time elapsed to data number dataNo (dataNo * interval).
        public static string GetDateTimeStr(DateTime time, long dataNo, double interval, int timeMode)
        {
            if (timeMode == 0)
                return GetDateStr(time) + " " + GetTimeStr(time);
            if (dataNo < 0)
                return "";
            return GetTimeDiffStr(TimeSpan.FromTicks((long)Math.Round(dataNo * interval * TimeSpan.TicksPerSecond)));
        }

        public static string GetDateStr(DateTime time)
        {
            return time.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        public static string GetTimeStr(DateTime time)
        {
            return time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        // Hours are not wrapped at a day: 26 h 3 min gives "26:03:00.000".
        public static string GetTimeDiffStr(TimeSpan span)
        {
            string sign = span < TimeSpan.Zero ? "-" : "";
            span = span.Duration();
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}:{3:00}.{4:000}", sign, (long)span.TotalHours, span.Minutes, span.Seconds, span.Milliseconds);
        }

        // digits: the least number of digits, zero-padded (0: as is).
        public static string GetDataNoStr(long dataNo, int digits)
        {
            return dataNo.ToString("D" + digits, CultureInfo.InvariantCulture);
        }

        // The sampling interval in its unit: 0.0001 -> "100μs", 0.5 -> "500ms", 2 -> "2s", 120 -> "2min", 7200 -> "2h".
        public static string GetIntervalStr(double interval)
        {
            if (interval < 0.001) return Format(interval * 1000000, "μs");
            if (interval < 1) return Format(interval * 1000, "ms");
            if (interval < 60) return Format(interval, "s");
            if (interval < 3600) return Format(interval / 60, "min");
            return Format(interval / 3600, "h");
        }

        private static string Format(double value, string unit)
        {
            return Math.Round(value, 3).ToString("0.###", CultureInfo.InvariantCulture) + unit;
        }
    }

    public static class DisplaySettingHelper
    {
        // True when display group groupNo is in use and at least one of its used waves has a channel among the provider's tags.
        public static bool CheckGroupChannels(IDataProvider provider, DisplaySetting setting, int groupNo)
        {
            GroupSetting group = setting.groups[groupNo];
            return group.use && group.waves.Any(w => w.use && provider.Tags.Any(t => t.channelInfo.no == w.logicalChNo));
        }
    }
}
