/*
 * Formats one channel's statistics for data binding in a monitor view. It wraps one channel
 * statistic result and turns its max, min, average, peak-to-peak, RMS and 95-percent values into
 * display strings. Each getter reads the wrapped result at call time, so nothing is cached. A
 * label mode chosen at construction, and changeable later through UpdateDisplaySetting, decides
 * the channel title. The dimension-conversion flag picks between DataHelper's converting formatter
 * and a plain fixed-point format.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    using System.ComponentModel;
    using System.Linq;
    using MelviRix.Data.Core;
    
    
    public class StatisticChannelItem : System.ComponentModel.INotifyPropertyChanged
    {
        public string ChannelNoStr
        {
            get
            {
                // The unit suffix is left off when the unit is empty, or when it is "s" and
                // DataHelper.ValueFormater is set; otherwise unit "V" gives "Title(V)".
                return TagInfoUtility.GetTagDisplayTitle(statisticResult.TagInfo, labelMode) + (!string.IsNullOrEmpty(statisticResult.TagInfo.channelInfo.unit) ? (DataHelper.ValueFormater != null && statisticResult.TagInfo.channelInfo.unit == "s" ? "" : "(" + statisticResult.TagInfo.channelInfo.unit + ")") : "");
            }
        }

        public string ValueFormatString
        {
            get
            {
                // Builds a .NET fixed-point format specifier from the tag's decimal places, e.g.
                // decimalPoint 3 gives "F3", so 1.23456 shows as "1.235".
                return "F" + statisticResult.TagInfo.decimalPoint;
            }
        }

        public string Max
        {
            get
            {
                // "-" is shown whenever the result is not valid; the same pattern repeats in each
                // statistic getter below.
                string str = "-";
                if (statisticResult.Valid)
                {
                    // With conversion on, the value, decimal places and unit go to
                    // DataHelper.ConvertValueToString; with it off, only ValueFormatString is
                    // applied and no unit handling happens.
                    if (DimensionAutoConvert)
                        str = DataHelper.ConvertValueToString(statisticResult.Max, DataStatus.Normal, statisticResult.TagInfo.decimalPoint, statisticResult.TagInfo.channelInfo.unit, 1);
                    else
                        str = statisticResult.Max.ToString(ValueFormatString);
                }
                return str;
            }
        }

        public string Min
        {
            get
            {
                string str = "-";
                if (statisticResult.Valid)
                {
                    if (DimensionAutoConvert)
                        str = DataHelper.ConvertValueToString(statisticResult.Min, DataStatus.Normal, statisticResult.TagInfo.decimalPoint, statisticResult.TagInfo.channelInfo.unit, 1);
                    else
                        str = statisticResult.Min.ToString(ValueFormatString);
                }
                return str;
            }
        }

        public string Average
        {
            get
            {
                string str = "-";
                if (statisticResult.Valid)
                {
                    if (DimensionAutoConvert)
                        str = DataHelper.ConvertValueToString(statisticResult.Average, DataStatus.Normal, statisticResult.TagInfo.decimalPoint, statisticResult.TagInfo.channelInfo.unit, 1);
                    else
                        str = statisticResult.Average.ToString(ValueFormatString);
                }
                return str;
            }
        }

        public string PeakToPeak
        {
            get
            {
                // Computed before the validity check, but only shown when valid, e.g. Max 5 and
                // Min -2 give 7.
                double value = statisticResult.Max - statisticResult.Min;
                string str = "-";
                if (statisticResult.Valid)
                {
                    if (DimensionAutoConvert)
                        str = DataHelper.ConvertValueToString(value, DataStatus.Normal, statisticResult.TagInfo.decimalPoint, statisticResult.TagInfo.channelInfo.unit, 1);
                    else
                        str = value.ToString(ValueFormatString);
                }
                return str;
            }
        }

        public string RMS
        {
            get
            {
                string str = "-";
                if (statisticResult.Valid)
                {
                    if (DimensionAutoConvert)
                        str = DataHelper.ConvertValueToString(statisticResult.RMS, DataStatus.Normal, statisticResult.TagInfo.decimalPoint, statisticResult.TagInfo.channelInfo.unit, 1);
                    else
                        str = statisticResult.RMS.ToString(ValueFormatString);
                }
                return str;
            }
        }

        public string Percent95
        {
            get
            {
                string str = "-";
                if (statisticResult.Valid)
                {
                    if (DimensionAutoConvert)
                        str = DataHelper.ConvertValueToString(statisticResult.Percent95, DataStatus.Normal, statisticResult.TagInfo.decimalPoint, statisticResult.TagInfo.channelInfo.unit, 1);
                    else
                        str = statisticResult.Percent95.ToString(ValueFormatString);
                }
                return str;
            }
        }

        /// <summary>
        /// Keeps a reference to the result rather than a snapshot, so later changes to it show up
        /// on the next getter call.
        /// </summary>
        public StatisticChannelItem(SChannelStatisticResult result, LabelMode labelMode, bool dimensionAutoConvert)
        {
            statisticResult = result;
            this.labelMode = labelMode;
            DimensionAutoConvert = dimensionAutoConvert;
        }

        /// <summary>
        /// Only the title depends on the label mode, so only ChannelNoStr is announced; the
        /// statistic strings are not re-notified.
        /// </summary>
        public void UpdateDisplaySetting(LabelMode labelMode)
        {
            this.labelMode = labelMode;
            OnPropertyChanged("ChannelNoStr");
        }

        /// <summary>
        /// Clears the wrapped result in place; no PropertyChanged is raised here.
        /// </summary>
        public void Reset()
        {
            statisticResult.Reset();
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

        private SChannelStatisticResult statisticResult;
        private LabelMode labelMode;
        /// <summary>
        /// A public field read on every getter call; changing it raises no notification.
        /// </summary>
        public bool DimensionAutoConvert;
    }
}
