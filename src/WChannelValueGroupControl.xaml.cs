/*
 * Shows one group of channel values in a grid and passes control calls to a
 * ChannelValueGroupDataModel that also serves as the grid's DataContext. The control itself
 * handles row selection, the visibility toggle button and deselecting on a second click.
 * Visibility changes surface as DisplaySettingChanged, either from the toggle button or from the
 * model's ChannelVisible notifications. Selecting a visible channel raises SelectChannelChanged
 * with its group and wave numbers.
 */
using MelviRix.Data.Core;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace MelviRix.WPF.Controls.Monitor {
    /// <summary>
    /// 채널값 컨트롤 
    /// </summary>
    public partial class WChannelValueGroupControl : UserControl, IMonitor {

        /// <summary>
        /// Static, so every instance of this control shares it: the last clicked cell in any grid
        /// decides whether the next click counts as a repeat.
        /// </summary>
        private static DataGridCell preClickCell = null;

        #region IMonitor member

        /// <summary>
        /// Setting false hides the first grid column and the toggle button; Hidden keeps their
        /// layout space, so the grid does not reflow.
        /// </summary>
        public bool Editable {
            set {
                editable = value;
                dataGrid.Columns[0].Visibility = editable ? Visibility.Visible : Visibility.Hidden;
                btnSwitchDisplay.Visibility = editable ? Visibility.Visible : Visibility.Hidden;
            }
        }
        bool editable = true;

        #endregion IMonitor member

        #region variable
        private ChannelValueGroupDataModel dataModel;
        #endregion

        #region public member

        public EventHandler DisplaySettingChanged;
        public SelectedChannelChangedEventHandler SelectChannelChanged;

        #endregion public member

        #region IMonitor interface


        /// <summary>
        /// 초기화
        /// </summary>
        public WChannelValueGroupControl()
        {
            InitializeComponent();
            dataModel = new ChannelValueGroupDataModel();
            // The model's PropertyChanged is the route by which ChannelVisible changes reach
            // DisplaySettingChanged.
            dataModel.PropertyChanged += dataModel_PropertyChanged;
            this.DataContext = dataModel;
        }
        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            dataModel.Reset();
        }

        /// <summary>
        /// Setup
        /// </summary>
        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo)
        {
            dataModel.Setup(dataProvider, displaySetting, groupNo);
            // Forces the grid to re-read ItemsSource from the model, so the rows Setup builds
            // appear even if the model raised no change notification for them.
            dataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        /// <summary>
        /// start
        /// </summary>
        public void Start()
        {
            dataModel.Start();
        }

        /// <summary>
        /// stop
        /// </summary>
        public void Stop()
        {
            dataModel.Stop();
        }

        /// <summary>
        /// UpdateData(채널 정보 없이 업데이트..일단 사용하지 않음)
        /// </summary>
        public void UpdateData(bool flush)
        {
            dataModel.UpdateData(flush);
        }
        /// <summary>
        /// UpdateSetting(그룹이 동적, 정적 변한곳에서 사용)
        /// </summary>
        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true)
        {
            dataModel.UpdateSetting(setting, groupNo, flush);
        }

        /// <summary>
        /// UpdateCursor
        /// </summary>
        public void UpdateCursor(long cursorA, long cursorB)
        {
            dataModel.UpdateCursor(cursorA, cursorB);
        }

        #endregion

        #region eventhandler

        /// <summary>
        /// Sets every selected row to the opposite of the first one's visibility, whatever the
        /// others' states; e.g. three selected rows with the first visible all become hidden. With
        /// nothing selected the loop does nothing and no event fires.
        /// </summary>
        private void btnSwitchDisplay_Click(object sender, RoutedEventArgs e)
        {
            // 전환이면 토글해서 하나만 확인해서 나머지에 적용
            // 아니면 최초 항목 값
            bool visible = false;
            if (this.dataGrid.SelectedItems != null)
            {
                // 선택한 항목이 있으면 첫번째꺼 가져옴
                if (this.dataGrid.SelectedItems.Count > 0)
                {
                    // 채널은 토글링해서
                    visible = !((ChannelValue)this.dataGrid.SelectedItems[0]).ChannelVisible;
                }

                // 이벤트 잠시 중지
                EventHandler eventHandler = this.DisplaySettingChanged;
                // With the handler detached, any ChannelVisible notifications arriving through
                // dataModel_PropertyChanged during the loop find no subscriber, so listeners get
                // one event after the loop instead of one per row.
                this.DisplaySettingChanged = null;

                // 채널 값 변경. 채널만 적용됨. 하위 그룹 표시는 슈퍼에서 처리함
                for (int i = 0; i < this.dataGrid.SelectedItems.Count; i++)
                {
                    ((ChannelValue)this.dataGrid.SelectedItems[i]).SetChannelVisible(visible);
                }

                // 이벤트 다시 가져옴
                this.DisplaySettingChanged = eventHandler;
                if (this.dataGrid.SelectedItems.Count > 0 && this.DisplaySettingChanged != null)
                {
                    this.DisplaySettingChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Only ChannelVisible changes are forwarded, with this control as sender and null event
        /// args.
        /// </summary>
        private void dataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelVisible")
            {
                if (this.DisplaySettingChanged != null)
                {
                    this.DisplaySettingChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Only the first selected row counts, and hidden channels are ignored, so selecting an
        /// invisible channel raises nothing.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dataGrid.SelectedItems != null && this.dataGrid.SelectedItems.Count > 0)
            {
                ChannelValue channelValue = this.dataGrid.SelectedItems[0] as ChannelValue;
                if (channelValue != null && channelValue.ChannelVisible)
                {
                    if (this.SelectChannelChanged != null)
                    {
                        this.SelectChannelChanged(this, channelValue.GroupNo, channelValue.WaveNo);
                    }
                }
            }
        }

        /// <summary>
        /// A second click on the same cell clears the selection and marks the event handled so the
        /// grid does not reselect it; preClickCell then resets to null, so a third click on that
        /// cell selects normally again.
        /// </summary>
        private void dataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = DataGridHelper.GetDataGridCell((DependencyObject)e.OriginalSource);

            if (cell != null && preClickCell == cell)
            {
                this.dataGrid.SelectedItems.Clear();
                e.Handled = true;
                cell = null;
            }
            preClickCell = cell;
        }

        #endregion eventhandler
    }
}
