/*
 * Checks that AlarmListViewDataModel.GetSelectionRange gives the first and last index of the
 * alarms whose on time falls in a time range, and -1 for both when none does.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.WPF.Controls.Monitor;
using Xunit;

namespace MelviRix.WPF.Controls.Monitor.Tests
{
    public class AlarmListViewDataModelTests
    {
        static readonly DateTime t0 = new DateTime(2024, 1, 1);

        /// <summary>
        /// Turns start and end, given in seconds after t0, into times and returns the two indexes
        /// as one pair, so each case takes a single assert.
        /// </summary>
        static int[] Range(AlarmListViewDataModel model, double start, double end)
        {
            int startIndex, endIndex;
            model.GetSelectionRange(t0.AddSeconds(start), t0.AddSeconds(end), out startIndex, out endIndex);
            return new[] { startIndex, endIndex };
        }

        [Fact]
        public void GetSelectionRangeSelectsTheAlarmsThatComeOnWithinTheRange()
        {
            var alarms = new List<AlarmInfo>();
            foreach (int s in new[] { 1, 3, 5 })
                alarms.Add(new AlarmInfo { AlarmOnTime = t0.AddSeconds(s), AlarmOffTime = t0.AddSeconds(s + 1) });
            var model = new AlarmListViewDataModel();
            model.Setup(alarms, LabelMode.TagNo, 0);

            Assert.Equal(new[] { 1, 1 }, Range(model, 2, 4));
            Assert.Equal(new[] { 2, 2 }, Range(model, 4, 6));
            // An alarm that comes on exactly at the range start (3 s) is included.
            Assert.Equal(new[] { 1, 1 }, Range(model, 3, 4));
            // The alarm at index 1 goes off at 4 s, inside 3.5..4.5, yet nothing is selected, so
            // only the on time counts.
            Assert.Equal(new[] { -1, -1 }, Range(model, 3.5, 4.5));
        }
    }
}
