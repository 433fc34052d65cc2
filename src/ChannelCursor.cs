/*
 * Holds two cursor readings, A and B, on one channel, together with an optional statistic over
 * that channel. It exposes B minus A for data number, time and value. The value difference is
 * formatted with A's decimal places and unit, and only when both readings are valid. UpdateData
 * and UpdateSetting change both cursors at once and notify the bound views.
 * ChannelCursorStatisticValid records which cursor values and statistics are turned on.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    internal class ChannelCursor : System.ComponentModel.INotifyPropertyChanged
    {
        public ChannelValue CursorA { private set; get; }
        public ChannelValue CursorB { private set; get; }
        public StatisticChannelItem Statistic { private set; get; }
        public TagInfo Tag { private set; get; }
        public DisplaySetting DispSetting { private set; get; }

        /// <summary>
        /// Every difference here is B minus A, so it is negative when cursor B lies before cursor
        /// A.
        /// </summary>
        public long DataNoDiff { get { return CursorB.DataNo - CursorA.DataNo; } }
        public TimeSpan DataTimeDiff { get { return CursorB.DataTime - CursorA.DataTime; } }
        public double DiffValue { get { return CursorB.Value - CursorA.Value; } }
        public string DiffValueString
        {
            get
            {
                string strDiff = "";
                // Empty unless both cursors have a data number of 0 or more and bits 8 to 11 of
                // both status words are zero.
                if (CursorA.DataNo >= 0 && CursorB.DataNo >= 0 && ((CursorA.Status & 0x0F00) >> 8) == 0 &&
                    ((CursorB.Status & 0x0F00) >> 8) == 0)
                {
                    if (!CursorA.DimensionAutoConvert)
                    {
                        // Fixed-point text with A's decimal places: with DeciPos 2, a difference
                        // of 1.5 becomes "1.50".
                        string strFormat = string.Format("F{0}", CursorA.DeciPos);
                        strDiff = DiffValue.ToString(strFormat);
                    }
                    else
                    {
                        // Automatic unit conversion is passed DataStatus.Normal, because the
                        // status check above has already been passed.
                        strDiff = DataHelper.ConvertValueToString(DiffValue, DataStatus.Normal, CursorA.DeciPos, CursorA.Unit);
                    }
                }
                return strDiff;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ChannelCursor(TagInfo tagInfo, DisplaySetting setting, int groupNo, int waveNo)
        {
            CursorA = new ChannelValue(tagInfo, setting, groupNo, waveNo);
            CursorB = new ChannelValue(tagInfo, setting, groupNo, waveNo);
            Tag = tagInfo;
            DispSetting = setting;
        }

        public void UpdateData(long cursorA, double valueA, ushort statusA, DateTime timeA, long cursorB, double valueB, ushort statusB, DateTime timeB)
        {
            CursorA.UpdateData(cursorA, timeA, valueA, statusA);
            CursorB.UpdateData(cursorB, timeB, valueB, statusB);
            OnPropertyChanged("DiffValueString");

            // A negative cursor index on either side clears an existing statistic and notifies it;
            // when no statistic has been made yet, nothing happens here.
            if (cursorA < 0 || cursorB < 0)
            {
                if (Statistic != null)
                {
                    Statistic.Reset();
                    OnPropertyChanged("Statistic");
                }
            }
        }

        public void UpdateStatistic(SChannelStatisticResult result)
        {
            // The statistic is rebuilt from the display setting current at this call.
            // UpdateSetting changes the cursors and that setting, not an existing statistic.
            Statistic = new StatisticChannelItem(result, DispSetting.labelMode, DispSetting.dimensionAutoConvert);
            OnPropertyChanged("Statistic");
        }

        public void UpdateSetting(DisplaySetting setting)
        {
            CursorA.UpdateSetting(setting);
            CursorB.UpdateSetting(setting);
            DispSetting = setting;
            OnPropertyChanged("DiffValueString");
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }

    public class ChannelCursorStatisticValid
    {
        public bool Visible { get; set; } = false;
        public bool A { get; set; } = true;
        public bool B { get; set; } = true;
        public bool BA { get; set; } = true;
        public bool Min { get; set; } = false;
        public bool Max { get; set; } = false;
        public bool Avg { get; set; } = false;
        public bool PP { get; set; } = false;
        public bool RMS { get; set; } = false;
        public bool Percent95 { get; set; } = false;

        public bool IsValid()
        {
            // Only the statistic flags count here: Visible, A, B and BA do not, so the default
            // values give false.
            return Min || Max || Avg || PP || RMS || Percent95;
        }

        public ChannelCursorStatisticValid Clone()
        {
            return new ChannelCursorStatisticValid()
            {
                Visible = this.Visible,
                A = A,
                B = B,
                BA = BA,
                Min = Min,
                Max = Max,
                Avg = Avg,
                PP = PP,
                RMS = RMS,
                Percent95 = Percent95,
            };
        }
    }
}
