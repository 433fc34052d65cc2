/*
 * Shows a list of alarms in a data grid and keeps the grid's selection in step with a time range
 * that is set elsewhere. AlarmListViewPanel.Setup builds an AlarmListViewDataModel and makes it
 * the DataContext. That model wraps an AlarmListItemsProvider in a VirtualizingCollection, and the
 * provider creates an AlarmItem row for each requested index. A time range passed in is turned
 * into row indices by GetSelectionRange. A selection made by the user goes back out through
 * SelectionRangeChanged as the first item's on-time and the last item's off-time. Setup must run
 * before Update or UpdateSelection, because the model is null until then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class AlarmListViewPanel : UserControl
    {
        /// <summary>
        /// Raised from dgAlarm_SelectionChanged with the on-time of the first selected item and the
        /// off-time of the last one.
        /// </summary>
        public SelectionRangeChangedEvent SelectionRangeChanged = null;
        AlarmListViewDataModel dataModel = null;

        /// <summary>
        /// Optional host window; CloseDialog and BringToFront do nothing while it is null.
        /// </summary>
        public Window Dialog = null;

        public bool RefreshVisible
        {
            set
            {
                // Collapsed rather than Hidden, so the refresh button gives up its layout space
                // when turned off.
                var visibility = value ? Visibility.Visible : Visibility.Collapsed;
                btnRefresh.Visibility = visibility;
            }
        }

        public AlarmListViewPanel()
        {
            
            InitializeComponent();
        }

        public void Setup(List<AlarmInfo> alarms, LabelMode labelMode, int timeMode)
        {
            // Each Setup call replaces the whole model, so earlier bindings see a new DataContext
            // rather than a changed one.
            dataModel = new AlarmListViewDataModel();
            dataModel.Setup(alarms, labelMode, timeMode);
            this.DataContext = dataModel;
        }

        public void Update()
        {
            dataModel.Update();
        }

        public void UpdateSelection(object sender, DateTime start, DateTime end)
        {
            // The handler is detached while rows are selected in code, so the selection this
            // method makes is not reported back out through SelectionRangeChanged; it is attached
            // again at the end.
            dgAlarm.SelectionChanged -= dgAlarm_SelectionChanged;

            int startIndex, endIndex;
            dataModel.GetSelectionRange(start, end, out startIndex, out endIndex);

            dgAlarm.UnselectAll();
            // Both indices must fall inside the collection; a -1 from GetSelectionRange clears the
            // selection and does nothing more.
            if (startIndex >= 0 && endIndex >= 0 && startIndex < dataModel.AlarmListView.Count && endIndex < dataModel.AlarmListView.Count)
            {
                // A reversed range (startIndex 2, endIndex 0) is put back in order here, so the
                // loop runs from 0 to 2.
                int small = Math.Min(startIndex, endIndex);
                int big = Math.Max(startIndex, endIndex);

                if (endIndex >= 0 && endIndex < dgAlarm.Items.Count)
                {
                    var item = dgAlarm.Items[endIndex];
                    // Scrolling first lets the grid create row containers near endIndex, because
                    // ContainerFromIndex returns null for rows that have not been generated.
                    dgAlarm.ScrollIntoView(dgAlarm.Items[endIndex]);
                }

                for (int i = small; (i <= big) && (i >= 0 && i < dgAlarm.Items.Count); i++)
                {
                    var row = dgAlarm.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                    // Rows with no container yet are skipped, so in a long range only the rows
                    // that have been generated end up selected.
                    if (row != null)
                    {
                        row.IsSelected = true;
                    }
                }
            }

            dgAlarm.SelectionChanged += dgAlarm_SelectionChanged;
        }

        public void CloseDialog()
        {
            if(Dialog != null)
            {
                Dialog.Close();
            }
        }
        public void BringToFront()
        {
            if (Dialog != null)
            {
                Dialog.Topmost = true;
                // Setting Topmost and then clearing it raises the window above the others without
                // leaving it pinned on top.
                Dialog.Topmost = false;
            }
        }

        private void dgAlarm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(dgAlarm.SelectedItems.Count > 0)
            {
                // The range is taken from the first and last entries of SelectedItems, not from
                // the lowest and highest row.
                var firstItem = dgAlarm.SelectedItems[0] as AlarmItem;
                var lastItem = dgAlarm.SelectedItems[dgAlarm.SelectedItems.Count - 1] as AlarmItem;
                if (SelectionRangeChanged != null)
                {
                    SelectionRangeChanged(this, firstItem.AlarmOnTime, lastItem.AlarmOffTime);
                }
            }
        }

        public EventHandler UpdateAlarmListEvent = null;
        /// <summary>
        /// Handler for the refresh button; it passes the click on to UpdateAlarmListEvent and does
        /// not reload anything itself.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (UpdateAlarmListEvent != null)
            {
                UpdateAlarmListEvent(sender, e);
            }
        }
    }

    public class AlarmListViewDataModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Replaced with a new instance on each Setup and Update, which is why both of them raise
        /// PropertyChanged for it.
        /// </summary>
        public VirtualizingCollection<AlarmItem> AlarmListView { set; get; }

        List<AlarmInfo> alarms;
        AlarmListItemsProvider itemsProvider;

        public AlarmListViewDataModel()
        {
        }

        public void Setup(List<AlarmInfo> alarms, LabelMode labelMode, int timeMode)
        {
            this.alarms = alarms;
            itemsProvider = new AlarmListItemsProvider();
            // The provider keeps the same list instance as this model, so alarms added to that
            // list later become visible once Update has run.
            itemsProvider.Setup(alarms, labelMode, timeMode);
            AlarmListView = new VirtualizingCollection<AlarmItem>(itemsProvider);
            AlarmListView.GetItemIndex = GetIndex;
            OnPropertyChanged("AlarmListView");
        }

        public void Update()
        {
            itemsProvider.Update();
            // A new collection is built after the provider recounts, and the notification below
            // makes the bound grid take up the new instance.
            AlarmListView = new VirtualizingCollection<AlarmItem>(itemsProvider);
            AlarmListView.GetItemIndex = GetIndex;
            OnPropertyChanged("AlarmListView");
        }

        private int GetIndex(AlarmItem item)
        {
            int index = -1;
            // Select together with ToList walks every item in the collection; if more than one
            // item is the same reference, the last match wins, and -1 is returned when there is
            // none.
            AlarmListView.Select((candidate, i) =>
            {
                if (ReferenceEquals(candidate, item))
                {
                    index = i;
                    return true;
                }

                return false;
            }).ToList();

            return index;
        }

        /// <summary>
        /// Assumes alarms are in ascending AlarmOnTime order. firstIndex is the first alarm on
        /// at or after start. lastIndex is the last alarm on at or before end. For on-times 1, 3
        /// and 5, start 2 and end 4 give 1 and 1, and start 4 and end 6 give 2 and 2. When no alarm
        /// is at or after start, firstIndex stays -1. Both outputs are -1 unless the two indices
        /// are in the same order as start and end.
        /// </summary>
        public void GetSelectionRange(DateTime start, DateTime end, out int startIndex, out int endIndex)
        {
            startIndex = -1;
            endIndex = -1;

            int firstIndex = -1;
            // Starts at the last index, so when no on-time is after end, every alarm counts as at
            // or before end.
            int lastIndex = alarms.Count - 1;
            // TakeWhile stops at the first alarm whose on-time is at or after start, and ToList
            // forces it to run.
            alarms.TakeWhile((alarm, i) =>
            {
                if (alarm.AlarmOnTime >= start)
                {
                    firstIndex = i;
                    return false;
                }

                return true;
            }).ToList();

            // Stops at the first on-time after end and keeps the index just before it; if the very
            // first alarm is after end, this gives -1.
            alarms.TakeWhile((alarm, i) =>
            {
                if (alarm.AlarmOnTime > end)
                {
                    lastIndex = i - 1;
                    return false;
                }

                return true;
            }).ToList();

            // Reversed ranges are accepted: with on-times 1, 3 and 5, start 4 and end 2 give
            // firstIndex 2 and lastIndex 0, and since start > end and 2 > 0 the outputs are 2 and
            // 0. With an empty list, both indices are -1, so -1 is returned.
            if ((start <= end && firstIndex <= lastIndex) || (start > end && firstIndex > lastIndex))
            {
                startIndex = firstIndex;
                endIndex = lastIndex;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Builds AlarmItem rows on demand for the virtualizing collection from a shared alarm list.
    /// </summary>
    public class AlarmListItemsProvider : IItemsProvider<AlarmItem>
    {

        List<AlarmInfo> alarms = null;
        /// <summary>
        /// A count taken from the list at Setup or Update time, so later additions to the list stay
        /// unseen by GetCount until Update runs.
        /// </summary>
        int itemsCount = 0;
        LabelMode labelMode;
        int timeMode;

        public AlarmListItemsProvider()
        {
            alarms = new List<AlarmInfo>();
            itemsCount = 0;
        }

        public void Setup(List<AlarmInfo> alarms, LabelMode labelMode, int timeMode)
        {
            this.alarms = alarms;
            itemsCount = alarms.Count;
            this.labelMode = labelMode;
            this.timeMode = timeMode;
        }

        public void Update()
        {
            itemsCount = alarms.Count;
        }

        public int GetCount()
        {
            return itemsCount;
        }

        public IList<AlarmItem> GetRange(int startIndex, int count)
        {
            var alarmItems = new List<AlarmItem>();
            // A negative start gives an empty result.
            if (startIndex >= 0)
            {
                // Bounded by the live list length as well as by count, so a request that runs past
                // the end returns fewer items.
                for (int i = startIndex; (i < alarms.Count) && (i < startIndex + count); i++)
                {
                    // A new AlarmItem is made on every call, so fetching the same index twice
                    // gives two different objects.
                    alarmItems.Add(new AlarmItem(alarms.ElementAt(i), labelMode, timeMode));
                }
            }
            return alarmItems;
        }
    }

    /// <summary>
    /// A row built from one AlarmInfo; the values are copied when it is made, and the display
    /// strings are worked out again on each read.
    /// </summary>
    public class AlarmItem
    {
        TagInfo tagInfo;
        int timeMode;
        LabelMode labelMode;
        double interval;

        public int ChannelNo { get { return tagInfo.channelInfo.no; } }
        public long AlarmOnDataNo { get; set; }
        public long AlarmOffDataNo { get; set; }

        public string ChannelLabel
        {
            get
            {
                // The display title gets the unit added in parentheses only when the unit is not
                // empty, so a unit of "V" gives "title (V)".
                string str = TagInfoUtility.GetTagDisplayTitle(tagInfo, labelMode);
                var unit = tagInfo.channelInfo.unit;
                if (unit != null && unit.Length > 0)
                    str += " (" + unit + ")";
                return str;
            }
        }

        public int AlarmLevel { get; set; }
        public AlarmType AlarmType { get; set; }
        public string AlarmTypeStr { get { return GetAlarmTypeStr(AlarmType); } }
        public DateTime AlarmOnTime { get; set; }
        public string AlarmOnTimeStr { get { return GetAlarmTimeStr(AlarmOnTime, AlarmOnDataNo); } }
        public DateTime AlarmOffTime { get; set; }
        public string AlarmOffTimeStr { get { return GetAlarmTimeStr(AlarmOffTime, AlarmOffDataNo); } }
        public bool AlarmOnGoing { get; set; }


        public AlarmItem(AlarmInfo alarm, LabelMode labelMode, int timeMode)
        {
            AlarmOnDataNo = alarm.AlarmOnDataNo;
            AlarmOffDataNo = alarm.AlarmOffDataNo;
            AlarmLevel = alarm.AlarmLevel;
            AlarmType = alarm.AlarmType;
            AlarmOnTime = alarm.AlarmOnTime;
            AlarmOffTime = alarm.AlarmOffTime;
            AlarmOnGoing = alarm.AlarmOnGoing;
            tagInfo = alarm.TagInfo;
            this.labelMode = labelMode;
            this.timeMode = timeMode;
            this.interval = alarm.Interval;
        }

        string GetAlarmTimeStr(DateTime alarmTime, long dataNo)
        {
            // Uses the alarm's interval and the panel's time mode together with the data number to
            // format the time.
            return DataUtility.GetDateTimeStr(alarmTime, dataNo, interval, timeMode);
        }

        string GetAlarmTypeStr(AlarmType alarmType)
        {
            string str = "";
            switch (alarmType)
            {
                case AlarmType.None:
                    str = Resource.IDS_None;
                    break;
                case AlarmType.High:
                    str = Resource.IDS_AlarmH;
                    break;
                case AlarmType.Low:
                    str = Resource.IDS_AlarmL;
                    break;
                case AlarmType.RateH:
                    str = Resource.IDS_AlarmRateH;
                    break;
                case AlarmType.RateL:
                    str = Resource.IDS_AlarmRateL;
                    break;
                case AlarmType.DelayH:
                    str = Resource.IDS_AlarmDelayH;
                    break;
                case AlarmType.DelayL:
                    str = Resource.IDS_AlarmDelayL;
                    break;
                case AlarmType.DifferenceH:
                    str = Resource.IDS_AlarmDifferenceHigh;
                    break;
                case AlarmType.DifferenceL:
                    str = Resource.IDS_AlarmDifferenceLow;
                    break;
                // Any type not listed here shows the same text as None.
                default:
                    str = Resource.IDS_None;
                    break;
            }

            return str;
        }
    }
}
