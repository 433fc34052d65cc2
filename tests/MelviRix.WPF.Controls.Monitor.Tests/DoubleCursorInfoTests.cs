/*
 * Checks what DoubleCursorInfo shows for two cursors in two time modes. At first each cursor shows
 * its absolute date and time and the difference comes from the absolute times. After
 * UpdateTimeMode(1) times come from data numbers × interval and the date is empty. Cursors cleared
 * to -1 show no times.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using Xunit;

namespace MelviRix.WPF.Controls.Monitor.Tests
{
    public class DoubleCursorInfoTests
    {
        [Fact]
        public void GivesDataNumberAndTimeDifferencesInBothTimeModes()
        {
            var info = new DoubleCursorInfo(0);
            // The interval turns data numbers into times in mode 1: 10 × 0.5 = 5 s for cursor A
            // and 4 × 0.5 = 2 s for the difference.
            info.SetInterval(0.5);
            var changed = new List<string>();
            // Records the property names to check that UpdateData raises PropertyChanged for
            // DataNoDiff.
            info.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var timeA = new DateTime(2024, 5, 6, 7, 8, 9);
            // The absolute times lie 3 s apart, the data numbers 4 samples (2 s) apart.
            info.UpdateData(10, 1.0, 0, timeA, 14, 2.0, 0, timeA.AddSeconds(3));

            Assert.Contains("DataNoDiff", changed);
            Assert.Equal(10, info.CursorA.DataNo);
            Assert.Equal(4, info.DataNoDiff);
            Assert.Equal(DataUtility.GetDateStr(timeA), info.CursorA.CursorDateStr);
            Assert.Equal(DataUtility.GetTimeStr(timeA), info.CursorA.CursorTimeStr);
            Assert.Equal(DataUtility.GetTimeDiffStr(TimeSpan.FromSeconds(3)), info.DataTimeDiffStr);

            // Switching mode changes only the strings; DataNoDiff stays 4.
            info.UpdateTimeMode(1);
            Assert.Equal(4, info.DataNoDiff);
            Assert.Equal("", info.CursorA.CursorDateStr);
            Assert.Equal(DataUtility.GetTimeDiffStr(TimeSpan.FromSeconds(5)), info.CursorA.CursorTimeStr);
            Assert.Equal(DataUtility.GetTimeDiffStr(TimeSpan.FromSeconds(2)), info.DataTimeDiffStr);

            // Cleared cursors (-1) show no times.
            info.UpdateData(-1, 0, 0, DateTime.MinValue, -1, 0, 0, DateTime.MinValue);
            // With both cursors at -1 the difference and cursor B's time become empty strings.
            Assert.Equal("", info.DataTimeDiffStr);
            Assert.Equal("", info.CursorB.CursorTimeStr);
        }
    }
}
