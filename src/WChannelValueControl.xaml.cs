/*
 * Wraps a channel-value grid around a ChannelValueDataModel that also serves as its DataContext.
 * The control's lifecycle and update methods (Reset, Setup, Start, Stop, UpdateData,
 * UpdateSetting, UpdateCursor) forward straight to the model. Grid interaction is turned into two
 * outgoing notifications: DisplaySettingChanged when channel visibility changes, and
 * SelectChannelChanged when a visible channel is selected.
 */
using MelviRix.Data.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using System.ComponentModel;
 

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// WChannelValueControl.xaml 的互動邏輯
    /// </summary>
    public partial class WChannelValueControl : UserControl, IMonitor
    {
        /// <summary>
        /// Write-only switch. Hidden, not Collapsed, is used for the first column and the switch
        /// button, so they keep their layout space while unusable.
        /// </summary>
        public bool Editable { 
            set {
                editable = value;
                this.dataGrid.Columns[0].Visibility = editable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                this.btnSwitchDisplay.Visibility = editable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            } 
        }
        private bool editable = true;


        /// <summary>
        /// Static, so the last clicked cell is shared by every instance of this control.
        /// </summary>
        private static DataGridCell preClickCell = null;

        private ChannelValueDataModel dataModel;
        public EventHandler DisplaySettingChanged;
        public SelectedChannelChangedEventHandler SelectChannelChanged;
        
        public WChannelValueControl()
        {
            InitializeComponent();

            dataModel = new ChannelValueDataModel();
            dataModel.PropertyChanged += new PropertyChangedEventHandler(dataModel_PropertyChanged);
            this.DataContext = dataModel;
        }

        public void Reset()
        {
            dataModel.Reset();
        }

        public void SetChannelColumnWidth(int width)
        {
            dgcChannel.Width = width;
        }

        public int GetSuitableWidth()
        {
            // Fixed 162 plus the channel column width; a column width of 100 gives 262.
            return (int)(162 + dgcChannel.Width.Value);
        }

        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo)
        {
            dataModel.Setup(dataProvider, displaySetting, groupNo);
            // Setup may give the model a new item list, so the ItemsSource binding is re-read by
            // hand to show it.
            this.dataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        public void Start()
        {
            dataModel.Start();
        }

        public void Stop()
        {
            dataModel.Stop();
        }

        public void UpdateData(bool flush)
        {
            dataModel.UpdateData(flush);
        }

        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true)
        {
            dataModel.UpdateSetting(setting, groupNo, flush);
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            dataModel.UpdateCursor(cursorA, cursorB);
        }

        private void btnSwitchDisplay_Click(object sender, RoutedEventArgs e)
        {
            // The new state is the opposite of the first selected row's state, and every selected
            // row gets it. For example, if the first row is visible, all selected rows become
            // hidden, even rows that were already hidden.
            bool visible = false;
            if (dataGrid.SelectedItems != null)
            {
                if (dataGrid.SelectedItems.Count > 0)
                {
                    visible = !((ChannelValue)(dataGrid.SelectedItems[0])).ChannelVisible;
                }

                // Clearing the field for the loop means any ChannelVisible notification that
                // reaches dataModel_PropertyChanged during the loop finds it null. Subscribers
                // then get one event after the loop instead of one per row.
                EventHandler callback = DisplaySettingChanged;
                DisplaySettingChanged = null;
                for (int i = 0; i < dataGrid.SelectedItems.Count; i++)
                {
                    ((ChannelValue)(dataGrid.SelectedItems[i])).SetChannelVisible(visible);
                }
                DisplaySettingChanged = callback;

                if (dataGrid.SelectedItems.Count > 0 && DisplaySettingChanged != null)
                {
                    DisplaySettingChanged(this, null);
                }
            }
        }

        private void dataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads the field at call time, so it stays quiet while btnSwitchDisplay_Click has it
            // cleared.
            if (e.PropertyName == "ChannelVisible" && DisplaySettingChanged != null)
            {
                DisplaySettingChanged(this, null);
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count > 0)
            {
                ChannelValue value = dataGrid.SelectedItems[0] as ChannelValue;
                // Selecting a hidden channel, or an item that is not a ChannelValue, raises
                // nothing.
                if (value != null && value.ChannelVisible)
                {
                    if (SelectChannelChanged != null)
                    {
                        SelectChannelChanged(this, value.GroupNo, value.WaveNo);
                    }
                }
            } 
        }

        private void dataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = DataGridHelper.GetDataGridCell(e.OriginalSource as DependencyObject);
            // A second press on the same cell deselects everything. Marking the event handled
            // stops the grid from selecting the row again, and resetting the cell makes a third
            // press select it anew.
            if (cell != null && preClickCell == cell)
            {
                dataGrid.SelectedItems.Clear();
                e.Handled = true;
                cell = null;
            }

            preClickCell = cell;
        }
    }
}
