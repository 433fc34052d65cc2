/*
 * Hosts the cursor table for one group and connects it to the ChannelCursorDataModel it creates
 * and uses as DataContext. Setup, UpdateCursor, UpdateSetting and Reset pass straight to the
 * model. The control turns model notifications and grid actions into its own delegates:
 * DisplaySettingChanged on row visibility changes, SelectChannelChanged when a visible row is
 * selected, and CursorChanged when either data-number box is edited. The static
 * ChannelCursorStatistic.statisticValid settings decide which value columns show, the suggested
 * width and whether the model runs statistics.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    using MelviRix.Data.Core;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class WChannelCursorControl
    {
        /// <summary>
        /// Static, so the last clicked cell is shared by every instance of this control.
        /// </summary>
        private static DataGridCell preClickCell = null;
        private ChannelCursorDataModel dataModel;

        /// <summary>
        /// A public delegate field, which btnSwitchDisplay_Click can set to null for a moment.
        /// </summary>
        public EventHandler DisplaySettingChanged;
        public SelectedChannelChangedEventHandler SelectChannelChanged;
        public TrendCursorChangedEvent CursorChanged;
        /// <summary>
        /// Hides the inherited SizeChanged; raised after new statistic settings are accepted,
        /// because the visible columns feed GetSuitableWidth.
        /// </summary>
        public new EventHandler SizeChanged;

        public WChannelCursorControl()
        {
            InitializeComponent();
            this.dataModel = new ChannelCursorDataModel();
            dataModel.PropertyChanged += dataModel_PropertyChanged;
            dataModel.ShowCalcProgressEvent += () => this.ShowStatisticInfo();
            dataModel.HideCalcProgressEvent += () => this.HideStatisticInfo();
            dataModel.CalcProgressChangedEvent += (sender, e) => this.UpdateStatisticInfo(e);
            // Applies the shared statistic settings to the columns and the model's flag before any
            // data arrives.
            this.UpdateCursorStatisticValid();
            this.DataContext = this.dataModel;

            // Both boxes take their limits from the model, so the range follows the provider given
            // in Setup and is -1 to -1 before that.
            this.labelDataNoA.GetMinValueEvent = new MelviRix.Wpf.Controls.GetValueEventHandler(dataModel.GetCursorMinNo);
            this.labelDataNoA.GetMaxValueEvent = new MelviRix.Wpf.Controls.GetValueEventHandler(dataModel.GetCursorMaxNo);
            // Either box reports both current values, so listeners always receive a full cursor
            // pair.
            this.labelDataNoA.ValueChangedEvent += (sender, e) =>
            {
                if (this.CursorChanged != null)
                {
                    this.CursorChanged(this, (long)this.labelDataNoA.Value, (long)this.labelDataNoB.Value);
                }
            };
            this.labelDataNoB.GetMinValueEvent = new MelviRix.Wpf.Controls.GetValueEventHandler(dataModel.GetCursorMinNo);
            this.labelDataNoB.GetMaxValueEvent = new MelviRix.Wpf.Controls.GetValueEventHandler(dataModel.GetCursorMaxNo);
            this.labelDataNoB.ValueChangedEvent += (sender, e) =>
            {
                if (this.CursorChanged != null)
                {
                    this.CursorChanged(this, (long)this.labelDataNoA.Value, (long)this.labelDataNoB.Value);
                }
            };
        }

        public void Reset()
        {
            this.dataModel.Reset();
        }

        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo)
        {
            this.dataModel.Setup(dataProvider, displaySetting, groupNo);
            // The model assigns a new ChannelView in Setup, so the grid's ItemsSource binding is
            // pushed again to pick it up.
            this.dataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            this.dataModel.UpdateCursor(cursorA, cursorB);
        }

        public void UpdateSetting(DisplaySetting setting)
        {
            this.dataModel.UpdateSetting(setting);
        }

        public void FinishInput()
        {
            this.labelDataNoA.FinishInput();
            this.labelDataNoB.FinishInput();
        }

        public List<int> GetHideChannelsIndex()
        {
            return this.dataModel.GetHideChannelsIndex();
        }

        public void SetChannelColumnWidth(int width)
        {
            this.dgcChannel.Width = width;
        }

        public int GetSuitableWidth()
        {
            // Fixed margin, the edit column, the channel column, then a fixed width per visible
            // value column, capped at 584; editable, a 120 channel column and only A and B visible
            // give 4 + 40 + 120 + 100 + 100 = 364.
            double width = 4 + (this.Editable ? 40 : 0);
            width += this.dgcChannel.Width.Value;
            if (this.dgcValueA.Visibility == System.Windows.Visibility.Visible) width += 100.0;
            if (this.dgcValueB.Visibility == System.Windows.Visibility.Visible) width += 100.0;
            if (this.dgcValueBA.Visibility == System.Windows.Visibility.Visible) width += 80.0;
            if (this.dgcMin.Visibility == System.Windows.Visibility.Visible) width += 80.0;
            if (this.dgcMax.Visibility == System.Windows.Visibility.Visible) width += 80.0;
            if (this.dgcAverage.Visibility == System.Windows.Visibility.Visible) width += 80.0;
            if (this.dgcPP.Visibility == System.Windows.Visibility.Visible) width += 80.0;
            if (this.dgcRMS.Visibility == System.Windows.Visibility.Visible) width += 80.0;
            if (this.dgcPercent95.Visibility == System.Windows.Visibility.Visible) width += 80.0;
            if (width > 584.0) width = 584.0;
            return (int)width;
        }

        private void btnSwitchDisplay_Click(object sender, RoutedEventArgs e)
        {
            // Every selected row gets the opposite of the first selected row's state, so a mixed
            // selection becomes uniform.
            var toVisibility = false;
            if (this.dataGrid.SelectedItems != null)
            {
                if (this.dataGrid.SelectedItems.Count > 0)
                    toVisibility = !((ChannelCursor)this.dataGrid.SelectedItems[0]).CursorA.ChannelVisible;

                // While detached, ChannelVisible notifications relayed through
                // dataModel_PropertyChanged find the handler null, so listeners get one
                // DisplaySettingChanged after the loop instead of one per row and side.
                var oldHandler = DisplaySettingChanged;
                DisplaySettingChanged = null;
                for (int i = 0; i < this.dataGrid.SelectedItems.Count; i++)
                {
                    var item = (ChannelCursor)this.dataGrid.SelectedItems[i];
                    item.CursorA.SetChannelVisible(toVisibility);
                    item.CursorB.SetChannelVisible(toVisibility);
                }
                DisplaySettingChanged = oldHandler;
                if (this.dataGrid.SelectedItems.Count > 0 && this.DisplaySettingChanged != null)
                    this.DisplaySettingChanged(this, null);
            }
        }

        private void dataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelVisible" && this.DisplaySettingChanged != null)
                this.DisplaySettingChanged(this, null);
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dataGrid.SelectedItems != null)
            {
                if (this.dataGrid.SelectedItems.Count > 0)
                {
                    var select = this.dataGrid.SelectedItems[0] as ChannelCursor;
                    if (select != null)
                    {
                        // Only the first selected item counts, and a hidden row raises nothing.
                        if (select.CursorA.ChannelVisible)
                        {
                            if (this.SelectChannelChanged != null)
                            {
                                this.SelectChannelChanged(this, dataModel.GroupNo, select.CursorA.WaveNo);
                            }
                        }
                    }
                }
            }
        }

        private void dataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A second click on the same cell clears the selection and is marked handled so the
            // grid does not select it again; setting cell to null lets the next click start fresh.
            var cell = DataGridHelper.GetDataGridCell((DependencyObject)e.OriginalSource);
            if (cell != null && preClickCell == cell)
            {
                this.dataGrid.SelectedItems.Clear();
                e.Handled = true;
                cell = null;
            }
            preClickCell = cell;
        }

        private void OnSettingClicked(object sender, RoutedEventArgs e)
        {
            // The dialog edits a copy, so cancelling leaves the shared settings untouched; only on
            // OK is the copy stored back and applied.
            var historyValid = ChannelCursorStatistic.statisticValid.Clone();
            var contentPanel = new ChannelCursorStatisticSettingPanel(historyValid);
            var window = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_CursorStatistic, true, contentPanel, null)
            {
                Width = 560,
                Height = 200
            };
            var dialogResult = window.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ChannelCursorStatistic.statisticValid = historyValid;
                UpdateCursorStatisticValid();
                SizeChanged?.Invoke(this, null);
            }
        }

        private void OnCancelStatistic(object sender, RoutedEventArgs e)
        {
            // The progress panel is hidden right away, without waiting for the statistic object's
            // hide callback.
            this.HideStatisticInfo();
            this.dataModel.CancelStatistic();
        }

        private void ShowStatisticInfo()
        {
            this.gdStatistic.Visibility = Visibility.Visible;
            this.btnSetting.Visibility = Visibility.Collapsed;
        }
        private void HideStatisticInfo()
        {
            this.gdStatistic.Visibility = Visibility.Collapsed;
            this.btnSetting.Visibility = Visibility.Visible;
        }
        private void UpdateStatisticInfo(System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.pbStatistic.Value = e.ProgressPercentage;
        }

        public void UpdateCursorStatisticValid()
        {
            // When Visible is false only the setting button is hidden; the columns and the model's
            // statistic flag keep their previous state.
            var valid = ChannelCursorStatistic.statisticValid.Clone();
            this.btnSetting.Visibility = valid.Visible ? Visibility.Visible : Visibility.Collapsed;
            if (valid.Visible)
            {
                this.dgcValueA.Visibility = valid.A ? Visibility.Visible : Visibility.Collapsed;
                this.dgcValueB.Visibility = valid.B ? Visibility.Visible : Visibility.Collapsed;
                this.dgcValueBA.Visibility = valid.BA ? Visibility.Visible : Visibility.Collapsed;
                this.dgcMin.Visibility = valid.Min ? Visibility.Visible : Visibility.Collapsed;
                this.dgcMax.Visibility = valid.Max ? Visibility.Visible : Visibility.Collapsed;
                this.dgcAverage.Visibility = valid.Avg ? Visibility.Visible : Visibility.Collapsed;
                this.dgcPP.Visibility = valid.PP ? Visibility.Visible : Visibility.Collapsed;
                this.dgcRMS.Visibility = valid.RMS ? Visibility.Visible : Visibility.Collapsed;
                this.dgcPercent95.Visibility = valid.Percent95 ? Visibility.Visible : Visibility.Collapsed;
                this.dataModel.SetCursorStatisticValid(valid.IsValid());
            }
        }
    }
}
