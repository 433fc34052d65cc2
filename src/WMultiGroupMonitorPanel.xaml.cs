/*
 * Hosts one WSingleGroupMonitorPanel per used group, each in a tab, and acts as the shared toolbar
 * and event hub for them. Setup builds the tabs from a DisplaySetting, wires each child's events
 * to this control's public delegate fields, and focuses the first tab; later tab changes re-read
 * the focus through the dispatcher. Most toolbar actions work on the focused child returned by
 * GetFocusMonitor, while setting changes are written into the shared DisplaySetting and pushed to
 * one child or to all of them. New marks are only raised outward through AppendMarkEvent, but
 * edits made in the mark dialogs go straight to every child whose group bit is set on the mark.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using CustomWindow;
    using MelviRix.Data.Core;
    using MelviRix.Graph.Trend;
    using MelviRix.Wpf.Controls;
    using Image = System.Drawing.Image;

    /// <summary>
    /// Interaction logic for WMultiGroupMonitorPanel.xaml
    /// </summary>
    public partial class WMultiGroupMonitorPanel : UserControl, INotifyPropertyChanged
    {

        #region [events]
        /// <summary>
        /// These are public delegate fields rather than events, so any holder can assign or invoke
        /// them. Every invocation in this control is guarded by a null check or ?., so an
        /// unassigned one is skipped.
        /// </summary>
        public TrendCursorChangedEvent CursorChangedEvent;
        public AppendMarkEventHandler AppendMarkEvent;
        public DeleteMarkEventHandler DeleteMarkEvent;
        public EventHandler AlarmAckEvent;
        public EventHandler MinimizePanelEvent;
        public EventHandler MaximizePanelEvent;
        public EventHandler TrendFocusPreChanged;
        public EventHandler TrendFocusChanged;
        public EventHandler DetailSettingEvent;
        public EventHandler PauseOnEvent;
        public EventHandler PauseOffEvent;
        public MultiViewRangeChangedHandler RangeChangedEvent;
        public EventHandler MarkValueChanged;
        public EventHandler MarkDeleted;
        public EventHandler MaxWindowEvent;
        public EventHandler RestoreWindowEvent;
        #endregion

        #region [member varibables]
        /// <summary>
        /// Set only by Setup. It supplies the alarm-hold state, the tag list shown in mark dialogs,
        /// and NextNo when a mark has no cursor. IsToolbarEnabled stays false until both this and
        /// displaySetting are set.
        /// </summary>
        private IDataProvider dataProvider;
        /// <summary>
        /// This is the same DisplaySetting object handed to Setup or UpdateSetting. Toolbar
        /// handlers write into its groups directly (line width, zone, scale, cursor value, autoX,
        /// autoY), so those edits also show in the caller's object.
        /// </summary>
        private DisplaySetting displaySetting;
        /// <summary>
        /// Holds the tab whose content GetFocusMonitor returns. Setup assigns it at once, but after
        /// a tab switch it is reassigned only inside the dispatcher callback of
        /// OnGroupMonitorChanged. Calls made before that callback runs still see the previous tab.
        /// </summary>
        private TabItem focusTabItem;
        /// <summary>
        /// The focused child's trend control, assigned only in OnGroupMonitorChanged. It stays null
        /// until a selection change has been handled, and the two print-image save methods draw
        /// nothing while it is null.
        /// </summary>
        private WTrendControl focusTrend;
        /// <summary>
        /// When false, the three view-mode buttons are hidden and SetMonitorType never turns the
        /// digital view on.
        /// </summary>
        private bool showDigitalMonitor = true;
        /// <summary>
        /// True while the window is in its normal state. OnMaxWindow clears it and OnRestoreWindow
        /// sets it, and both window-tool visibilities are derived from it.
        /// </summary>
        private bool normalWindow = true;
        #endregion

        #region [alarm sound]
        /// <summary>
        /// Created lazily by the first PlayAlarmSound call and reused afterwards.
        /// </summary>
        private MediaPlayer alarmSoundPlayer;
        #endregion
        
        #region [etc functions]
        /// <summary>
        /// Setup reads this and copies it into each child; in history mode Setup forces the
        /// trend-only view. Nothing here raises PropertyChanged for it, so the two mode-tool
        /// visibilities reflect a change only when a binding reads them again.
        /// </summary>
        public bool IsHistoryWave { get; set; }

        /// <summary>
        /// Holds the inverse of the Auto X button, so X zoom in and out are usable only while auto
        /// X is off. UpdateToolButton and OnAutoX raise PropertyChanged after changing it; Setup's
        /// own assignment raises nothing.
        /// </summary>
        public bool IsZoomXEnable { get; private set; }

        public bool IsZoomYEnable { get; private set; }

        /// <summary>
        /// ShowMarkTool, ShowAlarmTool and ShowDetailSettingTool raise no change notification.
        /// Their Visibility counterparts are picked up only when bindings evaluate, for example
        /// when the constructor assigns DataContext after setting them.
        /// </summary>
        public bool ShowMarkTool { get; set; }

        public bool ShowAlarmTool { get; set; }

        public bool ShowDetailSettingTool { get; set; }

        public bool ShowMaxMinWindowTool { get; set; }

        /// <summary>
        /// Visible only when the max/min tool is enabled and the window is normal, so at most one
        /// of the two window buttons shows. With ShowMaxMinWindowTool true and normalWindow true,
        /// Max is visible and Restore collapsed. With normalWindow false they swap. With
        /// ShowMaxMinWindowTool false both are collapsed.
        /// </summary>
        public Visibility MaxWindowToolVisibility
        {
            get
            {
                if (!ShowMaxMinWindowTool || !normalWindow)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility RestoreWindowToolVisibility
        {
            get
            {
                if (!ShowMaxMinWindowTool || normalWindow)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool ShowDigitalMonitor
        {
            get
            {
                return showDigitalMonitor;
            }
            // Besides storing the flag, hiding the digital view collapses the Trend, Digital and
            // Both buttons and switches every child back to the trend-only view.
            set
            {
                showDigitalMonitor = value;

                //만일 디지탈 윈도우 표시를 하지 않는다면 버튼을 숨긴다.
                btnShowTrend.Visibility = showDigitalMonitor ? Visibility.Visible : Visibility.Collapsed;
                btnShowDigital.Visibility = showDigitalMonitor ? Visibility.Visible : Visibility.Collapsed;
                btnShowBoth.Visibility = showDigitalMonitor ? Visibility.Visible : Visibility.Collapsed;

                // Turning the flag back on restores no earlier view mode. The buttons reappear,
                // but the Trend selection stays.
                if (!showDigitalMonitor)
                {
                    SetMonitorType(MonitorType.Trend);
                }
            }
        }

        /// <summary>
        /// RealTimeModeToolVisibility and HistoryModeToolVisibility are exact opposites, both
        /// driven by IsHistoryWave.
        /// </summary>
        public Visibility RealTimeModeToolVisibility
        {
            get
            {
                if (!IsHistoryWave)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility HistoryModeToolVisibility
        {
            get
            {
                if (IsHistoryWave)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility MarkToolVisibility
        {
            get
            {
                if (!ShowMarkTool)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility AlarmToolVisibility
        {
            get
            {
                if (!ShowAlarmTool)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility DetailSettingToolVisibility
        {
            get
            {
                if (!ShowDetailSettingTool)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Toolbar enable state for bindings. Setup raises PropertyChanged for it after storing the
        /// provider and the setting.
        /// </summary>
        public bool IsToolbarEnabled
        {
            get
            {
                return dataProvider != null && displaySetting != null;
            }
        }

        #endregion

        #region [constructor]
        /// <summary>
        /// Defaults are live (not history) mode, usable X and Y zoom buttons, mark and alarm tools
        /// shown, and the detail-setting tool hidden.
        /// </summary>
        public WMultiGroupMonitorPanel()
        {
            InitializeComponent();

            IsHistoryWave = false;
            IsZoomXEnable = true;
            IsZoomYEnable = true;

            ShowMarkTool = true;
            ShowAlarmTool = true;
            ShowDetailSettingTool = false;

            // Assigned after the defaults so that bindings to this control's properties first
            // evaluate with those values.
            this.DataContext = this;
        }
        #endregion

        #region [setup]
        /// <summary>
        /// Rebuilds all tabs from setting. Old children are hidden and finalized, then one tab is
        /// added per group with use set, in group order, and each child is given its group index n.
        /// A monitorType from 0 to 2 is cast to MonitorType and applied; any other value leaves the
        /// view buttons unchanged, and history mode always forces Trend. Setup must run before any
        /// toolbar handler that reads displaySetting.
        /// </summary>
        public void Setup(IDataProvider provider, DisplaySetting setting, int monitorType = 1)
        {
            dataProvider = provider;
            displaySetting = setting;

            // The auto buttons are set from the setting first, because UpdateToolButton below
            // recomputes the zoom enables from these same buttons.
            btnAutoX.IsChecked = setting.autoX;
            btnAutoY.IsChecked = setting.autoY;

            // Zoom buttons are disabled while the matching auto mode is on; for example, autoX
            // true gives IsZoomXEnable false.
            IsZoomXEnable = !setting.autoX;
            IsZoomYEnable = !setting.autoY;

            ClearGroupMonitor();

            for (int n = 0; n < setting.groups.Length; n++)
            {
                GroupSetting group = setting.groups[n];

                // Groups with use false get no tab, so a tab's index can differ from its child's
                // GroupNo. Lookups by group therefore go through GroupNo, never through the tab
                // index.
                if (group.use)
                {
                    var tabItem = new ColorAnimationTabItem();
                    var monitor = new WSingleGroupMonitorPanel();

                    // Copied once per child at creation. Changing IsHistoryWave later does not
                    // reach existing children until Setup runs again.
                    monitor.IsHistoryWave = IsHistoryWave;

                    monitor.Setup(provider, setting, n);
                    monitor.SetZoomAutoMode(setting.autoX);
                    monitor.SetYZoomAutoMode(setting.autoY);
                    // Child events are re-raised through this control's delegate fields. Each
                    // lambda reads the field when the child fires, so handlers assigned after
                    // Setup are still reached.
                    monitor.CursorChangedEvent += (sender, cursorA, cursorB) =>
                    {
                        if (CursorChangedEvent != null)
                        {
                            CursorChangedEvent(sender, cursorA, cursorB);
                        }
                    };
                    monitor.MarkValueChanged += OnMarkValueChanged;
                    // An activated mark is routed to OnSettingMark, which opens the edit dialog
                    // that matches the mark's type.
                    monitor.MarkActivated += OnSettingMark;
                    monitor.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
                    monitor.PauseOnEvent += (sender, args) => PauseOnEvent?.Invoke(sender, args);
                    monitor.PauseOffEvent += (sender, args) => PauseOffEvent?.Invoke(sender, args);
                    // Range changes carry the child's trend control as sender and the child's
                    // GroupNo as the trend index.
                    monitor.ViewRangeChangedEvent += (rangeA, rangeB) =>
                    {
                        OnViewRangeChanged(monitor.trend, rangeA, rangeB, monitor.GroupNo);
                    };

                    tabItem.Content = monitor;
                    tabItem.Header = group.groupName;

                    tabControlGroupMonitor.Items.Add(tabItem);
                }
            }

            // The first tab is focused synchronously so GetFocusMonitor works as soon as Setup
            // returns. Only that child is made visible, with its trend and digital flags taken
            // from the current view buttons.
            if (tabControlGroupMonitor.Items.Count > 0)
            {
                tabControlGroupMonitor.SelectedIndex = 0;
                focusTabItem = tabControlGroupMonitor.SelectedItem as TabItem;
                if (focusTabItem != null)
                {
                    ((WSingleGroupMonitorPanel)focusTabItem.Content).SetVisible(true, (btnShowTrend.IsChecked.Value || btnShowBoth.IsChecked.Value), (showDigitalMonitor && (btnShowDigital.IsChecked.Value || btnShowBoth.IsChecked.Value)));
                }
            }
            else
            {
                // With no used groups there is no focus, and every focus-based call below does
                // nothing.
                focusTabItem = null;
            }

            OnPropertyChanged("IsToolbarEnabled");

            UpdateToolButton();

            if (IsHistoryWave)
            {
                //히스토리 웨이브 모드에서는 무조건 트렌드만 보여준다.
                SetMonitorType(MonitorType.Trend);
            }
            else
            {
                // The default monitorType 1 is cast to MonitorType value 1, while values such as
                // -1 or 3 are ignored.
                if (monitorType >= 0 && monitorType <= 2)
                {
                    SetMonitorType((MonitorType)monitorType);
                }
            }

            // A single group needs no tab strip, so its only tab item is collapsed.
            if (tabControlGroupMonitor.Items.Count == 1) (tabControlGroupMonitor.Items[0] as TabItem).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Collapses every tab item when flg is true. False changes nothing, so this method never
        /// shows headers again.
        /// </summary>
        public void HideHeader(bool flg)
        {
            if (flg)
            {
                foreach (TabItem tabItem in tabControlGroupMonitor.Items)
                {
                    tabItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region [public functions]

        /// <summary>
        /// Only the focused child is refreshed, always with true as the flag, and the others get no
        /// UpdateData call. Afterwards the alarm-ack button follows the provider's alarm-hold
        /// state.
        /// </summary>
        public void UpdateData()
        {
            var activeMonitor = GetFocusMonitor();

            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                if (monitor == activeMonitor)
                {
                    monitor.UpdateData(monitor == activeMonitor);
                }
            }

            //At Group Alarm Hold Update
            if (dataProvider != null)
            {
                btnAlarmAck.IsEnabled = dataProvider.GetAlarmHold();
            }
        }

        /// <summary>
        /// Replaces the stored setting and pushes it to every child. The second argument is true
        /// only for the focused child.
        /// </summary>
        public void UpdateSetting(DisplaySetting setting)
        {
            displaySetting = setting;
            var activeMonitor = GetFocusMonitor();

            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.UpdateSetting(setting, monitor == activeMonitor);
            }
        }

        /// <summary>
        /// Cursor positions apply to the focused child only; with no focus the call does nothing.
        /// </summary>
        public void UpdateCursor(long cursorA, long cursorB)
        {
            var focusMonitor = GetFocusMonitor();

            if (focusMonitor != null)
            {
                focusMonitor.UpdateCursor(cursorA, cursorB);
            }
        }

        /// <summary>
        /// Returns -1 for both cursors when no tab is focused. That matches the negative "no
        /// cursor" value the mark handlers test with cursorA &lt; 0.
        /// </summary>
        public void GetCursor(out long cursorA, out long cursorB)
        {
            var focusMonitor = GetFocusMonitor();

            if (focusMonitor != null)
            {
                focusMonitor.GetCursor(out cursorA, out cursorB);
            }
            else
            {
                cursorA = -1;
                cursorB = -1;
            }
        }

        /// <summary>
        /// Only sets the check state of the three view buttons. Unlike SetMonitorType, it pushes no
        /// visibility change to the children.
        /// </summary>
        public void SetupMonitorType(MonitorType monitorType)
        {
            btnShowTrend.IsChecked = (monitorType == MonitorType.Trend);
            btnShowDigital.IsChecked = (monitorType == MonitorType.Digital);
            btnShowBoth.IsChecked = (monitorType == MonitorType.Both);
        }

        /// <summary>
        /// Every child records the pause state, but only the focused child is actually stopped or
        /// restarted.
        /// </summary>
        public void SetPause(bool pause)
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                if (monitor != null)
                {
                    monitor.SetPause(pause);
                }
            }

            var activeMonitor = GetFocusMonitor();
            if (activeMonitor != null)
            {
                if (pause)
                {
                    activeMonitor.Stop();
                }
                else
                {
                    activeMonitor.Start();
                }
            }
        }

        /// <summary>
        /// Returns 0 when nothing is focused, which cannot be told apart from group 0.
        /// </summary>
        public int GetActiveGroupNo()
        {
            int groupNo = 0;

            var monitor = GetFocusMonitor();

            if (monitor != null)
            {
                groupNo = monitor.GroupNo;
            }

            return groupNo;
        }

        /// <summary>
        /// Searches the tabs by each child's GroupNo, not by tab index, and selects the first tab
        /// when no tab holds that group. This method does not touch focusTabItem; the focus follows
        /// the selection through OnGroupMonitorChanged.
        /// </summary>
        public void SetActiveGroupNo(int groupNo)
        {
            TabItem activeTabItem = null;
            for (int n = 0; activeTabItem == null && n < tabControlGroupMonitor.Items.Count; n++)
            {
                var tabItem = tabControlGroupMonitor.Items[n] as TabItem;
                if ((tabItem.Content as WSingleGroupMonitorPanel).GroupNo == groupNo)
                {
                    activeTabItem = tabItem;
                }
            }

            if (activeTabItem != null)
            {
                tabControlGroupMonitor.SelectedItem = activeTabItem;
            }
            else
            {
                tabControlGroupMonitor.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Runs the same code as the maximize button, passing null RoutedEventArgs on to
        /// MaximizePanelEvent.
        /// </summary>
        public void MaximizePanel()
        {
            this.OnMaximizePanel(this, null);
        }

        /// <summary>
        /// Restoring takes the minimize-button path: it shows the maximize button again and raises
        /// MinimizePanelEvent.
        /// </summary>
        public void RestorePanel()
        {
            this.OnMinimizePanel(this, null);
        }

        /// <summary>
        /// The central focus lookup used by most handlers. It returns null when no tab is focused
        /// or when the tab's content is not a WSingleGroupMonitorPanel.
        /// </summary>
        public WSingleGroupMonitorPanel GetFocusMonitor()
        {
            WSingleGroupMonitorPanel panel = null;

            if (focusTabItem != null)
            {
                panel = focusTabItem.Content as WSingleGroupMonitorPanel;
            }

            return panel;
        }

        /// <summary>
        /// The three image getters delegate to the focused child and return null when there is
        /// none. SaveTrendImages disposes the image it gets this way after saving.
        /// </summary>
        public Image GetImage()
        {
            Image image = null;

            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                image = monitor.GetImage();
            }

            return image;
        }

        public Image GetTrendImage()
        {
            Image image = null;

            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                image = monitor.GetTrendImage();
            }

            return image;
        }

        public Image GetDigitalImage()
        {
            Image image = null;

            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                image = monitor.GetDigitalImage();
            }

            return image;
        }

        public void SetAlarmAckEnable(bool enable)
        {
            btnAlarmAck.IsEnabled = enable;
        }

        public void SetAppendMarkEnable(bool enable)
        {
            btnAddMark.IsEnabled = enable;
        }

        public void SetDeleteMarkEnable(bool enable)
        {
            btnDeleteMark.IsEnabled = enable;
        }

        public void SetFocusMonitorActiveYAxisNo(int waveNo)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.SetActiveYAxisNo(waveNo);
            }
        }

        /// <summary>
        /// Scale limits are applied to every child, not only to the focused one; SetMinScale works
        /// the same way.
        /// </summary>
        public void SetMaxScale(int scale)
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.SetMaxScale(scale);
            }
        }

        public void SetMinScale(int scale)
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.SetMinScale(scale);
            }
        }

        /// <summary>
        /// Start and Stop act on all children, unlike SetPause, which starts or stops only the
        /// focused one.
        /// </summary>
        public void Start()
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.Start();
            }
        }

        public void Stop()
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.Stop();
            }
        }

        /// <summary>
        /// Disables alarm ack and stops any playing alarm sound, then resets every child.
        /// </summary>
        public void Reset()
        {
            SetAlarmAckEnable(false);
            StopAlarmSound();

            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.Reset();
            }
        }

        /// <summary>
        /// Finds the target child by groupNo; if no tab shows that group, nothing happens.
        /// </summary>
        public void DeleteMark(int monitorGroupNo, int groupNo, long start, long end)
        {
            var targetGroup = GetGroup(groupNo);
            targetGroup?.DeleteMark(start, end);
        }

        /// <summary>
        /// Drawing and update mode go to the focused child only, and ?. makes both calls do nothing
        /// when there is no focus.
        /// </summary>
        public void DrawAlarmAndData(long startNo, long endNo)
        {
            var monitor = GetFocusMonitor();
            monitor?.DrawAlarmAndData(startNo, endNo);
        }

        /// <summary>
        /// 트렌드 드로잉 모드 변경. 오버라이트, 로테이션...
        /// </summary>
        public void SetUpdateMode(UpdateMode mode)
        {
            var monitor = GetFocusMonitor();
            monitor?.SetUpdateMode(mode);
        }

        /// <summary>
        /// A groupMask of -1 has every bit set and means all tabs. Otherwise a tab receives the
        /// mark when its GroupNo bit is set: GroupNo 2 tests bit value 4, so mask 5 (bits 0 and 2)
        /// adds the mark and mask 3 does not. Both branches pass true as the child's last argument.
        /// </summary>
        public void AppendMark(DataMark mark)
        {
            if (mark.groupMask == -1)
            {
                for (int monitorNo = 0; monitorNo < tabControlGroupMonitor.Items.Count; monitorNo++)
                {
                    var monitor = (tabControlGroupMonitor.Items[monitorNo] as TabItem).Content as WSingleGroupMonitorPanel;
                    monitor.AppendMark(mark.MarkNo, mark.dataNo, mark.label, true);
                }
            }
            else
            {
                for (int monitorNo = 0; monitorNo < tabControlGroupMonitor.Items.Count; monitorNo++)
                {
                    var monitor = (tabControlGroupMonitor.Items[monitorNo] as TabItem).Content as WSingleGroupMonitorPanel;
                    // Shift binds tighter than &, so this reads ((1L << GroupNo) & groupMask) > 0.
                    if (((long)1 << monitor.GroupNo & mark.groupMask) > 0)
                    {
                        monitor.AppendMark(mark.MarkNo, mark.dataNo, mark.label, true);
                    }
                }
            }
        }

        /// <summary>
        /// Public so the child lambdas in Setup can forward through it. In that case sender is the
        /// child's trend control and trendIndex is its GroupNo.
        /// </summary>
        public void OnViewRangeChanged(object sender, long rangeA, long rangeB, int trendIndex)
        {
            if (RangeChangedEvent != null)
            {
                RangeChangedEvent(sender, rangeA, rangeB, trendIndex);
            }
        }

        /// <summary>
        /// Any existing file is deleted first, so a failed save leaves no file at path. The method
        /// returns true whenever no exception occurs, including when no tab is focused and nothing
        /// was written. Exceptions are written to the console and give false.
        /// </summary>
        public bool SaveTrendImages(string path, int width = 1280, int height = 600)
        {
            bool saved = false;

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                var monitor = GetFocusMonitor();
                if (monitor != null)
                {
                    using (var image = monitor.GetImage())
                    {
                        image.Save(path);
                    }
                }
                saved = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return saved;
        }

        /// <summary>
        /// Uses the same save pattern but draws through focusTrend. That field is set only once a
        /// tab selection change has been handled; before that, no file is written, yet the method
        /// returns true.
        /// </summary>
        public bool SavePrintTrendImages(string path, int width = 1280, int height = 600)
        {
            bool saved = false;

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                if (focusTrend != null)
                {
                    using (var image = focusTrend.PrintToImage(0, 0))
                    {
                        image.Save(path);
                    }
                }
                saved = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return saved;
        }

        /// <summary>
        /// Like SavePrintTrendImages, but it uses the trend's range print instead of the full
        /// print.
        /// </summary>
        public bool SavePrintTrendRangeImages(string path, int width = 1280, int height = 600)
        {
            bool saved = false;

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                if (focusTrend != null)
                {
                    using (var image = focusTrend.PrintToRangeImage(0, 0))
                    {
                        image.Save(path);
                    }
                }
                saved = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return saved;
        }

        /// <summary>
        /// The first call creates and opens the player. Later calls stop it first, which in
        /// MediaPlayer rewinds playback, so every call starts the sound again.
        /// </summary>
        public void PlayAlarmSound()
        {
            if (alarmSoundPlayer == null)
            {
                CreateAlarmSoundPlayer();
            }
            else
            {
                alarmSoundPlayer.Stop();
            }

            alarmSoundPlayer.Play();
        }

        /// <summary>
        /// Does nothing when no player has been created yet.
        /// </summary>
        public void StopAlarmSound()
        {
            if (alarmSoundPlayer != null)
            {
                alarmSoundPlayer.Stop();
            }
        }
        #endregion

        #region [ui changed]
        #region [Group Monitor Changed Event]
        /// <summary>
        /// Within this control it is raised for IsToolbarEnabled, IsZoomXEnable, IsZoomYEnable and
        /// the two window-tool visibilities. The Show... properties raise nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        #endregion

        #region [member functions]
        /// <summary>
        /// A linear search by GroupNo over the tabs that returns the first match, or null.
        /// </summary>
        private WSingleGroupMonitorPanel GetGroup(int groupNo)
        {
            WSingleGroupMonitorPanel group = null;

            for (int n = 0; group == null && n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                if (monitor.GroupNo == groupNo)
                {
                    group = monitor;
                }
            }

            return group;
        }

        /// <summary>
        /// Loads alarm.wav from the application base directory, opening it while muted and unmuting
        /// it afterwards. On MediaEnded the position is set to 1 ms, so the next Play starts near
        /// the beginning instead of at the end.
        /// </summary>
        private void CreateAlarmSoundPlayer()
        {
            alarmSoundPlayer = new MediaPlayer();
            string path = AppDomain.CurrentDomain.BaseDirectory + "alarm.wav";

            alarmSoundPlayer.IsMuted = true;
            alarmSoundPlayer.Open(new Uri(path));
            alarmSoundPlayer.IsMuted = false;
            alarmSoundPlayer.MediaEnded += (sender, e) =>
            {
                alarmSoundPlayer.Position = TimeSpan.FromMilliseconds(1);
            };
        }
        #endregion

        #region [monitor toolbar button slot]
        /// <summary>
        /// Maps the clicked button to a line size. An unrecognized source falls back to Small,
        /// although the starting value is Normal. The size is written to every group, not only the
        /// focused one, and then pushed to all children.
        /// </summary>
        private void OnSelectLineSize(object sender, RoutedEventArgs e)
        {
            TrendLineSize size = TrendLineSize.Normal;

            if (e.Source == btnLineSmall)
            {
                size = TrendLineSize.Small;
            }
            else if (e.Source == btnLineNormal)
            {
                size = TrendLineSize.Normal;
            }
            else if (e.Source == btnLineBig)
            {
                size = TrendLineSize.Big;
            }
            else
            {
                size = TrendLineSize.Small;
            }

            UpdateLineWidthTool(size);

            for (int n = 0; n < this.displaySetting.groups.Length; n++)
            {
                displaySetting.groups[n].lineWidth = (int)size;
            }

            UpdateSettingToAllMonitor();
        }

        /// <summary>
        /// Only the focused group's zoneMode changes, and only the focused child receives the
        /// setting, flushed.
        /// </summary>
        private void OnSelectZone(object sender, RoutedEventArgs e)
        {
            TrendZone zone = TrendZone.Full;

            if (e.Source == btnZoneFull)
            {
                zone = TrendZone.Full;
            }
            else if (e.Source == btnZoneSlide)
            {
                zone = TrendZone.Slide;
            }
            else if (e.Source == btnZoneAuto)
            {
                zone = TrendZone.Auto;
            }
            else if (e.Source == btnZoneUser)
            {
                zone = TrendZone.User;
            }
            else
            {
                zone = TrendZone.Full;
            }

            UpdateZoneTypeTool(zone);

            var monitor = GetFocusMonitor();
            displaySetting.groups[monitor.GroupNo].zoneMode = (int)zone;
            monitor.UpdateSetting(displaySetting, true);
        }

        /// <summary>
        /// After zooming, the focused child's new scale is copied into dataPerLine of every group.
        /// Other children pick it up the next time they receive the setting, for example when they
        /// gain focus.
        /// </summary>
        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.ZoomIn();

                int scale = monitor.GetScale();
                for (int n = 0; n < displaySetting.groups.Length; n++)
                {
                    displaySetting.groups[n].dataPerLine = scale;
                }
            }
        }
        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.ZoomOut();

                int scale = monitor.GetScale();
                for (int n = 0; n < displaySetting.groups.Length; n++)
                {
                    displaySetting.groups[n].dataPerLine = scale;
                }
            }
        }

        /// <summary>
        /// Calls AutoZoomXAxis(true) here and AutoZoomXAxis(false) in OnZoomAutoFull. Both then
        /// copy the new scale to all groups, like the zoom buttons do.
        /// </summary>
        private void OnZoomAuto(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.AutoZoomXAxis(true);
                int scale = monitor.GetScale();
                for (int n = 0; n < displaySetting.groups.Length; n++)
                {
                    displaySetting.groups[n].dataPerLine = scale;
                }
            }
        }

        private void OnZoomAutoFull(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.AutoZoomXAxis(false);
                int scale = monitor.GetScale();
                for (int n = 0; n < displaySetting.groups.Length; n++)
                {
                    displaySetting.groups[n].dataPerLine = scale;
                }
            }
        }

        /// <summary>
        /// Y zoom acts on the focused child only and stores nothing in the settings; OnZoomOutY
        /// does the same.
        /// </summary>
        private void OnZoomInY(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.ZoomInYAxis();
            }
        }

        private void OnZoomOutY(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.ZoomOutYAxis();
            }
        }

        /// <summary>
        /// Adds no mark itself. It only raises AppendMarkEvent with cursor B as the position, the
        /// focused group's single bit as the mask, and the text box as the label. With no focus
        /// nothing is raised.
        /// </summary>
        private void OnAddMark(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                long groupMask = (1L << monitor.GroupNo);
                long cursorA, cursorB;
                monitor.GetCursor(out cursorA, out cursorB);

                if (AppendMarkEvent != null)
                {
                    AppendMarkEvent(this, 0, cursorB, groupMask, tbMark.Text);
                }
            }
        }

        /// <summary>
        /// Raises one AppendMarkEvent per tab, all at the focused child's cursor B. Each event
        /// carries that tab's own group bit rather than one combined mask.
        /// </summary>
        private void OnAddMarkAll(object sender, RoutedEventArgs e)
        {
            long cursorA, cursorB;
            var monitor = GetFocusMonitor();
            monitor.GetCursor(out cursorA, out cursorB);

            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var groupMonitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                long groupMask = (1L << groupMonitor.GroupNo);

                if (AppendMarkEvent != null)
                {
                    AppendMarkEvent(this, 0, cursorB, groupMask, tbMark.Text);
                }
            }
        }

        /// <summary>
        /// Orders the two cursors so that start &lt;= end: cursorA 500 and cursorB 200 give start
        /// 200 and end 500. Equal cursors take the else branch and give the same value for both.
        /// </summary>
        private void OnDeleteMark(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();
            long cursorA, cursorB;
            long start, end;
            monitor.GetCursor(out cursorA, out cursorB);

            if (cursorA < cursorB)
            {
                start = cursorA;
                end = cursorB;
            }
            else
            {
                start = cursorB;
                end = cursorA;
            }

            if (DeleteMarkEvent != null)
            {
                DeleteMarkEvent(this, 0, monitor.GroupNo, start, end);
            }
        }

        private void OnSelectMarkType(object sender, RoutedEventArgs e)
        {
            popupMarkType.IsOpen = true;
        }

        /// <summary>
        /// The clicked popup button is cloned through its XAML text so that its content can move to
        /// btnAddMark. A WPF element has only one logical parent, so the original content stays in
        /// the popup, and clearing the clone's content detaches it before reassignment. The copied
        /// Tag later selects the handler in OnAddSelectedTypeMark.
        /// </summary>
        private void OnSelectMarkClick(object sender, RoutedEventArgs e)
        {
            Button item = (Button)XamlReader.Parse(XamlWriter.Save((Button)sender));
            btnAddMark.ToolTip = item.ToolTip;
            btnAddMark.Tag = item.Tag;
            var content = item.Content;
            item.SetValue(ContentPresenter.ContentProperty, null);
            btnAddMark.Content = content;
            popupMarkType.IsOpen = false;
            e.Handled = true;
        }

        /// <summary>
        /// Dispatches on the add-mark button's Tag string set by OnSelectMarkClick. A null Tag
        /// means a plain mark, and a Tag matching none of the names adds nothing.
        /// </summary>
        private void OnAddSelectedTypeMark(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            if (btn.Tag != null)
            {
                if (btn.Tag.ToString() == "OnAddMark")
                {
                    OnAddMark(sender, e);
                }
                else if (btn.Tag.ToString() == "OnAddMarkAll")
                {
                    OnAddMarkAll(sender, e);
                }
                else if (btn.Tag.ToString() == "OnAddMarkSingle")
                {
                    OnAddMarkSingle(sender, e);
                }
                else if (btn.Tag.ToString() == "OnAddMarkRange")
                {
                    OnAddMarkRange(sender, e);
                }
                else if (btn.Tag.ToString() == "OnAddMarkVertical")
                {
                    OnAddMarkVertical(sender, e);
                }
                else if (btn.Tag.ToString() == "OnAddMarkChannel")
                {
                    OnAddMarkChannel(sender, e);
                }
            }
            else
            {
                OnAddMark(sender, e);
            }
        }

        private void OnAddMarkSingle(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();

            var waves = displaySetting.groups[monitor.GroupNo].waves.ToList();
            // Indices of the waves with use set, kept in array order.
            List<short> wavesDisplay = waves.FindAll(item => item.use).Select(item => item.index).ToList();

            //waves를 받아서 표시중인 item만 리스트로 만들고 그 태그만 다시 리스트로 만든다

            //만일 오름 차순으로 정렬 되어 있다면 새로 등록했을때 리스트에 가장 먼저 만들어지는 waveNo이다.
            //기본가정: 가장 먼저 waveNo는 0이 되어야 한다.
            if (!wavesDisplay.Exists(delegate(short item) { return (item == MarkNoteSettingPanel.stcWaveNo); }))
            {
                // When the remembered wave is not displayed, the first displayed wave is taken, or
                // 0 when none is shown. For example, displayed indices [3, 5] with a remembered 1
                // give 3. This also changes the static default used by later note marks.
                MarkNoteSettingPanel.stcWaveNo = (wavesDisplay.Count > 0) ? wavesDisplay[0] : 0;
            }
            int waveNo = MarkNoteSettingPanel.stcWaveNo;
            // Fixed starting offset of the note; editing a note later keeps x and y from its
            // parsed param.
            int x = 10;
            int y = 10;
            string text = tbMark.Text;
            bool showChNo = MarkNoteSettingPanel.stcShowChNo;
            bool showChName = MarkNoteSettingPanel.stcShowChName;
            bool showValue = MarkNoteSettingPanel.stcShowValue;
            bool showTime = MarkNoteSettingPanel.stcShowTime;

            long groupMask = (1L << monitor.GroupNo);
            long cursorA, cursorB;
            monitor.GetCursor(out cursorA, out cursorB);
            if (cursorA < 0)
            {
                //cursor가 없을때 표시는? 화면 맨 오른쪽...
                cursorA = dataProvider.NextNo - 1;
            }

            // The mark is placed at cursor A. With no cursor it goes to NextNo - 1; for example,
            // NextNo 1000 gives data number 999.
            string param = DataMarkHelper.MakeMarkNoteParam(waveNo, x, y, text, showChNo, showChName, showValue, showTime);
            if (AppendMarkEvent != null)
            {
                AppendMarkEvent(this, 0, cursorA, groupMask, param);
            }
        }
        /// <summary>
        /// A range mark needs both cursors, otherwise nothing is raised. It is anchored at cursor A
        /// with cursor B stored inside the param, a fixed font size of 0.5, and both diff flags on.
        /// </summary>
        private void OnAddMarkRange(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();

            string text = tbMark.Text;
            double fontSize = 0.5;
            bool showDiffInfo = true;
            bool showDiffTime = true;

            long groupMask = (1L << monitor.GroupNo);
            long cursorA;
            long cursorB;
            monitor.GetCursor(out cursorA, out cursorB);

            if (cursorA >= 0 && cursorB >= 0)
            {
                string param = DataMarkHelper.MakeMarkCursorParam(cursorB, text, fontSize, showDiffInfo, showDiffTime);
                if (AppendMarkEvent != null)
                {
                    AppendMarkEvent(this, 0, cursorA, groupMask, param);
                }
            }
        }
        /// <summary>
        /// The wave choice follows the same remembered-or-first-displayed rule as note marks, using
        /// MarkVerticalSettingPanel's static. The value range is derived from the wave's current
        /// Y-axis display range. Unlike the other add handlers, the focused GroupNo is passed as
        /// the second event argument instead of 0.
        /// </summary>
        private void OnAddMarkVertical(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();

            var waves = displaySetting.groups[monitor.GroupNo].waves.ToList();
            List<short> wavesDisplay = waves.FindAll(item => item.use).Select(item => item.index).ToList();

            //waves를 받아서 표시중인 item만 리스트로 만들고 그 태그만 다시 리스트로 만든다

            //만일 오름 차순으로 정렬 되어 있다면 새로 등록했을때 리스트에 가장 먼저 만들어지는 waveNo이다.
            //기본가정: 가장 먼저 waveNo는 0이 되어야 한다.
            if (!wavesDisplay.Exists(item => (item == MarkVerticalSettingPanel.stcWaveNo)))
            {
                MarkVerticalSettingPanel.stcWaveNo = (wavesDisplay.Count > 0) ? wavesDisplay[0] : 0;
            }
            int waveNo = MarkVerticalSettingPanel.stcWaveNo;
            double yMin = 0;
            double yMax = 0;
            string text = tbMark.Text;
            bool showDiffInfo = true;

            long groupMask = (1L << monitor.GroupNo);
            long cursorA, cursorB;
            monitor.GetCursor(out cursorA, out cursorB);
            if (cursorA < 0)
            {
                //cursor가 없을때 표시는? 화면 맨 오른쪽...
                cursorA = dataProvider.NextNo - 1;
            }

            GetMarkVerticalInitValue(monitor.GetTrendControl(), waveNo, out yMin, out yMax);

            string param = DataMarkHelper.MakeMarkVerticalParam(waveNo, yMin, yMax, text, showDiffInfo);
            if (AppendMarkEvent != null)
            {
                AppendMarkEvent(this, monitor.GroupNo, cursorA, groupMask, param);
            }
        }

        /// <summary>
        /// Reads the displayed Y range of waveNo from the trend and lets DataMarkHelper turn it
        /// into the mark's starting yMin and yMax.
        /// </summary>
        private void GetMarkVerticalInitValue(WTrendControl trend, int waveNo, out double yMin, out double yMax)
        {
            double yMinAxis = 0;
            double yMaxAxis = 0;
            trend.GetYAxisDisplayRange(waveNo, out yMinAxis, out yMaxAxis);

            DataMarkHelper.CalcMarkVerticalValueRange(yMinAxis, yMaxAxis, out yMin, out yMax);
        }

        /// <summary>
        /// Edits an existing vertical mark through a modal dialog. A param that does not parse, a
        /// cancelled dialog, or no actual change leaves the mark untouched. yMin and yMax carry
        /// over from the parsed param, and the chosen wave becomes the default for new vertical
        /// marks.
        /// </summary>
        private void OnChangeMarkVertical(MarkVertical markVertical)
        {
            var monitor = GetFocusMonitor();

            int waveNo;
            double yMin;
            double yMax;
            string text;
            bool showDiffInfo;
            if (DataMarkHelper.TryParseMarkVerticalParam(markVertical.Param, out waveNo, out yMin, out yMax, out text, out showDiffInfo))
            {
                List<WaveSetting> waveSettingList = displaySetting.groups[monitor.GroupNo].waves.ToList().FindAll(item => item.use);
                MarkVerticalSettingPanel panel = new MarkVerticalSettingPanel(dataProvider.Tags, waveSettingList, waveNo, text, showDiffInfo);

                string changeText = "";
                bool changeShowDiff = true;
                int changeWaveNo = 0;

                // The callback copies the panel's values into the locals above; they are compared
                // with the parsed values only when the dialog returns true.
                bool? result = new CustomDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_VerticalMarkSetting, true, panel, sender0 =>
                {
                    changeWaveNo = panel.waveSettingDisp.index;
                    changeText = panel.text;
                    changeShowDiff = panel.showDiffInfo;
                    return true;
                }) { Width = 500, Height = 200 }.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    if (waveNo != changeWaveNo ||
                        text != changeText ||
                        showDiffInfo != changeShowDiff)
                    {
                        MarkVerticalSettingPanel.stcWaveNo = changeWaveNo;

                        string param = DataMarkHelper.MakeMarkVerticalParam(changeWaveNo, yMin, yMax, changeText, changeShowDiff);
                        // UpdateMark uses the mark's own group bits, so every tab that shares the
                        // mark is updated, not just the focused one.
                        UpdateMark(markVertical, markVertical.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// A channel mark needs cursor A and is anchored there.
        /// </summary>
        private void OnAddMarkChannel(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();

            long groupMask = (1L << monitor.GroupNo);
            long cursorA, cursorB;
            monitor.GetCursor(out cursorA, out cursorB);
            if (cursorA >= 0)
            {
                List<int> waveList = new List<int>();
                List<int> digitalList = new List<int>();
                // Parameters are an empty wave list, an empty digital list, channel numbers shown,
                // and names and values hidden.
                string param = DataMarkHelper.MakeMarkChannelParam(waveList, digitalList, true, false, false);

                if (AppendMarkEvent != null)
                {
                    AppendMarkEvent(this, 0, cursorA, groupMask, param);
                }
            }
        }

        /// <summary>
        /// Only the three show flags are edited; the wave and digital lists are kept from the
        /// parsed param. Changed flags also become the static defaults on MarkChannelSettingPanel.
        /// </summary>
        private void OnChangeMarkChannel(MarkChannel markChannel)
        {
            List<int> waveList;
            List<int> digitalList;
            bool showChNo = true;
            bool showChName = true;
            bool showValue = true;
            bool changeShowChNo = true;
            bool changeShowChName = true;
            bool changeShowValue = true;
            if (DataMarkHelper.TryParseMarkChannelParam(markChannel.Param, out waveList, out digitalList, out showChNo, out showChName, out showValue))
            {
                MarkChannelSettingPanel panel = new MarkChannelSettingPanel(showChNo, showChName, showValue);

                bool? result = new CustomDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_ChannelMarkSetting, true, panel, sender0 =>
                {
                    changeShowChNo = panel.showChNo;
                    changeShowChName = panel.showChName;
                    changeShowValue = panel.showValue;
                    return true;
                }) { Width = 550, Height = 160 }.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    if (showChNo != changeShowChNo ||
                        showChName != changeShowChName ||
                        showValue != changeShowValue)
                    {
                        MarkChannelSettingPanel.stcShowChNo = changeShowChNo;
                        MarkChannelSettingPanel.stcShowChName = changeShowChName;
                        MarkChannelSettingPanel.stcShowValue = changeShowValue;

                        string param = DataMarkHelper.MakeMarkChannelParam(waveList, digitalList, changeShowChNo, changeShowChName, changeShowValue);
                        UpdateMark(markChannel, markChannel.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// Routes an activated mark to its editor by runtime type, tested in the order shown. The
        /// first matching type wins, and any other sender is ignored.
        /// </summary>
        private void OnSettingMark(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (sender is Mark)
                {
                    OnChangeMark(sender as Mark);
                }
                else if (sender is MarkNote)
                {
                    OnChangeMarkNote(sender as MarkNote);
                }
                else if (sender is MarkCursor)
                {
                    OnChangeMarkCursor(sender as MarkCursor);
                }
                else if (sender is MarkVertical)
                {
                    OnChangeMarkVertical(sender as MarkVertical);
                }
                else if (sender is MarkChannel)
                {
                    OnChangeMarkChannel(sender as MarkChannel);
                }
            }
        }

        /// <summary>
        /// When the param does not parse, the whole param is treated as the text and both flags as
        /// false, so a plain-text param can still be edited.
        /// </summary>
        private void OnChangeMark(Mark mark)
        {
            string text = "";
            string changeText = "";
            bool showTime = false;
            bool changeShowTime = false;
            bool lockMark = false;
            bool changeLockMark = false;
            if (!DataMarkHelper.TryParseMarkParam(mark.Param, ref text, ref showTime, ref lockMark))
            {
                text = mark.Param;
                showTime = false;
                lockMark = false;
            }

            MarkSettingPanel panel = new MarkSettingPanel(text, showTime, lockMark);
            bool? result = new CustomDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_MarkSetting, true, panel, sender0 =>
            {
                changeText = panel.text;
                changeShowTime = panel.showTime;
                changeLockMark = panel.lockMark;
                return true;
            }) { Width = 500, Height = 160 }.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                // Nothing is rewritten unless at least one value changed.
                if (text != changeText || showTime != changeShowTime || lockMark != changeLockMark)
                {
                    string param = DataMarkHelper.MakeMarkParam(changeText, changeShowTime, changeLockMark);
                    UpdateMark(mark, mark.DataNo, param);
                }
            }
        }

        /// <summary>
        /// The change values start true but are overwritten by the dialog callback before they are
        /// compared. x and y are kept from the parsed param, and changed values become the static
        /// defaults for new note marks.
        /// </summary>
        private void OnChangeMarkNote(MarkNote markNote)
        {
            var monitor = GetFocusMonitor();

            int changeWaveNo = 0;
            int waveNo = 0;
            int x = 0;
            int y = 0;
            string text = "";
            string changeText = "";
            bool showChNo = false;
            bool changeShowChNo = true;
            bool showChName = false;
            bool changeShowChName = true;
            bool showValue = false;
            bool changeShowValue = true;
            bool showTime = false;
            bool changeShowTime = true;
            if (DataMarkHelper.TryParseMarkNoteParam(markNote.Param, ref waveNo, ref x, ref y, ref text, ref showChNo, ref showChName, ref showValue, ref showTime))
            {
                var waveSettingList = displaySetting.groups[monitor.GroupNo].waves.ToList().FindAll(item => item.use);
                MarkNoteSettingPanel panel = new MarkNoteSettingPanel(dataProvider.Tags, waveSettingList, waveNo, text, showChNo, showChName, showValue, showTime);

                bool? result = new CustomDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_SingleMarkSetting, true, panel, sender0 =>
                {
                    changeWaveNo = panel.waveSettingDisp.index;
                    changeText = panel.text;
                    changeShowChNo = panel.showChNo;
                    changeShowChName = panel.showChName;
                    changeShowValue = panel.showValue;
                    changeShowTime = panel.showTime;
                    return true;
                }) { Width = 500, Height = 280 }.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    if (waveNo != changeWaveNo ||
                        text != changeText ||
                        showChNo != changeShowChNo ||
                        showChName != changeShowChName ||
                        showValue != changeShowValue ||
                        showTime != changeShowTime)
                    {
                        MarkNoteSettingPanel.stcWaveNo = changeWaveNo;
                        MarkNoteSettingPanel.stcShowChNo = changeShowChNo;
                        MarkNoteSettingPanel.stcShowChName = changeShowChName;
                        MarkNoteSettingPanel.stcShowValue = changeShowValue;
                        MarkNoteSettingPanel.stcShowTime = changeShowTime;

                        string param = DataMarkHelper.MakeMarkNoteParam(changeWaveNo, x, y, changeText, changeShowChNo, changeShowChName, changeShowValue, changeShowTime);
                        UpdateMark(markNote, markNote.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// The cursor position and font size from the parsed param are kept; only the text and the
        /// two diff flags come from the dialog.
        /// </summary>
        private void OnChangeMarkCursor(MarkCursor markCursor)
        {
            string changeText = "";
            bool changeShowDiffInfo = true;
            bool changeShowDiffTime = true;
            long cursor;
            string text;
            double fontSize;
            bool showDiffInfo;
            bool showDiffTime;
            if (DataMarkHelper.TryParseMarkCursorParam(markCursor.Param, out cursor, out text, out fontSize, out showDiffInfo, out showDiffTime))
            {
                MarkCursorSettingPanel panel = new MarkCursorSettingPanel(text, showDiffInfo, showDiffTime);

                bool? result = new CustomDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_RangeMarkSetting, true, panel, sender0 =>
                {
                    changeText = panel.text;
                    changeShowDiffInfo = panel.showDiffInfo;
                    changeShowDiffTime = panel.showDiffTime;
                    return true;
                }) { Width = 500, Height = 200 }.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    if (text != changeText || showDiffInfo != changeShowDiffInfo || showDiffTime != changeShowDiffTime)
                    {
                        string param = DataMarkHelper.MakeMarkCursorParam(cursor, changeText, fontSize, changeShowDiffInfo, changeShowDiffTime);
                        UpdateMark(markCursor, markCursor.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// Applies an edited param to every child whose group bit is set in mark.Group. For
        /// example, Group 6 (bits 1 and 2) updates the children with GroupNo 1 and 2.
        /// </summary>
        private void UpdateMark(MarkBase mark, long dataNo, string param)
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                long groupMask = (1L << monitor.GroupNo);

                if ((mark.Group & groupMask) > 0)
                {
                    monitor.UpdateMark(mark, dataNo, param);
                }
            }
        }

        /// <summary>
        /// Raises AlarmAckEvent first and then re-reads the provider's alarm-hold state, so the
        /// button stays enabled if a hold is still active after the handlers ran.
        /// </summary>
        private void OnAlarmAck(object sender, RoutedEventArgs e)
        {
            if (AlarmAckEvent != null)
            {
                AlarmAckEvent(sender, e);
            }

            //At Group Alarm Hold Update
            if (dataProvider != null)
            {
                btnAlarmAck.IsEnabled = dataProvider.GetAlarmHold();
            }
        }

        /// <summary>
        /// Minimize and maximize only swap which of the two buttons is visible and raise their
        /// event; the layout change itself is left to the subscribers.
        /// </summary>
        private void OnMinimizePanel(object sender, RoutedEventArgs e)
        {
            btnMinimizePanel.Visibility = Visibility.Collapsed;
            btnMaximizePanel.Visibility = Visibility.Visible;

            if (MinimizePanelEvent != null)
            {
                MinimizePanelEvent(sender, e);
            }

        }

        private void OnMaximizePanel(object sender, RoutedEventArgs e)
        {
            btnMinimizePanel.Visibility = Visibility.Visible;
            btnMaximizePanel.Visibility = Visibility.Collapsed;

            if (MaximizePanelEvent != null)
            {
                MaximizePanelEvent(sender, e);
            }

        }

        /// <summary>
        /// TrendFocusPreChanged is raised synchronously, before the focus moves. The focus update,
        /// the visibility switch and TrendFocusChanged run later through BeginInvoke, so until then
        /// GetFocusMonitor still returns the previous tab.
        /// </summary>
        private void OnGroupMonitorChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TrendFocusPreChanged != null)
            {
                TrendFocusPreChanged(this, null);
            }

            // 아래 코드는 MediaPlayer와 TabControl SelectionChanged를 같이 사용할때 Dead Lock이 걸려서 memeory leak되는 것을 피하기 위해 적용함
            // http://social.msdn.microsoft.com/forums/wpf/en-us/f6b3ed79-a644-4da4-9651-5f9524f508c7/deadlock-problem
            //
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                focusTabItem = tabControlGroupMonitor.SelectedItem as TabItem;
                if (focusTabItem!=null)
                {
                    var monitor = focusTabItem.Content as WSingleGroupMonitorPanel;
                    // The zone buttons follow the newly focused group, because zone is stored per
                    // group.
                    UpdateZoneTypeTool((TrendZone)displaySetting.groups[monitor.GroupNo].zoneMode);
                    focusTrend = monitor.GetTrendControl();

                    // Only the newly focused child is shown; every other child gets visible false
                    // with the same trend and digital flags.
                    for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
                    {
                        var item = tabControlGroupMonitor.Items[n] as TabItem;
                        var groupMonitor = item.Content as WSingleGroupMonitorPanel;

                        groupMonitor.SetVisible(groupMonitor == monitor, (btnShowTrend.IsChecked.Value || btnShowBoth.IsChecked.Value), (showDigitalMonitor && (btnShowDigital.IsChecked.Value || btnShowBoth.IsChecked.Value)));
                    }
                }

                // The focused child receives the shared setting, flushed, which also brings it any
                // scale or line-width changes made while it was hidden.
                UpdateSettingToFocusMonitor();

                if (TrendFocusChanged != null)
                {
                    TrendFocusChanged(this, null);
                }
            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// Hides the cursor of the focused child only.
        /// </summary>
        private void OnEraseCursor(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();

            if (monitor != null)
            {
                monitor.HideCursor();
            }
        }

        /// <summary>
        /// The flag is stored for all groups but applied right away only to the focused child.
        /// </summary>
        private void OnCursorValue(object sender, RoutedEventArgs e)
        {
            bool showCursorValue = btnCursorValue.IsChecked.Value;

            for (int n = 0; n < displaySetting.groups.Length; n++)
            {
                displaySetting.groups[n].showCursorValue = showCursorValue;
            }

            var monitor = GetFocusMonitor();
            if (monitor != null)
            {
                monitor.ShowCursorValue(showCursorValue);
            }
        }

        /// <summary>
        /// All three view buttons go through SetMonitorType, so the button checks and the child
        /// visibility stay in step.
        /// </summary>
        private void OnShowTrend(object sender, RoutedEventArgs e)
        {
            SetMonitorType(MonitorType.Trend);
        }

        private void OnShowDigital(object sender, RoutedEventArgs e)
        {
            SetMonitorType(MonitorType.Digital);
        }

        private void OnShowBoth(object sender, RoutedEventArgs e)
        {
            SetMonitorType(MonitorType.Both);
        }

        private void OnSettingClicked(object sender, RoutedEventArgs e)
        {
            if (DetailSettingEvent != null)
            {
                DetailSettingEvent(sender, e);
            }
        }

        private void OnMarkValueChanged(object sender, EventArgs e)
        {
            if (MarkValueChanged != null)
            {
                MarkValueChanged(sender, e);
            }
        }

        /// <summary>
        /// Restore and max flip normalWindow and notify both visibilities, so that, while the tool
        /// is enabled, exactly one of the two window buttons shows.
        /// </summary>
        private void OnRestoreWindow(object sender, RoutedEventArgs e)
        {
            normalWindow = true;
            OnPropertyChanged("MaxWindowToolVisibility");
            OnPropertyChanged("RestoreWindowToolVisibility");

            if (RestoreWindowEvent != null)
            {
                RestoreWindowEvent(this, null);
            }
        }

        private void OnMaxWindow(object sender, RoutedEventArgs e)
        {
            normalWindow = false;
            OnPropertyChanged("MaxWindowToolVisibility");
            OnPropertyChanged("RestoreWindowToolVisibility");

            if (MaxWindowEvent != null)
            {
                MaxWindowEvent(this, null);
            }
        }

        /// <summary>
        /// Every child gets the new auto-X mode, and when it is turned on only the focused child
        /// also zooms at once through ZoomAuto(false). The state is saved to displaySetting.autoX,
        /// and the X zoom buttons are enabled only while auto is off.
        /// </summary>
        private void OnAutoX(object sender, RoutedEventArgs e)
        {
            var monitor = GetFocusMonitor();

            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var groupMonitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;

                groupMonitor.SetZoomAutoMode(btnAutoX.IsChecked.Value);
                if (btnAutoX.IsChecked.Value && groupMonitor == monitor)
                {
                    groupMonitor.ZoomAuto(false);
                }
            }

            IsZoomXEnable = !btnAutoX.IsChecked.Value;
            displaySetting.autoX = btnAutoX.IsChecked.Value;		//디스플레이 세팅의 auto_x 설정값 저장
            OnPropertyChanged("IsZoomXEnable");
        }

        /// <summary>
        /// Works like OnAutoX for the Y axis, but no child zooms immediately.
        /// </summary>
        private void OnAutoY(object sender, RoutedEventArgs e)
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.SetYZoomAutoMode(btnAutoY.IsChecked.Value);
            }

            IsZoomYEnable = !btnAutoY.IsChecked.Value;
            displaySetting.autoY = btnAutoY.IsChecked.Value;		//디스플레이 세팅의 auto_y 설정값 저장
            OnPropertyChanged("IsZoomYEnable");
        }

        /// <summary>
        /// Clip mode is applied to all children and is not stored in the setting.
        /// </summary>
        private void OnTrendClipY(object sender, RoutedEventArgs e)
        {
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.SetLimitMode(btnClipY.IsChecked.Value);
            }
        }
        #endregion

        #region [monitor toolbar functions]
        /// <summary>
        /// The toolbar's line-width, zone and cursor-value buttons follow the first group with use
        /// set; with no used group they are left unchanged. The zoom enables are always recomputed
        /// from the auto buttons and announced.
        /// </summary>
        private void UpdateToolButton()
        {
            GroupSetting group = null;

            for (int n = 0; n < displaySetting.groups.Length; n++)
            {
                if (displaySetting.groups[n].use)
                {
                    group = displaySetting.groups[n];
                    break;
                }
            }

            if (group != null)
            {
                UpdateZoneTypeTool((TrendZone)group.zoneMode);
                UpdateLineWidthTool((TrendLineSize)group.lineWidth);
                UpdateCursorValueTool(group.showCursorValue);
            }

            IsZoomXEnable = !btnAutoX.IsChecked.Value;
            IsZoomYEnable = !btnAutoY.IsChecked.Value;
            OnPropertyChanged("IsZoomXEnable");
            OnPropertyChanged("IsZoomYEnable");
        }

        /// <summary>
        /// Exactly one zone button ends up checked for a defined zone; a value matching none of the
        /// four clears them all.
        /// </summary>
        private void UpdateZoneTypeTool(TrendZone zone)
        {
            btnZoneFull.IsChecked = (zone == TrendZone.Full);
            btnZoneSlide.IsChecked = (zone == TrendZone.Slide);
            btnZoneAuto.IsChecked = (zone == TrendZone.Auto);
            btnZoneUser.IsChecked = (zone == TrendZone.User);
        }

        private void UpdateLineWidthTool(TrendLineSize size)
        {
            btnLineSmall.IsChecked = (size == TrendLineSize.Small);
            btnLineNormal.IsChecked = (size == TrendLineSize.Normal);
            btnLineBig.IsChecked = (size == TrendLineSize.Big);
        }

        private void UpdateCursorValueTool(bool show)
        {
            btnCursorValue.IsChecked = show;
        }

        /// <summary>
        /// flush defaults to true, and the only caller in this control relies on that default.
        /// </summary>
        private void UpdateSettingToFocusMonitor(bool flush = true)
        {
            var focusMonitor = GetFocusMonitor();

            if (focusMonitor != null)
            {
                focusMonitor.UpdateSetting(displaySetting, flush);
            }

        }

        /// <summary>
        /// All children get the setting; the flag is true only for the focused child.
        /// </summary>
        private void UpdateSettingToAllMonitor()
        {
            var activeMonitor = GetFocusMonitor();

            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var groupMonitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                groupMonitor.UpdateSetting(displaySetting, groupMonitor == activeMonitor);
            }
        }

        /// <summary>
        /// Sets the three view buttons, then shows only the focused child. Trend is shown for Trend
        /// or Both, and digital for Digital or Both, but only while showDigitalMonitor is true.
        /// Both with the digital monitor enabled gives (true, true), and Digital with it disabled
        /// gives (false, false). With no focus every child is hidden.
        /// </summary>
        private void SetMonitorType(MonitorType monitorType)
        {
            btnShowTrend.IsChecked = (monitorType == MonitorType.Trend);
            btnShowDigital.IsChecked = (monitorType == MonitorType.Digital);
            btnShowBoth.IsChecked = (monitorType == MonitorType.Both);

            var monitor = GetFocusMonitor();
            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var item = tabControlGroupMonitor.Items[n] as TabItem;
                var groupMonitor = item.Content as WSingleGroupMonitorPanel;

                groupMonitor.SetVisible(groupMonitor == monitor, (btnShowTrend.IsChecked.Value || btnShowBoth.IsChecked.Value), (showDigitalMonitor && (btnShowDigital.IsChecked.Value || btnShowBoth.IsChecked.Value)));
            }
        }
        #endregion

        #region [misc private functions]
        /// <summary>
        /// Children are hidden and collected before Items.Clear, because afterwards the list is the
        /// only remaining route to them. FinalizePanel runs only after they have been removed from
        /// the tab control.
        /// </summary>
        private void ClearGroupMonitor()
        {
            List<WSingleGroupMonitorPanel> monitorList = new List<WSingleGroupMonitorPanel>();

            for (int n = 0; n < tabControlGroupMonitor.Items.Count; n++)
            {
                var monitor = (tabControlGroupMonitor.Items[n] as TabItem).Content as WSingleGroupMonitorPanel;
                monitor.SetVisible(false, false, false);
                monitorList.Add(monitor);
            }

            tabControlGroupMonitor.Items.Clear();

            foreach (var item in monitorList)
            {
                item.FinalizePanel();
            }
        }
        #endregion
    }
}
