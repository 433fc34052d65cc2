/*
 * Hosts up to four trend charts and four digital views in one panel with one shared toolbar, each
 * slot showing one used display group from a DisplaySetting. Setup must run first. It stores the
 * data provider and setting, fills slots from 0 upward with the used groups, records each slot's
 * group in groupNos, collapses the rest, lays the slots out and focuses slot 0. Toolbar handlers
 * then act either on the focused chart (zoom, cursor erase, single marks) or on every visible
 * chart (zone, line width, auto zoom, clipping), and write most choices back into the shared
 * DisplaySetting. Marks are not added or deleted here directly: the handlers raise AppendMarkEvent
 * or DeleteMarkEvent, and the host is expected to call AppendMark or DeleteMark, which route by
 * group bit masks. A cursor move on one chart is copied to the other visible charts while the link
 * button is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using Bitmap = System.Drawing.Bitmap;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;
using Graphics = System.Drawing.Graphics;
using Image = System.Drawing.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using RangeChangedHandler = MelviRix.Graph.Trend.RangeChangedHandler;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// WTrendGroupMonitor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WTrendGroupMonitor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Slot charts in the fixed order trend01 to trend04, filled by the constructor. A slot's
        /// position in this array is the index that focusTrendIndex, groupNos and the focus borders
        /// refer to.
        /// </summary>
        private WTrendControl[] trends;
        /// <summary>
        /// Display group number shown in each slot, kept by Setup: with groups 0 and 2 in use,
        /// slot 1 holds 2. Setting, marks, dialogs, line width and zone go through it.
        /// </summary>
        private int[] groupNos = new int[4];
        /// <summary>
        /// Slot index of the focused chart, or -1 when none is focused. Every focused-chart action
        /// checks that it lies within the array before using it.
        /// </summary>
        private int focusTrendIndex;
        /// <summary>
        /// Created on the first PlayAlarmSound and reused by later calls.
        /// </summary>
        private MediaPlayer alarmSoundPlayer;
        /// <summary>
        /// This field and displaySetting stay null until Setup, and IsToolbarEnabled is true only
        /// once both are set. Handlers that read them assume Setup has already run.
        /// </summary>
        private IDataProvider dataProvider;
        /// <summary>
        /// The same setting object the charts and digital views receive in Setup. Toolbar handlers
        /// change its fields in place, so the host sees the new values without any copy being made.
        /// </summary>
        private DisplaySetting displaySetting;
        /// <summary>
        /// Public delegate fields rather than events. Each is checked for null at the moment it is
        /// raised, so the host can attach handlers at any time after construction.
        /// </summary>
        public TrendCursorChangedEvent CursorChangedEvent;
        public AppendMarkEventHandler AppendMarkEvent;
        public DeleteMarkEventHandler DeleteMarkEvent;
        public EventHandler MarkValueChanged;
        public EventHandler AlarmAckEvent;
        public AutoZoomEventHandler AutoZoomEvent;
        public EventHandler MinimizePanelEvent;
        public EventHandler MaximizePanelEvent;
        public EventHandler TrendFocusChanged;
        public EventHandler ShowTrendEvent;
        public EventHandler ShowDigitalEvent;
        public EventHandler DetailSettingEvent;
        public EventHandler MarkDeleted;
        /// <summary>
        /// Raised from OnViewRangeChanged with the slot index of the chart whose view range moved.
        /// </summary>
        public MultiViewRangeChangedHandler RangeChangedEvent;
        
	    /// <summary>
	    /// Digital views in the same slot order as trends. Setup picks groups for both arrays with
	    /// the same loop, so slot i of each shows group groupNos[i].
	    /// </summary>
	    private WDigitalControl[] digitals;
	    /// <summary>
	    /// Slot index of the focused digital view, or -1. It is set but does not drive any toolbar
	    /// action.
	    /// </summary>
	    private int focusDigitalIndex;
        
        public int FocusTrendIndex
        {
            get { return focusTrendIndex; }
        }

        /// <summary>
        /// Bound from XAML through DataContext. The setter is private, and SetHistoryMode and Setup
        /// raise the change notifications by hand.
        /// </summary>
        public bool IsHistoryMode { get; private set; }

        /// <summary>
        /// False while auto X zoom is on. The manual X zoom buttons bind to it.
        /// </summary>
        public bool IsZoomXEnable { get; private set; }

        public bool IsZoomYEnable { get; private set; }

        /// <summary>
        /// Computed from IsHistoryMode, so it has no setter. SetHistoryMode raises a change for
        /// this property and for HistoryModeToolVisibility together.
        /// </summary>
        public Visibility RealTimeModeToolVisibility { get { return IsHistoryMode ? Visibility.Collapsed : Visibility.Visible; } }

        public Visibility HistoryModeToolVisibility { get { return IsHistoryMode ? Visibility.Visible : Visibility.Collapsed; } }

        /// <summary>
        /// Computed, so Setup raises its change notification after both fields are assigned.
        /// </summary>
        public bool IsToolbarEnabled
        {
            get { return dataProvider != null && displaySetting != null; }
        }

        /// <summary>
        /// Chooses which set of views UpdateData refreshes: trends when true, digital views when
        /// false. ShowTrend, ShowDigital and DisableDigitalMonitor set it.
        /// </summary>
        private bool IsTrend = true;

        /// <summary>
        /// Wires every chart's events to this control, builds the slot arrays and sets the
        /// defaults. Nothing is shown until Setup supplies data and a setting.
        /// </summary>
        public WTrendGroupMonitor()
        {
            InitializeComponent();

            // MarkActivated passes the mark object as sender, and OnSettingMark opens the settings
            // dialog that matches its type.
            trend01.MarkActivated += OnSettingMark;
            trend02.MarkActivated += OnSettingMark;
            trend03.MarkActivated += OnSettingMark;
            trend04.MarkActivated += OnSettingMark;
            // MarkDeleted from any chart is forwarded unchanged to this control's MarkDeleted,
            // keeping the chart as sender.
            trend01.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
            trend02.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
            trend03.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
            trend04.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
            trend01.MarkValueChanged += OnMarkValueChanged;
            trend02.MarkValueChanged += OnMarkValueChanged;
            trend03.MarkValueChanged += OnMarkValueChanged;
            trend04.MarkValueChanged += OnMarkValueChanged;
			// Any mouse press on a chart makes that chart the focused slot. The lambda passes the
			// chart itself, because OnTrendFocused finds the slot by comparing sender with the
			// array.
			trend01.MouseDownEventHandler += (sender, args) => OnTrendFocused(trend01, null);
			trend02.MouseDownEventHandler += (sender, args) => OnTrendFocused(trend02, null);
			trend03.MouseDownEventHandler += (sender, args) => OnTrendFocused(trend03, null);
			trend04.MouseDownEventHandler += (sender, args) => OnTrendFocused(trend04, null);
            // Keeps each digital view in step with the chart in the same slot, on that slot's
            // display group. The sender is cast to DisplaySetting, so a chart must raise this with
            // its setting as the sender.
            trend01.DispSettingChanged = (sender, args) => digital01.UpdateSetting((DisplaySetting)sender, groupNos[0], false);
            trend02.DispSettingChanged = (sender, args) => digital02.UpdateSetting((DisplaySetting)sender, groupNos[1], false);
            trend03.DispSettingChanged = (sender, args) => digital03.UpdateSetting((DisplaySetting)sender, groupNos[2], false);
            trend04.DispSettingChanged = (sender, args) => digital04.UpdateSetting((DisplaySetting)sender, groupNos[3], false);

			// The trends array must exist before the foreach below, which subscribes each chart's
			// cursor and range events.
			trends = new WTrendControl[4];
	        trends[0] = trend01;
	        trends[1] = trend02;
	        trends[2] = trend03;
	        trends[3] = trend04;

            // No chart is focused yet, so focused-chart actions do nothing until Setup or a click
            // sets a slot.
            focusTrendIndex = -1;

            alarmSoundPlayer = null;
            dataProvider = null;
            displaySetting = null;
            IsZoomXEnable = true;
            IsZoomYEnable = true;
            IsHistoryMode = false;

            // Bindings in the XAML that name no source resolve against this control's own
            // properties, such as IsToolbarEnabled and the zoom flags.
            DataContext = this;

            // Copies a cursor change to every other visible chart, but only while the link button
            // is checked. The chart that raised the change is skipped because it already shows the
            // new cursors.
            TrendCursorChangedEvent trendCursorChangeSubEvent = (s, cursorA, cursorB) =>
            {
                foreach (WTrendControl trend in trends)
                {
                    if (trend == s) continue;
                    if (trend.Visibility == Visibility.Visible)
                    {
                        if (btnLinkCursor.IsChecked.Value)
                        {
                            trend.UpdateCursor(cursorA, cursorB);
                        }
                    }
                }
            };
            // Forwards every cursor change to the host through CursorChangedEvent, whether or not
            // the link button is checked.
            TrendCursorChangedEvent trendCursorChangedEventHandler = (s, cursorA, cursorB) =>
            {
                if (CursorChangedEvent != null)
                {
                    CursorChangedEvent.Invoke(s, cursorA, cursorB);
                }
            };
            // Each chart gets the linking handler first and the forwarding handler second, so the
            // linked charts are updated before the host hears about the change.
            foreach (WTrendControl trend in trends)
            {
                trend.CursorChangedEvent += trendCursorChangeSubEvent;
                trend.CursorChangedEvent += trendCursorChangedEventHandler;
                // In C# each foreach iteration has its own trend variable, so every lambda reports
                // its own chart. IndexOf turns that chart into its slot index, 0 to 3.
                trend.ViewRangeChangedEvent += (rangeA, rangeB) => 
                    OnViewRangeChanged(trend, rangeA, rangeB, trends.ToList().IndexOf(trend));
            }

            // Built in the same order as trends, so that slot i of both arrays sits in the same
            // layout position.
            digitals = new WDigitalControl[4];
            digitals[0] = digital01;
            digitals[1] = digital02;
            digitals[2] = digital03;
            digitals[3] = digital04;

            focusDigitalIndex = -1;
        }

        /// <summary>
        /// Precondition: setting.groups has at least one element, because UpdateToolBar reads
        /// slot 0's group. Groups beyond the fourth used one are ignored, since only four slots
        /// exist.
        /// </summary>
        public void Setup(IDataProvider dataProvider, DisplaySetting setting, bool showDigital, bool historyMode = false)
        {
            this.dataProvider = dataProvider;
            this.displaySetting = setting;
            // Stored before the slot loop, which copies the history flag into each chart it sets
            // up.
            IsHistoryMode = historyMode;
            btnAutoX.IsChecked = setting.autoX;
            btnAutoY.IsChecked = setting.autoY;
            // Manual X and Y zoom are enabled only when the matching auto mode is off. Example:
            // autoX true makes IsZoomXEnable false.
            IsZoomXEnable = !setting.autoX;
            IsZoomYEnable = !setting.autoY;
            btnLinkCursor.IsChecked = setting.isLink;

            // Only shows or hides the trend and digital switch buttons. The view itself is chosen
            // on the next line.
            ShowDigitalMonitor(showDigital);

            // Setup always opens in the trend view, which also raises ShowTrendEvent and checks
            // the trend button.
            ShowTrend(this, null);

            // Counts the slots filled so far. Only groups whose use flag is set take a slot.
            int index = 0;
            // A fresh array, so collapsed slots keep group 0. Example: use flags false, true,
            // false, true, true give slots 0 to 2 the groups 1, 3 and 4, and slot 3 is collapsed
            // with 0.
            groupNos = new int[trends.Length];
            for (int i = 0; i < setting.groups.Length; i++)
            {
                if (index < trends.Length && setting.groups[i].use)
                {
                    trends[index].Visibility = Visibility.Visible;
                    // The chart receives the group index i, not its slot index. The two match only
                    // while every earlier group is in use.
                    trends[index].Setup(dataProvider, setting, i);
                    groupNos[index] = i;
                    trends[index].IsHistoryWave = historyMode;
                    trends[index].SetZoomAutoMode(setting.autoX);
                    trends[index].SetYZoomAutoMode(setting.autoY);
                    index++;
                }
            }
            // Slots past the last used group are collapsed. Layout, image export and the all-chart
            // handlers skip them by checking Visibility.
            for (int i = index; i < trends.Length; i++)
            {
                trends[i].Visibility = Visibility.Collapsed;
            }

            // Must run after visibility is set, because the layout divides the area by the number
            // of visible charts.
            AutoLayout();
            // Reset to -1 so OnTrendFocused sees a change, redraws the borders and raises
            // TrendFocusChanged even when slot 0 was already focused.
            focusTrendIndex = -1;
            OnTrendFocused(trends[0], null);

            // Bindings read these values only after they have been raised, so each one is raised
            // once everything above is assigned.
            OnPropertyChanged("IsToolbarEnabled");
            OnPropertyChanged("IsHistoryMode");
            OnPropertyChanged("IsZoomXEnable");
            OnPropertyChanged("IsZoomYEnable");

			// digital
			index = 0;
			// Uses the same selection as the trend loop, so each digital view sits in the same
			// slot and shows the same group as the chart above it.
			for (int i = 0; i < setting.groups.Length; i++)
			{
				if (index < digitals.Length && setting.groups[i].use)
				{
					digitals[index].Visibility = Visibility.Visible;
					digitals[index].Setup(dataProvider, setting, i);
					index++;
				}
			}
			for (int i = index; i < digitals.Length; i++)
			{
				digitals[i].Visibility = Visibility.Collapsed;
			}

			// Cleared first so slot 0 becomes the focused digital view.
			focusDigitalIndex = -1;
			OnDigitalFocused(digitals[0], null);

            // The zone and line-width buttons reflect slot 0's group. The handlers write one value
            // to every visible group, so that group represents all of them.
            UpdateToolBar();
        }

        /// <summary>
        /// Finalizes every slot, collapsed ones included, since all eight controls exist from
        /// construction on.
        /// </summary>
        public void FinalizeMonitor()
        {
            foreach (WTrendControl trend in trends)
            {
                trend.FinalizeControl();
            }
	        foreach (WDigitalControl digital in digitals)
	        {
		        digital	.FinalizeControl();
	        }
        }

        /// <summary>
        /// Starts all four charts and all four digital views, whether or not they are visible.
        /// </summary>
        public void Start()
        {
            for (int i = 0; i < this.trends.Length; i++)
            {
                trends[i].Start();
            }

	        for (int i = 0; i < this.digitals.Length; i++)
	        {
		        digitals[i].Start();
	        }
        }

        /// <summary>
        /// Stops all eight controls, in the same order as Start.
        /// </summary>
        public void Stop()
        {
            for (int i = 0; i < this.trends.Length; i++)
            {
                trends[i].Stop();
            }

	        for (int i = 0; i < this.digitals.Length; i++)
	        {
		        digitals[i].Stop();
	        }
        }

        /// <summary>
        /// Turns off the alarm acknowledge button and any playing sound before resetting the
        /// charts. The digital views are not reset here.
        /// </summary>
        public void Reset()
        {
            SetAlarmAckEnable(false);
            StopAlarmSound();

            foreach (WTrendControl trend in trends)
            {
                trend.Reset();
            }
        }

        /// <summary>
        /// The index passed along is slot i's display group, the same value the
        /// DispSettingChanged handlers give the digital views.
        /// </summary>
        public void UpdateSetting(DisplaySetting setting)
        {
            for (int i = 0; i < trends.Length; ++i)
            {
                if (trends[i].Visibility == Visibility.Visible)
                    trends[i].UpdateSetting(setting, groupNos[i], true);
                if (digitals[i].Visibility == Visibility.Visible)
                    digitals[i].UpdateSetting(setting, groupNos[i], true);
            }
        }

        /// <summary>
        /// Refreshes only the view now on screen. The hidden trend or digital views are not
        /// refreshed until they are shown and this is called again.
        /// </summary>
        public void UpdateData()
        {
            if (IsTrend)
            {
                for (int i = 0; i < this.trends.Length; i++)
                {
                    if (this.trends[i].Visibility == Visibility.Visible)
                    {
                        this.trends[i].UpdateData(true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.digitals.Length; i++)
                {
                    if (this.digitals[i].Visibility == Visibility.Visible)
                    {
                        this.digitals[i].UpdateData(true);
                    }
                }
            }
        }

        /// <summary>
        /// In history mode auto X is forced off: the button is unchecked and hidden, and OnAutoX
        /// applies that to the visible charts and the setting. Leaving history mode shows the
        /// button again but leaves it unchecked.
        /// </summary>
        public void SetHistoryMode(bool history)
        {
            IsHistoryMode = history;
            OnPropertyChanged("IsHistoryMode");

            OnPropertyChanged("RealTimeModeToolVisibility");
            OnPropertyChanged("HistoryModeToolVisibility");


            if (history)
            {
                btnAutoX.IsChecked = false;
                btnAutoX.Visibility = Visibility.Collapsed;

                // The handler is called directly so that the visible charts, displaySetting.autoX
                // and IsZoomXEnable all follow the unchecked button.
                OnAutoX(this, null);
            }
            else
            {
                btnAutoX.Visibility = Visibility.Visible;
            }

            // Every slot gets the flag, collapsed ones included, so a slot shown later by Setup
            // already matches.
            for (int i = 0; i < trends.Length; i++)
            {
                trends[i].IsHistoryWave = history;
            }
        }

        /// <summary>
        /// Sets the cursors of the focused chart only. The bound 4 is the number of slots, so
        /// nothing happens while no chart is focused.
        /// </summary>
        public void UpdateCursor(long cursorA, long cursorB)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < 4)
            {
                this.trends[focusTrendIndex].UpdateCursor(cursorA, cursorB);
            }
        }

        /// <summary>
        /// Only visible charts get the new update mode.
        /// </summary>
        public void SetUpdateMode(UpdateMode mode)
        {
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    this.trends[i].SetUpdateMode(mode);
                }
            }
        }

        /// <summary>
        /// Redraws alarms and data between startNo and endNo on every visible chart.
        /// </summary>
        public void DrawAlarmAndData(int trendIndex, long startNo, long endNo)
        {
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    this.trends[i].DrawAlarmAndData(startNo, endNo);
                }
            }
        }

        /// <summary>
        /// Same as the overload above: every visible chart is redrawn over the same range.
        /// </summary>
        public void DrawAlarmAndData(WTrendControl trend, long startNo, long endNo)
        {
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    this.trends[i].DrawAlarmAndData(startNo, endNo);
                }
            }
        }

        /// <summary>
        /// Public so it can also be called from outside. It forwards the chart, the new range and
        /// the slot index to RangeChangedEvent when it is set.
        /// </summary>
        public void OnViewRangeChanged(object sender, long rangeA, long rangeB, int trendIndex)
        {
            if (RangeChangedEvent != null)
            {
                RangeChangedEvent.Invoke(sender, rangeA, rangeB, trendIndex);
            }
        }

        /// <summary>
        /// A groupMask of -1 means every visible chart. Each chart then gets a mask with only its
        /// own group's bit set. The loop stops at the first collapsed slot, which works because
        /// visible slots are contiguous from 0.
        /// </summary>
        public void AppendMark(DataMark mark)
        {
            if (mark.groupMask == -1L)
            {
                // Example: with groups 1 and 3 in slots 0 and 1, slot 0 gets mask 0b10 and slot 1
                // gets mask 0b1000, so each chart owns only its own copy of the mark.
                for (int i = 0; i < this.trends.Length && this.trends[i].Visibility == Visibility.Visible; i++)
                {
                    long mask = 1L << groupNos[i];
                    this.trends[i].AppendMark(mark.MarkNo, mask, mark.dataNo, mark.label, true);
                }
            }
            else
            {
                for (int i = 0; i < this.trends.Length; i++)
                {
                    // Shift binds tighter than &, so this tests the bit of slot i's group in
                    // groupMask. Example: with groups 0 and 2 in slots 0 and 1, a mask of 0b0101
                    // reaches slots 0 and 1, and each of those receives the full mask.
                    if ((1L << groupNos[i] & mark.groupMask) > 0)
                    {
                        this.trends[i].AppendMark(mark.MarkNo, mark.groupMask, mark.dataNo, mark.label, true);
                    }
                }
            }
        }

        /// <summary>
        /// monitorGroupNo is not used. groupNo is a display group: the visible slot showing it
        /// deletes the range, and collapsed slots are ignored.
        /// </summary>
        public void DeleteMark(int monitorGroupNo, int groupNo, long start, long end)
        {
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (groupNos[i] == groupNo && this.trends[i].Visibility == Visibility.Visible)
                {
                    this.trends[i].DeleteMark(start, end);
                }
            }
        }

        public void SetAlarmAckEnable(bool enable)
        {
            btnAlarmAck.IsEnabled = enable;
        }

        /// <summary>
        /// The add button and the mark type picker are enabled or disabled together.
        /// </summary>
        public void SetAppendMarkEnable(bool enable)
        {
            btnAddMark.IsEnabled = enable;
            btnSelectMarkType.IsEnabled = enable;
        }

        public void SetDeleteMarkEnable(bool enable)
        {
            btnDeleteMark.IsEnabled = enable;
        }

        /// <summary>
        /// Both outputs are -1 when no chart is focused. Otherwise they are whatever the focused
        /// chart reports, and the add handlers treat a negative cursor A as no cursor.
        /// </summary>
        public void GetCursor(out long cursorA, out long cursorB)
        {
            cursorA = -1;
            cursorB = -1;
            if (focusTrendIndex >= 0 && focusTrendIndex < this.trends.Length)
            {
                this.trends[focusTrendIndex].GetCursor(out cursorA, out cursorB);
            }
        }

        /// <summary>
        /// The first call creates and opens the player. Later calls stop it first, so each alarm
        /// starts the clip again instead of resuming it.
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
        /// Does nothing if the sound has never been played.
        /// </summary>
        public void StopAlarmSound()
        {
            if (alarmSoundPlayer != null)
            {
                alarmSoundPlayer.Stop();
            }
        }

        /// <summary>
        /// Applies auto X zoom to the focused chart only.
        /// </summary>
        public void ZoomXAuto(bool useCursor)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < this.trends.Length)
            {
                this.trends[focusTrendIndex].AutoZoomXAxis(useCursor);
            }
        }

        /// <summary>
        /// trendNo is a slot index. Values outside 0 to 3 are ignored.
        /// </summary>
        public void SetActiveYAxisNo(int trendNo, int waveNo)
        {
            if (trendNo >= 0 && trendNo < trends.Length)
            {
                trends[trendNo].SetActiveWaveNo(waveNo);
            }
        }

        /// <summary>
        /// Writes the stacked chart image built by GetImage to path, 1280 by 600 unless other sizes
        /// are given. An existing file is deleted first. Any exception, from the delete, the render
        /// or the save, is written to the console and the method returns false.
        /// </summary>
        public bool SaveTrendImages(string path, int width = 1280, int height = 600)
        {
            bool success = false;
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // The bitmap is disposed once it is saved, so the caller never holds it.
                using (Image bm = GetImage(width, height))
                {
                    bm.Save(path);
                }
                success = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Reuses the size-change handler, which reads only the control's current size and ignores
        /// its arguments, so passing null is enough.
        /// </summary>
        public void AutoLayout()
        {
            UserControl_SizeChanged(this, null);
        }

        /// <summary>
        /// Stacks the visible charts top to bottom on one bitmap, each full width and bmHeight
        /// divided by the visible count tall. Example: 600 high with 3 visible gives 200-pixel
        /// bands at y 0, 200 and 400. With 601 high the same division still gives 200, and the last
        /// pixel row stays blank.
        /// </summary>
        public Image GetImage(int bmWidth, int bmHeight)
        {
            int visibleCnt = 0;
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    visibleCnt++;
                }
            }

            int w = bmWidth;
            int h = bmHeight / visibleCnt;
            Image img = new Bitmap(bmWidth, bmHeight);

            using (Graphics g = Graphics.FromImage(img))
            {
                int index = 0;
                for (int i = 0; i < this.trends.Length; i++)
                {
                    if (this.trends[i].Visibility == Visibility.Visible)
                    {
                        // Each chart renders itself at the band size, and its temporary image is
                        // disposed right after it is drawn.
                        using (Image tmpBm = trends[i].PrintToImage(w, h))
                        {
                            g.DrawImage(tmpBm, 0, h * index, w, h);
                        }
                        index++;
                    }
                }
            }
            return img;
        }

        /// <summary>
        /// Same stacking as GetImage, but takes each chart's ready image and lets DrawImage scale
        /// it into its band.
        /// </summary>
        public Image MakeImage(int bmWidth, int bmHeight)
        {
            int visibleCnt = 0;
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    visibleCnt++;
                }
            }

            int w = bmWidth;
            int h = bmHeight / visibleCnt;
            Image img = new Bitmap(bmWidth, bmHeight);

            using (Graphics g = Graphics.FromImage(img))
            {
                int index = 0;
                for (int i = 0; i < this.trends.Length; i++)
                {
                    if (this.trends[i].Visibility == Visibility.Visible)
                    {
                        Image tmpBm = trends[i].GetImage();
                        g.DrawImage(tmpBm, 0, h * index, w, h);
                        index++;
                    }
                }
            }
            return img;
        }
        /// <summary>
        /// Same stacking as GetImage, using each chart's range image rendered at the band size.
        /// </summary>
        public Image MakeRangeImage(int bmWidth, int bmHeight)
        {
            int visibleCnt = 0;
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    visibleCnt++;
                }
            }

            int w = bmWidth;
            int h = bmHeight / visibleCnt;
            Image img = new Bitmap(bmWidth, bmHeight);

            using (Graphics g = Graphics.FromImage(img))
            {
                int index = 0;
                for (int i = 0; i < this.trends.Length; i++)
                {
                    if (this.trends[i].Visibility == Visibility.Visible)
                    {
                        using (Image tmpBm = trends[i].PrintToRangeImage(w, h))
                        {
                            g.DrawImage(tmpBm, 0, h * index, w, h);
                        }
                        index++;
                    }
                }
            }
            return img;
        }
        #region Event_9_20040_Code Require

        /// <summary>
        /// Sent to all four charts, collapsed ones included. SetMaxScale and ShowAlarm below do the
        /// same.
        /// </summary>
        public void SetMinScale(int scale)
        {
            for (int i = 0; i < trends.Length; i++)
            {
                trends[i].SetMinScale(scale);
            }
        }

        public void SetMaxScale(int scale)
        {
            for (int i = 0; i < trends.Length; i++)
            {
                trends[i].SetMaxScale(scale);
            }
        }

        public void ShowAlarm(bool show)
        {
            for (int i = 0; i < trends.Length; i++)
            {
                trends[i].ShowAlarm(show);
            }
        }

        /// <summary>
        /// Only shows or hides the buttons that switch between trend and digital views. The current
        /// view stays as it is.
        /// </summary>
        public void ShowDigitalMonitor(bool show)
        {
            if (show)
            {
                btnShowDigital.Visibility = Visibility.Visible;
                btnShowTrend.Visibility = Visibility.Visible;
            }
            else
            {
                btnShowDigital.Visibility = Visibility.Collapsed;
                btnShowTrend.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Forces the trend view with all trend tools, and removes the view switch buttons. Only
        /// the maximize button is left showing. IsTrend is set so UpdateData refreshes the trends.
        /// </summary>
        public void DisableDigitalMonitor()
        {
            trendPanel.Visibility = Visibility.Visible;
            this.IsTrend = true;

            // Collapsed here, while ShowTrend uses Hidden. A collapsed panel takes no layout
            // space, while a hidden one still does.
            digitalPanel.Visibility = Visibility.Collapsed;

            btnLinkCursor.Visibility = Visibility.Visible;

            btnZoomIn.Visibility = Visibility.Visible;
            btnZoomOut.Visibility = Visibility.Visible;
            btnZoomAuto.Visibility = Visibility.Visible;
            btnZoomAutoFull.Visibility = Visibility.Visible;
            btnAutoX.Visibility = Visibility.Visible;
            btnZoomInY.Visibility = Visibility.Visible;
            btnZoomOutY.Visibility = Visibility.Visible;
            btnAutoY.Visibility = Visibility.Visible;

            btnZoneFull.Visibility = Visibility.Visible;
            btnZoneSlide.Visibility = Visibility.Visible;
            btnZoneAuto.Visibility = Visibility.Visible;
            btnZoneUser.Visibility = Visibility.Visible;
            btnLineSmall.Visibility = Visibility.Visible;
            btnLineNormal.Visibility = Visibility.Visible;
            btnLineBig.Visibility = Visibility.Visible;

            btnEraseCursor.Visibility = Visibility.Visible;
            btnCursorValue.Visibility = Visibility.Visible;
            btnClipY.Visibility = Visibility.Visible;

            btnAddMark.Visibility = Visibility.Visible;
            btnSelectMarkType.Visibility = Visibility.Visible;
            btnDeleteMark.Visibility = Visibility.Visible;
            tbMark.Visibility = Visibility.Visible;

            btnShowDigital.Visibility = Visibility.Collapsed;
            btnShowTrend.Visibility = Visibility.Collapsed;

            btnMinimizePanel.Visibility = Visibility.Collapsed;
            btnMaximizePanel.Visibility = Visibility.Visible;
        }

        #endregion

        #region Event handlers of TrendGroupMonitor.

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Gives the trend and digital panels the control's area minus the toolbar height, then
        /// sizes every slot for the visible count. One visible slot fills the area, two split it in
        /// half vertically, three in thirds, and four form a 2 by 2 grid.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int nVisibled = 0;
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    nVisibled++;
                }
            }

            // Skipped while the control has no width or no room below the toolbar, for example
            // before its first layout pass, so sizes are never zero or negative.
            if (this.ActualWidth > 0 && (this.ActualHeight - panelToolbar01.ActualHeight) > 0)
            {

                int w = (int)this.ActualWidth;
                int h = (int)(this.ActualHeight - panelToolbar01.ActualHeight);

                trendPanel.Width = w;
                trendPanel.Height = h;

                // Example: an 800 by 600 area with 4 visible gives 400 by 300 cells, and each
                // chart is set to 396 by 296. With 3 visible each is 796 by 196.
                if (nVisibled == 4)
                {
                    w = w / 2;
                }
                if (nVisibled == 2 || nVisibled == 4)
                {
                    h = h / 2;
                }
                else if (nVisibled == 3)
                {
                    h = h / 3;
                }
                // All four charts get the size, collapsed ones included, so a slot shown later
                // already fits the grid. The 4-pixel shrink leaves room around each chart.
                if (w > 0 && h > 0)
                {
                    for (int i = 0; i < this.trends.Length; i++)
                    {
                        this.trends[i].Width = w - 4;
                        this.trends[i].Height = h - 4;
                    }
                }
            }
            // ==================================================
            //	digitals
            // ==================================================
            nVisibled = 0;
            // The digital panel follows the same layout rule with a 2-pixel shrink. Its visible
            // count can differ from the trend count because it is counted separately.
            for (int i = 0; i < this.digitals.Length; i++)
            {
                if (this.digitals[i].Visibility == Visibility.Visible)
                {
                    nVisibled++;
                }
            }

            if (this.ActualWidth > 0 && (this.ActualHeight - panelToolbar01.ActualHeight) > 0)
            {

                int w = (int)this.ActualWidth;
                int h = (int)(this.ActualHeight - panelToolbar01.ActualHeight);

                digitalPanel.Width = w;
                digitalPanel.Height = h;

                if (nVisibled == 4)
                {
                    w = w / 2;
                }
                if (nVisibled == 2 || nVisibled == 4)
                {
                    h = h / 2;
                }
                else if (nVisibled == 3)
                {
                    h = h / 3;
                }
                if (w > 0 && h > 0)
                {
                    for (int i = 0; i < this.digitals.Length; i++)
                    {
                        this.digitals[i].Width = w - 2;
                        this.digitals[i].Height = h - 2;
                    }
                }
            }
        }

        /// <summary>
        /// Any unknown source falls back to Small. The value is also stored in the setting of each
        /// visible slot's display group.
        /// </summary>
        private void OnSelectLineSize(object sender, RoutedEventArgs e)
        {
            // This starting value is always replaced by one of the branches below.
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

            for (int i = 0; i < trends.Length; i++)
            {
                if (trends[i].Visibility == Visibility.Visible)
                {
                    trends[i].SetLineWidth(size);
                    // Written into the group of each visible slot, which is the value
                    // GetTrendLineSize later reads back from slot 0's group.
                    displaySetting.groups[groupNos[i]].lineWidth = (int)size;
                }
            }

            // Resets all three buttons so only the chosen size shows as checked.
            UpdateLineWidthTool(size);
        }

        /// <summary>
        /// An unknown source falls back to Full. The zone goes to every visible chart and into its
        /// group's zoneMode, and the toolbar then checks only the chosen zone button.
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

            for (int i = 0; i < trends.Length; i++)
            {
                if (trends[i].Visibility == Visibility.Visible)
                {
                    trends[i].SetYAxisZone(zone);
                    displaySetting.groups[groupNos[i]].zoneMode = (int)zone;
                }
            }
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                trends[focusTrendIndex].SetYAxisZone(zone);
            }

            UpdateZoneTypeTool(zone);
        }

        /// <summary>
        /// Zooms the focused chart only. OnZoomOut, OnZoomInY and OnZoomOutY below follow the same
        /// rule.
        /// </summary>
        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                trends[focusTrendIndex].ZoomIn();
            }
        }

        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                trends[focusTrendIndex].ZoomOut();
            }
        }

        /// <summary>
        /// Auto zoom is not applied here. The host receives AutoZoomEvent with true, while
        /// OnZoomAutoFull sends false, and the host decides what to do with it.
        /// </summary>
        private void OnZoomAuto(object sender, RoutedEventArgs e)
        {
            if (AutoZoomEvent != null)
            {
                AutoZoomEvent(sender, true);
            }
        }

        private void OnZoomAutoFull(object sender, RoutedEventArgs e)
        {
            if (AutoZoomEvent != null)
            {
                AutoZoomEvent(sender, false);
            }
        }

        private void OnZoomInY(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                trends[focusTrendIndex].ZoomInYAxis();
            }
        }

        private void OnZoomOutY(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                trends[focusTrendIndex].ZoomOutYAxis();
            }
        }

        /// <summary>
        /// Opens the popup that lists the mark types. Picking one runs OnSelectMarkClick.
        /// </summary>
        private void OnSelectMarkType(object sender, RoutedEventArgs e)
        {
            popupMarkType.IsOpen = true;
        }

        /// <summary>
        /// Makes the add button take on the clicked type: its tooltip, its Tag naming the add
        /// handler, and its content. The clicked button is copied by saving it to XAML and parsing
        /// the result, so the popup keeps its own button and content.
        /// </summary>
        private void OnSelectMarkClick(object sender, RoutedEventArgs e)
        {
            Button btn = (Button) System.Windows.Markup.XamlReader.Parse(XamlWriter.Save((Button) sender));
            btnAddMark.ToolTip = btn.ToolTip;
            btnAddMark.Tag = btn.Tag;
            object content = btn.Content;
            // A WPF element can belong to only one content parent, so the copy's content is
            // detached here before it becomes the add button's content.
            btn.SetValue(ContentPresenter.ContentProperty, null);
            btnAddMark.Content = content;
            popupMarkType.IsOpen = false;
            // Marked handled so the click does not bubble further up from the popup.
            e.Handled = true;
        }

        /// <summary>
        /// The add button's Tag, set by OnSelectMarkClick, names the handler to run. A null Tag
        /// adds a plain mark, and a Tag matching none of the names does nothing.
        /// </summary>
        private void OnAddSelectedTypeMark(object sender, RoutedEventArgs e)
        {
            Button b = (Button) sender;
            if (b.Tag != null)
            {
                if (b.Tag.ToString() == "OnAddMark")
                {
                    OnAddMark(sender, e);
                }
                else if (b.Tag.ToString() == "OnAddMarkAll")
                {
                    OnAddMarkAll(sender, e);
                }
                else if (b.Tag.ToString() == "OnAddMarkSingle")
                {
                    OnAddMarkSingle(sender, e);
                }
                else if (b.Tag.ToString() == "OnAddMarkRange")
                {
                    OnAddMarkRange(sender, e);
                }
                else if (b.Tag.ToString() == "OnAddMarkVertical")
                {
                    OnAddMarkVertical(sender, e);
                }
                else if (b.Tag.ToString() == "OnAddMarkChannel")
                {
                    OnAddMarkChannel(sender, e);
                }
            }
            else
            {
                OnAddMark(sender, e);
            }
        }

        /// <summary>
        /// Adds a plain text mark at the focused chart's cursor A for that chart's group. Empty
        /// text adds nothing. The host receives the request and is expected to call AppendMark
        /// back.
        /// </summary>
        private void OnAddMark(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length && tbMark.Text.Length > 0)
            {
                // A mask with only the focused slot's group bit set. Example: group 2 gives 0b100.
                long mask = 1L << groupNos[focusTrendIndex];
                long cursorA;
                long cursorB;
                trends[focusTrendIndex].GetCursor(out cursorA, out cursorB);
                // With no cursor A the mark goes at the newest sample. Example: NextNo 500 gives
                // data number 499.
                if (cursorA < 0)
                {
                    cursorA = dataProvider.NextNo - 1;
                }
                if (AppendMarkEvent != null)
                {
                    AppendMarkEvent(this, 0, cursorA, mask, tbMark.Text);
                }
            }
        }

        /// <summary>
        /// Raises one append request per visible chart, each at that chart's own cursor A, or at
        /// the newest sample when it has none, and with a mask for that chart's group only. Three
        /// visible charts give three requests.
        /// </summary>
        private void OnAddMarkAll(object sender, RoutedEventArgs e)
        {
            if (tbMark.Text.Length > 0)
            {
                for (int i = 0; i < trends.Length; i++)
                {
                    if (trends[i].Visibility == Visibility.Visible)
                    {
                        long cursorA;
                        long cursorB;
                        trends[i].GetCursor(out cursorA, out cursorB);
                        if (cursorA < 0)
                        {
                            cursorA = dataProvider.NextNo - 1;
                        }

                        long mask = 1L << groupNos[i];
                        if (AppendMarkEvent != null)
                        {
                            AppendMarkEvent(this, 0, cursorA, mask, tbMark.Text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a note mark on the focused chart. Unlike OnAddMark, empty text is allowed.
        /// </summary>
        private void OnAddMarkSingle(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                var waveIndexes = displaySetting.groups[groupNos[focusTrendIndex]].waves.ToList().FindAll(item => item.use)
                .Select(item => item.index).ToList();
                // The remembered wave is kept only if it is still a used wave of the focused
                // group. Otherwise the first used wave is taken, or 0 if none is used. Example:
                // used waves 2 and 5 with 7 remembered gives 2.
                if (!waveIndexes.Exists(item=>item== MarkNoteSettingPanel.stcWaveNo))
                    MarkNoteSettingPanel.stcWaveNo = waveIndexes.Count > 0 ? waveIndexes[0] : 0;

                int waveNo = MarkNoteSettingPanel.stcWaveNo; 
                int chNo = 10;
                int pointNo = 10;
                string text = tbMark.Text;
                bool showChNo = MarkNoteSettingPanel.stcShowChNo;
                bool showChName = MarkNoteSettingPanel.stcShowChName;
                bool showValue = MarkNoteSettingPanel.stcShowValue;
                bool showTime = MarkNoteSettingPanel.stcShowTime;

                long mask = 1L << groupNos[focusTrendIndex];
                long cursorA;
                long cursorB;
                trends[focusTrendIndex].GetCursor(out cursorA, out cursorB);
                if (cursorA < 0)
                {
                    cursorA = dataProvider.NextNo - 1;
                }                
                // The wave, text and display options are packed into one parameter string, which
                // travels as the mark label.
                string param = DataMarkHelper.MakeMarkNoteParam(waveNo, chNo, pointNo, text, showChNo, showChName, showValue, showTime);
                if (AppendMarkEvent != null)
                {
                    AppendMarkEvent(this, 0, cursorA, mask, param);
                }
            }
        }

        /// <summary>
        /// Adds a range mark on the focused chart, placed at cursor A. Both cursors must be set, or
        /// nothing is added.
        /// </summary>
        private void OnAddMarkRange(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                string text = tbMark.Text;
                double runningSpeed = 0.5;
                bool showRange = true;
                bool showTime= true;

                long mask = 1L << groupNos[focusTrendIndex];
                long cursorA;
                long cursorB;
                trends[focusTrendIndex].GetCursor(out cursorA, out cursorB);
                if (cursorA >= 0 && cursorB >= 0)
                {                    
                    // Cursor B is stored in the parameter string. OnChangeMarkCursor reads that
                    // value back as length and writes it again unchanged.
                    string param = DataMarkHelper.MakeMarkCursorParam(cursorB, text, runningSpeed, showRange, showTime);
                    if (AppendMarkEvent != null)
                    {
                        AppendMarkEvent(this, 0, cursorA, mask, param);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the settings dialog that matches the activated mark's type. A null sender or any
        /// other type is ignored.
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
        /// Edits a plain mark's text, time display and lock flag. If the parameter cannot be
        /// parsed, the whole parameter is taken as the text with both flags off.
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

            var panel = new MarkSettingPanel(text, showTime, lockMark);
            // The callback copies the panel's values into the change locals. They are compared
            // with the originals only after the dialog closes.
            bool? dialogResult = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_MarkSetting, true, panel, sender0 =>
            {
                changeText = panel.text;
                changeShowTime = panel.showTime;
                changeLockMark = panel.lockMark;
                return true;
            }){Width = 500, Height = 160}.ShowDialog();

            // The mark is rewritten only when the dialog was confirmed and at least one value
            // differs, so an unchanged dialog sends no update.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                if (text != changeText || showTime != changeShowTime || lockMark != changeLockMark)
                {
                    string param = DataMarkHelper.MakeMarkParam(changeText, changeShowTime, changeLockMark);
                    UpdateMark(mark, mark.DataNo, param);
                }
            }
        }

        /// <summary>
        /// Edits a note mark. Unlike OnChangeMark, a parameter that cannot be parsed opens no
        /// dialog. The wave list comes from the focused chart's group, and the channel and point
        /// numbers are written back as they were parsed.
        /// </summary>
        private void OnChangeMarkNote(MarkNote markNote)
        {
            int waveNo = 0;
            int changeWaveNo = 0;
            int chNo = 0;
            int pointNo = 0;
            string text = "";
            string changeText = "";
            bool showChNo = true;
            bool changeShowChNo = true;
            bool showChName = true;
            bool changeShowChName = true;
            bool showValue = true;
            bool changeShowValue = true;
            bool showTime = true;
            bool changeShowTime = true;
            if (DataMarkHelper.TryParseMarkNoteParam(markNote.Param, ref waveNo, ref chNo, ref pointNo, ref text, 
                ref showChNo, ref showChName, ref showValue, ref showTime))
            {
                var waves = displaySetting.groups[groupNos[focusTrendIndex]].waves.ToList().FindAll(item => item.use);
                var panel = new MarkNoteSettingPanel(dataProvider.Tags, waves, waveNo, text,
                    showChNo, showChName, showValue, showTime);
                bool? dialogResult = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_SingleMarkSetting, true, panel, sender0 =>
                {
                    changeWaveNo = panel.waveSettingDisp.index;
                    changeText = panel.text;
                    changeShowChNo = panel.showChNo;
                    changeShowChName = panel.showChName;
                    changeShowValue = panel.showValue;
                    changeShowTime = panel.showTime;
                    return true;
                }){Width = 500, Height = 280}.ShowDialog();
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    if (waveNo != changeWaveNo|| text != changeText || showChNo != changeShowChNo || showChName != changeShowChName || showValue != changeShowValue || showTime != changeShowTime)
                    {
                        // The chosen wave and options are remembered in the panel's static fields,
                        // so the next OnAddMarkSingle starts from them.
                        MarkNoteSettingPanel.stcWaveNo = changeWaveNo;
                        MarkNoteSettingPanel.stcShowChNo = changeShowChNo;
                        MarkNoteSettingPanel.stcShowChName = changeShowChName;
                        MarkNoteSettingPanel.stcShowValue = changeShowValue;
                        MarkNoteSettingPanel.stcShowTime = changeShowTime;

                        string param = DataMarkHelper.MakeMarkNoteParam(changeWaveNo, chNo, pointNo, changeText, changeShowChNo, changeShowChName, changeShowValue, changeShowTime);
                        UpdateMark(markNote, markNote.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// Edits a range mark's text and display flags. The length and running speed read from the
        /// parameter are written back unchanged, and a parameter that cannot be parsed opens no
        /// dialog.
        /// </summary>
        private void OnChangeMarkCursor(MarkCursor markCursor)
        {
            long length = 10;
            string text = "";
            string changeText = "";
            double runningSpeed = 0.5;
            bool showRange = true;
            bool changeShowRange = true;
            bool showTime = true;
            bool changeShowTime = true;
            if (DataMarkHelper.TryParseMarkCursorParam(markCursor.Param, out length, out text, out runningSpeed, out showRange, out showTime))
            {
                var panel = new MarkCursorSettingPanel(text, showRange, showTime);
                bool? dialogResult = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_RangeMarkSetting, true, panel, sender0 =>
                {
                    changeText = panel.text;
                    changeShowRange = panel.showDiffInfo;
                    changeShowTime = panel.showDiffTime;
                    return true;
                }){Width = 500, Height = 200}.ShowDialog();
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    if (text != changeText || showRange != changeShowRange || showTime != changeShowTime)
                    {
                        string param = DataMarkHelper.MakeMarkCursorParam(length, changeText, runningSpeed, changeShowRange, changeShowTime);
                        UpdateMark(markCursor, markCursor.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a vertical mark at the focused chart's cursor A, or at the newest sample when A is
        /// unset. It uses the same wave choice rule as OnAddMarkSingle. Unlike the other add
        /// handlers, it passes the focused slot index as the second argument.
        /// </summary>
        private void OnAddMarkVertical(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                var waveIndexes = displaySetting.groups[groupNos[focusTrendIndex]].waves.ToList().FindAll(item => item.use)
                    .Select(item => item.index).ToList();
                if (!waveIndexes.Exists(item => item == MarkVerticalSettingPanel.stcWaveNo))
                    MarkVerticalSettingPanel.stcWaveNo = waveIndexes.Count > 0 ? waveIndexes[0] : 0;

                int waveNo = MarkVerticalSettingPanel.stcWaveNo;
                double yMin = 0;
                double yMax = 0;
                string text = tbMark.Text;
                bool showDiff = true;

                long mask = 1L << groupNos[focusTrendIndex];
                long cursorA;
                long cursorB;
                trends[focusTrendIndex].GetCursor(out cursorA, out cursorB);
                if (cursorA < 0)
                {
                    cursorA = dataProvider.NextNo - 1;
                }
                // The starting y range is taken from the wave's displayed range on the focused
                // chart and turned into mark bounds by the helper.
                GetMarkVerticalInitValue(trends[focusTrendIndex], waveNo, out yMin, out yMax);

                string param = DataMarkHelper.MakeMarkVerticalParam(waveNo, yMin, yMax, text, showDiff);
                if (AppendMarkEvent != null)
                {
                    AppendMarkEvent(this, focusTrendIndex, cursorA, mask, param);
                }
            }
        }

        /// <summary>
        /// Reads the wave's current displayed y range on the given chart and lets the helper derive
        /// the mark's initial minimum and maximum from it.
        /// </summary>
        private void GetMarkVerticalInitValue(WTrendControl trend, int waveNo, out double yMin, out double yMax)
        {
            double min, max;
            trend.GetYAxisDisplayRange(waveNo, out min, out max);

            DataMarkHelper.CalcMarkVerticalValueRange(min, max, out yMin, out yMax);
        }

        /// <summary>
        /// Edits a vertical mark's wave, text and difference display. The y bounds read from the
        /// parameter are written back unchanged.
        /// </summary>
        private void OnChangeMarkVertical(MarkVertical markVertical)
        {
            int waveNo = 0;
            double yMin = 0;
            double yMax = 0;
            string text = "";
            bool showDiff = true;

            if (DataMarkHelper.TryParseMarkVerticalParam(markVertical.Param, out waveNo, out yMin, out yMax, out text, out showDiff))
            {
                var waves = displaySetting.groups[groupNos[focusTrendIndex]].waves.ToList().FindAll(item => item.use);
                var panel = new MarkVerticalSettingPanel(dataProvider.Tags, waves, waveNo, text, showDiff);
                string changeText = "";
                bool changeShowDiff = true;
                int changeWaveNo = 0;
                bool? dialogResult = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_VerticalMarkSetting, true, panel, sender0 =>
                {
                    changeWaveNo = panel.waveSettingDisp.index;
                    changeText = panel.text;
                    changeShowDiff = panel.showDiffInfo;
                    return true;
                }){Width = 500, Height = 200}.ShowDialog();
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    if (waveNo != changeWaveNo || text != changeText || showDiff != changeShowDiff)
                    {
                        // Remembers the chosen wave, so the next OnAddMarkVertical starts from it.
                        MarkVerticalSettingPanel.stcWaveNo = changeWaveNo;
                        string param = DataMarkHelper.MakeMarkVerticalParam(changeWaveNo, yMin, yMax, changeText, changeShowDiff);
                        UpdateMark(markVertical, markVertical.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a channel mark at the focused chart's cursor A, with empty channel and axis lists.
        /// There is no newest-sample fallback: an unset cursor A adds nothing.
        /// </summary>
        private void OnAddMarkChannel(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                long mask = 1L << groupNos[focusTrendIndex];
                long cursorA;
                long cursorB;
                trends[focusTrendIndex].GetCursor(out cursorA, out cursorB);
                if (cursorA >= 0)
                {
                    List<int> chIndexes = new List<int>();
                    List<int> yAxisNos = new List<int>();
                    bool showChNo = true;
                    bool showChName = false;
                    bool showValue = false;
                    string param = DataMarkHelper.MakeMarkChannelParam(chIndexes, yAxisNos, showChNo, showChName, showValue);
                    if (AppendMarkEvent != null)
                    {
                        AppendMarkEvent(this, 0, cursorA, mask, param);
                    }
                }
            }
        }

        /// <summary>
        /// Edits only the three display flags of a channel mark. The parsed channel and axis lists
        /// are written back unchanged, and the new flags are remembered in the panel's static
        /// fields.
        /// </summary>
        private void OnChangeMarkChannel(MarkChannel markChannel)
        {
            bool showChNo = true;
            bool changeShowChNo = true;
            bool showChName = true;
            bool changeShowChName = true;
            bool showValue = true;
            bool changeShowValue = true;
            List<int> chIndexes;
            List<int> yAxisNos;

            if (DataMarkHelper.TryParseMarkChannelParam(markChannel.Param, out chIndexes, out yAxisNos, 
                out showChNo, out showChName, out showValue))
            {
                var panel = new MarkChannelSettingPanel(showChNo, showChName, showValue);
                bool? dialogResult = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_ChannelMarkSetting, true, panel, sender0 =>
                {
                    changeShowChNo = panel.showChNo;
                    changeShowChName = panel.showChName;
                    changeShowValue = panel.showValue;
                    return true;
                }){Width = 550, Height = 160}.ShowDialog();

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    {
                        if (showChNo != changeShowChNo || showChName != changeShowChName || showValue != changeShowValue)
                        {
                            MarkChannelSettingPanel.stcShowChNo = changeShowChNo;
                            MarkChannelSettingPanel.stcShowChName = changeShowChName;
                            MarkChannelSettingPanel.stcShowValue = changeShowValue;
                            string param = DataMarkHelper.MakeMarkChannelParam(chIndexes, yAxisNos, changeShowChNo, changeShowChName, changeShowValue);
                            UpdateMark(markChannel, markChannel.DataNo, param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a chart's mark value change to the host unchanged, keeping the chart as sender.
        /// </summary>
        private void OnMarkValueChanged(object sender, EventArgs e)
        {
            if (MarkValueChanged != null)
            {
                MarkValueChanged(sender, e);
            }
        }

        /// <summary>
        /// Asks the host to delete marks between the focused chart's two cursors.
        /// </summary>
        private void OnDeleteMark(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                long left;
                long right;
                trends[focusTrendIndex].GetCursor(out left, out right);
                long start;
                long end;
                // The cursors are ordered so start is never greater than end. Example: A 300 and B
                // 120 give 120 to 300. With both cursors hidden, both ends are -1.
                if (left < right)
                {
                    start = left;
                    end = right;
                }
                else
                {
                    start = right;
                    end = left;
                }

                if (DeleteMarkEvent != null)
                {
                    // The focused slot's display group is passed, which is the group DeleteMark
                    // matches against groupNos.
                    DeleteMarkEvent(this, 0, groupNos[focusTrendIndex], start, end);
                }
            }
        }

        private void OnAlarmAck(object sender, RoutedEventArgs e)
        {
            if (AlarmAckEvent != null)
            {
                AlarmAckEvent(sender, e);
            }
        }

        /// <summary>
        /// Swaps to the maximize button before telling the host. OnMaximizePanel below does the
        /// reverse.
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
        /// Finds the slot of the sending chart. A sender that is not one of the four charts leaves
        /// the focus as it was. Borders and TrendFocusChanged are updated only when the focused
        /// slot actually changes.
        /// </summary>
        private void OnTrendFocused(object sender, RoutedEventArgs e)
        {

            int oldIndex = focusTrendIndex;
            for (int i = 0; i < trends.Length; i++)
            {
                if (trends[i] == sender)
                {
                    focusTrendIndex = i;
                    break;
                }
            }

            if (focusTrendIndex != oldIndex)
            {
                ShowFocusTrendBorder();

                if (TrendFocusChanged != null)
                {
                    TrendFocusChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Hides the focused chart's cursors and tells the host with -1 for both, the value the add
        /// handlers treat as no cursor.
        /// </summary>
        private void OnEraseCursor(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex >= 0 && focusTrendIndex < trends.Length)
            {
                trends[focusTrendIndex].HideCursor();
                if (CursorChangedEvent != null)
                {
                    CursorChangedEvent(trends[focusTrendIndex], -1, -1);
                }
            }
        }

        /// <summary>
        /// Applies the auto X button to every visible chart. Turning it on also runs a full auto X
        /// zoom on each. The state is stored in the setting, and the manual X zoom buttons are
        /// disabled while it is on.
        /// </summary>
        private void OnAutoX(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < trends.Length; i++)
            {
                if (trends[i].Visibility == Visibility.Visible)
                {
                    trends[i].SetZoomAutoMode(btnAutoX.IsChecked.Value);
                    if (btnAutoX.IsChecked.Value)
                    {
                        trends[i].AutoZoomXAxis(false);
                    }
                }
            }
            displaySetting.autoX = btnAutoX.IsChecked.Value;
            IsZoomXEnable = !btnAutoX.IsChecked.Value;
            OnPropertyChanged("IsZoomXEnable");
        }

        /// <summary>
        /// Same as OnAutoX for the Y axis, without an immediate zoom.
        /// </summary>
        private void OnAutoY(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < trends.Length; i++)
            {
                if (trends[i].Visibility == Visibility.Visible)
                {
                    trends[i].SetYZoomAutoMode(btnAutoY.IsChecked.Value);
                }
            }
            displaySetting.autoY = btnAutoY.IsChecked.Value;
            IsZoomYEnable = !btnAutoY.IsChecked.Value;
            OnPropertyChanged("IsZoomYEnable");
        }

        /// <summary>
        /// The flag is written to every group in the setting, used or not, but only the visible
        /// charts are told to show or hide cursor values.
        /// </summary>
        private void OnCursorValue(object sender, RoutedEventArgs e)
        {
            bool value = btnCursorValue.IsChecked.Value;
            for (int i = 0; i < displaySetting.groups.Length; i++)
            {
                displaySetting.groups[i].showCursorValue = value;
            }
            for (int i = 0; i < trends.Length; i++)
            {
                if (trends[i].Visibility == Visibility.Visible)
                {
                    trends[i].ShowCursorValue(value);
                }
            }
        }

        /// <summary>
        /// The clip state goes only to the visible charts and is not stored in the setting.
        /// </summary>
        private void OnTrendClipY(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < trends.Length; i++)
            {
                if (trends[i].Visibility == Visibility.Visible)
                {
                    trends[i].SetLimitMode(btnClipY.IsChecked.Value);
                }
            }
        }
        private void OnSettingClicked(object sender, RoutedEventArgs e)
        {
            if (DetailSettingEvent != null)
            {
                DetailSettingEvent(sender, e);
            }
        }

        /// <summary>
        /// Shows the trend panel with all trend tools and raises ShowTrendEvent each time,
        /// including the call from Setup. The digital panel is Hidden, so it keeps its layout
        /// space.
        /// </summary>
        private void ShowTrend(object sender, RoutedEventArgs e)
        {
            trendPanel.Visibility = Visibility.Visible;
            digitalPanel.Visibility = Visibility.Hidden;
            this.IsTrend = true;

            btnLinkCursor.Visibility = Visibility.Visible;

            btnZoomIn.Visibility = Visibility.Visible;
            btnZoomOut.Visibility = Visibility.Visible;
            btnZoomAuto.Visibility = Visibility.Visible;
            btnZoomAutoFull.Visibility = Visibility.Visible;
            btnAutoX.Visibility = Visibility.Visible;
            btnZoomInY.Visibility = Visibility.Visible;
            btnZoomOutY.Visibility = Visibility.Visible;
            btnAutoY.Visibility = Visibility.Visible;

            btnZoneFull.Visibility = Visibility.Visible;
            btnZoneSlide.Visibility = Visibility.Visible;
            btnZoneAuto.Visibility = Visibility.Visible;
            btnZoneUser.Visibility = Visibility.Visible;
            btnLineSmall.Visibility = Visibility.Visible;
            btnLineNormal.Visibility = Visibility.Visible;
            btnLineBig.Visibility = Visibility.Visible;

            btnEraseCursor.Visibility = Visibility.Visible;
            btnCursorValue.Visibility = Visibility.Visible;
            btnClipY.Visibility = Visibility.Visible;

            btnAddMark.Visibility = Visibility.Visible;
            btnSelectMarkType.Visibility = Visibility.Visible;
            btnDeleteMark.Visibility = Visibility.Visible;
            tbMark.Visibility = Visibility.Visible;

            if (ShowTrendEvent != null)
            {
                ShowTrendEvent(this, null);
            }

            UpdateMonitorTypeButtons(GroupMonitorType.Trend);
        }

        /// <summary>
        /// Shows the digital panel and collapses every trend-only tool. Buttons not named here,
        /// such as alarm acknowledge and the panel size buttons, keep their state.
        /// </summary>
        public void ShowDigital(object sender, RoutedEventArgs e)
        {
            trendPanel.Visibility = Visibility.Hidden;
            digitalPanel.Visibility = Visibility.Visible;
            this.IsTrend = false;

            btnLinkCursor.Visibility = Visibility.Collapsed;

            btnZoomIn.Visibility = Visibility.Collapsed;
            btnZoomOut.Visibility = Visibility.Collapsed;
            btnZoomAuto.Visibility = Visibility.Collapsed;
            btnZoomAutoFull.Visibility = Visibility.Collapsed;
            btnAutoX.Visibility = Visibility.Collapsed;
            btnZoomInY.Visibility = Visibility.Collapsed;
            btnZoomOutY.Visibility = Visibility.Collapsed;
            btnAutoY.Visibility = Visibility.Collapsed;

            btnZoneFull.Visibility = Visibility.Collapsed;
            btnZoneSlide.Visibility = Visibility.Collapsed;
            btnZoneAuto.Visibility = Visibility.Collapsed;
            btnZoneUser.Visibility = Visibility.Collapsed;
            btnLineSmall.Visibility = Visibility.Collapsed;
            btnLineNormal.Visibility = Visibility.Collapsed;
            btnLineBig.Visibility = Visibility.Collapsed;

            btnEraseCursor.Visibility = Visibility.Collapsed;
            btnCursorValue.Visibility = Visibility.Collapsed;
            btnClipY.Visibility = Visibility.Collapsed;

            btnAddMark.Visibility = Visibility.Collapsed;
            btnSelectMarkType.Visibility = Visibility.Collapsed;
            btnDeleteMark.Visibility = Visibility.Collapsed;
            tbMark.Visibility = Visibility.Collapsed;

            if (ShowDigitalEvent != null)
            {
                ShowDigitalEvent(this, null);
            }

            UpdateMonitorTypeButtons(GroupMonitorType.Digital);
        }

	    /// <summary>
	    /// Records the focused digital slot. No border or event follows from it.
	    /// </summary>
	    private void OnDigitalFocused(object sender, RoutedEventArgs e)
	    {
		    for (int i = 0; i < digitals.Length; i++)
		    {
			    if (digitals[i] == sender)
			    {
				    focusDigitalIndex = i;
				    break;
			    }
		    }
	    }

        /// <summary>
        /// Only stores the choice. The linking handler reads the button itself on each cursor
        /// change.
        /// </summary>
        private void OnTrendLinkCursor(object sender, RoutedEventArgs e)
        {
            displaySetting.isLink = btnLinkCursor.IsChecked.Value;
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Clears all four borders and then highlights the focused slot in a fixed color. With -1
        /// no border is highlighted. A new brush is made on every call.
        /// </summary>
        private void ShowFocusTrendBorder()
        {
            border01.BorderBrush = Brushes.Transparent;
            border02.BorderBrush = Brushes.Transparent;
            border03.BorderBrush = Brushes.Transparent;
            border04.BorderBrush = Brushes.Transparent;

            Brush brush = new SolidColorBrush(Color.FromRgb(102, 204, 255));

            if (focusTrendIndex == 0)
            {
                border01.BorderBrush = brush;
            }
            if (focusTrendIndex == 1)
            {
                border02.BorderBrush = brush;
            }
            if (focusTrendIndex == 2)
            {
                border03.BorderBrush = brush;
            }
            if (focusTrendIndex == 3)
            {
                border04.BorderBrush = brush;
            }
        }

        /// <summary>
        /// Opens alarm.wav from the application's base directory. The player is muted while the
        /// file opens and unmuted after.
        /// </summary>
        private void CreateAlarmSoundPlayer()
        {
            alarmSoundPlayer = new MediaPlayer();
            string path = AppDomain.CurrentDomain.BaseDirectory + "alarm.wav";

            alarmSoundPlayer.IsMuted = true;

            alarmSoundPlayer.Open(new Uri(path));
            alarmSoundPlayer.IsMuted = false;

            //when media reached end.
            alarmSoundPlayer.MediaEnded += (sender, e) =>
            {
				// When the clip ends, the position moves back to just after the start.
				alarmSoundPlayer.Position = TimeSpan.FromMilliseconds(1);
            };
        }

        /// <summary>
        /// Sends the edited mark to each visible chart whose group bit is set in the mark's Group
        /// mask. Example: Group 0b110 with groups 1, 2 and 4 in slots 0 to 2 reaches slots 0 and 1.
        /// The loop stops at the first collapsed slot, since visible slots run contiguously from 0.
        /// </summary>
        private void UpdateMark(MarkBase mark, long dataNo, string param)
        {
            for (int i = 0; i < this.trends.Length; i++)
            {
                if (this.trends[i].Visibility == Visibility.Visible)
                {
                    long mask = 1L << groupNos[i];
                    if ((mark.Group & mask) > 0)
                    {
                        this.trends[i].UpdateMark(mark, dataNo, param);
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the zone and line-width buttons from the values stored for slot 0's group.
        /// </summary>
        private void UpdateToolBar()
        {
            UpdateZoneTypeTool(GetSelectedZoneType());
            UpdateLineWidthTool(GetTrendLineSize());
        }

        /// <summary>
        /// Checks exactly one zone button, or none if the stored value matches none of the four
        /// zones.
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

        private void UpdateAutoZoomButtons(bool autoZoomX, bool autoZoomY)
        {
            btnAutoX.IsChecked = autoZoomX;
            btnAutoY.IsChecked = autoZoomY;
            IsZoomXEnable = !autoZoomX;
            IsZoomYEnable = !autoZoomY;

            OnPropertyChanged("IsZoomXEnable");
            OnPropertyChanged("IsZoomYEnable");

        }

        /// <summary>
        /// Keeps the two view buttons exclusive, so only the current view shows as checked.
        /// </summary>
        private void UpdateMonitorTypeButtons(GroupMonitorType monitorType)
        {
            btnShowTrend.IsChecked = (monitorType == GroupMonitorType.Trend);
            btnShowDigital.IsChecked = (monitorType == GroupMonitorType.Digital);
        }

        /// <summary>
        /// Slot 0's group represents all groups, because line width is always applied to every
        /// visible group together.
        /// </summary>
        public TrendLineSize GetTrendLineSize()
        {
            return (TrendLineSize) this.displaySetting.groups[groupNos[0]].lineWidth;
        }

        /// <summary>
        /// Like GetTrendLineSize, slot 0's group stands for all groups, because a zone choice is
        /// written to every visible group at once.
        /// </summary>
        public TrendZone GetSelectedZoneType()
        {
            return (TrendZone)this.displaySetting.groups[groupNos[0]].zoneMode;
        }
        #endregion

        /// <summary>
        /// Binding targets listen here. The properties raise it only through explicit
        /// OnPropertyChanged calls.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name must match a property name exactly, or bindings to that property will not
        /// refresh.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
