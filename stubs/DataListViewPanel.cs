// Stands in for the maker's MelviRix.Monitor library part: DataListViewPanel, the list of one display group's
// samples from a data provider (data number, time and the value of each used wave), with a selectable time range.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using MelviRix.Data.Core;

namespace MelviRix.Monitor
{
    public delegate void DataListSelectionChangedHandler(object sender, DateTime start, DateTime end);

    public class DataListViewPanel : UserControl
    {
        // Raised when the user selects rows: the times of the first and last selected sample.
        public event DataListSelectionChangedHandler SelectionRangeChanged;

        private readonly ListView listView = new ListView();
        private IDataProvider provider;
        private SampleRows rows;
        private bool selecting;

        public int GroupNo { get; private set; }

        public DataListViewPanel()
        {
            VirtualizingPanel.SetIsVirtualizing(listView, true);
            listView.SelectionMode = SelectionMode.Extended;
            listView.SelectionChanged += OnSelectionChanged;
            Content = listView;
        }

        public void Setup(IDataProvider provider, DisplaySetting setting, int dispGroupNo, int monitorGroupNo)
        {
            this.provider = provider;
            GroupNo = dispGroupNo;
            UpdateDisplaySetting(setting);
        }

        // Rebuilds the columns and rows: one column per used wave of the group that has a tag in the provider.
        public void UpdateDisplaySetting(DisplaySetting setting)
        {
            List<int> tagIndexes = new List<int>();
            GridView view = new GridView();
            view.Columns.Add(new GridViewColumn { Header = "No.", DisplayMemberBinding = new Binding("DataNo") });
            view.Columns.Add(new GridViewColumn { Header = "Time", DisplayMemberBinding = new Binding("Time") });
            foreach (WaveSetting wave in setting.groups[GroupNo].waves.Where(w => w != null && w.use))
            {
                int tagIndex = provider.Tags.FindIndex(t => t.channelInfo.no == wave.logicalChNo);
                if (tagIndex >= 0)
                {
                    view.Columns.Add(new GridViewColumn
                    {
                        Header = TagInfoUtility.GetTagDisplayTitle(provider.Tags[tagIndex], setting.labelMode),
                        DisplayMemberBinding = new Binding("Values[" + tagIndexes.Count + "]")
                    });
                    tagIndexes.Add(tagIndex);
                }
            }
            rows = new SampleRows(provider, setting, tagIndexes.ToArray());
            listView.View = view;
            listView.ItemsSource = rows;
        }

        // Selects the samples from start to end (either order); raises no event.
        public void UpdateSelection(DateTime start, DateTime end)
        {
            if (rows == null)
                return;
            long startNo = provider.GetDataNo(start), endNo = provider.GetDataNo(end);
            long from = Math.Max(provider.OriginNo, Math.Min(startNo, endNo));
            long to = Math.Min(provider.OriginNo + rows.Count - 1, Math.Max(startNo, endNo));
            selecting = true;
            listView.SelectedItems.Clear();
            for (long no = from; no <= to; no++)
                listView.SelectedItems.Add(rows[(int)(no - provider.OriginNo)]);
            if (from <= to)
                listView.ScrollIntoView(rows[(int)(from - provider.OriginNo)]);
            selecting = false;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selecting || listView.SelectedItems.Count == 0)
                return;
            IEnumerable<long> selected = listView.SelectedItems.Cast<Row>().Select(r => r.DataNo);
            DateTime start, end;
            provider.GetTime(selected.Min(), out start);
            provider.GetTime(selected.Max(), out end);
            SelectionRangeChanged?.Invoke(this, start, end);
        }

        // One sample: its data number, its time text and the value text of each column's tag.
        private class Row
        {
            public long DataNo { get; set; }
            public string Time { get; set; }
            public string[] Values { get; set; }

            public override bool Equals(object obj) { return obj is Row && ((Row)obj).DataNo == DataNo; }
            public override int GetHashCode() { return DataNo.GetHashCode(); }
        }

        // The provider's samples OriginNo .. NextNo - 1 (as at construction) as rows, read only when the list asks for one.
        private class SampleRows : IList
        {
            private readonly IDataProvider provider;
            private readonly DisplaySetting setting;
            private readonly int[] tagIndexes;
            private readonly int count;

            public SampleRows(IDataProvider provider, DisplaySetting setting, int[] tagIndexes)
            {
                this.provider = provider;
                this.setting = setting;
                this.tagIndexes = tagIndexes;
                count = (int)Math.Max(0, Math.Min(int.MaxValue, provider.NextNo - provider.OriginNo));
            }

            public object this[int index]
            {
                get
                {
                    long dataNo = provider.OriginNo + index;
                    DateTime time;
                    provider.GetTime(dataNo, out time);
                    string[] values = new string[tagIndexes.Length];
                    for (int i = 0; i < tagIndexes.Length; i++)
                    {
                        double value;
                        ushort status;
                        provider.GetData(tagIndexes[i], dataNo, out value, out status);
                        TagInfo tag = provider.Tags[tagIndexes[i]];
                        values[i] = DataHelper.ConvertValueToString(value, (DataStatus)((status >> 8) & 0x0F), tag.decimalPoint, tag.channelInfo.unit);
                    }
                    return new Row { DataNo = dataNo, Time = DataUtility.GetDateTimeStr(time, dataNo, provider.Interval, setting.timeMode), Values = values };
                }
                set { throw new NotSupportedException(); }
            }

            public int Count { get { return count; } }
            public bool IsReadOnly { get { return true; } }
            public bool IsFixedSize { get { return true; } }
            public bool IsSynchronized { get { return false; } }
            public object SyncRoot { get { return this; } }

            public int IndexOf(object value)
            {
                long index = value is Row ? ((Row)value).DataNo - provider.OriginNo : -1;
                return index >= 0 && index < count ? (int)index : -1;
            }

            public bool Contains(object value) { return IndexOf(value) >= 0; }

            public IEnumerator GetEnumerator()
            {
                for (int i = 0; i < count; i++)
                    yield return this[i];
            }

            public void CopyTo(Array array, int index)
            {
                for (int i = 0; i < count; i++)
                    array.SetValue(this[i], index + i);
            }

            public int Add(object value) { throw new NotSupportedException(); }
            public void Clear() { throw new NotSupportedException(); }
            public void Insert(int index, object value) { throw new NotSupportedException(); }
            public void Remove(object value) { throw new NotSupportedException(); }
            public void RemoveAt(int index) { throw new NotSupportedException(); }
        }
    }
}
