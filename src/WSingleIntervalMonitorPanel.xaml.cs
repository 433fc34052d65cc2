/*
 * Hosts one interval group's trend/digital chart (monitorPanel), its status tab panel
 * (cursorPanel, a WStatusPanel) and an optional block view, and keeps them in step. The
 * constructor wires the two children to each other and re-raises their cursor, update-mode, tab,
 * zone, mouse and mark events through this control's public delegates. Some of these pass this
 * control as sender and some pass the original sender. Setup must run first, because it stores the
 * provider and DisplaySetting that most later methods read, sets up both children and replays the
 * stored marks onto the chart. Later calls mostly forward to monitorPanel. Group settings such as
 * line width, zone mode and cursor-value display are written into displaySetting.groups[GroupNo]
 * and then pushed back to the chart.
 */
using MelviRix.Data;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using MelviRix.WPF.Controls;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Carries the status panel's selected tab index to StatusPanelChangedEvent listeners.
    /// WStatusPanel uses 0 for the RT tab, 1 for the max/min tab and 2 for the cursor tab.
    /// </summary>
    public class TrendStatusPanelChangedArgs : EventArgs
    {
        public int SelectIndex { get; set; }
    }

    /// <summary>   WSingleIntervalMonitorPanel.xaml에 대한 상호 작용 논리 </summary>
    public partial class WSingleIntervalMonitorPanel : UserControl
    {
        /// <summary>
        /// Set only by Setup; GetAlarmHold returns false while it is still null.
        /// </summary>
        private IDataProvider provider;
        /// <summary>
        /// The DisplaySetting passed to Setup. Mark, line-width, zone and cursor-value changes
        /// write into it, so methods that index its groups need Setup to have run first.
        /// UpdateDisplaySetting forwards another setting without replacing this field.
        /// </summary>
        private DisplaySetting displaySetting;

        /// <summary>   Event fired when the update mode changed. </summary>
        public UpdateModeChangedEventHandler UpdateModeChanged;
        /// <summary>   Event fired when the cursor changed. </summary>
        public TrendCursorChangedEvent CursorChangedEvent;
        /// <summary>   Event fired when the mouse down event happend. </summary>
        public MouseEventHandler MouseDownEventHandler;
        /// <summary>   Event fired when the status panel changed. </summary>
        public event EventHandler<TrendStatusPanelChangedArgs> StatusPanelChangedEvent;
        /// <summary>
        /// These four are re-raised from monitorPanel. ZoneTypeChanged, MarkActivated and
        /// MarkDeleted keep the chart's sender, while MarkValueChanged is raised with the stored
        /// mark number as sender.
        /// </summary>
        public EventHandler ZoneTypeChanged;
        public EventHandler MarkActivated;
        public EventHandler MarkValueChanged;
        public EventHandler MarkDeleted;
        /// <summary>   Gets or sets a value indicating whether this object is first. </summary>
        ///
        /// <value> true if this object is first, false if not. </value>
        public bool IsFirstPanel
        {
            get
            {
                return isFirst;
            }
            set
            {
                // The maximize and minimize buttons are shown only on the first panel, and
                // OnMinimize and OnMaximize toggle them only while this is true.
                isFirst = value;
                this.btnMaximizePanel.Visibility = isFirst ? Visibility.Visible : Visibility.Collapsed;
                this.btnMinimizePanel.Visibility = isFirst ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private bool isFirst;

        /// <summary>
        /// Cached copies of the auto-zoom flags, set by SetZoomAutoMode and SetYZoomAutoMode and
        /// read back by GetAutoZoomX and GetAutoZoomY without asking the chart.
        /// </summary>
        private bool autoZoomX = false;
        private bool autoZoomY = false;
        /// <summary>
        /// The last visibility given to SetItemVisibility, used so the RT tab is selected only when
        /// the items change to visible from something else.
        /// </summary>
        private Visibility statusItemVisibility = Visibility.Collapsed;
        GroupMonitorType monitorType;

        /// <summary>   Gets a value indicating whether this object is history wave. </summary>
        ///
        /// <value> true if this object is history wave, false if not. </value>
        public bool IsHistoryWave
        {
            get
            {
                // With no trend chart the panel reports a live wave (false), and the setter below
                // does nothing.
                return monitorPanel.trend != null ? monitorPanel.trend.IsHistoryWave : false;
            }

            set
            {
                if (monitorPanel.trend != null)
                    monitorPanel.trend.IsHistoryWave = value;
            }
        }

        /// <summary>   Gets the group no. </summary>
        ///
        /// <value> The group no. </value>
        public int GroupNo { get { return monitorPanel.GroupNo; } }
        /// <summary>
        /// Assigned by Setup and shown in the interval label; separate from GroupNo, which is read
        /// from the chart.
        /// </summary>
        public int MonitorGroupNo { get; private set; } = 0;

        /// <summary>   Constructor. </summary>
        ///
        public WSingleIntervalMonitorPanel()
        {
            // The child controls exist only after InitializeComponent, so all the wiring below has
            // to follow it.
            this.InitializeComponent();
            // A cursor move on the chart updates the status panel's cursor values first, then is
            // re-raised with this control as sender.
            monitorPanel.CursorChangedEvent += (sender, cursorA, cursorB) =>
            {
                // Update Cursor's Status
                cursorPanel.UpdateCursor(cursorA, cursorB);
                if (CursorChangedEvent != null)
                    CursorChangedEvent(this, cursorA, cursorB);
            };
            monitorPanel.UpdateModeChanged += (UpdateMode newMode) =>
            {
                if (UpdateModeChanged != null)
                    UpdateModeChanged(this, newMode);
            };
            // Re-applies the stored displaySetting to the chart with a flush; before Setup runs,
            // that field is still null.
            cursorPanel.DisplaySettingChanged += (sender, args) =>
            {
                monitorPanel.UpdateSetting(displaySetting, true);
            };
            // WStatusPanel.OnCursorChanged invokes this before updating its own cursor control, so
            // only the chart and outside listeners are updated here.
            cursorPanel.CursorChanged += (sender, cursorA, cursorB) =>
            {
                monitorPanel.UpdateCursor(cursorA, cursorB);
                if (CursorChangedEvent != null)
                    CursorChangedEvent(this, cursorA, cursorB);
            };

            // Raised when the status panel's tab selection handler runs while its fire flag is
            // set, so an index synced through SetStatusPanel does not echo back out.
            cursorPanel.SelectedTabPageChanged += (sender, args) =>
            {
                if (StatusPanelChangedEvent != null)
                    StatusPanelChangedEvent(this, new TrendStatusPanelChangedArgs()
                    {
                        SelectIndex = cursorPanel.SelectedTabPage,
                    });
            };
            // Choosing a channel in any status tab makes that wave the chart's active Y axis; the
            // group number is not used.
            cursorPanel.SelectChannelChanged += (object sender, int groupNo, int waveNo) =>
            {
                monitorPanel.SetActiveYAxisNo(waveNo);
            };
            monitorPanel.ZoneTypeChanged += (s, args) =>
            {
                if (ZoneTypeChanged != null)
                {
                    ZoneTypeChanged(s, args);
                }
            };
            monitorPanel.MouseDownEventHandler += (object s, MouseEventArgs e) =>
                {
                    if (MouseDownEventHandler != null)
                        MouseDownEventHandler(this, e);
                };
            monitorPanel.MarkActivated += (object s, EventArgs e) =>
            {
                if (MarkActivated != null)
                    MarkActivated(s, e);
            };
            monitorPanel.MarkValueChanged += (object s, EventArgs e) =>
            {
                // AddMark returns the stored mark number. The event is raised with that number as
                // sender, and only when it is 0 or more; a null setting or a sender that is not a
                // MarkBase stays at -1.
                int markNo = -1;
                if (displaySetting != null)
                {
                    MarkBase mark = s as MarkBase;
                    if (mark != null)
                    {
                        markNo = displaySetting.AddMark(mark.GetDataMark());
                    }
                }
                if (markNo >= 0) MarkValueChanged?.Invoke(markNo, e);
            };
            // Assigned with = rather than +=, so this lambda replaces any handler that
            // monitorPanel.MarkDeleted already held.
            monitorPanel.MarkDeleted = (object s, EventArgs e) =>
            {
                MarkDeleted?.Invoke(s, e);
            };

            // The IsFirstPanel setter makes both buttons visible. The RT and max/min tabs then
            // start collapsed with the cursor tab selected.
            this.IsFirstPanel = true;
            SetItemVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// Sets the status tab from outside, for example to match another panel.
        /// WStatusPanel.SyncSelectedIndex holds its fire flag off during the change, so
        /// StatusPanelChangedEvent is not raised again.
        /// </summary>
        internal void SetStatusPanel(int selectIndex)
        {
            cursorPanel.SyncSelectedIndex(selectIndex);
        }

        /// <summary>
        /// Shows or hides the RT and max/min tabs together. Collapsing always selects the cursor
        /// tab, while showing selects the RT tab only when the visibility actually changes.
        /// Example: Collapsed then Visible selects RT, and a second Visible keeps whatever tab the
        /// user picked.
        /// </summary>
        public void SetItemVisibility(Visibility visibility)
        {
            cursorPanel.SetMaxMinItemVisibility(visibility);
            cursorPanel.SetRtItemVisibility(visibility);
            if (visibility == Visibility.Collapsed)
            {
                cursorPanel.ActiveCursorCtrl();
            }
            else if (visibility != statusItemVisibility)
            {
                cursorPanel.ActiveRTCtrl();
            }
            statusItemVisibility = visibility;
        }

        /// <summary>
        /// Must be called before most other members. Both children receive the provider and setting
        /// before the stored marks are appended, each mark with flush false.
        /// </summary>
        public void Setup(int monitorGroupNo, IDataProvider provider, DisplaySetting setting, int groupNo)
        {
            this.MonitorGroupNo = monitorGroupNo;
            this.provider = provider;
            displaySetting = setting;
            // The label is built from the resource prefix, then the monitor group number, then the
            // interval formatted by GetIntervalString.
            intervalLabel.Content = Resource.IDS_MonitorGroup + monitorGroupNo.ToString() 
                + " : " + GetIntervalString(provider.Interval);
            monitorPanel.Setup(provider, displaySetting, groupNo);
            cursorPanel.Setup(provider, displaySetting, groupNo);
            // Replays every mark already held in the setting onto the chart under its stored
            // MarkNo, so the setting and the chart share mark numbers.
            foreach (int key in setting.dataMarks.Keys)
            {
                DataMark mark = setting.dataMarks[key];
                monitorPanel.AppendMark(mark.MarkNo, mark.dataNo, mark.groupMask, mark.label, false);
            }
            
        }
        public void SetMaxScale(int scale)
        {
            monitorPanel.SetMaxScale(scale);
        }
        public void SetMinScale(int scale)
        {
            monitorPanel.SetMinScale(scale);
        }
 
        /// <summary>
        /// Clears the status panel's cursor and channel delegates, which drops the handlers wired
        /// in the constructor, then lets the chart finalize. DisplaySettingChanged and
        /// SelectedTabPageChanged stay wired.
        /// </summary>
        public void FinalizePanel()
        {
            cursorPanel.CursorChanged = null;
            cursorPanel.SelectChannelChanged = null;
            monitorPanel.FinalizePanel();
        }
        /// <summary>
        /// Refreshes the trend and digital views with the given flush. Then it refreshes the status
        /// panel's RT and max/min values, which always update with flush true.
        /// </summary>
        public void UpdateData(bool flush)
        {
            monitorPanel.trend.UpdateData(flush);
            monitorPanel.digital.UpdateData(flush);
            cursorPanel.UpdateValue();
        }

        public bool GetAlarmHold()
        {
            bool ret = false;
            if (provider != null) ret = provider.GetAlarmHold();
            return ret;
        }

        /// <summary>
        /// Pushes the given setting to the chart and re-runs the full status panel setup for the
        /// chart's group. The stored displaySetting field is not replaced, so later group edits
        /// still go to the setting passed to Setup.
        /// </summary>
        public void UpdateDisplaySetting(DisplaySetting setting, bool flush = true)
        {
            monitorPanel.UpdateSetting(setting, flush);
            cursorPanel.Setup(provider, setting, GroupNo);
        }
        /// <summary>
        /// Refreshes only the status panel's cursor control from the stored setting. It first falls
        /// back to the cursor tab if the selected RT or max/min tab is collapsed.
        /// </summary>
        public void Update()
        {
            cursorPanel.UpdateDisplaySetting(displaySetting);
        }
        public void SetBorder(System.Windows.Media.Brush border)
        {
            monitorPanel.SetBorder(border);
        }

        public int GetScale()
        {
            return monitorPanel.GetScale();
        }

        /// <summary>
        /// The block view is set up with the provider on every show; hiding only collapses it.
        /// </summary>
        public void ShowDataBlockView(bool show = true)
        {
            this.blockView.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (show == true)
            {
                this.blockView.Setup(provider);
            }
        }
        /// <summary>
        /// Converts both times to clamped data numbers through GetCursorValue, then sets the same
        /// pair on the chart and on the status panel.
        /// </summary>
        public void UpdateCursor(DateTime dtA, DateTime dtB)
        {
            long cursorA, cursorB;
            GetCursorValue(dtA, dtB, out cursorA, out cursorB);
            monitorPanel.UpdateCursor(cursorA, cursorB);
            cursorPanel.UpdateCursor(cursorA, cursorB);
        }
        /// <summary>
        /// Moves the cursors to dtA and dtB first, so the returned cursor data model describes
        /// those times; the visible cursors move as a side effect.
        /// </summary>
        public ChannelCursorDataModel GetDataModel(DateTime dtA, DateTime dtB)
        {
            UpdateCursor(dtA, dtB);
            return cursorPanel.GetDataModel();
        }
        public DateTime GetCursorTime(long cursor)
        {
            return monitorPanel.GetCursorTime(cursor);
        }

        public void SetUpdateMode(UpdateMode mode)
        {
            monitorPanel.SetUpdateMode(mode);
        }
        public UpdateMode GetUpdateMode()
        {
            return monitorPanel.GetUpdateMode();
        }
        public void SetVisible(bool monitorVisible, bool trendVisible, bool digitalVisible)
        {
            monitorPanel.SetVisible(monitorVisible, trendVisible, digitalVisible);
        }
        /// <summary>
        /// BothH lays the chart out horizontally and any other value lays it out vertically. The
        /// trend view is hidden only for Digital and the digital view only for Trend. So Trend
        /// gives (true, true, false), Digital gives (true, false, true), and other types show both.
        /// </summary>
        public void SetMonitorType(GroupMonitorType monitorType)
        {
            this.monitorType = monitorType;
            if (monitorType == GroupMonitorType.BothH)
                SetOritation(Orientation.Horizontal);
            else
                SetOritation(Orientation.Vertical);
            monitorPanel.SetVisible(true, monitorType != GroupMonitorType.Digital, monitorType != GroupMonitorType.Trend);
        }
        public GroupMonitorType GetMonitorType()
        {
            return monitorType;
        }
        public void SetOritation(Orientation o)
        {
            monitorPanel.SetOritation(o);
        }
        public void ZoomIn()
        {
            monitorPanel.ZoomIn();
        }
        public void ZoomOut()
        {
            monitorPanel.ZoomOut();
        }
        public void ZoomAuto(bool useCursor = true)
        {
            monitorPanel.ZoomAuto(useCursor);
        }
        public void AutoZoomXAxis(bool useCursor = true)
        {
            monitorPanel.AutoZoomXAxis(useCursor);
        }

        public void ZoomInYAxis()
        {
            monitorPanel.ZoomInYAxis();
        }
        public void ZoomOutYAxis()
        {
            monitorPanel.ZoomOutYAxis();
        }
        /// <summary>
        /// Caches the flag for GetAutoZoomX as well as passing it to the chart.
        /// </summary>
        public void SetZoomAutoMode(bool auto)
        {
            autoZoomX = auto;
            monitorPanel.SetZoomAutoMode(auto);
        }
        public void SetYZoomAutoMode(bool auto)
        {
            autoZoomY = auto;
            monitorPanel.SetYZoomAutoMode(auto);
        }
        /// <summary>
        /// The minimized state shows the status panel beside the chart, and only the first panel
        /// swaps its maximize and minimize buttons.
        /// </summary>
        public void OnMinimize()
        {
            if (IsFirstPanel)
            {
                // Toggle visibility of buttons
                this.btnMaximizePanel.Visibility = Visibility.Visible;
                this.btnMinimizePanel.Visibility = Visibility.Collapsed;
            }
            cursorPanel.Visibility = Visibility.Visible;
        }
        public void OnMaximize()
        {
            if (IsFirstPanel)
            {
                // Toggle visibility of buttons
                this.btnMaximizePanel.Visibility = Visibility.Collapsed;
                this.btnMinimizePanel.Visibility = Visibility.Visible;
            }
            cursorPanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Minimized is inferred from the status panel's visibility, which OnMinimize and
        /// OnMaximize set.
        /// </summary>
        public bool IsMinized()
        {
            return cursorPanel.Visibility == Visibility.Visible;
        }
        /// <summary>
        /// Returns null while maximized, because the status panel is collapsed then.
        /// </summary>
        public WStatusPanel GetStatusPanel()
        {
            if (cursorPanel.Visibility == Visibility.Visible)
                return cursorPanel;
            else
                return null;
        }

        public void GetCursor(out Int64 cursorA, out Int64 cursorB)
        {
            monitorPanel.GetCursor(out cursorA, out cursorB);
        }
        /// <summary>
        /// Reads the chart's cursors as data numbers and maps each one back to a time with
        /// GetCursorTime.
        /// </summary>
        public void GetCursor(out DateTime cursorA, out DateTime cursorB)
        {
            Int64 iCursorA, iCursorB;
            GetCursor(out iCursorA, out iCursorB);
            cursorA = GetCursorTime(iCursorA);
            cursorB = GetCursorTime(iCursorB);
        }
        public void HideCursor()
        {
            monitorPanel.HideCursor();
        }

        /// <summary>
        /// Stores the choice in the group's setting so that ShowCursor reads it back;
        /// displaySetting must already be set by Setup.
        /// </summary>
        public void ShowCursorValue(bool visible)
        {
            monitorPanel.ShowCursorValue(visible);
            displaySetting.groups[this.GroupNo].showCursorValue = visible;
        }
        public bool ShowCursor
        {
            get
            {
                return displaySetting.groups[this.GroupNo].showCursorValue;
            }
        }
        /// <summary>
        /// The enum is stored as its integer value, and the whole setting is re-pushed with a
        /// flush, which also re-runs the status panel setup. GetTrendLineSize casts the value back.
        /// </summary>
        public void UpdateLineSize(TrendLineSize lineSize)
        {
            displaySetting.groups[this.GroupNo].lineWidth = (int)lineSize;
            UpdateDisplaySetting(displaySetting, true);
        }
        /// <summary>
        /// Same pattern as UpdateLineSize, applied to the zone mode and read back by
        /// GetSelectedZoneType.
        /// </summary>
        public void UpdateZoneType(TrendZone zone)
        {
            displaySetting.groups[this.GroupNo].zoneMode = (int)zone;
            UpdateDisplaySetting(displaySetting, true);
        }
        public TrendLineSize GetTrendLineSize()
        {
            return (TrendLineSize)displaySetting.groups[this.GroupNo].lineWidth;
        }
        public TrendZone GetSelectedZoneType()
        {
            return (TrendZone)displaySetting.groups[this.GroupNo].zoneMode;
        }
        public bool GetAutoZoomX()
        {
            return autoZoomX;
        }
        public bool GetAutoZoomY()
        {
            return autoZoomY;
        }

        public System.Drawing.Image GetImage()
        {
            return monitorPanel.GetImage();
        }

        public Bitmap PrintToImage(double ratio = 1.0)
        {
            return monitorPanel.PrintToImage(ratio);
        }
        public Bitmap PrintToRangeImage(int bmWidth = 0, int bmHeight = 0, double ratio = 1.0)
        {
            return monitorPanel.PrintToRangeImage(bmWidth, bmHeight, ratio);
        }

        public void Print(Graphics gr, float xScale, float yScale, int x, int y, int width, int height, long startNo, long endNo, double gridTime, out long pageEndDataNo, bool printOut = true)
        {
            monitorPanel.Print(gr, xScale, yScale, x, y, width, height, startNo, endNo, gridTime, out pageEndDataNo, printOut);
        }
        public int GetTrendImageWidth()
        {
            return this.monitorPanel.GetImage().Width;
        }
        /// <summary>
        /// The setting assigns the mark number (MarkNo -1 is passed in), and that number is reused
        /// for the chart mark so both stay keyed the same. Both timestamps hold the local time of
        /// the call.
        /// </summary>
        public void AddMark(long dataNo, long groupMask, string mark, bool flush = true)
        {
            DataMark dataMark = new DataMark
            {
                MarkNo = -1,
                dataNo = dataNo,
                groupMask = groupMask,
                label = mark,
                time = DateTime.Now,
                dataTime = DateTime.Now,
            };
            int markNo = displaySetting.AddMark(dataMark);
            monitorPanel.AppendMark(markNo, dataNo, groupMask, mark, flush);
        }
        /// <summary>
        /// The group becomes a one-bit mask, for example groupNo 3 gives 1L &lt;&lt; 3 = 8. C# uses
        /// only the low six bits of a long shift count, so groupNo 64 gives the same mask as 0. The
        /// chart removes its marks in the range without any mask.
        /// </summary>
        public void DeleteMark(int groupNo, long start, long end)
        {
            displaySetting.DeleteMark(1L << groupNo, start, end);
            monitorPanel.DeleteMark(start, end);
        }
        /// <summary>
        /// Only the chart is updated here; displaySetting is not touched.
        /// </summary>
        public void UpdateMark(MarkBase mark, long dataNo, string param)
        {
            monitorPanel.UpdateMark(mark, dataNo, param);
        }
        /// <summary>
        /// Removes the mark from the setting through its data mark, then from the chart.
        /// </summary>
        public void DeleteMark(MarkBase mark)
        {
            displaySetting.DeleteMark(mark.GetDataMark());
            monitorPanel.DeleteMark(mark);
        }

        public void GetYAxisDisplayRange(int waveNo, out double yMin, out double yMax)
        {
            monitorPanel.GetYAxisDisplayRange(waveNo, out yMin, out yMax);
        }

        /// <summary>
        /// Picks the unit by size: below 0.001 s in microseconds, below 1 s in milliseconds,
        /// otherwise seconds in the default number format. The int cast truncates, for example
        /// 0.0009765625 becomes 976.5625 and shows "976μs". Likewise 0.5 shows "500ms", and 2.5
        /// shows "2.5s".
        /// </summary>
        public string GetIntervalString(double interval)
        {
            string retString = string.Empty;
            if (interval < 0.001)
                retString = ((int)(interval * 1000000)).ToString() + "μs";
            else if (interval < 1.0)
                retString = ((int)(interval * 1000)).ToString() + "ms";
            else
                retString = interval.ToString() + "s";
            return retString;
        }

        #region private methods

        /// <summary>
        /// Writes the same data-per-line scale into every group of the stored setting; nothing is
        /// pushed to the chart here.
        /// </summary>
        private void UpdateAllScales(int scale)
        {
            for (int i = 0; i < displaySetting.groups.Length; i++)
            {
                displaySetting.groups[i].dataPerLine = scale;
            }
        }

        /// <summary>
        /// A DateTime.MinValue input counts as unset and takes the other time. If both are unset,
        /// both go through the clamp below as MinValue.
        /// </summary>
        private void GetCursorValue(DateTime dtA, DateTime dtB, out Int64 cursorA, out Int64 cursorB)
        {
            // 입력된 커서의 시간값을 데이터번호로 변경한다.
            if (dtA == DateTime.MinValue)
                dtA = dtB;
            if (dtB == DateTime.MinValue)
                dtB = dtA;
            // Orders the pair so the clamping and lookup work on an ascending range.
            DateTime smallTime = dtA;
            DateTime largeTime = dtB;
            if (dtA > dtB)
            {
                smallTime = dtB;
                largeTime = dtA;
            }
            DateTime originTime = provider.OriginTime;
            long dataNum = provider.DataNum;
            double interval = provider.Interval;
            // Time of the last sample; for example DataNum 101 at 0.01 s ends 1 s after the
            // origin. With DataNum 0 this lands one interval before the origin, and the upper
            // clamps then move both times onto it.
            DateTime endTime = originTime + TimeSpan.FromSeconds((dataNum - 1) * interval);
            // Both times are clamped into [origin, end] before GetDataNo, so the data numbers stay
            // in the recorded range.
            if (smallTime < originTime) smallTime = originTime;
            if (largeTime < originTime) largeTime = originTime;
            if (smallTime > endTime) smallTime = endTime;
            if (largeTime > endTime) largeTime = endTime;
            cursorA = provider.GetDataNo(smallTime);
            cursorB = provider.GetDataNo(largeTime);
            // Swaps the data numbers back so that cursorA still belongs to dtA even when dtA was
            // the later time.
            if (dtA > dtB)
            {
                Int64 temp = cursorA;
                cursorA = cursorB;
                cursorB = temp;
            }
        }

        #endregion

        /// <summary>
        /// The block view's layout is refreshed only while it is shown.
        /// </summary>
        private void monitorPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.blockView.Visibility == Visibility.Visible)
            {
                this.blockView?.UpdateViewBlocks();
            }
        }

        /// <summary>
        /// Live (non-history) charts stop while the control is hidden and restart when it is shown
        /// again; history waves are left as they are.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsHistoryWave == false)
            {
                if (IsVisible == false)
                {
                    // TrendChart가 화면에 보이지 않을 경우, Event를 발생하지 않도록 한다.
                    monitorPanel.Stop();
                }
                else
                {
                    monitorPanel.Start();
                }
            }
        }
    }
}
