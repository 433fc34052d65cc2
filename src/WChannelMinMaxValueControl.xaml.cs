/*
 * Per-channel value grid bound to a ChannelValueDataModel, implementing IMonitor by forwarding
 * each call to that model. A button flips the visibility of the selected channels and raises
 * DisplaySettingChanged once. ChannelVisible changes reported by the model also raise that event.
 * Selecting a visible channel raises SelectChannelChanged with its group and wave numbers, and
 * clicking the same cell twice in a row clears the selection.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelviRix.Data.Core;
using System.Windows.Threading;


namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Interaction logic for WChannelMinMaxValueControl.xaml
    /// </summary>
    public partial class WChannelMinMaxValueControl : UserControl, IMonitor
    {

        private ChannelValueDataModel dataModel;
        public System.EventHandler DisplaySettingChanged;
        public SelectedChannelChangedEventHandler SelectChannelChanged;
        /// <summary>
        /// Static, so the last clicked cell is shared by every instance of this control class.
        /// </summary>
        private static System.Windows.Controls.DataGridCell preClickCell;
        private bool editable = true;
        /// <summary>
        /// Write-only. False hides the first grid column and the switch button, and Hidden keeps
        /// their layout space.
        /// </summary>
        public bool Editable
        {
            set
            {
                editable = value;
                if (editable == true)
                {
                    this.dataGrid.Columns[0].Visibility = Visibility.Visible;
                    this.btnSwitchDisplay.Visibility = Visibility.Visible;
                }
                else
                {
                    this.dataGrid.Columns[0].Visibility = Visibility.Hidden;
                    this.btnSwitchDisplay.Visibility = Visibility.Hidden;
                }
            }
        }
        public WChannelMinMaxValueControl()
        {
            InitializeComponent();
            // The model is created here so the DataContext exists before Setup is called.
            dataModel = new ChannelValueDataModel();
            dataModel.PropertyChanged += dataModel_PropertyChanged;
            this.DataContext = dataModel;
        }



        #region IMonitor Members

        public void Reset()
        {
            this.dataModel.Reset();

        }

        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo)
        {
            this.dataModel.Setup(dataProvider, displaySetting, groupNo);
            // Makes the grid re-read ItemsSource from the model so it shows the collection
            // prepared by Setup.
            this.dataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        public void Start()
        {
            this.dataModel.Start();
        }

        public void Stop()
        {
            this.dataModel.Stop();
        }

        public void UpdateData(bool flush)
        {
            this.dataModel.UpdateData(flush);

        }

        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true)
        {
            this.dataModel.UpdateSetting(setting, groupNo, flush);

        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            this.dataModel.UpdateCursor(cursorA, cursorB);
        }
        #endregion

        //display setting button event
        private void btnSwitchDisplay_Click(object sender, RoutedEventArgs e)
        {
            // The new state is the inverse of the first selected row's state, applied to every
            // selected row. For example, if the first row is visible and the second hidden, both
            // become hidden.
            bool chkStatus = false;
            if (this.dataGrid.SelectedItems != null)
            {
                if (this.dataGrid.SelectedItems.Count > 0)
                {
                    chkStatus = !((ChannelValue)dataGrid.SelectedItems[0]).ChannelVisible;
                }
                // The handler is detached while the loop runs, so any ChannelVisible notification
                // reaching dataModel_PropertyChanged finds it null and raises nothing. A single
                // event follows the loop instead.
                EventHandler tempDispSettingChanged = this.DisplaySettingChanged;
                DisplaySettingChanged = null;
                for (int i = 0; i < dataGrid.SelectedItems.Count; i++)
                {
                    ((ChannelValue)dataGrid.SelectedItems[i]).SetChannelVisible(chkStatus);
                }
                DisplaySettingChanged = tempDispSettingChanged;

                // With nothing selected, no event is raised.
                if (this.dataGrid.SelectedItems.Count > 0 && this.DisplaySettingChanged != null)
                {
                    this.DisplaySettingChanged(this, null);
                }
            }


        }

        private void dataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matches the property name exactly as a string.
            if (e.PropertyName == "ChannelVisible" && this.DisplaySettingChanged != null)
            {
                this.DisplaySettingChanged(this, null);
            }
        }

        private void dataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.dataGrid.SelectedItems != null && this.dataGrid.SelectedItems.Count > 0)
            {

                ChannelValue selectedChannelValue = this.dataGrid.SelectedItems[0] as ChannelValue;

                // Only the first selected row is considered, and hidden channels raise nothing.
                if (selectedChannelValue != null && selectedChannelValue.ChannelVisible && this.SelectChannelChanged != null)
                {
                    this.SelectChannelChanged(this, selectedChannelValue.GroupNo, selectedChannelValue.WaveNo);
                }

            }
        }

        private void dataGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The cell under the click, or null if the click did not land on one.
            System.Windows.Controls.DataGridCell cell = DataGridHelper.GetDataGridCell(e.OriginalSource as System.Windows.DependencyObject);

            // A second consecutive click on the same cell clears the selection and marks the event
            // handled so the grid does not select the row again. Resetting cell to null means a
            // third click selects normally.
            if(cell != null && preClickCell==cell)
            {
                dataGrid.SelectedItems.Clear();
                e.Handled = true;
                cell = null;
            }
            preClickCell = cell;
            
            
        }

    }
}
