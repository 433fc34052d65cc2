/*
 * Hosts two trend views, a main one and an optional sub one, behind one toolbar whose zoom,
 * line-size, zone and cursor buttons act on whichever trend has focus. focusTrendIndex holds that
 * choice: 0 is the main trend, and any other value (1 after a focus change, -1 before Setup) goes
 * to the sub trend. Setup must run before the toolbar handlers, because it stores the provider and
 * setting they use. Loaded links the two trends so that cursor moves and view ranges follow each
 * other. Marks, resets and setting updates go to both trends, while data, cursor and image work
 * reach the sub trend only while it is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Newtonsoft.Json;

using MelviRix.Data.Core;
using MelviRix.Graph.Trend;

using System.Windows.Interop;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// WWaveMonitor.xaml 的互動邏輯
    /// </summary>
    public partial class WWaveMonitor : UserControl
    {
        /// <summary>
        /// 0 for the main trend, 1 for the sub trend, and -1 until Setup or a click picks one.
        /// </summary>
        private int focusTrendIndex;
        public int FocusTrendIndex
        {
            get { return focusTrendIndex; }
        }

        /// <summary>
        /// Copied into both trends only during Setup, so it has to be set before Setup to take
        /// effect; when true, Setup also opens the second panel.
        /// </summary>
        public bool IsHistoryWave
        {
            get;
            set;
        }

        public bool ShowMarkTool
        {
            get;
            set;
        }

        public bool ShowDetailSettingTool
        {
            get;
            set;
        }

        public Visibility MarkToolVisibility
        {
            get
            {
                return (ShowMarkTool) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility DetailSettingToolVisibility
        {
            get
            {
                return (ShowDetailSettingTool) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// False until Setup has stored both a provider and a setting.
        /// </summary>
        public bool IsToolbarEnabled
        {
            get
            {
                return dataProvider != null && displaySetting != null;
            }
        }



        private IDataProvider dataProvider;
        private DisplaySetting displaySetting;


        public TrendCursorChangedEvent CursorChangedEvent;
        public AppendMarkEventHandler AppendMarkEvent;
        public DeleteMarkEventHandler DeleteMarkEvent;
        public AutoZoomEventHandler AutoZoomEvent;
        public EventHandler MinimizePanelEvent;
        public EventHandler MaximizePanelEvent;
        public EventHandler TrendFocusChanged;
        public EventHandler DetailSettingEvent;
        public EventHandler MarkDeleted;

        public WWaveMonitor()
        {
            InitializeComponent();

            focusTrendIndex = -1;
            IsHistoryWave = false;

            ShowMarkTool = true;
            ShowDetailSettingTool = false;

            // A click on a trend gives it the focus, so the toolbar acts on that trend.
            trendMain.MouseDownEventHandler += (s, args) => OnTrendFocused(trendMain, null);
            trendSub.MouseDownEventHandler += (s, args) => OnTrendFocused(trendSub, null);
            trendMain.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
            trendSub.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
        }

        /// <summary>
        /// The passed setting is changed in place: timeMode is set to 1, and groups[0].dataPerLine
        /// is set to mainScale for the main trend and then to subScale for the sub trend. After
        /// Setup, the stored setting therefore holds subScale, and each trend uses group 0.
        /// </summary>
        public void Setup(IDataProvider dataProvider, DisplaySetting setting, int mainScale = 100, int subScale = 1)
        {
            this.dataProvider = dataProvider;
            this.displaySetting = setting;

            setting.timeMode = 1;
            setting.groups[0].dataPerLine = mainScale;
            trendMain.Setup(this.dataProvider, setting, 0);
            trendMain.Visibility = System.Windows.Visibility.Visible;
            trendMain.ShowAlarm(false);
            // Only the main trend gets the 10000 limit here; SetMaxScale later changes both.
            trendMain.SetMaxScale(10000);
            trendMain.IsHistoryWave = IsHistoryWave;

            setting.groups[0].dataPerLine = subScale;
            trendSub.Setup(this.dataProvider, setting, 0);
            trendSub.Visibility = Visibility.Collapsed; 
            trendSub.ShowAlarm(false);
            trendSub.IsHistoryWave = IsHistoryWave;

            // The index is set before OnTrendFocused is called, so the call sees no change and
            // raises no TrendFocusChanged during Setup. That is also why the border has to be
            // drawn explicitly on the next lines.
            focusTrendIndex = 0;
            OnTrendFocused(this.trendMain, null);
            ShowFocusTrendBorder();

            if (IsHistoryWave)
            {
                OnDoublePanel(this, null);
            }
        }

        public void Reset()
        {
            trendMain.Reset();
            trendSub.Reset();
        }

        public void UpdateSetting(DisplaySetting setting)
        {
            trendMain.UpdateSetting(setting, 0, true);
            trendSub.UpdateSetting(setting, 0, true);
        }

        public void UpdateData()
        {
            trendMain.UpdateData(true);
            // The collapsed sub trend is skipped here, as it is in UpdateCursor, SetActiveYAxisNo
            // and the image methods.
            if (trendSub.Visibility == Visibility.Visible)
            {
                trendSub.UpdateData(true);
            }
        }

        /// <summary>
        /// Marks go to both trends, visible or not, so the sub trend already has them when it is
        /// shown.
        /// </summary>
        public void AppendMark(DataMark mark)
        {
            trendMain.AppendMark(mark.MarkNo, mark.groupMask, mark.dataNo, mark.label, true);
            trendSub.AppendMark(mark.MarkNo, mark.groupMask, mark.dataNo, mark.label, true);
        }

        public void DeleteMark(long start, long end)
        {
            trendMain.DeleteMark(start, end);
            trendSub.DeleteMark(start, end);
        }

        public void SetAppendMarkEnable(bool enable)
        {
            btnAddMark.IsEnabled = enable;
        }

        public void SetDeleteMarkEnable(bool enable)
        {
            btnDeleteMark.IsEnabled = enable;
        }

        public void GetCursor(out long cursorA, out long cursorB)
        {
            // These defaults are overwritten by whichever trend's GetCursor runs; before Setup the
            // index is -1, so the sub trend answers.
            cursorA = -1;
            cursorB = -1;

            if (focusTrendIndex == 0)
            {
                trendMain.GetCursor(out cursorA, out cursorB);
            }
            else
            {
                trendSub.GetCursor(out cursorA, out cursorB);
            }
        }

        public void ZoomXAuto(bool useCursor)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.AutoZoomXAxis(useCursor);
            }
            else
            {
                trendSub.AutoZoomXAxis(useCursor);
            }
        }

        public void SetActiveYAxisNo(int waveNo)
        {
            trendMain.SetActiveWaveNo(waveNo);
            if (trendSub.Visibility == Visibility.Visible)
            {
                trendSub.SetActiveWaveNo(waveNo);
            }
        }

        /// <summary>
        /// Any trendNo other than 0 selects the sub trend.
        /// </summary>
        public void SetActiveYAxisNo(int trendNo, int waveNo)
        {
            if (trendNo == 0)
            {
                trendMain.SetActiveWaveNo(waveNo);
            }
            else
            {
                trendSub.SetActiveWaveNo(waveNo);
            }
        }

        public int SaveTrendImages(String path)
        {
            int count = 0;

            // Files are numbered in order of saving: with path "dir" the main trend goes to
            // dir\wave1.png and a visible sub trend to dir\wave2.png. The return value is 1 or 2.
            trendMain.SaveImage(path + string.Format("\\wave{0}.png", ++count));
            if (trendSub.Visibility == Visibility.Visible)
            {
                trendSub.SaveImage(path + string.Format("\\wave{0}.png", ++count));
            }

            return count;
        }

        public System.Drawing.Image GetMainTrendImage()
        {
            return trendMain.GetImage();
        }

        /// <summary>
        /// Returns null while the sub trend is collapsed.
        /// </summary>
        public System.Drawing.Image GetSubTrendImage()
        {
            System.Drawing.Image image = null;
            if (trendSub.Visibility == Visibility.Visible)
            {
                image = trendSub.GetImage();
            }
            return image;
        }

        public void AutoLayout()
        {
            // Reuses the size handler, which never reads its event arguments, so passing null is
            // harmless.
            this.UserControl_SizeChanged(this, null);
        }

        public void SetMaxScale(int scale)
        {
            trendMain.SetMaxScale(scale);
            trendSub.SetMaxScale(scale);
        }

        public void MaximizePanel()
        {
            OnMaximizePanel(this, null);
        }

        public void RestorePanel()
        {
            OnMinimizePanel(this, null);
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            trendMain.UpdateCursor(cursorA, cursorB);
            if (trendSub.Visibility == Visibility.Visible)
            {
                trendSub.UpdateCursor(cursorA, cursorB);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Plain assignment first replaces any handlers on the trends, so when Loaded fires
            // again each trend ends up with just these two handlers instead of piling up copies.
            // The forwarders read CursorChangedEvent at call time, so subscribers added after
            // Loaded are still reached.
            trendMain.CursorChangedEvent = (object s, long cursorA, long cursorB) => { if (CursorChangedEvent != null) CursorChangedEvent(s, cursorA, cursorB); };
            trendSub.CursorChangedEvent = (object s, long cursorA, long cursorB) => { if (CursorChangedEvent != null) CursorChangedEvent(s, cursorA, cursorB); };

            // Each trend's cursor move is copied to the other trend while that trend is visible,
            // keeping both cursors on the same data positions.
            trendMain.CursorChangedEvent += (object s, long cursorA, long cursorB) => { if (trendSub.Visibility == Visibility.Visible) trendSub.UpdateCursor(cursorA, cursorB); };
            trendSub.CursorChangedEvent += (object s, long cursorA, long cursorB) => { if (trendMain.Visibility == Visibility.Visible) trendMain.UpdateCursor(cursorA, cursorB); };

            // Main-trend range changes move only the start of the sub view, while sub-trend view
            // changes update the range position shown on the main trend.
            trendMain.RangeChangedEvent = (long rangeA, long rangeB) => { trendSub.SetViewStartDataNo(rangeA); };
            trendSub.ViewRangeChangedEvent = (long rangeA, long rangeB) => { trendMain.UpdateRangePos(rangeA, rangeB); };
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int trendCount = 1;
            if (trendSub.Visibility == Visibility.Visible)
            {
                trendCount++;
            }

            // The toolbar height is taken off first. With a width of 800, a height of 630 and a
            // 30-high toolbar, the panel is 800x600. Each trend is then 798x298 with two trends
            // shown, or 798x598 with one; the 2 is left for the focus border.
            if (this.ActualWidth > 0 && (this.ActualHeight - panelToolbar01.ActualHeight) > 0)
            {
                int width = (int)this.ActualWidth;
                int height = (int)(this.ActualHeight - panelToolbar01.ActualHeight);

                trendPanel.Width = width;
                trendPanel.Height = height;

                if (trendCount == 2)
                {
                    height /= 2;
                }

                if (width > 0 && height > 0)
                {
                    trendMain.Width = width-2;
                    trendMain.Height = height-2;

                    // The sub trend is sized even while collapsed, so it is the right size when it
                    // is shown.
                    trendSub.Width = width-2;
                    trendSub.Height = height-2;
                }
            }
        }

        private void OnSelectLineSize(object sender, RoutedEventArgs e)
        {
            TrendLineSize lineSize = TrendLineSize.Normal;

            if (e.Source == btnLineSmall)
            {
                lineSize = TrendLineSize.Small;
            } else if (e.Source == btnLineNormal)
            {
                lineSize = TrendLineSize.Normal;
            } else if (e.Source == btnLineBig)
            {
                lineSize = TrendLineSize.Big;
            } else
            {
                // An unknown source falls back to Small, not to the Normal the variable starts
                // with.
                lineSize = TrendLineSize.Small;
            }

            if (focusTrendIndex == 0)
            {
                trendMain.SetLineWidth(lineSize);
            }
            else
            {
                trendSub.SetLineWidth(lineSize);
            }
        }

        private void OnSelectZone(object sender, RoutedEventArgs e)
        {
            TrendZone zone = TrendZone.Full;

            if (e.Source == btnZoneFull)
            {
                zone = TrendZone.Full;
            } else if (e.Source == btnZoneSlide)
            {
                zone = TrendZone.Slide;
            } else if (e.Source == btnZoneAuto)
            {
                zone = TrendZone.Auto;
            } else if (e.Source == btnZoneUser)
            {
                zone = TrendZone.User;
            } else
            {
                // An unknown source falls back to Full.
                zone = TrendZone.Full;
            }

            if (focusTrendIndex == 0)
            {
                trendMain.SetYAxisZone(zone);
            }
            else
            {
                trendSub.SetYAxisZone(zone);
            }
        }

        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomIn();
                
            }
            else
            {
                trendSub.ZoomIn();
            }
        }

        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomOut();               
            }
            else
            {
                trendSub.ZoomOut();
            }
        }

        private void OnZoomAuto(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex == 0)
            {
                // The new main-trend scale is written back to the stored setting's
                // groups[0].dataPerLine, which needs Setup to have run; the sub trend's scale is
                // not stored.
                trendMain.AutoZoomXAxis(true);

                int group_scale = trendMain.GetScale();
                displaySetting.groups[0].dataPerLine = group_scale;
            }
            else
            {
                trendSub.AutoZoomXAxis(true);
            }
        }

        private void OnZoomAutoFull(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex == 0)
            {
                // Same write-back as OnZoomAuto, but passing false to AutoZoomXAxis.
                trendMain.AutoZoomXAxis(false);

                int group_scale = trendMain.GetScale();
                displaySetting.groups[0].dataPerLine = group_scale;
            }
            else
            {
                trendSub.AutoZoomXAxis(false);
            }
        }

        private void OnZoomInY(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomInYAxis();
                
            }
            else
            {
                trendSub.ZoomInYAxis();
            }
        }

        private void OnZoomOutY(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomOutYAxis();
                
            }
            else
            {
                trendSub.ZoomOutYAxis();
            }
        }

        /// <summary>
        /// Always reads the main trend's cursors, whatever has focus, and passes the second cursor
        /// as the mark position together with the text typed in tbMark.
        /// </summary>
        private void OnAddMark(object sender, RoutedEventArgs e)
        {
            long startPointer, endPointer;
            trendMain.GetCursor(out startPointer, out endPointer);
            if (AppendMarkEvent != null)
            {
                AppendMarkEvent(this, 0, endPointer, -1, tbMark.Text);
            }
        }

        private void OnDeleteMark(object sender, RoutedEventArgs e)
        {
            long startPointer, endPointer;
            trendMain.GetCursor(out startPointer, out endPointer);
            long start, end;

            // The cursors may be in either order; A=500 and B=200 give start 200 and end 500. Only
            // the main trend's cursors are used.
            if (startPointer < endPointer)
            {
                start = startPointer;
                end = endPointer;
            } else
            {
                start = endPointer;
                end = startPointer;
            }

            if (DeleteMarkEvent != null)
            {
                DeleteMarkEvent(this, 0, -1, start, end);
            }
        }

        /// <summary>
        /// The button swap shows only the action that is not in effect; the event itself carries
        /// the original sender and arguments.
        /// </summary>
        private void OnMinimizePanel(object sender, RoutedEventArgs e)
        {
            btnMinimizePanel.Visibility = System.Windows.Visibility.Collapsed;
            btnMaximizePanel.Visibility = System.Windows.Visibility.Visible;

            if (MinimizePanelEvent != null)
            {
                MinimizePanelEvent(sender, e);
            }
        }

        private void OnMaximizePanel(object sender, RoutedEventArgs e)
        {
            btnMinimizePanel.Visibility = System.Windows.Visibility.Visible;
            btnMaximizePanel.Visibility = System.Windows.Visibility.Collapsed;

            if (MaximizePanelEvent != null)
            {
                MaximizePanelEvent(sender, e);
            }
        }

        private void OnTrendFocused(object sender, RoutedEventArgs e)
        {
            int previousFocusIndex = focusTrendIndex;
            // Any sender other than trendMain counts as the sub trend. The border and
            // TrendFocusChanged are updated only when the index actually changes, so repeated
            // clicks on the same trend do nothing more.
            if (sender == trendMain)
            {
                focusTrendIndex = 0;
            }
            else
            {
                focusTrendIndex = 1;
            }

            if (focusTrendIndex != previousFocusIndex)
            {
                ShowFocusTrendBorder();

                if (TrendFocusChanged != null)
                {
                    TrendFocusChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Hides the focused trend's cursors and reports -1 for both positions, with that trend as
        /// the sender.
        /// </summary>
        private void OnEraseCursor(object sender, RoutedEventArgs e)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.HideCursor();
                if (CursorChangedEvent != null)
                {
                    CursorChangedEvent(trendMain, -1, -1);
                }
            }
            else
            {
                trendSub.HideCursor();
                if (CursorChangedEvent != null)
                {
                    CursorChangedEvent(trendSub, -1, -1);
                }
            }
        }

        private void OnSinglePanel(object sender, RoutedEventArgs e)
        {
            trendSub.Visibility = Visibility.Collapsed;
            // The hidden sub trend gives the focus back to the main trend.
            OnTrendFocused(trendMain, null);
            btnSinglePanel.Visibility = System.Windows.Visibility.Collapsed;
            btnDoublePanel.Visibility = System.Windows.Visibility.Visible;
            this.AutoLayout();
        }

        /// <summary>
        /// Unlike OnSinglePanel, this leaves the focus where it was; the new layout splits the
        /// height in two.
        /// </summary>
        private void OnDoublePanel(object sender, RoutedEventArgs e)
        {
            trendSub.Visibility = Visibility.Visible;
            btnSinglePanel.Visibility = System.Windows.Visibility.Visible;
            btnDoublePanel.Visibility = System.Windows.Visibility.Collapsed;
            this.AutoLayout();
        }

        private void OnSettingClicked(Object sender, RoutedEventArgs e)
        {
            if (DetailSettingEvent != null)
            {
                DetailSettingEvent(sender, e);
            }
        }

        /// <summary>
        /// Both borders are cleared first, so at most one is painted; with index -1 neither is. A
        /// new brush is created on every call.
        /// </summary>
        private void ShowFocusTrendBorder()
        {
            borderMain.BorderBrush = Brushes.Transparent;
            borderSub.BorderBrush = Brushes.Transparent;

            Brush focusBrush = new SolidColorBrush(Color.FromRgb(0x66, 0xcc, 0xff));

            if (focusTrendIndex == 0)
            {
                borderMain.BorderBrush = focusBrush;
            }

            if (focusTrendIndex == 1)
            {
                borderSub.BorderBrush = focusBrush;
            }
        }
    }
}
