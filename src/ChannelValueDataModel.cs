namespace MelviRix.WPF.Controls.Monitor
{
    using MelviRix.Data.Core;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// Model of the value and max/min views: one ChannelValue per wave of the group whose channel
    /// the provider has, hidden waves included so they can be shown again. The rows show the
    /// newest sample and the channel's max and min as the provider keeps them.
    /// </summary>
    public class ChannelValueDataModel : INotifyPropertyChanged
    {
        private IDataProvider dataProvider;
        private DisplaySetting displaySetting;

        /// <summary>
        /// One collection for the model's life; Setup refills it.
        /// </summary>
        public ObservableCollection<ChannelValue> ChannelValues { get; private set; } = new ObservableCollection<ChannelValue>();
        public int GroupNo { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo)
        {
            this.dataProvider = dataProvider;
            this.displaySetting = displaySetting;
            this.GroupNo = groupNo;
            this.Reset();
            GroupSetting group = displaySetting.groups[groupNo];
            if (group.use)
            {
                for (int waveNo = 0; waveNo < group.waves.Length; waveNo++)
                {
                    int chNo = group.waves[waveNo].logicalChNo;
                    TagInfo tag = chNo >= 0 ? ChannelCursorDataModel.GetProviderTag(dataProvider, chNo) : null;
                    if (tag != null && dataProvider.GetChannel(tag.index) != null)
                    {
                        var channelValue = new ChannelValue(tag, displaySetting, groupNo, waveNo, dataProvider.Interval);
                        channelValue.PropertyChanged += channelValue_PropertyChanged;
                        this.ChannelValues.Add(channelValue);
                    }
                }
            }
            this.UpdateData(true);
        }

        public void Reset()
        {
            this.ChannelValues.Clear();
        }

        /// <summary>
        /// The model has no timer of its own: the rows follow UpdateData, so there is nothing to
        /// start or stop.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Reads the newest sample of each row's channel and its max and min; before the first
        /// sample the rows stay empty.
        /// </summary>
        public void UpdateData(bool flush)
        {
            if (this.dataProvider == null || this.dataProvider.NextNo <= this.dataProvider.OriginNo)
                return;
            long dataNo = this.dataProvider.NextNo - 1;
            DateTime time;
            this.dataProvider.GetTime(dataNo, out time);
            foreach (ChannelValue channelValue in this.ChannelValues)
            {
                double value;
                ushort status;
                long maxNo, minNo;
                this.dataProvider.GetData(channelValue.TagIndex, dataNo, out value, out status);
                channelValue.UpdateData(dataNo, time, value, status);
                IChannel channel = this.dataProvider.GetChannel(channelValue.TagIndex);
                channelValue.SetMaxMin(channel.GetMax(out maxNo), channel.GetMin(out minNo));
            }
        }

        /// <summary>
        /// Another group or setting gets new rows; the same one only refreshes labels and formats.
        /// </summary>
        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush)
        {
            if (groupNo != this.GroupNo || setting != this.displaySetting)
            {
                this.Setup(this.dataProvider, setting, groupNo);
            }
            else
            {
                foreach (ChannelValue channelValue in this.ChannelValues)
                    channelValue.UpdateSetting(setting);
            }
        }

        /// <summary>
        /// The rows show the newest values, not the values at the cursors.
        /// </summary>
        public void UpdateCursor(long cursorA, long cursorB)
        {
        }

        private void channelValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelVisible" && this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
    }
}
