using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Computes, in the background, the statistics of a display group's channels over the samples
    /// from cursor A to cursor B (both included, in either order). The progress events and the
    /// finished callback are raised on the thread that called CalcStatisticAsync.
    /// </summary>
    public class ChannelCursorStatistic
    {
        /// <summary>
        /// The cursor columns and statistics every cursor panel shows.
        /// </summary>
        public static ChannelCursorStatisticValid statisticValid = new ChannelCursorStatisticValid();

        public Action ShowCalcProgressEvent;
        public Action HideCalcProgressEvent;
        public ProgressChangedEventHandler CalcProgressChangedEvent;

        private IDataProvider dataProvider;
        private List<TagInfo> tags = new List<TagInfo>();
        private BackgroundWorker worker;

        /// <summary>
        /// Takes the provider tags of the group's waves, the same TagInfo objects the cursor rows
        /// hold, so each result can be matched to its row.
        /// </summary>
        public void Setup(IDataProvider dataProvider, int groupNo, DisplaySetting displaySetting)
        {
            this.dataProvider = dataProvider;
            this.tags = new List<TagInfo>();
            GroupSetting group = displaySetting.groups[groupNo];
            if (group.use)
            {
                foreach (WaveSetting wave in group.waves)
                {
                    TagInfo tag = wave.logicalChNo >= 0 ? ChannelCursorDataModel.GetProviderTag(dataProvider, wave.logicalChNo) : null;
                    if (tag != null)
                        this.tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// Starts a calculation, cancelling one still running. onFinished gets the results unless
        /// the calculation was cancelled.
        /// </summary>
        public void CalcStatisticAsync(long cursorA, long cursorB, Action<List<StatisticResult>> onFinished)
        {
            CancelStatistic();
            IDataProvider provider = this.dataProvider;
            List<TagInfo> channelTags = this.tags;
            var bw = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bw.DoWork += (sender, e) => e.Result = Calc(bw, e, provider, channelTags, Math.Min(cursorA, cursorB), Math.Max(cursorA, cursorB));
            bw.ProgressChanged += (sender, e) => CalcProgressChangedEvent?.Invoke(this, e);
            bw.RunWorkerCompleted += (sender, e) =>
            {
                // A run replaced by a newer one leaves the progress display to the newer run.
                if (this.worker == bw)
                {
                    this.worker = null;
                    HideCalcProgressEvent?.Invoke();
                }
                if (!e.Cancelled && !bw.CancellationPending)
                    onFinished((List<StatisticResult>)e.Result);
            };
            this.worker = bw;
            ShowCalcProgressEvent?.Invoke();
            bw.RunWorkerAsync();
        }

        public void CancelStatistic()
        {
            if (this.worker != null)
                this.worker.CancelAsync();
        }

        /// <summary>
        /// Only samples whose status (bits 8 to 11) is Normal count; a channel with none of them
        /// gets an invalid result. Percent95 is the nearest-rank 95th percentile.
        /// </summary>
        private static List<StatisticResult> Calc(BackgroundWorker bw, DoWorkEventArgs e, IDataProvider provider, List<TagInfo> tags, long start, long end)
        {
            var result = new StatisticResult() { Valid = true, Interval = provider.Interval, CursorA = start, CursorB = end };
            DateTime time;
            provider.GetTime(start, out time);
            result.StartTime = time;
            provider.GetTime(end, out time);
            result.EndTime = time;

            long count = end - start + 1;
            int percent = 0;
            for (int c = 0; c < tags.Count; c++)
            {
                var values = new List<double>();
                for (long no = start; no <= end; no++)
                {
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return null;
                    }
                    double value;
                    ushort status;
                    provider.GetData(tags[c].index, no, out value, out status);
                    if ((DataStatus)((status & 0x0F00) >> 8) == DataStatus.Normal)
                        values.Add(value);

                    int newPercent = (int)((c * count + no - start + 1) * 100 / (tags.Count * count));
                    if (newPercent != percent)
                        bw.ReportProgress(percent = newPercent);
                }

                var item = new SChannelStatisticResult() { TagInfo = tags[c] };
                if (values.Count > 0)
                {
                    values.Sort();
                    item.Valid = true;
                    item.Min = values[0];
                    item.Max = values[values.Count - 1];
                    item.Average = values.Average();
                    item.RMS = Math.Sqrt(values.Sum(v => v * v) / values.Count);
                    item.Percent95 = values[(int)(((long)values.Count * 95 + 99) / 100) - 1];
                }
                result.StatisticList.Add(item);
            }
            return new List<StatisticResult>() { result };
        }
    }
}
