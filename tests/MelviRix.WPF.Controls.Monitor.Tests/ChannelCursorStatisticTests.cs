/*
 * Tests ChannelCursorStatistic against an in-memory provider: one statistic per channel wave over
 * the samples between two cursors, and a cancel while a read is in progress. TestProvider's
 * GetData signals Entered and then blocks on Gate, so a test can hold the calculation inside a
 * read. Calc starts CalcStatisticAsync on the thread pool, lets the result callback complete a
 * TaskCompletionSource, and waits up to 10 s for that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelviRix.Data.Core;
using Xunit;

namespace MelviRix.WPF.Controls.Monitor.Tests
{
    public class ChannelCursorStatisticTests
    {
        // Channel 1 holds value = data number, except sample 15 which is over range (value 1000);
        // channel 2 is over range everywhere.
        class TestProvider : IDataProvider
        {
            /// <summary>
            /// Starts set so reads pass at once; the cancel test resets it to hold the calculation
            /// in its first read.
            /// </summary>
            public ManualResetEventSlim Gate = new ManualResetEventSlim(true);
            /// <summary>
            /// Set on every read, so a test knows the calculation has started reading.
            /// </summary>
            public ManualResetEventSlim Entered = new ManualResetEventSlim(false);
            public List<TagInfo> Tags { get; } = new List<TagInfo>
            {
                new TagInfo { index = 0, channelInfo = new ChannelInfo { no = 1 } },
                new TagInfo { index = 1, channelInfo = new ChannelInfo { no = 2 } },
            };
            public int TagNum => Tags.Count;
            public double Interval => 0.5;
            public DateTime OriginTime => new DateTime(2024, 1, 1);
            public long OriginNo => 0;
            public long NextNo => 100;
            public int DataNum => 100;
            public IChannel GetChannel(int tagIndex) => null;
            public void GetData(int tagIndex, long dataNo, out double value, out ushort status)
            {
                Entered.Set();
                Gate.Wait();
                // The over-range status is DataStatus.OverMax moved into the upper byte; normal
                // samples get status 0.
                bool over = tagIndex == 1 || dataNo == 15;
                value = over ? 1000 : dataNo;
                status = (ushort)(over ? (int)DataStatus.OverMax << 8 : 0);
            }
            /// <summary>
            /// Sample n lies n × 0.5 s after the origin, so sample 10 is at 5 s and sample 31 at
            /// 15.5 s, as the first test expects.
            /// </summary>
            public void GetTime(long dataNo, out DateTime time) => time = OriginTime.AddSeconds(dataNo * Interval);
            public long GetDataNo(DateTime time) => 0;
            public bool GetAlarmHold() => false;
        }

        static ChannelCursorStatistic Create(TestProvider provider)
        {
            // The first test gets two results, so the wave with logicalChNo -1 is left out.
            var waves = new[] { new WaveSetting { logicalChNo = 1 }, new WaveSetting { logicalChNo = 2 }, new WaveSetting { logicalChNo = -1 } };
            var setting = new DisplaySetting { groups = new[] { new GroupSetting { use = true, waves = waves } } };
            var statistic = new ChannelCursorStatistic();
            statistic.Setup(provider, 0, setting);
            return statistic;
        }

        static async Task<StatisticResult> Calc(ChannelCursorStatistic statistic, long cursorA, long cursorB)
        {
            var done = new TaskCompletionSource<List<StatisticResult>>();
            // Started off the test's synchronization context, so the callback comes on the thread pool.
            await Task.Run(() => statistic.CalcStatisticAsync(cursorA, cursorB, done.SetResult));
            // WaitAsync makes a callback that never comes fail the test after 10 s instead of
            // hanging it; Assert.Single requires exactly one result.
            return Assert.Single(await done.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task ComputesEachStatisticOverNormalSamplesBetweenTheCursorsInEitherOrder()
        {
            var provider = new TestProvider();
            var statistic = Create(provider);
            // Samples 10..31 without the over-range 15: 21 values.
            var values = Enumerable.Range(10, 22).Where(v => v != 15).Select(v => (double)v).ToList();

            // Cursors 10,31 and 31,10 must give the same result, with CursorA the smaller number.
            foreach (var result in new[] { await Calc(statistic, 10, 31), await Calc(statistic, 31, 10) })
            {
                Assert.Equal(10, result.CursorA);
                Assert.Equal(31, result.CursorB);
                Assert.Equal(provider.OriginTime.AddSeconds(5), result.StartTime);
                Assert.Equal(provider.OriginTime.AddSeconds(15.5), result.EndTime);
                Assert.Equal(2, result.StatisticList.Count);

                var ch1 = result.StatisticList[0];
                Assert.Same(provider.Tags[0], ch1.TagInfo);
                Assert.True(ch1.Valid);
                Assert.Equal(10, ch1.Min);
                Assert.Equal(31, ch1.Max);
                // Sample 15 (value 1000) is left out: 10..31 sums to 451, less 15 gives 436, over
                // 21 values about 20.76.
                Assert.Equal(values.Average(), ch1.Average, 9);
                // RMS also divides by the 21 normal samples. For the percentile below, 0.95 × 21 =
                // 19.95 rounds up to rank 20, and the sorted values 10..14 then 16..31 put 30
                // there.
                Assert.Equal(Math.Sqrt(values.Sum(v => v * v) / 21), ch1.RMS, 9);
                // Nearest rank: the 20th of the 21 sorted values.
                Assert.Equal(30, ch1.Percent95);

                Assert.Same(provider.Tags[1], result.StatisticList[1].TagInfo);
                // Channel 2 holds only over-range samples, so its entry is kept but marked not
                // valid.
                Assert.False(result.StatisticList[1].Valid);
            }
        }

        [Fact]
        public async Task CancelStopsTheCalculationWithoutResult()
        {
            var provider = new TestProvider();
            var statistic = Create(provider);
            var hidden = new ManualResetEventSlim(false);
            var finished = new ManualResetEventSlim(false);
            // The progress being hidden is the test's sign that the calculation has ended.
            statistic.HideCalcProgressEvent = () => hidden.Set();
            // Closing the gate makes the first read block until the cancel has been made.
            provider.Gate.Reset();

            // Returns while the read is still blocked, so CalcStatisticAsync must not wait for the
            // calculation to finish.
            await Task.Run(() => statistic.CalcStatisticAsync(0, 99, r => finished.Set()));
            Assert.True(provider.Entered.Wait(10000));
            // Cancels while the read is held, then opens the gate so the calculation can go on and
            // see the cancel.
            statistic.CancelStatistic();
            provider.Gate.Set();

            Assert.True(hidden.Wait(10000));
            // After the cancel the result callback must not come, here within 200 ms.
            Assert.False(finished.Wait(200));
        }
    }
}
