// The example's own in-memory IDataProvider: a few channels of sine samples, one more per AddSample.
using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;

namespace MonitorExample
{
    public class ExampleDataProvider : IDataProvider
    {
        /// <summary>
        /// One array per data number, holding each channel's value at that channel's tag index. A
        /// sample's data number is its position in the list, so OriginNo stays 0 and NextNo equals
        /// the count.
        /// </summary>
        private readonly List<double[]> samples = new List<double[]>();

        public ExampleDataProvider(int channels, double interval)
        {
            Interval = interval;
            OriginTime = DateTime.Now;
            for (int n = 0; n < channels; n++)
            {
                Tags.Add(new TagInfo { index = n, tagNo = "CH" + (n + 1), tagComment = "Sine " + (n + 1), devChNo = n, decimalPoint = 3, channelInfo = new ChannelInfo { no = n, unit = "V" } });
            }
        }

        public void AddSample()
        {
            // The count is read before Add, so the first sample gets number 0. Each channel is
            // shifted by its tag index in radians. For example, with Interval 0.1, sample 2 of
            // channel 1 is sin(0.2 + 1) = sin(1.2), about 0.932.
            long no = samples.Count;
            samples.Add(Tags.Select(t => Math.Sin(no * Interval + t.index)).ToArray());
        }

        public List<TagInfo> Tags { get; } = new List<TagInfo>();
        public int TagNum { get { return Tags.Count; } }
        public double Interval { get; }
        public DateTime OriginTime { get; }
        public long OriginNo { get { return 0; } }
        public long NextNo { get { return samples.Count; } }
        public int DataNum { get { return samples.Count; } }

        public IChannel GetChannel(int tagIndex)
        {
            return new Channel(this, tagIndex);
        }

        public void GetData(int tagIndex, long dataNo, out double value, out ushort status)
        {
            // dataNo must lie from 0 to NextNo - 1. Every sample reports status 0.
            value = samples[(int)dataNo][tagIndex];
            status = 0;
        }

        public void GetTime(long dataNo, out DateTime time)
        {
            // Times are derived from the data number, not recorded. For example, dataNo 5 at
            // Interval 0.1 gives OriginTime plus 0.5 s.
            time = OriginTime.AddSeconds(dataNo * Interval);
        }

        public long GetDataNo(DateTime time)
        {
            // This is the inverse of GetTime, rounded to the nearest number: 0.26 s / 0.1 = 2.6
            // gives 3. The result can lie outside 0 to NextNo - 1.
            return (long)Math.Round((time - OriginTime).TotalSeconds / Interval);
        }

        public bool GetAlarmHold()
        {
            return false;
        }

        private class Channel : IChannel
        {
            private readonly ExampleDataProvider provider;
            private readonly int index;

            public Channel(ExampleDataProvider provider, int index)
            {
                this.provider = provider;
                this.index = index;
            }

            public TagInfo GetTagInfo()
            {
                return provider.Tags[index];
            }

            public double GetMin(out long dataNo)
            {
                // With no samples the range is 0 to -1, so Find returns 0 with dataNo -1.
                return Find(0, provider.NextNo - 1, -1, out dataNo);
            }

            public double GetMax(out long dataNo)
            {
                return Find(0, provider.NextNo - 1, 1, out dataNo);
            }

            public void GetNormalMinMax(long startNo, long endNo, ref double min, ref double max, ref DataStatus status, ref byte alarm)
            {
                long dataNo;
                // Min and max each scan the range separately, and the data numbers they find are
                // not passed back.
                min = Find(startNo, endNo, -1, out dataNo);
                max = Find(startNo, endNo, 1, out dataNo);
                status = DataStatus.Normal;
                alarm = 0;
            }

            // The largest (sign 1) or smallest (sign -1) sample from startNo to endNo, and its data number.
            private double Find(long startNo, long endNo, int sign, out long dataNo)
            {
                // dataNo -1 means nothing has been taken yet, so the first sample in range always
                // becomes best whatever the sign. If the range is empty, 0 and -1 are returned.
                dataNo = -1;
                double best = 0;
                // The bounds are clamped to 0 and NextNo, so a range beyond the held samples never
                // indexes past the list.
                for (long n = Math.Max(0, startNo); n <= endNo && n < provider.NextNo; n++)
                {
                    double value = provider.samples[(int)n][index];
                    // Multiplying by sign makes "smaller" compare as "larger" for the minimum. The
                    // strict > keeps the earliest sample on ties.
                    if (dataNo < 0 || sign * value > sign * best)
                    {
                        best = value;
                        dataNo = n;
                    }
                }
                return best;
            }
        }
    }
}
