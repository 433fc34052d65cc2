// Stands in for the maker's MelviRix.Data.Core library part: DataMarkHelper, which writes and reads back the
// parameter strings of the mark types (plain, note, cursor, vertical, channel, LVRT).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelviRix.Data.Core
{
    // A parameter string is "<kind>:" and the fields joined by ';': text URI-escaped, flags 1/0, numbers
    // invariant and round-trippable, int lists joined by '/'. A TryParse accepts only what its Make writes
    // (the parsed values must give back the same string).
    public static class DataMarkHelper
    {
        public static string MakeMarkParam(string text, bool showTime, bool lockMark)
        {
            return Make("Mark", text, showTime, lockMark);
        }

        public static bool TryParseMarkParam(string param, ref string text, ref bool showTime, ref bool lockMark)
        {
            string[] f = Split(param, "Mark", 3);
            string t; bool st, lk;
            if (f == null || !Text(f[0], out t) || !Flag(f[1], out st) || !Flag(f[2], out lk) || MakeMarkParam(t, st, lk) != param)
                return false;
            text = t; showTime = st; lockMark = lk;
            return true;
        }

        // True when the label was written by MakeMarkParam with lockMark set.
        public static bool IsMarkLocked(string label)
        {
            string text = null; bool showTime = false, lockMark = false;
            return TryParseMarkParam(label, ref text, ref showTime, ref lockMark) && lockMark;
        }

        public static string MakeMarkNoteParam(int waveNo, int x, int y, string text, bool showChNo, bool showChName, bool showValue, bool showTime)
        {
            return Make("MarkNote", waveNo, x, y, text, showChNo, showChName, showValue, showTime);
        }

        public static bool TryParseMarkNoteParam(string param, ref int waveNo, ref int x, ref int y, ref string text, ref bool showChNo, ref bool showChName, ref bool showValue, ref bool showTime)
        {
            string[] f = Split(param, "MarkNote", 8);
            int w, px, py; string t; bool no, name, val, time;
            if (f == null || !Int(f[0], out w) || !Int(f[1], out px) || !Int(f[2], out py) || !Text(f[3], out t)
                || !Flag(f[4], out no) || !Flag(f[5], out name) || !Flag(f[6], out val) || !Flag(f[7], out time)
                || MakeMarkNoteParam(w, px, py, t, no, name, val, time) != param)
                return false;
            waveNo = w; x = px; y = py; text = t; showChNo = no; showChName = name; showValue = val; showTime = time;
            return true;
        }

        public static string MakeMarkCursorParam(long cursor, string text, double size, bool showDiffInfo, bool showDiffTime)
        {
            return Make("MarkCursor", cursor, text, size, showDiffInfo, showDiffTime);
        }

        public static bool TryParseMarkCursorParam(string param, out long cursor, out string text, out double size, out bool showDiffInfo, out bool showDiffTime)
        {
            string[] f = Split(param, "MarkCursor", 5);
            cursor = 0; text = null; size = 0; showDiffInfo = showDiffTime = false;
            return f != null && Long(f[0], out cursor) && Text(f[1], out text) && Double(f[2], out size)
                && Flag(f[3], out showDiffInfo) && Flag(f[4], out showDiffTime)
                && MakeMarkCursorParam(cursor, text, size, showDiffInfo, showDiffTime) == param;
        }

        public static string MakeMarkVerticalParam(int waveNo, double yMin, double yMax, string text, bool showDiffInfo)
        {
            return Make("MarkVertical", waveNo, yMin, yMax, text, showDiffInfo);
        }

        public static bool TryParseMarkVerticalParam(string param, out int waveNo, out double yMin, out double yMax, out string text, out bool showDiffInfo)
        {
            string[] f = Split(param, "MarkVertical", 5);
            waveNo = 0; yMin = yMax = 0; text = null; showDiffInfo = false;
            return f != null && Int(f[0], out waveNo) && Double(f[1], out yMin) && Double(f[2], out yMax)
                && Text(f[3], out text) && Flag(f[4], out showDiffInfo)
                && MakeMarkVerticalParam(waveNo, yMin, yMax, text, showDiffInfo) == param;
        }

        // The initial value band of a vertical mark: the middle half of the shown range min..max.
        public static void CalcMarkVerticalValueRange(double min, double max, out double yMin, out double yMax)
        {
            double quarter = (max - min) / 4;
            yMin = min + quarter;
            yMax = max - quarter;
        }

        public static string MakeMarkChannelParam(List<int> waveList, List<int> digitalList, bool showChNo, bool showChName, bool showValue)
        {
            return Make("MarkChannel", waveList, digitalList, showChNo, showChName, showValue);
        }

        public static bool TryParseMarkChannelParam(string param, out List<int> waveList, out List<int> digitalList, out bool showChNo, out bool showChName, out bool showValue)
        {
            string[] f = Split(param, "MarkChannel", 5);
            waveList = digitalList = null; showChNo = showChName = showValue = false;
            return f != null && IntList(f[0], out waveList) && IntList(f[1], out digitalList)
                && Flag(f[2], out showChNo) && Flag(f[3], out showChName) && Flag(f[4], out showValue)
                && MakeMarkChannelParam(waveList, digitalList, showChNo, showChName, showValue) == param;
        }

        public static string MakeMarkLVRTParam(int waveNo, double ratedValue, MarkLVRTParam p)
        {
            return Make("MarkLVRT", waveNo, ratedValue,
                p.ceilingPercentageBeforeDrop, p.floorPercentageBeforeDrop, p.ceilingPercentageWhenDropped, p.floorPercentageWhenDropped,
                p.ceilingPercentageAfterRecover, p.floorPercentageAfterRecover, p.beforeDropDurationMS, p.droppingDurationMS,
                p.droppedDurationMS, p.risingDurationMS, p.afterRecoverDurationMS, p.fillRegion,
                p.regionColor.A, p.regionColor.R, p.regionColor.G, p.regionColor.B);
        }

        public static bool TryParseMarkLVRTParam(string param, out int waveNo, out double ratedValue, out MarkLVRTParam p)
        {
            string[] f = Split(param, "MarkLVRT", 18);
            waveNo = 0; ratedValue = 0; p = new MarkLVRTParam();
            int a = 0, r = 0, g = 0, b = 0;
            bool ok = f != null && Int(f[0], out waveNo) && Double(f[1], out ratedValue)
                && Double(f[2], out p.ceilingPercentageBeforeDrop) && Double(f[3], out p.floorPercentageBeforeDrop)
                && Double(f[4], out p.ceilingPercentageWhenDropped) && Double(f[5], out p.floorPercentageWhenDropped)
                && Double(f[6], out p.ceilingPercentageAfterRecover) && Double(f[7], out p.floorPercentageAfterRecover)
                && Double(f[8], out p.beforeDropDurationMS) && Double(f[9], out p.droppingDurationMS)
                && Double(f[10], out p.droppedDurationMS) && Double(f[11], out p.risingDurationMS)
                && Double(f[12], out p.afterRecoverDurationMS) && Flag(f[13], out p.fillRegion)
                && Int(f[14], out a) && Int(f[15], out r) && Int(f[16], out g) && Int(f[17], out b);
            p.regionColor = new ColorValue(a, r, g, b);
            return ok && MakeMarkLVRTParam(waveNo, ratedValue, p) == param;
        }

        private static string Make(string kind, params object[] fields)
        {
            return kind + ":" + string.Join(";", fields.Select(o =>
                o is string || o == null ? Uri.EscapeDataString((string)o ?? "")
                : o is bool ? ((bool)o ? "1" : "0")
                : o is double ? ((double)o).ToString("R", CultureInfo.InvariantCulture)
                : o is List<int> ? string.Join("/", ((List<int>)o).Select(i => i.ToString(CultureInfo.InvariantCulture)))
                : Convert.ToString(o, CultureInfo.InvariantCulture)));
        }

        // The fields of a string of the given kind, or null when it is not one with count fields.
        private static string[] Split(string param, string kind, int count)
        {
            if (param == null || !param.StartsWith(kind + ":", StringComparison.Ordinal))
                return null;
            string[] f = param.Substring(kind.Length + 1).Split(';');
            return f.Length == count ? f : null;
        }

        private static bool Text(string s, out string text)
        {
            text = Uri.UnescapeDataString(s);
            return true;
        }

        private static bool Flag(string s, out bool value)
        {
            value = s == "1";
            return s == "1" || s == "0";
        }

        private static bool Int(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
        }

        private static bool Long(string s, out long value)
        {
            return long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
        }

        private static bool Double(string s, out double value)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static bool IntList(string s, out List<int> list)
        {
            list = new List<int>();
            foreach (string item in s.Length == 0 ? new string[0] : s.Split('/'))
            {
                int value;
                if (!Int(item, out value))
                    return false;
                list.Add(value);
            }
            return true;
        }
    }
}
