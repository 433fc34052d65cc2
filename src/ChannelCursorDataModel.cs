/*
 * Builds and maintains the rows of a cursor table for one display group. Setup matches each wave
 * of the group to a provider tag and creates one ChannelCursor per match. UpdateCursor then reads
 * time, value and status at the two cursor positions for every row. When enabled, a
 * ChannelCursorStatistic computes per-channel statistics between the cursors asynchronously. Setup
 * must run first, since it creates the channel list, the view and the provider reference that the
 * other methods read. Row property changes and statistic progress are re-raised through this
 * model's own members, so a view only needs to subscribe here.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    using MelviRix.Data.Core;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;

    public class ChannelCursorDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of tags, times and samples; it is null until Setup, and while it is null both
        /// cursor range methods return -1.
        /// </summary>
        private IDataProvider dataProvider;
        private List<ChannelCursor> channels;
        private DisplaySetting dispSetting;
        /// <summary>
        /// Set only through SetCursorStatisticValid; while false, UpdateCursor refreshes values but
        /// starts no statistic calculation.
        /// </summary>
        private bool cursorStatisticValid;
        private ChannelCursorStatistic cursorStatistic;

        public ICollectionView ChannelView { get; private set; }
        /// <summary>
        /// Summary cursor info shown with the grid; UpdateCursor fills it from the first row only.
        /// </summary>
        public DoubleCursorInfo Cursor { get; set; }

        /// <summary>
        /// Plain delegate fields, so an assignment replaces earlier handlers while += adds to them.
        /// </summary>
        public Action ShowCalcProgressEvent;
        public Action HideCalcProgressEvent;
        public ProgressChangedEventHandler CalcProgressChangedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public int GroupNo { get; private set; }
        public ChannelCursorDataModel()
        {
            this.dataProvider = null;
            this.ChannelView = null;
            this.Cursor = new DoubleCursorInfo(0);
            this.cursorStatistic = new ChannelCursorStatistic();
            // Each forwarding lambda reads the outer field when it runs, not when it is created,
            // so handlers attached after construction are still reached.
            this.cursorStatistic.ShowCalcProgressEvent = () =>
            {
                if (this.ShowCalcProgressEvent != null)
                    this.ShowCalcProgressEvent();
            };
            this.cursorStatistic.HideCalcProgressEvent = () =>
            {
                if (this.HideCalcProgressEvent != null)
                    this.HideCalcProgressEvent();
            };
            this.cursorStatistic.CalcProgressChangedEvent = (sender, e) =>
            {
                if (this.CalcProgressChangedEvent != null)
                    this.CalcProgressChangedEvent(sender, e);
            };
        }

        public void Reset()
        {
            // Before Setup the list is null and nothing happens; after Setup, the view is
            // refreshed so the grid shows the now empty list.
            if (this.channels != null)
            {
                this.channels.Clear();
                this.ChannelView.Refresh();
            }
        }

        public decimal GetCursorMinNo()
        {
            long value = -1;
            if (this.dataProvider != null)
                value = this.dataProvider.OriginNo;
            return value;
        }

        public decimal GetCursorMaxNo()
        {
            long value = -1;
            // The upper bound is one below NextNo; with OriginNo 100 and NextNo 150 the cursors
            // may range from 100 to 149.
            if (this.dataProvider != null)
                value = this.dataProvider.NextNo - 1;
            return value;
        }

        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo)
        {
            this.dataProvider = dataProvider;
            this.dispSetting = displaySetting;
            // A fresh list is built on every Setup, so rows from an earlier group never carry
            // over.
            this.channels = new List<ChannelCursor>();
            this.GroupNo = groupNo;
            var groupSetting = displaySetting.groups[groupNo];
            // An unused group yields an empty list, yet the view, statistic and summary cursor are
            // still set up below.
            if (groupSetting.use)
            {
                for (int indexWave = 0; indexWave < groupSetting.waves.Length; indexWave++)
                {
                    WaveSetting waveSetting = groupSetting.waves[indexWave];
                    if (waveSetting.logicalChNo >= 0)
                    {
                        var providerTag = GetProviderTag(dataProvider, waveSetting.logicalChNo);
                        var channel = (providerTag != null) ? dataProvider.GetChannel((int)providerTag.index) : null;
                        // A wave is skipped when its channel number is negative, when no tag
                        // carries that number, or when the provider returns no channel for the
                        // tag's index.
                        if ((providerTag != null) && (channel != null))
                        {
                            var cursor = new ChannelCursor(providerTag, displaySetting, groupNo, indexWave);
                            // Both cursor sides report to the same relay, which re-raises their
                            // changes as this model's PropertyChanged.
                            cursor.CursorA.PropertyChanged += channelValue_PropertyChanged;
                            cursor.CursorB.PropertyChanged += channelValue_PropertyChanged;
                            this.channels.Add(cursor);
                        }
                    }
                }
            }
            // Reset depends on this view being set whenever the list exists.
            this.ChannelView = CollectionViewSource.GetDefaultView(this.channels);

            this.cursorStatistic.Setup(dataProvider, groupNo, displaySetting);
            // The positions stored in the group setting are applied at once, so the rows hold
            // values as soon as Setup returns.
            this.UpdateCursor(displaySetting.groups[groupNo].cursorA, displaySetting.groups[groupNo].cursorB);
            this.Cursor.SetInterval(dataProvider.Interval);
            this.Cursor.UpdateTimeMode(displaySetting.timeMode);
            OnPropertyChanged(nameof(Cursor));
        }

        public void UpdateSetting(DisplaySetting setting)
        {
            // Requires a prior Setup, since it walks the channel list built there.
            for (int i = 0; i < this.channels.Count; i++)
            {
                this.channels[i].UpdateSetting(setting);
            }
            this.Cursor.UpdateTimeMode(setting.timeMode);

            // The new setting is stored, and the statistic is set up again with it.
            this.dispSetting = setting;
            this.cursorStatistic.Setup(dataProvider, this.GroupNo, this.dispSetting);
            OnPropertyChanged(nameof(Cursor));
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            // No provider, or a negative position on either side, takes the clearing branch below.
            if (this.dataProvider != null && cursorA >= 0 && cursorB >= 0)
            {
                for (int i = 0; this.channels != null && i < this.channels.Count; i++)
                {
                    var cursor = this.channels[i];
                    double valueA, valueB;
                    ushort statusA, statusB;
                    DateTime timeA, timeB;

                    this.dataProvider.GetTime(cursorA, out timeA);
                    this.dataProvider.GetTime(cursorB, out timeB);
                    this.dataProvider.GetData(cursor.CursorA.TagIndex, cursorA, out valueA, out statusA);
                    this.dataProvider.GetData(cursor.CursorB.TagIndex, cursorB, out valueB, out statusB);
                    cursor.UpdateData(cursorA, valueA, statusA, timeA, cursorB, valueB, statusB, timeB);

                    // With no rows the summary Cursor is not touched here and keeps its previous
                    // values.
                    if (i == 0)
                    {
                        this.Cursor.UpdateData(cursorA, valueA, statusA, timeA, cursorB, valueB, statusB, timeB);
                    }
                }
                OnPropertyChanged(nameof(Cursor));
                if (this.cursorStatisticValid)
                {
                    this.UpdateCursorStatistic(cursorA, cursorB);
                }
            }
            else
            {
                // Every row and the summary are reset to position -1, value 0, status 0 and
                // DateTime.MinValue.
                for (int i = 0; this.channels != null && i < this.channels.Count; i++)
                {
                    this.channels[i].UpdateData(-1, 0, 0, DateTime.MinValue, -1, 0, 0, DateTime.MinValue);
                }
                this.Cursor.UpdateData(-1, 0, 0, DateTime.MinValue, -1, 0, 0, DateTime.MinValue);
                OnPropertyChanged(nameof(Cursor));
            }
        }

        public List<int> GetHideChannelsIndex()
        {
            // Hidden state is read from cursor A alone; the result holds the tag indexes of those
            // rows, or is empty.
            var hidedChannels = this.channels.Where(p => p.CursorA.ChannelVisible == false);
            if (hidedChannels.Count() > 0)
                return hidedChannels.Select(p => p.CursorA.TagIndex).ToList();
            return new List<int>();
        }

        public void SetCursorStatisticValid(bool valid)
        {
            this.cursorStatisticValid = valid;
        }
        public void CancelStatistic()
        {
            this.cursorStatistic.CancelStatistic();
        }

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The original event args are passed on unchanged, so the property name, such as
        /// ChannelVisible, reaches listeners of this model.
        /// </summary>
        protected void channelValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Linear search that stops at the first tag whose channel number matches; returns null
        /// when none does.
        /// </summary>
        internal static TagInfo GetProviderTag(IDataProvider provider, long logicalChNo)
        {
            TagInfo tag = null;
            for (int i = 0; i < provider.TagNum && tag == null; i++)
            {
                if (provider.Tags[i].channelInfo.no == logicalChNo)
                    tag = provider.Tags[i];
            }
            return tag;
        }

        private void UpdateCursorStatistic(long cursorA, long cursorB)
        {
            // Once the calculation finishes, the callback receives the result lists and gives each
            // row the entry found for its tag.
            this.cursorStatistic.CalcStatisticAsync(cursorA, cursorB, (chStatisticList) => {
                for (int i = 0; this.channels != null && i < this.channels.Count; i++)
                {
                    var channel = this.channels[i];
                    var statistic = GetStatisticResult(channel.Tag, chStatisticList);
                    channel.UpdateStatistic(statistic);
                }
            });
        }

        private SChannelStatisticResult GetStatisticResult(TagInfo tag, List<StatisticResult> results)
        {
            var chStatistic = new SChannelStatisticResult();
            // Lists are scanned in order until one yields a Valid entry; if none does, the last
            // lookup's value is returned, or the initial empty result when there are no lists.
            for (int i = 0; i < results.Count && !chStatistic.Valid; i++)
                chStatistic = results[i].StatisticList.Where(r => r.TagInfo == tag).FirstOrDefault();
            return chStatistic;
        }
    }
}
