/*
 * Shows a statistics result in a grid bound to a StatisticDataModel and can render the same
 * figures as tab-separated text. Setup builds a new model from the result and display modes, shows
 * or hides the 95 percent column, and makes the model the DataContext. UpdateDisplaySetting and
 * Copy both work on that model, so Setup must run before either of them. The isShowPercent95 flag
 * is read again by Copy, so it should be set before Setup if the copied text is to match the
 * visible columns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Interaction logic for StatisticPanel.xaml
    /// </summary>
    public partial class StatisticPanel : UserControl
    {
        private StatisticDataModel dataModel;
        
        /// <summary>
        /// Read by Setup, which sets the column's visibility, and by Copy, which adds the extra
        /// column. Changing it after Setup changes the copied text but not the grid.
        /// </summary>
        public bool isShowPercent95 = false;

        public StatisticPanel()
        {
            InitializeComponent();
        }

        public void Setup(MelviRix.Data.Core.StatisticResult result, Data.Core.LabelMode labelMode, int timeMode,
            bool dimensionAutoConvert)
        {
            // Each call replaces the previous model, and the grid rebinds to the new one through
            // DataContext.
            dataModel = new StatisticDataModel(result, labelMode, timeMode, dimensionAutoConvert);
            if (isShowPercent95)
            {
                this.colPercent95.Visibility = Visibility.Visible;
            }
            else
            { 
                 // Hidden keeps the column's layout space, whereas Collapsed would remove it.
                 this.colPercent95.Visibility = Visibility.Hidden;
            }
            
            this.DataContext = dataModel;
        }
        public StatisticDataModel DataModel
        {
            get { return dataModel; }
        }

        public void UpdateDisplaySetting(MelviRix.Data.Core.LabelMode labelMode, int timeMode)
        {
            // Depends on Setup having created dataModel; before that, this call would dereference
            // null.
            dataModel.UpdateDisplaySetting(labelMode, timeMode);
        }

        public string Copy()
        {
            // Builds the rows in this order: the group line, a header row (cursor A, cursor B,
            // B-A), the data number row, the data time row, the channel header row, and then one
            // row per channel, with tabs between cells.
            string copyText = "";
            copyText = string.Format("{0}", dataModel.MonitorGroupStr);
            copyText += Environment.NewLine;
            copyText += string.Format("\t{0}\t{1}\tB-A", Resource.IDS_CursorA, Resource.IDS_CursorB);
            copyText += Environment.NewLine;
            copyText += string.Format("{0}\t{1}\t{2}\t{3}", Resource.IDS_DataNo, dataModel.CursorA, dataModel.CursorB, dataModel.CursorDiff);
            copyText += Environment.NewLine;
            // Date and time are joined with a space, so each of the cursor cells holds a single
            // "date time" value.
            copyText += string.Format("{0}\t{1}\t{2}\t{3}", Resource.IDS_DataTime, dataModel.StartDateStr + " " + dataModel.StartTimeStr,
                dataModel.EndDateStr + " " + dataModel.EndTimeStr, dataModel.DataTimeDiffStr);
            copyText += Environment.NewLine;
            copyText += Resource.IDS_Channel + "\t" + Resource.IDS_Min + "\t" + Resource.IDS_Max + "\t" + Resource.IDS_Averate +
                "\t" + Resource.IDS_PeakToPeak + "\t" + Resource.IDS_RMS;
            if (isShowPercent95)
            {
                copyText += "\t" +Resource.IDS_Percent95;
            }
            copyText += Environment.NewLine;
            // Channel rows appear in the order StatisticChannelItemsView yields them.
            foreach (StatisticChannelItem item in dataModel.StatisticChannelItemsView)
            {
                copyText += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
                    item.ChannelNoStr, item.Min, item.Max, item.Average, item.PeakToPeak, item.RMS);
                if (isShowPercent95)
                {
                    copyText += "\t" +item.Percent95;
                }
                copyText += Environment.NewLine;
            }
            return copyText;
        }

        /// <summary>
        /// Picks a unit by size and truncates toward zero: 0.25 gives "250ms", 90 gives "1min"
        /// (90/60 = 1.5, truncated to 1), and 7200 gives "2h". Negative values fall into the
        /// millisecond branch.
        /// </summary>
        private string GetIntervalStr(double interval)
        {
            string intervalStr = "";
            if (interval < 1)
            {
                intervalStr = ((int)(interval * 1000)).ToString() + "ms";
            }
            else if (interval < 60)
            {
                intervalStr = ((int)(interval)).ToString() + "s";
            }
            else if (interval < 3600)
            {
                intervalStr = ((int)(interval / 60)).ToString() + "min";
            }
            else
            {
                intervalStr = ((int)(interval / 3600)).ToString() + "h";
            }
            return intervalStr;
        }
    }
}
