/*
 * Shows a group's channel values in three tabs, real-time (0), max/min (1) and cursor (2), and
 * reports changes upward through public delegates. Child control events pass through the private
 * On* handlers to DisplaySettingChanged, SelectChannelChanged and CursorChanged.
 * OnStatusTabControlSelectionChanged resizes the panel for the current tab, records
 * SelectedTabPage and raises SelectedTabPageChanged unless SyncSelectedIndex has turned the fire
 * flag off. DataContext is the panel itself, and ActiveGroupNo is announced through
 * PropertyChanged for bindings.
 */
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class WStatusPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds setting.groups[groupNo].groupName; updated by SetupCursor and UpdateSetting.
        /// </summary>
        public string ActiveGroupNo { get; private set; }
        public int GroupNo { get; private set; }
        /// <summary>
        /// Index of the tab last selected or forced. UpdateSetting and UpdateDisplaySetting move it
        /// to 2 when the chosen RT or max/min tab is hidden.
        /// </summary>
        public int SelectedTabPage { get; private set; }
        /// <summary>
        /// Cleared only inside SyncSelectedIndex, so an index synced from outside does not raise
        /// SelectedTabPageChanged.
        /// </summary>
        private bool fireTabPageChange = true;
        public EventHandler DisplaySettingChanged;
        public EventHandler SelectedTabPageChanged;

        public WStatusPanel()
        {
            InitializeComponent();
            // The delegates are assigned, not added, so each child reports only to this panel;
            // only the cursor control reports cursor moves.
            this.channelCursorCtrl.DisplaySettingChanged = this.OnDisplaySettingChanged;
            this.channelCursorCtrl.SelectChannelChanged = this.OnSelectChannelChanged;
            this.channelCursorCtrl.CursorChanged = this.OnCursorChanged;
            this.channelCursorCtrl.SizeChanged = (sender, args) =>
            {
                // The updated content may be changed tab page size.
                // So call below method for updating the size.
                OnStatusTabControlSelectionChanged(sender, null);
            };

            this.channelRTCtrl.DisplaySettingChanged = this.OnDisplaySettingChanged;
            this.channelRTCtrl.SelectChannelChanged = this.OnSelectChannelChanged;

            this.channelMaxCtrl.DisplaySettingChanged = this.OnDisplaySettingChanged;
            this.channelMaxCtrl.SelectChannelChanged = this.OnSelectChannelChanged;

            this.maxminItem.Visibility = Visibility.Collapsed;
            this.rtItem.Visibility = Visibility.Collapsed;
            this.DataContext = this;

            // Only one child is editable at a time. The cursor control starts editable, which
            // matches the RT and max/min tabs starting collapsed.
            channelMaxCtrl.Editable = false;
            channelRTCtrl.Editable = false;
            channelCursorCtrl.Editable = true;
        }
        public void SetMaxMinItemVisibility(Visibility visibility)
        {
            maxminItem.Visibility = visibility;
            channelMaxCtrl.Visibility = visibility;
        }
        public void SyncSelectedIndex(int index)
        {
            fireTabPageChange = false;
            SelectedTabPage = index;
            tabControlStatus.SelectedIndex = index;
            fireTabPageChange = true;
        }

        /// <summary>
        /// The RT control is editable exactly when its tab is shown; otherwise editing returns to
        /// the cursor control.
        /// </summary>
        public void SetRtItemVisibility(Visibility visibility)
        {
            rtItem.Visibility = visibility;
            channelRTCtrl.Visibility = visibility;
            if (visibility == Visibility.Visible)
            {
                this.channelRTCtrl.Editable = true;
                this.channelMaxCtrl.Editable = false;
                this.channelCursorCtrl.Editable = false;
            }
            else
            {
                this.channelRTCtrl.Editable = false;
                this.channelMaxCtrl.Editable = false;
                this.channelCursorCtrl.Editable = true;
            }

            // The updated content may be changed tab page size.
            // So call below method for updating the size.
            OnStatusTabControlSelectionChanged(this, null);
        }
        /// <summary>
        /// SelectedTabPage is set directly to match the chosen tab; ActiveRTCtrl does the same for
        /// index 0.
        /// </summary>
        public void ActiveCursorCtrl()
        {
            cursorItem.IsSelected = true;
            SelectedTabPage = 2;
        }
        public void ActiveRTCtrl()
        {
            rtItem.IsSelected = true;
            SelectedTabPage = 0;
        }
        /// <summary>
        /// Raising PropertyChanged lets the bound group name refresh.
        /// </summary>
        public void SetupCursor(IDataProvider dataProvider, DisplaySetting setting, int groupNo)
        {
            channelCursorCtrl.Setup(dataProvider, setting, groupNo);
            ActiveGroupNo = setting.groups[groupNo].groupName;
            GroupNo = groupNo;

            OnPropertyChanged("ActiveGroupNo"); 
        }

        /// <summary>
        /// Sets up all three controls with the same provider, setting and group.
        /// </summary>
        public void Setup(IDataProvider dataProvider, DisplaySetting setting, int groupNo)
        {
            channelRTCtrl.Setup(dataProvider, setting, groupNo);
            channelMaxCtrl.Setup(dataProvider, setting, groupNo);
            SetupCursor(dataProvider, setting, groupNo);
        }

        public ChannelCursorDataModel GetDataModel()
        {
            return channelCursorCtrl.DataModel;
        }

        /// <summary>
        /// Refreshes only the RT and max/min values; cursor values change through UpdateCursor.
        /// </summary>
        public void UpdateValue()
        {
            channelRTCtrl.UpdateData(true);
            channelMaxCtrl.UpdateData(true);
        }
        /// <summary>
        /// Example: SelectedTabPage 1 with the max/min control collapsed falls back to 2. The
        /// cursor control is set up again only when the cursor tab ends up selected.
        /// </summary>
        public void UpdateSetting(IDataProvider dataProvider, DisplaySetting setting, int groupNo)
        {
            if ((this.SelectedTabPage == 0 && this.channelRTCtrl.Visibility == Visibility.Collapsed) ||
                (this.SelectedTabPage == 1 && this.channelMaxCtrl.Visibility == Visibility.Collapsed))
            {
                this.SelectedTabPage = 2;
            }
            tabControlStatus.SelectedIndex = this.SelectedTabPage;
            if (tabControlStatus.SelectedIndex == 2)
                SetupCursor(dataProvider, setting, groupNo);

            ActiveGroupNo = setting.groups[groupNo].groupName;
            GroupNo = groupNo;

            OnPropertyChanged("ActiveGroupNo");
        }
        /// <summary>
        /// Same tab fallback as UpdateSetting, but only the cursor control's setting is refreshed.
        /// </summary>
        public void UpdateDisplaySetting(DisplaySetting setting)
        {
            if ((this.SelectedTabPage == 0 && this.channelRTCtrl.Visibility == Visibility.Collapsed) ||
                (this.SelectedTabPage == 1 && this.channelMaxCtrl.Visibility == Visibility.Collapsed))
            {
                this.SelectedTabPage = 2;
            }
            tabControlStatus.SelectedIndex = this.SelectedTabPage;
            channelCursorCtrl.UpdateSetting(setting);
        }
        public void UpdateCursor(long cursorA, long cursorB)
        {
            channelCursorCtrl.UpdateCursor(cursorA, cursorB);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public TrendCursorChangedEvent CursorChanged;
        public SelectedChannelChangedEventHandler SelectChannelChanged;
        private void OnDisplaySettingChanged(object sender, EventArgs e)
        {
            if (DisplaySettingChanged != null)
                DisplaySettingChanged(sender, e);
        }
        private void OnSelectChannelChanged(object sender, int groupNo, int waveNo)
        {
            if (SelectChannelChanged != null)
                SelectChannelChanged(sender, groupNo, waveNo);
        }
        /// <summary>
        /// Listeners are told first, then this panel's own cursor control takes the new pair.
        /// </summary>
        private void OnCursorChanged(object sender, long cursorA, long cursorB)
        {
            if (CursorChanged != null)
                CursorChanged(sender, cursorA, cursorB);
            UpdateCursor(cursorA, cursorB);
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The RT and max/min tabs use fixed widths of 262 and 284. Index 2 and any other value,
        /// such as -1 with nothing selected, use the cursor control's width. e is null when this is
        /// called from code.
        /// </summary>
        private void OnStatusTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int cursorWidth = channelCursorCtrl.GetSuitableWidth();
            int width = 0;

            if (tabControlStatus.SelectedIndex == 0)
            {
                width = 262;
            }
            else if (tabControlStatus.SelectedIndex == 1)
            {
                width = 284;
            }
            else if (tabControlStatus.SelectedIndex == 2)
            {
                width = cursorWidth;
            }
            else
            {
                width = cursorWidth;
            }
            this.Width = width;
            SelectedTabPage = tabControlStatus.SelectedIndex;
            if (SelectedTabPageChanged != null && this.fireTabPageChange)
                SelectedTabPageChanged(sender, e);
        }
    }
}/*end namespace*/
