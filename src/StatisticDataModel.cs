/*
 * Provides the bindable model for one monitor group's statistics between two cursors. It wraps a
 * StatisticResult and exposes its group label, cursor positions, start and end times, and elapsed
 * span as strings. It also builds one StatisticChannelItem per channel for the view's list. A time
 * mode integer chooses between absolute date/time display and relative display, through two
 * visibility properties. UpdateDisplaySetting stores a new time mode, raises change notices for
 * the visibility properties, and forwards the label mode to every channel item.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using MelviRix.Data.Core;
    using System.Windows;
    
    
    public class StatisticDataModel : System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Filled once in the constructor, in the same order as result.StatisticList; nothing in
        /// this class adds or removes items later.
        /// </summary>
        public ObservableCollection<StatisticChannelItem> StatisticChannelItemsView { get; set; }

        public string MonitorGroupStr
        {
            get
            {
                // Joins the localized group caption, the group number and the interval text from
                // DataUtility.GetIntervalStr.
                return Resource.IDS_MonitorGroup + result.MonitorGroupNo + " : " + DataUtility.GetIntervalStr(result.Interval);
            }
        }

        public int MonitorGroupNo
        {
            get
            {
                return result.MonitorGroupNo;
            }
        }

        public string CursorA
        {
            get
            {
                string str = "";
                // Cursor and time strings are empty, not "-", when the result is not valid.
                if (result.Valid)
                {
                    str = DataUtility.GetDataNoStr(result.CursorA, 0);
                }
                return str;
            }
        }

        public string CursorB
        {
            get
            {
                string str = "";
                if (result.Valid)
                {
                    str = DataUtility.GetDataNoStr(result.CursorB, 0);
                }
                return str;
            }
        }

        public string CursorDiff
        {
            get
            {
                string str = "";
                if (result.Valid)
                {
                    // The span is B minus A, e.g. CursorA 100 and CursorB 250 give 150; a negative
                    // value is passed through as is.
                    str = DataUtility.GetDataNoStr(result.CursorB - result.CursorA, 0);
                }
                return str;
            }
        }

        public DateTime StartDateTime
        {
            get
            {
                return result.StartTime;
            }
        }

        public DateTime EndDateTime
        {
            get
            {
                return result.EndTime;
            }
        }

        public Visibility AbsoluteTimeVisibility
        {
            get
            {
                // Time mode 0 shows the absolute fields and 1 shows the relative ones; any other
                // value collapses both.
                return timeMode == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility RelativeTimeVisibility
        {
            get
            {
                return timeMode == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string StartDateStr
        {
            get
            {
                string str = "";
                if (result.Valid)
                {
                    str = DataUtility.GetDateStr(StartDateTime);
                }
                return str;
            }
        }

        public string StartTimeStr
        {
            get
            {
                string str = "";
                if (result.Valid)
                {
                    str = DataUtility.GetTimeStr(StartDateTime);
                }
                return str;
            }
        }

        public string RelativeStartTimeStr
        {
            get
            {
                // Not gated by Valid: the start offset comes from DateTime.MinValue, cursor A and
                // the sample interval in mode 1.
                return DataUtility.GetDateTimeStr(DateTime.MinValue, result.CursorA, result.Interval, 1);
            }
        }

        public string EndDateStr
        {
            get
            {
                string str = "";
                if (result.Valid)
                {
                    str = DataUtility.GetDateStr(EndDateTime);
                }
                return str;
            }
        }

        public string EndTimeStr
        {
            get
            {
                string str = "";
                if (result.Valid)
                {
                    str = DataUtility.GetTimeStr(EndDateTime);
                }
                return str;
            }
        }

        public string RelativeEndTimeStr
        {
            get
            {
                // Same relative form as the start, built from cursor B.
                return DataUtility.GetDateTimeStr(DateTime.MinValue, result.CursorB, result.Interval, 1);
            }
        }

        public string DataTimeDiffStr
        {
            get
            {
                string str = "";
                if (result.Valid)
                {
                    // Takes the TimeSpan between the result's end and start times and formats it
                    // through DataUtility.GetTimeDiffStr.
                    str = DataUtility.GetTimeDiffStr(result.EndTime - result.StartTime);
                }
                return str;
            }
        }

        /// <summary>
        /// The label mode is not stored here; it is only handed to each channel item.
        /// </summary>
        public StatisticDataModel(StatisticResult result, LabelMode labelMode, int timeMode, bool dimensionAutoConvert)
        {
            this.timeMode = timeMode;
            DimensionAutoConvert = dimensionAutoConvert;
            StatisticChannelItemsView = new ObservableCollection<StatisticChannelItem>();
            this.result = result;
            for (int i = 0; i < result.StatisticList.Count; i++)
            {
                // Each item receives its own copy of the bool, so later changes to this model's
                // DimensionAutoConvert do not reach existing items.
                StatisticChannelItemsView.Add(new StatisticChannelItem(result.StatisticList[i], labelMode, DimensionAutoConvert));
            }

        }

        /// <summary>
        /// Stores the new time mode before raising notices, so the bound visibility getters read
        /// the updated value.
        /// </summary>
        public void UpdateDisplaySetting(LabelMode labelMode, int timeMode)
        {
            this.timeMode = timeMode;
            OnPropertyChanged("AbsoluteTimeVisibility");
            OnPropertyChanged("RelativeTimeVisibility");

            // The label mode is forwarded to each item, and each item re-announces its own title.
            foreach (StatisticChannelItem item in StatisticChannelItemsView)
                item.UpdateDisplaySetting(labelMode);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The null check skips raising when no view has subscribed.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        private int timeMode;
        private StatisticResult result;
        /// <summary>
        /// Read only in the constructor, where it is copied into each channel item.
        /// </summary>
        public bool DimensionAutoConvert;
    }
}
