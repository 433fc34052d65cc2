using System;
using System.ComponentModel;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// The cursor header of the cursor panel: data numbers and times of cursors A and B and their
    /// differences. timeMode 0 shows absolute times; any other mode shows the time elapsed to each
    /// data number (data number times interval).
    /// </summary>
    public class DoubleCursorInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// One cursor of the header. A negative DataNo means no cursor, and its strings are empty.
        /// </summary>
        public class CursorInfo : INotifyPropertyChanged
        {
            private readonly DoubleCursorInfo owner;

            public long DataNo { get; private set; } = -1;
            public DateTime DataTime { get; private set; } = DateTime.MinValue;

            public string CursorDateStr
            {
                get { return (DataNo >= 0 && owner.timeMode == 0) ? DataUtility.GetDateStr(DataTime) : ""; }
            }

            public string CursorTimeStr
            {
                get
                {
                    if (DataNo < 0)
                        return "";
                    return owner.timeMode == 0 ? DataUtility.GetTimeStr(DataTime) : DataUtility.GetDateTimeStr(DataTime, DataNo, owner.interval, 1);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            internal CursorInfo(DoubleCursorInfo owner)
            {
                this.owner = owner;
            }

            internal void Update(long dataNo, DateTime dataTime)
            {
                DataNo = dataNo;
                DataTime = dataTime;
                Notify();
            }

            internal void Notify()
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DataNo"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CursorDateStr"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CursorTimeStr"));
                }
            }
        }

        private int timeMode;
        private double interval = 1;

        public CursorInfo CursorA { get; private set; }
        public CursorInfo CursorB { get; private set; }

        public long DataNoDiff { get { return CursorB.DataNo - CursorA.DataNo; } }

        /// <summary>
        /// B minus A: the difference of the absolute times in timeMode 0, otherwise the data
        /// number difference times the interval. Empty while either cursor is missing.
        /// </summary>
        public string DataTimeDiffStr
        {
            get
            {
                if (CursorA.DataNo < 0 || CursorB.DataNo < 0)
                    return "";
                TimeSpan diff = timeMode == 0 ? CursorB.DataTime - CursorA.DataTime
                    : TimeSpan.FromTicks((long)Math.Round(DataNoDiff * interval * TimeSpan.TicksPerSecond));
                return DataUtility.GetTimeDiffStr(diff);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DoubleCursorInfo(int timeMode)
        {
            this.timeMode = timeMode;
            CursorA = new CursorInfo(this);
            CursorB = new CursorInfo(this);
        }

        public void SetInterval(double interval)
        {
            this.interval = interval;
            NotifyAll();
        }

        public void UpdateTimeMode(int timeMode)
        {
            this.timeMode = timeMode;
            NotifyAll();
        }

        /// <summary>
        /// Only the data numbers and times are kept; the values and statuses are those of the
        /// first row and are not shown in the header.
        /// </summary>
        public void UpdateData(long cursorA, double valueA, ushort statusA, DateTime timeA, long cursorB, double valueB, ushort statusB, DateTime timeB)
        {
            CursorA.Update(cursorA, timeA);
            CursorB.Update(cursorB, timeB);
            OnPropertyChanged("DataNoDiff");
            OnPropertyChanged("DataTimeDiffStr");
        }

        private void NotifyAll()
        {
            CursorA.Notify();
            CursorB.Notify();
            OnPropertyChanged("DataTimeDiffStr");
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
