/*
 * Holds the latest sample of one wave in a display group and presents it to WPF bindings as
 * formatted strings and brushes. The constructor fixes the tag, group and wave and builds the
 * wave's color brush once. After that, UpdateData stores each new sample, SetMaxMin stores the
 * extremes, and UpdateSetting swaps the display setting. Each of these raises PropertyChanged for
 * the properties it affects. The getters compute their text from the current fields on every read,
 * so a bound view refreshes only for the names that were notified.
 */
using System;
using System.ComponentModel;
using MelviRix.Data.Core;
using System.Windows.Media;
using System.Windows;

namespace MelviRix.WPF.Controls.Monitor
{
    public class ChannelValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance: a lamp is red when its alarm bit is set and green otherwise.
        /// </summary>
        private static SolidColorBrush alarmOnColorBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        private static SolidColorBrush alarmOffColorBrush = new SolidColorBrush(Color.FromRgb(0, 255, 0));

        private TagInfo tagInfo;

        /// <summary>
        /// Read by most getters on each access, so replacing it through UpdateSetting changes
        /// labels, formatting, time mode and alarm visibility.
        /// </summary>
        private DisplaySetting displaySetting;
        private int groupNo;
        private int waveNo;
        private double interval;

        /// <summary>
        /// A dataNo of -1 means no sample has arrived yet; ValueString stays empty until UpdateData
        /// stores a dataNo of 0 or more.
        /// </summary>
        private long dataNo;
        private DateTime dataTime;
        private double value;
        private ushort status;
        private SolidColorBrush channelColorBrush;

        /// <summary>
        /// NaN means no extreme has been set, and the matching string property returns empty.
        /// </summary>
        private double maxValue = double.NaN;
        private double minValue = double.NaN;

        public event PropertyChangedEventHandler PropertyChanged;

        public ChannelValue(TagInfo tagInfo,
            DisplaySetting setting, int groupNo, int waveNo, double interval = 1) {

            this.tagInfo = tagInfo;

            this.displaySetting = setting;
            this.groupNo = groupNo;
            this.waveNo = waveNo;

            dataNo = -1;
            dataTime = DateTime.MinValue;
            value = 0;
            status = 0;
            this.interval = interval;

            // groupNo and waveNo must select an existing wave in the setting. The brush is built
            // only here, so a later color change in a new setting does not reach
            // ChannelColorBrush.
            var argb = setting.groups[groupNo].waves[waveNo].color;
            channelColorBrush = new SolidColorBrush(Color.FromArgb((byte)argb.A, (byte)argb.R, (byte)argb.G, (byte)argb.B));
        }

        public int TagIndex { get { return tagInfo.index; } }

        public string ChannelLabel {
            get {
                // The unit is appended in parentheses, e.g. title "CH1" with unit "V" gives "CH1
                // (V)". When DataHelper.ValueFormater is set and the unit is "s", the title stays
                // "CH1".
                string label = TagInfoUtility.GetTagDisplayTitle(tagInfo, displaySetting.labelMode);
                string unit = tagInfo.channelInfo.unit;
                if (unit != null && unit.Length > 0) {
                    if (DataHelper.ValueFormater == null || unit != "s") {
                        label = $"{label} ({unit})";
                    }
                }
                return label;
            }
        }

        public string ChannelLableWithoutUnit {
            get {
                return TagInfoUtility.GetTagDisplayTitle(tagInfo, displaySetting.labelMode);
            }
        }

        public SolidColorBrush ChannelColorBrush { get { return channelColorBrush; } }

        public int GroupNo { get { return groupNo; } }
        public string GroupName { get { return displaySetting.groups[groupNo].groupName; } }

        public bool ChannelVisible {
            get {
                // The getter and setter work on the DisplaySetting object itself, so a change here
                // is seen by everything else holding that setting.
                return displaySetting.groups[groupNo].waves[waveNo].use;
            }
            set {
                displaySetting.groups[groupNo].waves[waveNo].use = value;
                OnPropertyChanged("ChannelVisible");
            }
        }

        public long DataNo { get { return dataNo; } }
        public DateTime DataTime { get { return dataTime; } }

        public string DateTimeStr {
            get {
                string dateTimeStr = "";

                // A timeMode of 0 shows the absolute sample timestamp; any other value shows
                // elapsed time computed from the sample number.
                if (displaySetting.timeMode == 0) {
                    dateTimeStr = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", dataTime);
                } else {
                    // Interval times dataNo, rounded to whole ticks, e.g. interval 0.0015 and
                    // dataNo 1000 give 1500 ms. With dataNo -1 the result is negative.
                    TimeSpan ts = TimeSpan.FromTicks((long)Math.Round(interval * TimeSpan.TicksPerSecond * dataNo));
                    // Milliseconds follow the hours, minutes and seconds after a space, e.g. 1500
                    // ms gives "00:00:01 500".
                    dateTimeStr = ts.ToString(@"hh\:mm\:ss") + " " + ts.Milliseconds.ToString("000");
                }
                return dateTimeStr;
            }
        }

        /// <summary>
        /// Zero-padded to eight digits, e.g. 42 gives "00000042".
        /// </summary>
        public string DataNoStr { get { return DataNo.ToString("D8"); } }

        public double Value { get { return value; } }

        public double MaxValue { get { return maxValue; } }

        public double MinValue { get { return minValue; } }

        public string ValueString {
            get {
                string valueStr = "";

                if (dataNo >= 0) {
                    // Bits 8 to 11 of status carry the DataStatus code, e.g. status 0x0203 yields
                    // code 2.
                    DataStatus st = (DataStatus)((status & 0x0F00) >> 8);

                    // Without auto conversion, any status other than Normal shows its label in
                    // place of the number. With auto conversion, DataHelper receives both the
                    // status and the unit.
                    if (!displaySetting.dimensionAutoConvert) {
                        if (st != DataStatus.Normal) {
                            valueStr = DataStatusHelper.GetStatusLabel(st);
                        }
                        else {
                            // decimalPoint 2 gives format "F2", so 3.14159 shows as "3.14".
                            string format = $"F{tagInfo.decimalPoint}";
                            valueStr = value.ToString(format);
                        }
                    }
                    else {
                        valueStr = DataHelper.ConvertValueToString(value, st, (int)tagInfo.decimalPoint, tagInfo.channelInfo.unit);
                    }
               }

               return valueStr;
            }
        }

        public string MaxValueString {
            get {
                string maxValueString = "";

                // double.MaxValue marks an over-range maximum and shows the OverMax label; NaN
                // shows nothing.
                if (!double.IsNaN(maxValue) && maxValue != double.MaxValue) {
                    if (!displaySetting.dimensionAutoConvert) {
                        string format = $"F{tagInfo.decimalPoint}";
                        maxValueString = maxValue.ToString(format);
                    } else {
                        maxValueString = DataHelper.ConvertValueToString(maxValue, DataStatus.Normal, (int)tagInfo.decimalPoint, tagInfo.channelInfo.unit);
                    }
                } else if (maxValue == double.MaxValue) {
                    maxValueString = DataStatusHelper.GetStatusLabel(DataStatus.OverMax);
                }
                return maxValueString;
            }
        }

        public string MinValueString {
            get {
                string minValueString = "";

                // double.MinValue marks an under-range minimum and shows the UnderMin label; NaN
                // shows nothing.
                if (!double.IsNaN(minValue) && minValue != double.MinValue) {
                    if (!displaySetting.dimensionAutoConvert) {
                        string format = $"F{tagInfo.decimalPoint}";
                        minValueString = minValue.ToString(format);
                    } else {
                        minValueString = DataHelper.ConvertValueToString(minValue, DataStatus.Normal, (int)tagInfo.decimalPoint, tagInfo.channelInfo.unit);
                    }
                } else if (minValue == double.MinValue) {
                    minValueString = DataStatusHelper.GetStatusLabel(DataStatus.UnderMin);
                }
                return minValueString;
            }
        }

        public Visibility AlarmVisibility {
            get {
                if (!displaySetting.showAlarm) {
                    return Visibility.Collapsed;
                } else {
                    return Visibility.Visible;
                }
            }
        }

        public SolidColorBrush Alarm01ColorBrush {
            get {
                // Each lamp tests one DataAlarm bit of status, independent of the status code in
                // bits 8 to 11.
                if ((status & ((ushort)DataAlarm.Warn01)) > 0) {
                    return alarmOnColorBrush;
                } else {
                    return alarmOffColorBrush;
                }
            }
        }

        public SolidColorBrush Alarm02ColorBrush {
            get {
                if ((status & ((ushort)DataAlarm.Warn02)) > 0) {
                    return alarmOnColorBrush;
                } else {
                    return alarmOffColorBrush;
                }
            }
        }

        public SolidColorBrush Alarm03ColorBrush {
            get {
                if ((status & ((ushort)DataAlarm.Warn03)) > 0) {
                    return alarmOnColorBrush;
                } else {
                    return alarmOffColorBrush;
                }
            }
        }

        public SolidColorBrush Alarm04ColorBrush {
            get {
                if ((status & ((ushort)DataAlarm.Warn04)) > 0) {
                    return alarmOnColorBrush;
                } else {
                    return alarmOffColorBrush;
                }
            }
        }

        public UInt16 Status { get { return status; } }

        public int DeciPos { get { return tagInfo.decimalPoint; } }

        public int WaveNo { get { return waveNo; } }

        public bool DimensionAutoConvert { get { return displaySetting.dimensionAutoConvert; } }

        public string Unit { get { return tagInfo.channelInfo.unit; } }

        /// <summary>
        /// Passing NaN clears a display. Only the two string properties are notified.
        /// </summary>
        public void SetMaxMin(double maxvalue, double minvalue) {
            maxValue = maxvalue;
            minValue = minvalue;
            OnPropertyChanged("MinValueString");
            OnPropertyChanged("MaxValueString");
        }

        /// <summary>
        /// ValueString is notified on every call because it depends on dataNo, value and status
        /// together.
        /// </summary>
        public void UpdateData(long dataNo, DateTime dataTime, double value, ushort status) {
            this.dataNo = dataNo;
            this.dataTime = dataTime;
            this.value = value;
            // The comparison has to happen before status is overwritten, or a change could never
            // be detected.
            bool statusChanged = (this.status != status);
            this.status = status;

            OnPropertyChanged("DataNo");
            OnPropertyChanged("DataTime");
            OnPropertyChanged("ValueString");

            // Lamps are renotified on every status change, also while alarms are hidden, so they
            // show the right colors as soon as alarms are switched on.
            if (statusChanged) {
                OnPropertyChanged("Alarm01ColorBrush");
                OnPropertyChanged("Alarm02ColorBrush");
                OnPropertyChanged("Alarm03ColorBrush");
                OnPropertyChanged("Alarm04ColorBrush");
            }
        }

        /// <summary>
        /// Renotifies the properties whose text or visibility is taken from the setting.
        /// </summary>
        public void UpdateSetting(DisplaySetting setting) {
            this.displaySetting = setting;
            OnPropertyChanged("AlarmVisibility");
            OnPropertyChanged("ValueString");
            OnPropertyChanged("ChannelLabel");
            OnPropertyChanged("DateTimeStr");
        }

        /// <summary>
        /// Goes through the ChannelVisible setter, so the setting is updated and the change
        /// notification fires.
        /// </summary>
        public void SetChannelVisible(bool visible) {
            ChannelVisible = visible;
        }

        protected void OnPropertyChanged(string name) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
