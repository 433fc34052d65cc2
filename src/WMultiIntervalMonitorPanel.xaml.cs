/*
 * Hosts a tab control in which every tab is one display group, holding a grid of single-interval
 * trend panels, one per monitor group that has channels in that group, separated by draggable
 * splitter rows. Setup builds the tabs and panels from a list of monitor group infos. It wires
 * each panel's cursor, update-mode, focus, mark, status and pause events back here, and records in
 * focusMonitorIndexs which panel is focused in each tab. Toolbar handlers act on the panel
 * returned by GetFocusedMonitorPanel, while cursor and update-mode changes on one panel are copied
 * to its siblings in the selected tab. New marks are raised through AppendMarkEvent and dialog
 * edits through UpdateMarkEvent for the host to store. Print and image methods combine a WPF
 * rendering of the selected tab with GDI+ drawing of title, cursor and statistic grids and a
 * legend.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CustomWindow;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using MelviRix.Monitor;
using MelviRix.Platform;
using MelviRix.Wpf.Controls;
using Color = System.Windows.Media.Color;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class WMultiIntervalMonitorPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so the minimized or maximized state is shared by every instance of this control
        /// and carries over to later Setup calls, which read it to size newly built panels;
        /// OnMinimizePanel and OnMaximizePanel are the shown writers.
        /// </summary>
        public static bool maximized = true;

       /// <summary>
       /// View type per monitor group number, not per panel or tab. Setup does not clear it, so a
       /// type chosen earlier survives a rebuild, and OnGroupMonitorChanged reapplies it to the
       /// panels of a newly selected tab.
       /// </summary>
       private Dictionary<int, GroupMonitorType> monitorTypes = new Dictionary<int, GroupMonitorType>();

        /// <summary>
        /// Read when Setup creates panels, which copy it into IsHistoryWave, so it must be set
        /// before Setup; the setter itself raises no change notification.
        /// </summary>
        public bool IsHistoryMode { get; set; }

        /// <summary>
        /// Bound to the manual X zoom buttons through DataContext; false while auto X zoom is on,
        /// and updated together with PropertyChanged by OnAutoX and UpdateAutoZoomButtons.
        /// </summary>
        public bool IsZoomXEnable { get; private set; }
        public bool IsZoomYEnable { get; private set; }

        /// <summary>
        /// Plain flags with no change notification; the matching Visibility properties below
        /// recompute from them on each read.
        /// </summary>
        public bool ShowMarkTool { get; set; }
        public bool ShowAlarmTool { get; set; }
        public bool ShowDetailSettingTool { get; set; }

        public bool ShowTabHeader { get; set; }

        /// <summary>
        /// Visible in real-time mode and Collapsed in history mode, computed from IsHistoryMode on
        /// every read.
        /// </summary>
        public Visibility RealTimeModeToolVisibility
        {
            get
            {
                Visibility visible = Visibility.Visible;
                if (IsHistoryMode)
                {
                    visible = Visibility.Collapsed;
                }
                return visible;
            }
        }

        /// <summary>
        /// The inverse of RealTimeModeToolVisibility: Visible only while IsHistoryMode is true.
        /// </summary>
        public Visibility HistoryModeToolVisibility
        {
            get
            {
                Visibility visible = Visibility.Collapsed;
                if (IsHistoryMode)
                {
                    visible = Visibility.Visible;
                }
                return visible;
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden when the mark tool is off, so it gives up its layout space;
        /// LVRTMarkToolVisibility builds on this value.
        /// </summary>
        public Visibility MarkToolVisibility
        {
            get
            {
                Visibility visible = Visibility.Collapsed;
                if (ShowMarkTool)
                {
                    visible = Visibility.Visible;
                }
                return visible;
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the alarm tool keeps its layout space even when it
        /// is not shown.
        /// </summary>
        public Visibility AlarmToolVisibility
        {
            get
            {
                Visibility visible = Visibility.Hidden;
                if (ShowAlarmTool)
                {
                    visible = Visibility.Visible;
                }
                return visible;
            }
        }

        /// <summary>
        /// Collapsed when ShowDetailSettingTool is false, Visible otherwise.
        /// </summary>
        public Visibility DetailSettingToolVisibility
        {
            get
            {
                Visibility visible = Visibility.Collapsed;
                if (ShowDetailSettingTool)
                {
                    visible = Visibility.Visible;
                }
                return visible;
            }
        }

        /// <summary>
        /// Backing field for IsLvrt; LVRTMarkToolVisibility and IsDefaultShowLVRTMarkBtn read it
        /// directly.
        /// </summary>
        private bool isLvrt;
        /// <summary>
        /// The setter raises change notifications for the two properties derived from the LVRT
        /// flag, not for IsLvrt itself.
        /// </summary>
        public bool IsLvrt
        {
            get
            {
                return isLvrt;
            }
            set
            {
                isLvrt = value;
                this.OnPropertyChanged("LVRTMarkToolVisibility");
                this.OnPropertyChanged("IsDefaultShowLVRTMarkBtn");
            }
        }

        /// <summary>
        /// Needs both conditions: LVRT must be on, and then the result follows MarkToolVisibility,
        /// so the LVRT mark tool is hidden whenever the general mark tool is.
        /// </summary>
        public Visibility LVRTMarkToolVisibility
        {
            get
            {
                Visibility visible = Visibility.Collapsed;
                if (isLvrt)
                {
                    visible = MarkToolVisibility;
                }
                return visible;
            }
        }

        /// <summary>
        /// Decides the default action of the add-mark button when it carries no Tag:
        /// OnAddSelectedTypeMark adds an LVRT mark when true and a plain text mark when false.
        /// </summary>
        public bool IsDefaultShowLVRTMarkBtn
        {
            get
            {
                return isLvrt ? true : false;
            }
        }

        /// <summary>
        /// Set at the end of Setup to true when at least one monitor group was given and at least
        /// one tab was built; a Setup call with no usable groups leaves the previous value.
        /// </summary>
        public bool IsToolbarEnabled { get; private set; }

        /// <summary>
        /// GDI+ drawing objects shared by the print helpers for the life of the control and reused
        /// across pages; the font uses the platform font name at 8 points.
        /// </summary>
        System.Drawing.Font font = new System.Drawing.Font(DrawSetting.fontName, 8f);
        System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
        Pen pen = new Pen(System.Drawing.Color.Black);
        /// <summary>
        /// Centered layout used by DrawGridStr for headers, text cells and numbers drawn with the
        /// center flag.
        /// </summary>
        StringFormat centerFormat = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        };

        StringFormat leftFormat = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center
        };

        /// <summary>
        /// Right-aligned layout used by DrawGridStr for cells whose text parses as a decimal.
        /// </summary>
        StringFormat rightFormat = new StringFormat
        {
            Alignment = StringAlignment.Far,
            LineAlignment = StringAlignment.Center
        };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The list passed to the last Setup call; Print, GetFocusMonitorGroupInfo and OnAlarmAck
        /// look monitor groups up in it by MonitorGroupNo.
        /// </summary>
        private List<SMonitorGroupInfo> monitorGroups;
        /// <summary>
        /// Kept as one delegate instance so SyncAllUpdateMode can detach and reattach exactly the
        /// handler each panel subscribed in Setup.
        /// </summary>
        private UpdateModeChangedEventHandler updateModeChangedEventHandler;

        /// <summary>
        /// Creates both sync handlers before any Setup call, because Setup subscribes these same
        /// instances on every panel it builds.
        /// </summary>
        public WMultiIntervalMonitorPanel()
        {
            this.InitializeComponent();

            // The sender's cursors arrive as data numbers and are turned into times with the
            // sender's own GetCursorTime; sibling panels can belong to other monitor groups with
            // their own data providers, so cursor positions are shared as times, not data numbers.
            CursorChangedEventHandler = new TrendCursorChangedEvent((sender, cursorA, cursorB) =>
            {
                if (sender != null && sender is WSingleIntervalMonitorPanel)
                {
                    WSingleIntervalMonitorPanel panel = sender as WSingleIntervalMonitorPanel;
                    DateTime a = panel.GetCursorTime(cursorA);
                    DateTime b = panel.GetCursorTime(cursorB);
                    this.SyncAllCursor(sender, a, b);
                }
            });

            // Copies an update mode change made on one panel to the other panels in the selected
            // tab; senders that are not trend panels are ignored.
            updateModeChangedEventHandler = new UpdateModeChangedEventHandler((sender, newMode) =>
            {
                if (sender != null && sender is WSingleIntervalMonitorPanel)
                {
                    SyncAllUpdateMode(sender, newMode);
                }
            });
            // The registry is declared near the end of the class without an initializer, so it has
            // to exist before Setup clears it and OnTrendFocused writes to it.
            focusMonitorIndexs = new Dictionary<int, int>();
            IsHistoryMode = false;
            IsZoomXEnable = true;
            IsZoomYEnable = true;
            // PropertyChanged raised through OnPropertyChanged reaches XAML bindings on this
            // control's own properties through this data context.
            this.DataContext = this; // bind for zoom button.
        }

        /// <summary>
        /// Rebuilds the whole view. The number of display groups comes from the first monitor
        /// group's DisplaySetting; a tab is made for group g when any monitor group uses it, and
        /// inside that tab a panel is added for each monitor group that has channels in g, stacked
        /// top to bottom in monitor group order.
        /// </summary>
        public void Setup(List<SMonitorGroupInfo> monitorGroups)
        {
            // Old tabs and panels go first, then the focus registry, because panels are finalized
            // in ClearGroupMonitor and the registry keys are rebuilt for the new tabs below.
            this.ClearGroupMonitor();
            focusMonitorIndexs.Clear();

            this.monitorGroups =  monitorGroups;
            // With a null or empty list or a missing DisplaySetting nothing is built, but the old
            // tabs are already cleared and the stored list is replaced.
            if (monitorGroups != null && 
                monitorGroups.Count > 0 && 
                monitorGroups[0].DisplaySetting != null)
            {
                // CheckGroupSetting and the channel check index the other monitor groups' group
                // arrays with the same g, so their DisplaySetting.groups must be at least as long
                // as the first one's.
                for (int g = 0; g < monitorGroups[0].DisplaySetting.groups.Length; ++g)
                {
                    GroupSetting groupSetting = monitorGroups[0].DisplaySetting.groups[g];
                    if (CheckGroupSetting(g, monitorGroups))
                    {
                        ColorAnimationTabItem item = new ColorAnimationTabItem();
                        Grid grid = new Grid();
                        // Counts panels added to this tab. Rows alternate panel and splitter:
                        // panel k sits in row 2k and the splitter above it in row 2k-1; for the
                        // third panel (gridRow 2) the splitter goes to row 3 and the panel to row
                        // 4.
                        int gridRow = 0;
                        for (int m = 0; m < monitorGroups.Count; ++m)
                        {
                            IDataProvider provider = monitorGroups[m].DataProvider;
                            DisplaySetting setting = monitorGroups[m].DisplaySetting;
                            WSingleIntervalMonitorPanel panel;
                            // A monitor group that has no channels in display group g gets no
                            // panel in this tab, so a tab can hold fewer panels than there are
                            // monitor groups, or none.
                            if (DisplaySettingHelper.CheckGroupChannels(
                                provider, setting, g))
                            {
                                // No splitter above the first panel; every later panel gets a
                                // 2-unit fixed-height row before its own row.
                                if (gridRow > 0)
                                {
                                    RowDefinition rowSplitter = new RowDefinition();
                                    rowSplitter.Height = new GridLength(2);
                                    grid.RowDefinitions.Add(rowSplitter);

                                    GridSplitter splitter = new GridSplitter();
                                    splitter.SetValue(Grid.RowProperty, gridRow * 2 - 1);
                                    splitter.Height = 2;
                                    splitter.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    splitter.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                    grid.Children.Add(splitter);
                                }

                                panel = new WSingleIntervalMonitorPanel();
                                // Only the top panel of each tab shows working minimize and
                                // maximize buttons; their handlers resize the panels of every tab
                                // at once.
                                panel.IsFirstPanel = (gridRow == 0);
                                if (panel.IsFirstPanel)
                                {
                                    panel.btnMinimizePanel.Click += OnMinimizePanel;
                                    panel.btnMaximizePanel.Click += OnMaximizePanel;
                                }
                                panel.IsHistoryWave = this.IsHistoryMode;
                                int minScale, maxScale;
                                // Scale limits depend on the provider's data count. LimitScale
                                // clamps dataPerLine in the shared DisplaySetting in place and
                                // must run before panel.Setup, so the panel starts from the
                                // clamped value.
                                CalcMinMaxScale(provider.DataNum, out minScale, out maxScale);
                                LimitScale(setting, minScale, maxScale);
                                panel.SetMinScale(minScale);
                                panel.SetMaxScale(maxScale);
                                // The panel is bound to its monitor group number, data provider,
                                // display setting and display group g; GroupNo and MonitorGroupNo,
                                // used by the lookups below, come from this call.
                                panel.Setup(monitorGroups[m].MonitorGroupNo, provider, setting, g);
                                // The panel row keeps the default star height, so panels split the
                                // space left after the fixed 2-unit splitter rows.
                                RowDefinition row = new RowDefinition();
                                grid.RowDefinitions.Add(row);
                                panel.SetValue(Grid.RowProperty, gridRow*2);
                                grid.Children.Add(panel);

                                // Subscribes the field instances so SyncAllCursor and
                                // SyncAllUpdateMode can detach and reattach them on this panel
                                // later.
                                panel.CursorChangedEvent += this.CursorChangedEventHandler;
                                panel.UpdateModeChanged += this.updateModeChangedEventHandler;
                                panel.MouseDownEventHandler += OnTrendFocused;
                                // A zone change made inside the panel refreshes the toolbar so the
                                // zone buttons follow the focused panel.
                                panel.ZoneTypeChanged += (s, args) =>
                                {
                                    UpdateToolBar();
                                };
                                // Activating a mark opens the matching settings dialog through
                                // OnMarkSetting, which then raises MarkActivated.
                                panel.MarkActivated += this.OnMarkSetting;
                                panel.MarkValueChanged += (s, args) =>
                                {
                                    MarkValueChanged?.Invoke(s, args);
                                };
                                // MarkDeleted is assigned rather than added to, so this forwarder
                                // replaces whatever delegate the panel held before.
                                panel.MarkDeleted = (s, args) =>
                                {
                                    MarkDeleted?.Invoke(s, args);
                                };
                                // Pause notifications from the inner monitor panel are passed on
                                // unchanged, keeping the original sender.
                                panel.monitorPanel.PauseOnEvent += (s, args) => PauseOnEvent?.Invoke(s, args);
                                panel.monitorPanel.PauseOffEvent += (s, args) => PauseOffEvent?.Invoke(s, args);

                                // The first panel of a monitor group seeds the view type as Trend;
                                // a type remembered from an earlier Setup is kept.
                                if (!monitorTypes.ContainsKey(panel.MonitorGroupNo))
                                {
                                    monitorTypes[panel.MonitorGroupNo] = GroupMonitorType.Trend;
                                }

                                // Applies the remembered type, writes it back to monitorTypes and
                                // refreshes the toolbar, so the toolbar is refreshed once per
                                // created panel.
                                SetMonitorType(panel, monitorTypes[panel.MonitorGroupNo]);

                                // Lets a status panel selection on this panel reach the others
                                // through Panel_StatusPanelChangedEvent.
                                panel.StatusPanelChangedEvent += Panel_StatusPanelChangedEvent;

                                gridRow++;
                            }
                        }

                        item.Content = grid;
                        item.Header = groupSetting.groupName;

                        // The tab is added even when no panel was created for it, and then holds
                        // an empty grid.
                        tabControlGroupMonitor.Items.Add(item);
                        // add focused monitor panel registry. set default focused monitor panel at each group.
                        focusMonitorIndexs.Add(g, 0);
                    }
                }
                // Selects the first tab and marks its remembered panel (index 0 after this Setup)
                // as focused, which draws the highlight border and loads the toolbar from that
                // panel.
                tabControlGroupMonitor.SelectedIndex = 0;
                OnTrendFocused(this.GetFocusedMonitorPanel(), null);

                IsToolbarEnabled = monitorGroups != null &&
                    monitorGroups.Count > 0 &&
                    tabControlGroupMonitor.HasItems;
                // Applies the static state to the new panels; both handlers also raise
                // MinimizePanelEvent or MaximizePanelEvent with a null sender and null arguments.
                if (maximized)
                {
                    OnMaximizePanel(null, null);
                }
                else
                {
                    OnMinimizePanel(null, null);
                }
                // Raised after the rebuild so bindings read the new toolbar state and mode.
                this.OnPropertyChanged("IsToolbarEnabled");
                this.OnPropertyChanged("IsHistoryMode");
            }
        }

        /// <summary>
        /// Copies a status panel selection index to every panel in every tab except the one that
        /// raised it, so the sender is not asked to repeat its own change.
        /// </summary>
        void Panel_StatusPanelChangedEvent(object sender, TrendStatusPanelChangedArgs e)
        {
            foreach (object o in tabControlGroupMonitor.Items)
            {
                TabItem tabItem = o as TabItem;
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabItem);
                if (panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel item in panels)
                    {
                        if (item != sender)
                        {
                            item.SetStatusPanel(e.SelectIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Panels of the selected tab are redrawn, while alarm hold state is collected from all
        /// panels of all tabs, so the acknowledge button reflects alarms in hidden tabs too.
        /// </summary>
        public void UpdateData()
        {
            bool alarm = false;
            for (int g = 0; g < tabControlGroupMonitor.Items.Count; ++g)
            {
                TabItem tabItem = tabControlGroupMonitor.Items[g] as TabItem;
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabItem);
                if (panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        if (g == tabControlGroupMonitor.SelectedIndex)
                        {
                            panel.UpdateData(g == tabControlGroupMonitor.SelectedIndex);
                        }
                        // Once one panel reports an alarm hold, the OR short-circuits and
                        // GetAlarmHold is not called on the remaining panels.
                        alarm = alarm || panel.GetAlarmHold();
                    }
                }
            }
            btnAlarmAck.IsEnabled = alarm;
        }

        public void UpdateCursor(long cursorA, long cursorB) { }

        /// <summary>
        /// Places both cursors by time on every panel of the selected tab; other tabs are left
        /// alone.
        /// </summary>
        public void UpdateCursor(DateTime cursorA, DateTime cursorB)
        {
            TabItem item = tabControlGroupMonitor.SelectedItem as TabItem;
            if (item != null)
            {
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                if (panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        panel.UpdateCursor(cursorA, cursorB);
                        // After the cursors are placed each panel is switched to Fix update mode.
                        panel.SetUpdateMode(MelviRix.Graph.Trend.UpdateMode.Fix);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the focused panel's cursors as data numbers, or -1 for both when no panel is
        /// focused.
        /// </summary>
        public void GetCursor(out long cursorA, out long cursorB)
        {
            cursorA = -1;
            cursorB = -1;

            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                int groupNo = panel.GroupNo;

                panel.GetCursor(out cursorA, out cursorB);
            }
        }

        /// <summary>
        /// Same as the data-number overload, but with DateTime.MinValue for both cursors when no
        /// panel is focused.
        /// </summary>
        public void GetCursor(out DateTime cursorA, out DateTime cursorB)
        {
            cursorA = cursorB = DateTime.MinValue;

            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                int groupNo = panel.GroupNo;

                panel.GetCursor(out cursorA, out cursorB);
            }
        }

        /// <summary>
        /// Pushes new display settings to panels in every tab; the boolean passed on is true only
        /// for panels in the selected tab. A null list does nothing.
        /// </summary>
        public void UpdateDisplaySetting(List<DisplaySetting> settings)
        {
            if (settings != null)
            {
                for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i)
                {
                    TabItem tabItem = tabControlGroupMonitor.Items[i] as TabItem;
                    List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabItem);
                    if (panels != null)
                    {
                        // With one panel and one setting the setting goes to that panel whatever
                        // its monitor group number.
                        if (panels.Count == 1 && settings.Count == 1)
                        {
                            panels[0].UpdateDisplaySetting(settings[0], (i == tabControlGroupMonitor.SelectedIndex));
                        }
                        else
                        {
                            for (int pi = 0; pi < panels.Count; ++pi)
                            {
                                WSingleIntervalMonitorPanel panel = panels[pi];
                                // Otherwise settings are matched by monitor group number: group 1
                                // takes settings[0] and group 2 takes settings[1] when the list is
                                // long enough; panels of any other number are not updated.
                                if (panel.MonitorGroupNo == 1 && settings.Count > 0)
                                {
                                    panel.UpdateDisplaySetting(settings[0], (i == tabControlGroupMonitor.SelectedIndex));
                                }
                                if (panel.MonitorGroupNo == 2 && settings.Count > 1)
                                {
                                    panel.UpdateDisplaySetting(settings[1], (i == tabControlGroupMonitor.SelectedIndex));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the display group number of the selected tab's first panel, or 0 when no tab is
        /// selected or the tab is empty; this value is the key into focusMonitorIndexs.
        /// </summary>
        public int GetActiveGroupNo()
        {
            int groupNo = 0;

            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);
            if (panels != null && panels.Count > 0)
            {
                groupNo = panels[0].GroupNo;
            }
            return groupNo;
        }

        /// <summary>
        /// Takes a tab index, not a display group number; tabs exist only for used groups, so with
        /// groups 0 and 2 in use, tab 1 shows group 2. Unlike ChangeGroup, the index is not
        /// range-checked here.
        /// </summary>
        public void SetActiveGroupNo(int active)
        {
            tabControlGroupMonitor.SelectedIndex = active;
        }

        /// <summary>
        /// Applies to the panels of every tab, not just the selected one.
        /// </summary>
        public void ShowDataBlockView(bool show = true)
        {
            foreach (object o in tabControlGroupMonitor.Items)
            {
                TabItem item = o as TabItem;
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                foreach (WSingleIntervalMonitorPanel panel in panels)
                {
                    panel.ShowDataBlockView(show);
                }
            }
        }

		#region Image
		/// <summary>
		/// Renders the selected tab's grid to a bitmap as wide as the first panel's trend area and
		/// as tall as the grid, then draws each panel's own print image over it at offsets that
		/// follow the on-screen layout. Errors are written to the console; the result stays null if
		/// the failure happens before the bitmap copy is made.
		/// </summary>
		public System.Drawing.Image PrintToImage()
        {
            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);

            System.Drawing.Image image = null;
            Grid grid = (tabControlGroupMonitor.SelectedItem as TabItem).Content as Grid;
            if (panels != null && grid != null)
            {
                try
                {
                    // At 96 DPI one bitmap pixel matches one WPF device-independent unit, so
                    // ActualHeight can be used directly as the pixel height.
                    RenderTargetBitmap rtb = new RenderTargetBitmap(GetTrendAreaWidth(), (int)grid.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(grid);

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));

                    // PNG encoding into memory is the bridge from the WPF bitmap to a GDI+ Image
                    // that Graphics can draw on.
                    using (Stream stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        // GDI+ needs the stream for the decoded image's lifetime, so a copy is kept.
                        using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(stream))
                        {
                            image = new System.Drawing.Bitmap(decoded);
                        }
                        // Drawing goes onto the independent copy, which outlives the stream.
                        using (System.Drawing.Graphics Gf = System.Drawing.Graphics.FromImage(image))
                        {
                            int h = 25;
                            int renderingGap = 2;
                            float x = 0f;
                            float y = 0f;

                            // Offsets: a 25-unit header per panel, i*2 for the splitters, 2 extra
                            // on x and y for the focused panel's border, and image height + 4
                            // after each image. Two 300-high panels with the first focused are
                            // drawn at (2,27) and (2,358); x stays shifted for later panels.
                            for (int i = 0; i < panels.Count; ++i)
                            {
                                // Calls GetFocusedMonitorPanel once per panel; the result does not
                                // change inside the loop.
                                if (panels[i] == this.GetFocusedMonitorPanel())
                                {
                                    x += 2;
                                    y += 2;
                                }

                                y += h;

                                // add rendering gap.
                                y += i * renderingGap;
                                System.Drawing.Image i1 = panels[i].PrintToImage(1.0);
                                if (i1 != null)
                                {
                                    Gf.DrawImage(i1, x, y);
                                    y += i1.Height + 4;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            return image;
        }

        /// <summary>
        /// Same rendering path as PrintToImage, but each panel supplies a range image sized to the
        /// trend width and its own height minus the 25-unit header and 4 units of spacing.
        /// </summary>
        public System.Drawing.Image PrintToRangeImage()
        {
            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);

            System.Drawing.Image image = null;
            Grid grid = (tabControlGroupMonitor.SelectedItem as TabItem).Content as Grid;
            if (panels != null && grid != null)
            {
                try
                {
                    int trendImageWidth = GetTrendAreaWidth();
                    RenderTargetBitmap rtb = new RenderTargetBitmap(trendImageWidth, (int)grid.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(grid);

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));

                    using (Stream stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        // GDI+ needs the stream for the decoded image's lifetime, so a copy is kept.
                        using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(stream))
                        {
                            image = new System.Drawing.Bitmap(decoded);
                        }
                        using (System.Drawing.Graphics Gf = System.Drawing.Graphics.FromImage(image))
                        {
                            int h = 25;
                            int renderingGap = 2;
                            // Starts one unit in and below the first header; after each image y
                            // advances by its height + 2 + 25 + 4, so a 271-high image at y 27
                            // puts the next one at y 329.
                            float x = 1f;
                            float y = h + 2;

                            for (int i = 0; i < panels.Count; ++i)
                            {
                                System.Drawing.Image i1 = panels[i].PrintToRangeImage(trendImageWidth, (int)panels[i].ActualHeight - h - 4);
                                if (i1 != null)
                                {
                                    Gf.DrawImage(i1, x, y);
                                    y += i1.Height + renderingGap + h + 4;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            return image;
        }
        #endregion

        /// <summary>
        /// Deletes the mark through the focused panel; nothing happens when no panel is focused.
        /// </summary>
        public void DeleteMark(MarkBase mark)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.DeleteMark(mark);
            }
        }

        /// <summary>
        /// Returns the first panel, in tab order, that matches both the monitor group and the
        /// display group, or null; Print uses it to find the panel for a page.
        /// </summary>
        private WSingleIntervalMonitorPanel FindMonitorPanel(int monitorGroupNo, int dispGroupNo)
        {
            WSingleIntervalMonitorPanel found = null;
            for (int t = 0; t < tabControlGroupMonitor.Items.Count && found == null; ++t)
            {
                TabItem item = tabControlGroupMonitor.Items[t] as TabItem;
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                for (int pi = 0; panels != null && pi < panels.Count && found == null; ++pi)
                {
                    if (panels[pi].MonitorGroupNo == monitorGroupNo &&
                        panels[pi].GroupNo == dispGroupNo)
                    {
                        found = panels[pi];
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// The outer loop runs over display group numbers 0 to 49, so the result is the panel in
        /// the lowest-numbered group for that monitor group, not the first tab's. With panels in
        /// groups 3 and 5 it returns group 3's; null when none below 50.
        /// </summary>
        private WSingleIntervalMonitorPanel FindFisrtMonitorPanel(int monitorGroupNo)
        {
            WSingleIntervalMonitorPanel found = null;
            for (int dispGroupNo = 0; found == null && dispGroupNo < 50; ++dispGroupNo)
            {
                for (int t = 0; t < tabControlGroupMonitor.Items.Count && found == null; ++t)
                {
                    TabItem item = tabControlGroupMonitor.Items[t] as TabItem;
                    List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                    for (int pi = 0; panels != null && pi < panels.Count && found == null; ++pi)
                    {
                        if (panels[pi].MonitorGroupNo == monitorGroupNo &&
                            panels[pi].GroupNo == dispGroupNo)
                        {
                            found = panels[pi];
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Holds the page plan of the current print job across the per-page Print calls; PrePrint
        /// clears it so the next Print builds a new plan.
        /// </summary>
        private PrintPageManager printManager = null;

        /// <summary>
        /// Call before each print job; without it Print keeps paging through the previous job's
        /// plan.
        /// </summary>
        public void PrePrint(PrintSetting ps)
        {
            printManager = null;
        }

        /// <summary>
        /// Called once per page with the page's Graphics; returns true while pages remain. Draws,
        /// top to bottom, the title block, the cursor grid when a cursor is set, the statistic grid
        /// when data exists for the monitor group, the legend and then the trend.
        /// </summary>
        public bool Print(PrintSetting printSetting, List<StatisticDataModel> statisticData,
            PageSettings pages, System.Drawing.Graphics gr, List<string> fileNames, string deviceSerialNo)
        {
            if (printManager == null)
            {
                // The page plan is built once per job from the selected tab's display group and
                // one representative panel per monitor group.
                int groupNo = this.GetActiveGroupNo();
                List<WSingleIntervalMonitorPanel> activePanels = new List<WSingleIntervalMonitorPanel>();
                // FindFisrtMonitorPanel can return null for a monitor group with no panels, and
                // that null is added to the list as is.
                for (int m = 0; m < this.monitorGroups.Count; ++m)
                {
                    activePanels.Add(this.FindFisrtMonitorPanel(monitorGroups[m].MonitorGroupNo));
                }

                printManager = new PrintPageManager();
                printManager.PreparePrintPages(pages, printSetting, gr, activePanels, this.monitorGroups, groupNo);
                printManager.SetPrintData(fileNames, deviceSerialNo);
            }

            // Page values are in hundredths of an inch. Width is the printable width, paper minus
            // left and right margins with the paper's sides swapped in landscape; height is the
            // whole paper side with no margin taken off. Portrait 827 wide with 50 and 50 margins
            // gives 727.
            float x = pages.Margins.Left;
            float y = pages.Margins.Top;
            float width = pages.PaperSize.Width;
            float height = pages.PaperSize.Height;
            if (pages.Landscape)
            {
                width = pages.PaperSize.Height - pages.Margins.Left - pages.Margins.Right;
                height = pages.PaperSize.Width;
                float x1 = pages.Margins.Top;
                float x2 = pages.Margins.Bottom;
            }
            else
            {
                width = pages.PaperSize.Width - pages.Margins.Left - pages.Margins.Right;
                height = pages.PaperSize.Height;
                float x1 = pages.Margins.Top;
                float x2 = pages.Margins.Bottom;
            }

            bool hasNextPage = false;
            // With no page left nothing is drawn and false is returned.
            PrintPage printPage = this.printManager.GetNextPage();
            if (printPage != null)
            {
                // A page whose monitor group and display group have no panel is left blank, but
                // the page count still advances.
                WSingleIntervalMonitorPanel panel =
                    this.FindMonitorPanel(printPage.Info.MonitorGroupNo, printPage.GroupNo);
                if (panel != null)
                {
                    // Converts hundredths of an inch to the Graphics' device units: at 600 DPI the
                    // ratio is 6, so a 50 margin becomes 300.
                    float xRatio = gr.DpiX / 100;
                    float yRatio = gr.DpiY / 100;
                    RectangleF deviceInfoRect = new RectangleF();
                    RectangleF titleRect = new RectangleF();
                    RectangleF chDataRect = new RectangleF();
                    RectangleF statisticRect = new RectangleF();
                    RectangleF legendRect = new RectangleF();

                    // Group settings of the page's own monitor group, indexed by the page's
                    // display group; they supply the group name and the legend's waves.
                    GroupSetting group = printPage.Info.DisplaySetting.groups[printPage.GroupNo];
                    PointF titlePoint = new PointF(pages.Margins.Left * xRatio, pages.Margins.Top * yRatio);
                    deviceInfoRect = this.DrawTitle(titlePoint, printSetting, width, gr,
                                printPage.Info.DisplaySetting, printPage.Info.DataProvider, group.groupName,
                                printPage.DeviceSerialNo, printPage.FileName, xRatio, yRatio);

                    bool drawedStatusGrid = false;
                    // Adds 10 units of space under the title block before the grids.
                    deviceInfoRect.Height += 10 * yRatio;
                    // The cursor grid needs a status panel on the trend panel and a placed cursor
                    // A; cursor B is not checked here.
                    if (panel.GetStatusPanel() != null)
                    {
                        long cursorA, cursorB;
                        panel.GetCursor(out cursorA, out cursorB);

                        if (cursorA >= 0)
                        {
                            // Cursor data numbers are turned into times because GetDataModel takes
                            // the cursor range as times.
                            ChannelCursorDataModel statusData =
                                panel.GetDataModel(
                                        panel.GetCursorTime(cursorA),
                                        panel.GetCursorTime(cursorB));
                            chDataRect = this.DrawStatusGrid(
                                new PointF(deviceInfoRect.X, deviceInfoRect.Bottom),
                                statusData, gr, xRatio, yRatio);

                            drawedStatusGrid = true;
                        }
                    }

                    if (statisticData != null)
                    {
                        // Statistics are matched to the page by monitor group number; the first
                        // match is used.
                        StatisticDataModel dataModel = statisticData.FirstOrDefault(t => t.MonitorGroupNo == panel.MonitorGroupNo);
                        if (dataModel != null)
                        {
                            // A measuring pass with drawing off gives the statistic grid's width
                            // before its position is chosen.
                            RectangleF measureRect =
                                this.DrawStaticGrid(new PointF(0, 0), dataModel, gr, xRatio, yRatio, false);
                            float x1;
                            if (!drawedStatusGrid)
                            {
                                statisticRect =
                                    this.DrawStaticGrid(new PointF(deviceInfoRect.X, deviceInfoRect.Bottom),
                                    dataModel, gr, xRatio, yRatio);
                            }
                            else
                            {
                                // Right edge of the printable area in device units: left margin
                                // plus printable width. With a 50 margin, width 727 and ratio 6
                                // this is 300 + 4362 = 4662.
                                x1 = titlePoint.X + width * xRatio;
                                // The statistic grid is right-aligned beside the cursor grid when
                                // the space left, the printable right edge minus the cursor grid's
                                // right edge, exceeds its measured width. Otherwise it is placed
                                // under the cursor grid.
                                if (x1 - chDataRect.X - chDataRect.Width - measureRect.Width > 0 &&
                                    drawedStatusGrid)
                                {
                                    statisticRect =
                                        this.DrawStaticGrid(new PointF(x1 - measureRect.Width, chDataRect.Y),
                                        dataModel, gr, xRatio, yRatio);
                                }
                                else
                                {
                                    // 스케일 소숫점 이하 1자리 표시 처리로 인한 간격조정값변경.
                                    chDataRect.Height += 15 * yRatio;
                                    statisticRect =
                                        this.DrawStaticGrid(new PointF(chDataRect.X, chDataRect.Bottom),
                                        dataModel, gr, xRatio, yRatio);
                                }
                            }
                        }
                    }

                    // Converts back to page units. Blocks not drawn keep an empty rectangle whose
                    // Bottom is 0, so they cannot push y down; y ends at the lowest bottom of the
                    // drawn blocks.
                    x = Convert.ToInt32(titlePoint.X / xRatio);
                    y = Math.Max(statisticRect.Bottom / yRatio,
                        chDataRect.Bottom / yRatio);
                    y = Math.Max(deviceInfoRect.Bottom / yRatio, y);

                    long endNo = -1;
                    // Grid time is taken from the print setting, and set to 0 for one-record
                    // pages.
                    double gird = printSetting.GridTime;
                    if (printSetting.PageType == PrintPageType.OneRecord)
                    {
                        gird = 0;
                    }

                    // The legend lists only waves that are in use and mapped to a logical channel
                    // number of 0 or more.
                    legendRect = this.DrawLegend(new PointF(x * xRatio, y * yRatio),
                                width * xRatio, gr, printPage.Info.DataProvider,
                                printPage.Info.DisplaySetting, group.waves.Where(
                                    t => t.use && t.logicalChNo >= 0).ToList(), xRatio, yRatio);
                    y = Math.Max(legendRect.Bottom / yRatio, y);
                    // The trend is drawn only when more than 200 units (two inches) remain under
                    // the legend, measured against the full paper height; otherwise the page just
                    // takes its planned end number.
                    if ((height - legendRect.Bottom / yRatio) > 200)
                    {
                        // The trend fills from (x, y) to the paper's right and bottom edges minus
                        // those margins, with width and height swapped for landscape.
                        panel.Print(gr, xRatio, yRatio, Convert.ToInt32(x), Convert.ToInt32(y),
                            Convert.ToInt32((!pages.Landscape ?
                            pages.PaperSize.Width : pages.PaperSize.Height) - pages.Margins.Right - x),
                            Convert.ToInt32((!pages.Landscape ? pages.PaperSize.Height :
                                pages.PaperSize.Width) - pages.Margins.Bottom - y),
                            printPage.StartNo, printPage.EndNo, gird, out endNo);
                    }
                    else
                    {
                        endNo = printPage.EndNo;
                    }

                    // Page number as index/count at the title line, 100 units left of the
                    // printable right edge.
                    gr.DrawString($"{printPage.PageIndex + 1}/{printPage.PageNum}", this.font, this.brush,
                                titlePoint.X + ((width - 100) * xRatio), titlePoint.Y);
                }

                // Pages left are asked of the plan even when the current page could not be drawn.
                hasNextPage = this.printManager.HasMorePage();
            }

            return hasNextPage;
        }

        public void PostPrint()
        {
        }

        /// <summary>
        /// Draws the title block in two columns: the left column at rows 10, 22, 34, 46, 58, 82 and
        /// 94 (70 is left empty) and the right column at half the width in rows 34, 46 and 58.
        /// Returns the bounding box of the measured title texts, not of the values.
        /// </summary>
        private RectangleF DrawTitle(PointF point, PrintSetting printSetting, float width,
            System.Drawing.Graphics gr, DisplaySetting setting,
            IDataProvider provider, string groupName, string deviceNo, string fileName,
            float xRatio, float yRatio)
        {
            string strSampleTime = string.Empty;
            // Sample interval text: below 1 ms as whole microseconds, below 1 s as whole
            // milliseconds, truncated by the int cast, else plain seconds. 0.0005 gives 500μs,
            // 0.25 gives 250ms, 2 gives 2s.
            if (provider.Interval < 0.001)
            {
                strSampleTime = ((int)(provider.Interval * 1000 * 1000)) + "μs";
            }
            else if (provider.Interval < 1)
            {
                strSampleTime = ((int)(provider.Interval * 1000)) + "ms";
            }
            else
            {
                strSampleTime = provider.Interval + "s";
            }

            DateTime endTime;
            // End time is read from the last stored sample, number NextNo - 1.
            provider.GetTime(provider.NextNo - 1, out endTime);
            float chGap = 10; ;
            float chStep = 12;
            RectangleF boundsRect = DrawTitleString(point, gr, Resource.IDS_FileName, fileName, 0, chGap, xRatio, yRatio);

            chGap += chStep;
            RectangleF r1 = DrawTitleString(point, gr, Resource.IDS_FILEINFO, "", 0, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            r1 = DrawTitleString(point, gr, Resource.IDS_DEVICENO, deviceNo, 0, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            r1 = DrawTitleString(point, gr, Resource.IDS_MeasNum, provider.TagNum.ToString(), 0, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            r1 = DrawTitleString(point, gr, Resource.IDS_DataCount, provider.DataNum.ToString(), 0, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            chGap += chStep;
            r1 = DrawTitleString(point, gr, Resource.IDS_CURRENTGROUPNO, groupName, 0, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            // The printed range comes from the page plan; with no plan both ends stay
            // DateTime.MinValue.
            DateTime outStart = DateTime.MinValue, outEnd = DateTime.MinValue;
            if (printManager != null)
            {
                printManager.GetPrintTimeRange(out outStart, out outEnd);
            }
            // The range end is cut back to the data's end time when that is known; when it is not,
            // the end time shown falls back to the range end.
            if (outEnd > endTime && endTime != DateTime.MinValue)
            {
                outEnd = endTime;
            }
            if (endTime == DateTime.MinValue)
            {
                endTime = outEnd;
            }
            r1 = DrawTitleString(point, gr, Resource.IDS_PRINTSTARTRANGE, $"{outStart.ToString("yyyy/MM/dd HH:mm:ss")} - {outEnd.ToString("yyyy/MM/dd HH:mm:ss")}", 0, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            // Resets to the top so the right column starts two rows down, at 34.
            chGap = 10;
            chGap += chStep;
            chGap += chStep;
            // The x offset is half the printable width in page units; DrawTitleString scales it by
            // xRatio.
            r1 = DrawTitleString(point, gr, Resource.IDS_SampleRate, strSampleTime, width / 2, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            r1 = DrawTitleString(point, gr, Resource.IDS_StartTime, provider.OriginTime.ToString("yyyy/MM/dd HH:mm:ss"), width / 2, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;
            r1 = DrawTitleString(point, gr, Resource.IDS_EndTime, endTime.ToString("yyyy/MM/dd HH:mm:ss"), width / 2, chGap, xRatio, yRatio);
            boundsRect = MarginRectangle(boundsRect, r1);

            chGap += chStep;

            return boundsRect;
        }

        /// <summary>
        /// Returns the bounding box of both rectangles: (0,0,10,10) and (5,20,10,5) give
        /// (0,0,15,25).
        /// </summary>
        private RectangleF MarginRectangle(RectangleF rect1, RectangleF rect2)
        {
            float x = Math.Min(rect1.X, rect2.X);
            float y = Math.Min(rect1.Y, rect2.Y);
            float h = Math.Max(rect1.Y + rect1.Height, rect2.Y + rect2.Height);
            float w = Math.Max(rect1.X + rect1.Width, rect2.X + rect2.Width);
            return new RectangleF(x, y, w - x, h - y);
        }

        /// <summary>
        /// Draws the cursor table: a header row, a data number row, a double-height date and time
        /// row, a column header row and one row per channel visible at cursor A. With draw false
        /// nothing is painted and only the size is returned, which at ratio 1 is 410 wide and 75 +
        /// 15 per channel high.
        /// </summary>
        private RectangleF DrawStatusGrid(PointF point,
            ChannelCursorDataModel statusData, Graphics gr,
            float xRatio, float yRatio, bool draw = true)
        {
            // The first column spans cell plus name width (80 + 90 = 170 at ratio 1), and the
            // value columns start at 90 + k × 80, so the first value column begins at 170 where
            // the name column ends.
            float cellWidth = 80 * xRatio;
            float cellHeight = 15 * yRatio;
            float y = 0;

            float chNameWidth = 90 * xRatio;
            RectangleF r1 = new RectangleF(point.X + 0 * cellWidth, point.Y, cellWidth + chNameWidth, cellHeight);
            RectangleF r2 = new RectangleF(point.X + chNameWidth + 1 * cellWidth, point.Y, cellWidth, cellHeight);
            RectangleF r3 = new RectangleF(point.X + chNameWidth + 2 * cellWidth, point.Y, cellWidth, cellHeight);
            RectangleF r4 = new RectangleF(point.X + chNameWidth + 3 * cellWidth, point.Y, cellWidth, cellHeight);
            if (draw)
            {

                this.DrawGridStr(gr, r1, "");
                this.DrawGridStr(gr, r2, Resource.IDS_CursorA);
                this.DrawGridStr(gr, r3, Resource.IDS_CursorB);
                this.DrawGridStr(gr, r4, "B - A");
            }

            // Rows are laid out by y from point.Y, so each row's rectangles are rebuilt with the
            // new offset.
            y = cellHeight;
            r1 = new RectangleF(point.X + 0 * cellWidth, point.Y + y, cellWidth + chNameWidth, cellHeight);
            r2 = new RectangleF(point.X + chNameWidth + 1 * cellWidth, point.Y + y, cellWidth, cellHeight);
            r3 = new RectangleF(point.X + chNameWidth + 2 * cellWidth, point.Y + y, cellWidth, cellHeight);
            r4 = new RectangleF(point.X + chNameWidth + 3 * cellWidth, point.Y + y, cellWidth, cellHeight);
            if (draw)
            {
                this.DrawGridStr(gr, r1, Resource.IDS_DataNo);
                this.DrawGridStr(gr, r2, statusData.Cursor.CursorA.DataNo.ToString());
                this.DrawGridStr(gr, r3, statusData.Cursor.CursorB.DataNo.ToString());
                this.DrawGridStr(gr, r4, statusData.Cursor.DataNoDiff.ToString());
            }

            y += cellHeight;
            // This row is 15 units taller so the date and the time, joined by a carriage return,
            // fit on two lines.
            r1 = new RectangleF(point.X + 0 * cellWidth, point.Y + y, cellWidth + chNameWidth, cellHeight + (Convert.ToInt32(15 * yRatio)));
            r2 = new RectangleF(point.X + chNameWidth + 1 * cellWidth, point.Y + y, cellWidth, cellHeight + (Convert.ToInt32(15 * yRatio)));
            r3 = new RectangleF(point.X + chNameWidth + 2 * cellWidth, point.Y + y, cellWidth, cellHeight + (Convert.ToInt32(15 * yRatio)));
            r4 = new RectangleF(point.X + chNameWidth + 3 * cellWidth, point.Y + y, cellWidth, cellHeight + (Convert.ToInt32(15 * yRatio)));
            if (draw)
            {
                this.DrawGridStr(gr, r1, Resource.IDS_DataTime);
                this.DrawGridStr(gr, r2, statusData.Cursor.CursorA.CursorDateStr.ToString() + " \r " + statusData.Cursor.CursorA.CursorTimeStr.ToString());
                this.DrawGridStr(gr, r3, statusData.Cursor.CursorB.CursorDateStr.ToString() + " \r " + statusData.Cursor.CursorB.CursorTimeStr.ToString());
                this.DrawGridStr(gr, r4, statusData.Cursor.DataTimeDiffStr);
            }

            y = y + cellHeight + (Convert.ToInt32(15 * yRatio));
            r1 = new RectangleF(point.X + 0 * cellWidth, point.Y + y, cellWidth + chNameWidth, cellHeight);
            r2 = new RectangleF(point.X + chNameWidth + 1 * cellWidth, point.Y + y, cellWidth, cellHeight);
            r3 = new RectangleF(point.X + chNameWidth + 2 * cellWidth, point.Y + y, cellWidth, cellHeight);
            r4 = new RectangleF(point.X + chNameWidth + 3 * cellWidth, point.Y + y, cellWidth, cellHeight);
            if (draw)
            {
                this.DrawGridStr(gr, r1, Resource.IDS_Channel, true);
                this.DrawGridStr(gr, r2, Resource.IDS_ValueA, true);
                this.DrawGridStr(gr, r3, Resource.IDS_ValueB, true);
                this.DrawGridStr(gr, r4, Resource.IDS_ValueB + " - " + Resource.IDS_ValueA, true);
            }

            y += cellHeight;
            int count = 0;
            // The count advances only for visible channels, so hidden channels leave no gap in the
            // table.
            foreach (object data in statusData.ChannelView)
            {
                ChannelCursor dataModel = data as ChannelCursor;
                if (dataModel.CursorA.ChannelVisible)
                {
                    r1 = new RectangleF(point.X + 0 * cellWidth, point.Y + y + count * cellHeight, cellWidth + chNameWidth, cellHeight);
                    r2 = new RectangleF(point.X + chNameWidth + 1 * cellWidth, point.Y + y + count * cellHeight, cellWidth, cellHeight);
                    r3 = new RectangleF(point.X + chNameWidth + 2 * cellWidth, point.Y + y + count * cellHeight, cellWidth, cellHeight);
                    r4 = new RectangleF(point.X + chNameWidth + 3 * cellWidth, point.Y + y + count * cellHeight, cellWidth, cellHeight);

                    if (draw)
                    {
                        this.DrawGridStr(gr, r1, dataModel.CursorA.ChannelLabel);
                        this.DrawGridStr(gr, r2, dataModel.CursorA.ValueString);
                        this.DrawGridStr(gr, r3, dataModel.CursorB.ValueString);
                        this.DrawGridStr(gr, r4, dataModel.DiffValueString);
                    }
                    count++;
                }
            }

            // Height runs to the bottom of the last row placed; with no visible channel that is
            // the column header row.
            return new RectangleF(point.X, point.Y, r1.Width + r2.Width + r3.Width + r4.Width,
                r1.Y + r1.Height - point.Y);
        }

        /// <summary>
        /// Draws a caption with the calculation range, then, 18 units lower, a header row and one
        /// row per statistic item in six columns: a 160-unit name column and five 70-unit value
        /// columns. At ratio 1 the width is 510 and the height 18 + 15 × (items + 1).
        /// </summary>
        private RectangleF DrawStaticGrid(PointF point,
            StatisticDataModel dataModel, Graphics gr,
            float xRatio, float yRatio, bool draw = true)
        {
            // With draw false even the caption is skipped, which lets Print measure the grid
            // without marking the page.
            if (draw)
            {
                gr.DrawString($"{Resource.IDS_CALCRANGE}  {dataModel.CursorA}-{dataModel.CursorB}  {dataModel.StartDateStr + " " + dataModel.StartTimeStr} - {dataModel.EndDateStr + " " + dataModel.EndTimeStr}"
                    , this.font, this.brush, point.X, point.Y);
            }

            float cellWidth = 70 * xRatio;
            float cellHeight = 15 * yRatio;
            float y = 0;
            float chGap = 18 * yRatio;

            float chNameWidth = 90 * xRatio;
            RectangleF r1 = new RectangleF(point.X + 0 * cellWidth, point.Y + chGap, cellWidth + chNameWidth, cellHeight);
            RectangleF r2 = new RectangleF(point.X + chNameWidth + 1 * cellWidth, point.Y + chGap, cellWidth, cellHeight);
            RectangleF r3 = new RectangleF(point.X + chNameWidth + 2 * cellWidth, point.Y + chGap, cellWidth, cellHeight);
            RectangleF r4 = new RectangleF(point.X + chNameWidth + 3 * cellWidth, point.Y + chGap, cellWidth, cellHeight);
            RectangleF r5 = new RectangleF(point.X + chNameWidth + 4 * cellWidth, point.Y + chGap, cellWidth, cellHeight);
            RectangleF r6 = new RectangleF(point.X + chNameWidth + 5 * cellWidth, point.Y + chGap, cellWidth, cellHeight);
            if (draw)
            {

                this.DrawGridStr(gr, r1, Resource.IDS_ChannalNo, true);
                this.DrawGridStr(gr, r2, Resource.IDS_Min, true);
                this.DrawGridStr(gr, r3, Resource.IDS_Max, true);
                this.DrawGridStr(gr, r4, Resource.IDS_Averate, true);
                this.DrawGridStr(gr, r5, Resource.IDS_PeakToPeak, true);
                this.DrawGridStr(gr, r6, Resource.IDS_RMS, true);
            }

            // Data rows start one cell below the header, which itself sits chGap below the
            // caption.
            y = cellHeight;
            y += chGap;
            for (int t = 0; t < dataModel.StatisticChannelItemsView.Count; ++t)
            {
                StatisticChannelItem info = dataModel.StatisticChannelItemsView[t];
                r1 = new RectangleF(point.X + 0 * cellWidth, point.Y + y + t * cellHeight, cellWidth + chNameWidth, cellHeight);
                r2 = new RectangleF(point.X + chNameWidth + 1 * cellWidth, point.Y + y + t * cellHeight, cellWidth, cellHeight);
                r3 = new RectangleF(point.X + chNameWidth + 2 * cellWidth, point.Y + y + t * cellHeight, cellWidth, cellHeight);
                r4 = new RectangleF(point.X + chNameWidth + 3 * cellWidth, point.Y + y + t * cellHeight, cellWidth, cellHeight);
                r5 = new RectangleF(point.X + chNameWidth + 4 * cellWidth, point.Y + y + t * cellHeight, cellWidth, cellHeight);
                r6 = new RectangleF(point.X + chNameWidth + 5 * cellWidth, point.Y + y + t * cellHeight, cellWidth, cellHeight);

                if (draw)
                {
                    this.DrawGridStr(gr, r1, info.ChannelNoStr, true);
                    this.DrawGridStr(gr, r2, info.Min);
                    this.DrawGridStr(gr, r3, info.Max);
                    this.DrawGridStr(gr, r4, info.Average);
                    this.DrawGridStr(gr, r5, info.PeakToPeak);
                    this.DrawGridStr(gr, r6, info.RMS);
                }
            }

            // With no statistic items r1 is still the header row, so the height is 18 + 15 = 33 at
            // ratio 1.
            return new RectangleF(point.X, point.Y, r1.Width + r2.Width + r3.Width + r4.Width + r5.Width + r6.Width,
                r1.Y + r1.Height - point.Y);
        }

        /// <summary>
        /// Draws the cell border, then the text; text that parses as a decimal is right-aligned
        /// unless center is set, and other text is centered. "12.5" is right-aligned, "abc"
        /// centered, and "12.5" with center set centered.
        /// </summary>
        private void DrawGridStr(Graphics gr, RectangleF rect, string str, bool center = false)
        {
            gr.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            decimal v;
            // TryParse uses the current culture, so whether a value counts as numeric depends on
            // its decimal separator.
            if (decimal.TryParse(str, out v) && !center)
            {
                gr.DrawString(str, this.font, this.brush, rect, rightFormat);
            }
            else
            {
                gr.DrawString(str, this.font, this.brush, rect, centerFormat);
            }
        }

        RectangleF DrawLegend(PointF rect, float width, Graphics gr, IDataProvider provider,
            DisplaySetting setting, List<WaveSetting> waveList, float xRatio, float yRatio)
        {
            string[] legends = new string[waveList.Count];
            float legendWidth = 0;
            for (int i = 0; i < waveList.Count; ++i)
            {
                List<TagInfo> tags = provider.Tags.Where(t => t.channelInfo.no == waveList[i].logicalChNo).ToList();
                if (tags != null && tags.Count > 0)
                {
                    legends[i] = TagInfoUtility.GetTagDisplayTitle(tags[0], setting.labelMode);
                }
                else
                {
                    legends[i] = "";
                }
                SizeF legendSize = gr.MeasureString(legends[i], this.font);
                if (legendSize.Width > legendWidth)
                {
                    legendWidth = legendSize.Width;
                }
            }

            // The legend starts 10 units below the given point; gap is measured from this moved
            // top.
            rect.Y += (Convert.ToInt32(10 * yRatio));
            float gap;
            string legendTitle = Resource.IDS_LEGEND;
            SizeF s = gr.MeasureString(legendTitle, this.font);
            float legendTitleX = rect.X + (width - s.Width) / 2;
            gap = (Convert.ToInt32(10 * yRatio));
            gr.DrawString(legendTitle, this.font, this.brush, legendTitleX, rect.Y);

            gap += (Convert.ToInt32(10 * yRatio));
            int size = Convert.ToInt32(10 * xRatio);
            int size2 = Convert.ToInt32(10 * yRatio);
            // Entries per line is the width divided by the column width, swatch + 15 units +
            // widest label. With width 4362, ratio 6 and a 300-wide label the column is 60 + 90 +
            // 300 = 450 and 9 entries fit.
            int wCount = Convert.ToInt32(Math.Floor(width / (size + 15 * xRatio + legendWidth)));

            int wx = 0;
            int lineCount = 0;
            for (int i = 0; i < waveList.Count; i++)
            {
                if (lineCount == wCount)
                {
                    wx = 0;
                    gap += (Convert.ToInt32(15 * yRatio));
                    lineCount = 0;
                }

                WaveSetting w = waveList[i];

                RectangleF r1 = new RectangleF(rect.X + wx, rect.Y + gap, size, size2);
                // The brush is built from the wave color's R, G and B only, so the swatch and
                // label are drawn fully opaque.
                using (System.Drawing.SolidBrush waveBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(w.color.R, w.color.G, w.color.B)))
                using (System.Drawing.Font waveFont = new System.Drawing.Font(MelviRix.Platform.DrawSetting.fontName, 8f))
                {
                    gr.FillRectangle(waveBrush, r1);
                    gr.DrawString(legends[i], waveFont, waveBrush,
                        new System.Drawing.PointF(r1.X + r1.Width + 5 * xRatio, r1.Y));
                }

                lineCount++;
                // x is recomputed from the entry count in the line instead of being added up, so
                // rounding does not accumulate along a line.
                wx = Convert.ToInt32((size + 15 * xRatio + legendWidth) * lineCount);
            }

            // The height covers the title gap, the wrapped lines and one swatch height plus 2
            // units.
            return new RectangleF(rect.X, rect.Y, width, gap + size2 + 2 * yRatio);
        }

        /// <summary>
        /// Draws a title and, 140 units to its right, the value prefixed with a colon; positions
        /// are in page units scaled by the ratios, and the returned rectangle measures the title
        /// only.
        /// </summary>
        private RectangleF DrawTitleString(PointF rect, Graphics gr, string title, string value,
            float x, float y, float xRatio, float yRatio)
        {
            gr.DrawString(title, this.font, this.brush, x * xRatio + rect.X, y * yRatio + rect.Y);
            gr.DrawString(":" + value, this.font, this.brush, (x + 140) * xRatio + rect.X, y * yRatio + rect.Y);
            SizeF s = gr.MeasureString(title, this.font);
            return new RectangleF(x * xRatio + rect.X, y * yRatio + rect.Y, s.Width, s.Height);
        }

        #region Image
        /// <summary>
        /// Like PrintToImage but renders the grid at its full on-screen width and overlays each
        /// panel's GetImage from (3, 28), advancing by image height + 2 + 25 + 4.
        /// </summary>
        public System.Drawing.Image GetImage()
        {
            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);

            System.Drawing.Image image = null;
            Grid grid = (tabControlGroupMonitor.SelectedItem as TabItem).Content as Grid;
            if (panels != null && grid != null)
            {
                try
                {
                    RenderTargetBitmap rtb = new RenderTargetBitmap((int)grid.ActualWidth, (int)grid.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(grid);

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));

                    using (Stream stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        // GDI+ needs the stream for the decoded image's lifetime, so a copy is kept.
                        using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(stream))
                        {
                            image = new System.Drawing.Bitmap(decoded);
                        }
                        using (System.Drawing.Graphics Gf = System.Drawing.Graphics.FromImage(image))
                        {
                            int h = 25;
                            int renderingGap = 2;
                            float x = 3f;
                            float y = h + 3;

                            for (int i = 0; i < panels.Count; ++i)
                            {
                                System.Drawing.Image i1 = panels[i].GetImage();
                                if (i1 != null)
                                {
                                    Gf.DrawImage(i1, x, y);
                                    y += i1.Height + renderingGap + h + 4;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            return image;
        }
        /// <summary>
        /// Same offsets as PrintToImage, focused border shift and growing splitter gap included,
        /// but overlays each panel's GetImage instead of its print image.
        /// </summary>
        public System.Drawing.Image GetTrendImage()
        {
            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);

            System.Drawing.Image image = null;
            Grid grid = (tabControlGroupMonitor.SelectedItem as TabItem).Content as Grid;
            if (panels != null && grid != null)
            {
                try
                {
                    int imageWidth = GetTrendAreaWidth();
                    RenderTargetBitmap rtb = new RenderTargetBitmap(imageWidth, (int)grid.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(grid);

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));

                    using (Stream stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        // GDI+ needs the stream for the decoded image's lifetime, so a copy is kept.
                        using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(stream))
                        {
                            image = new System.Drawing.Bitmap(decoded);
                        }
                        using (System.Drawing.Graphics Gf = System.Drawing.Graphics.FromImage(image))
                        {
                            int h = 25;
                            int renderingGap = 2;
                            float x = 0f;
                            float y = 0f;

                            for (int i = 0; i < panels.Count; ++i)
                            {
                                if (panels[i] == this.GetFocusedMonitorPanel())
                                {
                                    x += 2;
                                    y += 2;
                                }

                                y += h;

                                // add rendering gap.
                                y += i * renderingGap;
                                System.Drawing.Image i1 = panels[i].GetImage();
                                if (i1 != null)
                                {
                                    Gf.DrawImage(i1, x, y);
                                    y += i1.Height + 4;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            return image;
        }
        #endregion

        /// <summary>
        /// Selects the tab at the given index; out-of-range indexes are ignored.
        /// </summary>
        public void ChangeGroup(int index)
        {
            if (index >= 0 && index < tabControlGroupMonitor.Items.Count)
            {
                tabControlGroupMonitor.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Reports the focused panel's minimized state; false when no panel is focused.
        /// </summary>
        public bool IsMinized()
        {
            bool isMinimized = false;

            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                isMinimized = panel.IsMinized();
            }

            return isMinimized;
        }
        /// <summary>
        /// groupMask holds one bit per display group (bit n for group n); the mark goes to a panel
        /// of the monitor group whose display group bit is set, so 0b1010 matches groups 1 or 3.
        /// </summary>
        public void AddMark(int monitorGroupNo, long dataNo, long groupMask, string mark, bool flush = true)
        {
            WSingleIntervalMonitorPanel foundPanel = this.GetSingleMonitorPanel(monitorGroupNo, groupMask);
            if (foundPanel != null)
            {
                foundPanel.AddMark(dataNo, groupMask, mark, flush);
            }
        }
        public void DeleteMark(int monitorGroupNo, int groupNo, long start, long end)
        {
            // A single display group becomes a one-bit mask: group 3 gives 8.
            long groupMask = (1L << groupNo);
            WSingleIntervalMonitorPanel foundPanel = this.GetSingleMonitorPanel(monitorGroupNo, groupMask);
            if (foundPanel != null)
            {
                foundPanel.DeleteMark(groupNo, start, end);
            }
        }
        /// <summary>
        /// The mark's Group value is used as the display group mask for the lookup.
        /// </summary>
        public void UpdateMark(int monitorGroupNo, MarkBase mark, long dataNo, string param)
        {
            WSingleIntervalMonitorPanel foundPanel = this.GetSingleMonitorPanel(monitorGroupNo, mark.Group);
            if (foundPanel != null)
            {
                foundPanel.UpdateMark(mark, dataNo, param);
            }
        }

        /// <summary>
        /// Deferred at ContextIdle, which runs after pending input, layout and render work, so the
        /// focused panel zooms with its final size; it uses the same full auto zoom as
        /// OnZoomAutoFull.
        /// </summary>
        public void AutoScaleX()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.OnZoomAutoFull(this, null);
            }), DispatcherPriority.ContextIdle);

        }
        /// <summary>
        /// Hides every panel and collects them, removes all tabs, then finalizes the collected
        /// panels after they are out of the visual tree.
        /// </summary>
        private void ClearGroupMonitor()
        {
            List<WSingleIntervalMonitorPanel> removePanels = new List<WSingleIntervalMonitorPanel>();
            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i)
            {
                TabItem item = tabControlGroupMonitor.Items[i] as TabItem;
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                foreach (WSingleIntervalMonitorPanel panel in panels)
                {
                    panel.SetVisible(false, false, false);
                }
                if (panels != null && panels.Count > 0)
                {
                    removePanels.AddRange(panels);
                }
            }
            tabControlGroupMonitor.Items.Clear();
            foreach (WSingleIntervalMonitorPanel panel in removePanels)
            {
                panel.FinalizePanel();
            }
        }

        /// <summary>
        /// Never returns null: a null tab or a tab without content gives an empty list. Splitters
        /// are skipped by the type test, and the order is the grid's child order, top to bottom as
        /// Setup added them.
        /// </summary>
        public List<WSingleIntervalMonitorPanel> GetGroupMonitorPanels(TabItem item)
        {
            List<WSingleIntervalMonitorPanel> panels = new List<WSingleIntervalMonitorPanel>();

            if (item != null && item.Content != null)
            {
                Grid grid = item.Content as Grid;
                for (int i = 0; i < grid.Children.Count; ++i)
                {
                    WSingleIntervalMonitorPanel panel = grid.Children[i] as WSingleIntervalMonitorPanel;
                    if (panel != null)
                    {
                        panels.Add(panel);
                    }
                }
            }
            return panels;
        }

        /// <summary>
        /// Looks up the remembered panel index for the active display group. The panel list is
        /// taken before the index is forced to 0, so a call made while no tab is selected selects
        /// tab 0 but returns null.
        /// </summary>
        public WSingleIntervalMonitorPanel GetFocusedMonitorPanel()
        {
            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);

            WSingleIntervalMonitorPanel selectMonitor = null;
            if (tabControlGroupMonitor.SelectedIndex < 0)
            {
                tabControlGroupMonitor.SelectedIndex = 0;
            }

            int activeGroupNo = GetActiveGroupNo();
            // An index of -1, stored when focus was reported for a panel outside the selected tab,
            // or one past the list end gives null.
            if (focusMonitorIndexs.ContainsKey(activeGroupNo))
            {
                int monitorIndex = focusMonitorIndexs[activeGroupNo];
                if (monitorIndex >= 0 && monitorIndex < panels.Count)
                {
                    selectMonitor = panels[monitorIndex];
                }
            }

            return selectMonitor;
        }

        /// <summary>
        /// Finds a panel of the monitor group whose display group bit is set in the mask.
        /// </summary>
        private WSingleIntervalMonitorPanel GetSingleMonitorPanel(int monitorGroupNo, long dispGroupMask)
        {
            WSingleIntervalMonitorPanel foundPanel = null;
            for (int t = 0; t < tabControlGroupMonitor.Items.Count; ++t)
            {
                TabItem item = tabControlGroupMonitor.Items[t] as TabItem;
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                foreach (WSingleIntervalMonitorPanel panel in panels)
                {
                    long dispMask = (1L << panel.GroupNo);
                    if (panel.MonitorGroupNo == monitorGroupNo &&
                        (dispMask & dispGroupMask) > 0)
                    {
                        foundPanel = panel;
                        // The break leaves only the inner loop; the tab loop goes on, so when
                        // several tabs match, the panel in the last matching tab is returned.
                        break;
                    }
                }
            }
            return foundPanel;
        }

        /// <summary>
        /// Linear search of the Setup list by monitor group number; null when no group matches.
        /// </summary>
        private SMonitorGroupInfo GetFocusMonitorGroupInfo(int monitorGroupNo)
        {
            SMonitorGroupInfo foundInfo = null;
            for (int t = 0; t < this.monitorGroups.Count && foundInfo == null; ++t)
            {
                if (this.monitorGroups[t].MonitorGroupNo == monitorGroupNo)
                {
                    foundInfo = this.monitorGroups[t];
                }
            }
            return foundInfo;
        }

        /// <summary>
        /// Stores the type under the panel's monitor group, so it applies to that group's panels in
        /// other tabs when they are shown; the toolbar is refreshed even when no panel was given.
        /// </summary>
        private void SetMonitorType(WSingleIntervalMonitorPanel panel, GroupMonitorType monitorType)
        {
            if (panel != null)
            {
                panel.SetMonitorType(monitorType);

                this.monitorTypes[panel.MonitorGroupNo] = monitorType;
            }

            this.UpdateToolBar();
        }

        private void UpdateLineWidthTool(TrendLineSize size)
        {
            btnLineSmall.IsChecked = (size == TrendLineSize.Small);
            btnLineNormal.IsChecked = (size == TrendLineSize.Normal);
            btnLineBig.IsChecked = (size == TrendLineSize.Big);
        }

        /// <summary>
        /// Moves the other panels of the selected tab to the sender's cursor times, if the sender's
        /// two cursors are both placed.
        /// </summary>
        private void SyncAllCursor(object sender, DateTime cursorA, DateTime cursorB)
        {
            TabItem item = tabControlGroupMonitor.SelectedItem as TabItem;
            if (item != null && sender != null)
            {
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                if (panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        if (panel != sender)
                        {
                            long cA, cB;
                            (sender as WSingleIntervalMonitorPanel).GetCursor(out cA, out cB);

                            // The handler is detached while the cursor is moved so that a
                            // CursorChangedEvent raised by UpdateCursor does not re-enter
                            // SyncAllCursor, then reattached.
                            panel.CursorChangedEvent -= this.CursorChangedEventHandler;

                            if (cA >= 0 && cB >= 0)
                            {
                                panel.UpdateCursor(cursorA, cursorB);
                            }

                            panel.CursorChangedEvent += this.CursorChangedEventHandler;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the sender's update mode on the other panels of the selected tab.
        /// </summary>
        private void SyncAllUpdateMode(object sender, UpdateMode mode)
        {
            TabItem item = tabControlGroupMonitor.SelectedItem as TabItem;
            if (item != null)
            {
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                if (panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        if (panel != sender)
                        {
                            // Detached during SetUpdateMode so the panel's own UpdateModeChanged
                            // does not come back here; reattached right after.
                            panel.UpdateModeChanged -= this.updateModeChangedEventHandler;

                            panel.SetUpdateMode(mode);

                            panel.UpdateModeChanged += this.updateModeChangedEventHandler;
                        }
                    }
                }
            }
        }

        private void UpdateZoneTypeTool(TrendZone zone)
        {
            btnZoneFull.IsChecked = (zone == TrendZone.Full);
            btnZoneSlide.IsChecked = (zone == TrendZone.Slide);
            btnZoneAuto.IsChecked = (zone == TrendZone.Auto);
            btnZoneUser.IsChecked = (zone == TrendZone.User);
        }

        private void UpdateToolButton()
        {
        }

        /// <summary>
        /// True when any monitor group uses display group index; the loop stops at the first one
        /// that does. Each DisplaySetting must be non-null with at least index + 1 groups.
        /// </summary>
        private bool CheckGroupSetting(int index, List<SMonitorGroupInfo> monitorGroups)
        {
            bool valid = false;

            for (int g = 0; g < monitorGroups.Count && !valid; ++g)
            {
                valid = monitorGroups.ElementAt(g).DisplaySetting.groups[index].use;
            }

            return valid;
        }

        /// <summary>
        /// Width of the first panel's trend image in the selected tab, or 0 when the tab has no
        /// panels; the image methods use it as the bitmap width.
        /// </summary>
        private int GetTrendAreaWidth()
        {
            int width = 0;

            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);
            if (panels != null && panels.Count > 0)
            {
                width = panels[0].GetTrendImageWidth();
            }
            return width;
        }

        #region Zoom
        /// <summary>
        /// Picks the lowest allowed scale from the data count: under 50,000,000 gives -20,
        /// 300,000,000 gives -2 and 1,500,000,000 gives 2.
        /// </summary>
        private static void CalcMinMaxScale(int dataNum, out int minScale, out int maxScale)
        {
            if (dataNum < 50000000)
            {
                minScale = -20;
            }
            else if (dataNum < 100000000)
            {
                minScale = -10;
            }
            else if (dataNum < 200000000)
            {
                minScale = -5;
            }
            else if (dataNum < 500000000)
            {
                minScale = -2;
            }
            else if (dataNum < 1000000000)
            {
                minScale = 1;
            }
            else
            {
                minScale = 2;
            }
            // The upper limit does not depend on the data count.
            maxScale = 1000000;
        }

        /// <summary>
        /// Clamps dataPerLine of every group in the shared setting in place, so the change stays in
        /// the DisplaySetting object: with a lower limit of -10, -20 becomes -10.
        /// </summary>
        private static void LimitScale(DisplaySetting setting, int minScale, int maxScale)
        {
            for (int i = 0; i < setting.groups.Length; ++i)
            {
                GroupSetting group = setting.groups[i];
                if (group.dataPerLine < minScale)
                {
                    group.dataPerLine = minScale;
                }

                if (group.dataPerLine > maxScale)
                {
                    group.dataPerLine = maxScale;
                }
            }
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// The four view buttons set the type on the focused panel and remember it for its monitor
        /// group; with no focused panel only the toolbar is refreshed.
        /// </summary>
        private void OnShowTrend(object sender, RoutedEventArgs e)
        {
            SetMonitorType(GetFocusedMonitorPanel(), GroupMonitorType.Trend);
        }

        private void OnShowDigital(object sender, RoutedEventArgs e)
        {
            SetMonitorType(GetFocusedMonitorPanel(), GroupMonitorType.Digital);
        }

        private void OnShowBothH(object sender, RoutedEventArgs e)
        {
            SetMonitorType(GetFocusedMonitorPanel(), GroupMonitorType.BothH);
        }

        private void OnShowBothV(object sender, RoutedEventArgs e)
        {
            SetMonitorType(GetFocusedMonitorPanel(), GroupMonitorType.BothV);
        }

        /// <summary>
        /// Zoom buttons act on the focused panel alone and do nothing when no panel is focused.
        /// </summary>
        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.ZoomIn();
            }
        }

        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.ZoomOut();
            }
        }

        /// <summary>
        /// Full auto zoom passes false to AutoZoomXAxis; OnZoomAuto below passes true. AutoScaleX
        /// uses this full variant.
        /// </summary>
        private void OnZoomAutoFull(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.AutoZoomXAxis(false);
            }
        }

        private void OnZoomAuto(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.AutoZoomXAxis(true);
            }
        }

        private void OnZoomInY(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.ZoomInYAxis();
            }
        }

        private void OnZoomOutY(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.ZoomOutYAxis();
            }
        }

        /// <summary>
        /// Turning auto X on zooms the focused panel at once; the manual X zoom buttons are
        /// disabled for as long as it stays on.
        /// </summary>
        private void OnAutoX(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.SetZoomAutoMode(btnAutoX.IsChecked.Value);
                if (btnAutoX.IsChecked.Value)
                {
                    panel.ZoomAuto();
                }

                IsZoomXEnable = (btnAutoX.IsChecked.Value == false);

                this.OnPropertyChanged("IsZoomXEnable");
            }
        }

        /// <summary>
        /// Unlike auto X, turning auto Y on does not zoom at once; it switches the mode and
        /// disables the manual Y zoom buttons.
        /// </summary>
        private void OnAutoY(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.SetYZoomAutoMode(btnAutoY.IsChecked.Value);

                IsZoomYEnable = (btnAutoY.IsChecked.Value == false);
                this.OnPropertyChanged("IsZoomYEnable");
            }
        }

        /// <summary>
        /// The zone is chosen by which button raised the event; an unknown source is treated as
        /// Full.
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

            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.UpdateZoneType(zone);
            }

            // The zone buttons are updated even when no panel is focused.
            this.UpdateZoneTypeTool(zone);
        }

        /// <summary>
        /// The size is chosen by the source button; an unknown source falls to Small, not the
        /// Normal used as the starting value.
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

            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                panel.UpdateLineSize(size);
            }

            this.UpdateLineWidthTool(size);
        }

        /// <summary>
        /// Hides cursors on all panels of the selected tab, not just the focused one.
        /// </summary>
        private void OnEraseCursor(object sender, RoutedEventArgs e)
        {
            List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);
            foreach (WSingleIntervalMonitorPanel panel in panels)
            {
                if (panel != null)
                {
                    panel.HideCursor();
                }
            }
        }

        /// <summary>
        /// Shows or hides cursor values on all panels of the selected tab, following the toggle
        /// button.
        /// </summary>
        private void OnCursorValue(object sender, RoutedEventArgs e)
        {
            bool check = btnCursorValue.IsChecked.Value;
            TabItem tab = tabControlGroupMonitor.SelectedItem as TabItem;
            if (tab != null)
            {
                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tab);
                if (panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        panel.ShowCursorValue(check);
                    }
                }
            }
        }

        private void OnSelectMarkType(object sender, RoutedEventArgs e)
        {
            popupMarkType.IsOpen = true;
        }

        /// <summary>
        /// The popup button is cloned through a XAML round trip so its content can be moved into
        /// btnAddMark while the original keeps its own; a WPF element can have only one logical
        /// parent.
        /// </summary>
        private void OnSelectMarkClick(object sender, RoutedEventArgs e)
        {
            Button cloneBtn = (Button)System.Windows.Markup.XamlReader.Parse(System.Windows.Markup.XamlWriter.Save((Button)sender));
            btnAddMark.ToolTip = cloneBtn.ToolTip;
            // The Tag carries the handler name that OnAddSelectedTypeMark dispatches on.
            btnAddMark.Tag = cloneBtn.Tag;
            object content = cloneBtn.Content;
            // The content is detached from the clone before it is given to btnAddMark.
            cloneBtn.SetValue(System.Windows.Controls.ContentPresenter.ContentProperty, null);
            btnAddMark.Content = content;
            popupMarkType.IsOpen = false;
            // Marks the click handled so it does not route further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Runs the mark action named by the button's Tag; an unknown Tag does nothing.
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
                    this.OnAddMarkChannel(sender, e);
                }
                else if (btn.Tag.ToString() == "OnAddMarkLVRT")
                {
                    this.OnAddMarkLVRT(sender, e);
                }
            }
            else
            {
                // Without a Tag the default depends on LVRT: an LVRT mark when it is on, else a
                // plain text mark.
                if (!this.IsDefaultShowLVRTMarkBtn)
                {
                    OnAddMark(sender, e);
                }
                else
                {
                    this.OnAddMarkLVRT(sender, e);
                }
            }
        }

        /// <summary>
        /// Requests a text mark on the focused panel's display group; nothing is sent when the text
        /// box is empty. With GroupNo 2 the mask is 4.
        /// </summary>
        private void OnAddMark(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null && tbMark.Text.Length > 0)
            {
                long groupMask = (1L << panel.GroupNo);

                long cA, cB;
                panel.GetCursor(out cA, out cB);

                SMonitorGroupInfo foundInfo = this.GetFocusMonitorGroupInfo(panel.MonitorGroupNo);
                if (foundInfo != null)
                {
                    // Without cursor A the mark goes on the newest stored sample: NextNo 1000
                    // gives data number 999.
                    if (cA < 0)
                    {
                        cA = foundInfo.DataProvider.NextNo - 1;
                    }
                    if (AppendMarkEvent != null)
                    {
                        this.AppendMarkEvent(this, panel.MonitorGroupNo, cA, groupMask, tbMark.Text);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one mark per panel in every tab, each with its own display group bit. When no
        /// cursor is placed, each panel's mark goes on its own provider's latest stored sample.
        /// </summary>
        private void OnAddMarkAll(object sender, RoutedEventArgs e)
        {
            if (tbMark.Text.Length > 0)
            {
                long cA, cB;
                WSingleIntervalMonitorPanel focusedPanel = GetFocusedMonitorPanel();
                // When cursor A of the focused panel is placed, its data number is sent for every
                // panel; GetFocusedMonitorPanel must return a panel here.
                focusedPanel.GetCursor(out cA, out cB);

                foreach (object o in tabControlGroupMonitor.Items)
                {
                    TabItem tab = o as TabItem;
                    List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tab);

                    foreach (var panel in panels)
                    {
                        long groupMask = (1L << panel.GroupNo);
                        SMonitorGroupInfo foundInfo = this.GetFocusMonitorGroupInfo(panel.MonitorGroupNo);
                        if (foundInfo != null)
                        {
                            long dataNo = cA;
                            if (dataNo < 0)
                            {
                                dataNo = foundInfo.DataProvider.NextNo - 1;
                            }
                            if (AppendMarkEvent != null)
                            {
                                this.AppendMarkEvent(this, panel.MonitorGroupNo, dataNo, groupMask, tbMark.Text);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests a note mark on the focused panel; unlike OnAddMark, an empty text is still
        /// sent.
        /// </summary>
        private void OnAddMarkSingle(object sender, RoutedEventArgs e)
        {
            var panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                var monitorInfo = this.GetFocusMonitorGroupInfo(panel.MonitorGroupNo);
                if (monitorInfo != null)
                {
                    int groupNo = this.GetActiveGroupNo();
                    // Used wave indexes of the active display group; the remembered wave falls
                    // back to the first of them, or 0 when none is used.
                    List<short> validNos = monitorInfo.DisplaySetting.groups[groupNo].waves.ToList().FindAll(item => item.use).Select(item => item.index).ToList();
                    // The wave number and the show options are static on MarkNoteSettingPanel, so
                    // the last choices made in a note dialog become the defaults for new note
                    // marks.
                    if (!validNos.Exists(item => item == MarkNoteSettingPanel.stcWaveNo))
                    {
                        MarkNoteSettingPanel.stcWaveNo = (validNos.Count > 0 ? validNos[0] : 0);
                    }
                    int waveNo = MarkNoteSettingPanel.stcWaveNo;
                    int startBox = 10;
                    int endBox = 10;
                    string text = tbMark.Text;
                    bool showChNo = MarkNoteSettingPanel.stcShowChNo;
                    bool showChName = MarkNoteSettingPanel.stcShowChName;
                    bool showValue = MarkNoteSettingPanel.stcShowValue;
                    bool showTime = MarkNoteSettingPanel.stcShowTime;

                    long groupMask = (1L << panel.GroupNo);

                    long cA, cB;
                    panel.GetCursor(out cA, out cB);

                    if (cA < 0)
                    {
                        cA = monitorInfo.DataProvider.NextNo - 1;
                    }
                    // Start and end box values are both 10 for a new note mark.
                    string param = DataMarkHelper.MakeMarkNoteParam(waveNo, startBox, endBox, text, showChNo, showChName, showValue, showTime);
                    if (AppendMarkEvent != null)
                    {
                        AppendMarkEvent(this, panel.MonitorGroupNo, cA, groupMask, param);
                    }
                }
            }
        }

        /// <summary>
        /// Requests a range mark between the two cursors: cursor A is the mark's data number and
        /// cursor B goes into the parameter. Nothing is sent unless both cursors are placed.
        /// </summary>
        private void OnAddMarkRange(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                string comment = tbMark.Text;
                double markValue = 0.5;
                bool showDiffInfo = true;
                bool showDiffTime = true;

                long groupMask = (1L << panel.GroupNo);

                long cA, cB;
                panel.GetCursor(out cA, out cB);
                if (cA >= 0 && cB >= 0)
                {
                    string param = DataMarkHelper.MakeMarkCursorParam(cB, comment, markValue, showDiffInfo, showDiffTime);
                    if (AppendMarkEvent != null)
                    {
                        AppendMarkEvent(this, panel.MonitorGroupNo, cA, groupMask, param);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the settings dialog matching the mark's runtime type; the dialogs are modal, so
        /// MarkActivated is raised after the dialog closes, whichever type it was.
        /// </summary>
        private void OnMarkSetting(object sender, EventArgs e)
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
                else if (sender is MarkLVRT)
                {
                    this.OnChangeMarkLVRT(sender as MarkLVRT);
                }
                this.MarkActivated?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Edits a text mark. Its Param is parsed into text and two flags; when parsing fails the
        /// whole Param is taken as text with both flags off.
        /// </summary>
        private void OnChangeMark(Mark mark)
        {
            string changeText = "";
            bool changeShowTime = false;
            bool changeLockMark = false;

            string origText = "";
            bool origShowTime = false;
            bool origLockMark = false;
            if (!DataMarkHelper.TryParseMarkParam(mark.Param, 
                ref origText, ref origShowTime, ref origLockMark))
            {
                origText = mark.Param;
                origShowTime = false;
                origLockMark = false;
            }

            MarkSettingPanel panel = new MarkSettingPanel(origText, origShowTime, origLockMark);
            var dlg = new CustomDialog(
                Application.Current.MainWindow, Resource.IDS_MarkSetting, true,
                panel,
                (sender0) =>
                {
                    changeText = panel.text;
                    changeShowTime = panel.showTime;
                    changeLockMark = panel.lockMark;
                    return true;
                }
            ) { Width = 500, Height = 193 };
            // A null dialog result is treated like a cancel.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                // Nothing is stored or sent when the dialog returns the same values.
                if (origText.Equals(changeText) == false ||
                    origShowTime != changeShowTime ||
                    origLockMark != changeLockMark)
                {
                    // The mark object is updated in place, then the rebuilt parameter is sent with
                    // the focused panel's monitor group number.
                    mark.Text = changeText;
                    mark.ShowTime = changeShowTime;
                    mark.LockMark = changeLockMark;

                    // 수정한 값으로 파라미터 재구성 한 다음 전달함.
                    string param = DataMarkHelper.MakeMarkParam(changeText, changeShowTime, changeLockMark);

                    mark.Param = param;
                    WSingleIntervalMonitorPanel panel2 = GetFocusedMonitorPanel();
                    if (UpdateMarkEvent != null)
                    {
                        UpdateMarkEvent(this, panel2.MonitorGroupNo, mark, mark.DataNo, param);
                    }
                }
            }
        }

        /// <summary>
        /// Edits a note mark; when the parameter does not parse, no dialog is shown.
        /// </summary>
        private void OnChangeMarkNote(MarkNote markNote)
        {
            int changeWaveNo = 0; ;
            int startBox = 0, endBox = 0;
            string origText = "";
            bool origShowChNo = false;
            bool origShowChName = false;
            bool origShowValue = false;
            bool origShowTime = false;
            int waveNo = 0;
            string changeText = "";
            bool changeShowChNo = true;
            bool changeShowChName = true;
            bool changeShowValue = true;
            bool changeShowTime = true;
            if (DataMarkHelper.TryParseMarkNoteParam(markNote.Param, 
                ref waveNo, ref startBox, ref endBox,
                ref origText, ref origShowChNo, ref origShowChName,
                ref origShowValue, ref origShowTime))
            {
                // The wave list offered in the dialog comes from the focused panel's monitor group
                // and the active display group.
                int groupNo = this.GetActiveGroupNo();

                WSingleIntervalMonitorPanel panel1 = GetFocusedMonitorPanel();
                var monitorInfo = this.GetFocusMonitorGroupInfo(panel1.MonitorGroupNo);

                List<TagInfo> allTagList = monitorInfo.DataProvider.Tags;
                List<WaveSetting> tagValidList = monitorInfo.DisplaySetting.groups[groupNo].waves.ToList().FindAll(item => item.use);

                MarkNoteSettingPanel panel = new MarkNoteSettingPanel(allTagList, tagValidList,
                    waveNo, origText,
                    origShowChNo, origShowChName,
                    origShowValue, origShowTime);
                var dlg = new CustomDialog(
                    Application.Current.MainWindow, Resource.IDS_SingleMarkSetting, true,
                    panel,
                    (sender0) =>
                    {
                        changeWaveNo = panel.waveSettingDisp.index;
                        changeText = panel.text;
                        changeShowChNo = panel.showChNo;
                        changeShowChName = panel.showChName;
                        changeShowValue = panel.showValue;
                        changeShowTime = panel.showTime;
                        return true;
                    }
                ) { Width = 500, Height = 280 };
                // Start and end box values are carried over unchanged; only the wave, text and
                // show options can be edited.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    if (waveNo != changeWaveNo ||
                        origText.Equals(changeText) == false ||
                        origShowChNo != changeShowChNo ||
                        origShowChName != changeShowChName ||
                        origShowValue != changeShowValue ||
                        origShowTime != changeShowTime)
                    {
                        // Confirmed changes become the defaults that OnAddMarkSingle uses for the
                        // next note mark.
                        MarkNoteSettingPanel.stcWaveNo = changeWaveNo;
                        MarkNoteSettingPanel.stcShowChNo = changeShowChNo;
                        MarkNoteSettingPanel.stcShowChName = changeShowChName;
                        MarkNoteSettingPanel.stcShowValue = changeShowValue;
                        MarkNoteSettingPanel.stcShowTime = changeShowTime;

                        // 수정한 값으로 파라미터 재구성 한 다음 전달함.
                        string param = DataMarkHelper.MakeMarkNoteParam(
                            changeWaveNo, startBox, endBox, changeText,
                            changeShowChNo, changeShowChName, changeShowValue, changeShowTime);

                        markNote.Param = param;

                        WSingleIntervalMonitorPanel panel2 = GetFocusedMonitorPanel();
                        if (UpdateMarkEvent != null)
                        {
                            UpdateMarkEvent(this, panel2.MonitorGroupNo, markNote, markNote.DataNo, param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edits a range mark; only the comment and the two show flags can change, while cursor B
        /// and the mark value parsed from Param are carried over.
        /// </summary>
        private void OnChangeMarkCursor(MarkCursor markCursor)
        {
            string changeText = "";
            bool changeShowDiffInfo = true;
            bool changeShowDiffTime = true;

            long cB;
            string comment;
            double value;
            bool showDiffInfo;
            bool showDiffTime;
            if (DataMarkHelper.TryParseMarkCursorParam(markCursor.Param, 
                out cB, out comment, out value, out showDiffInfo, out showDiffTime))
            { 
                MarkCursorSettingPanel panel = new MarkCursorSettingPanel(comment, showDiffInfo, showDiffTime);
                var dlg = new CustomDialog(
                    Application.Current.MainWindow, Resource.IDS_RangeMarkSetting, true,
                    panel,
                    (sender0) =>
                    {
                        changeText = panel.text;
                        changeShowDiffInfo = panel.showDiffInfo;
                        changeShowDiffTime = panel.showDiffTime;
                        return true;
                    }
                ) { Width = 500, Height = 200 };
                // The mark object is not changed here; the rebuilt parameter goes out only through
                // UpdateMarkEvent.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    if (comment.Equals(changeText) == false ||
                        showDiffInfo != changeShowDiffInfo ||
                        showDiffTime != changeShowDiffTime)
                    {
                        // 수정한 값으로 파라미터 재구성 한 다음 전달함.
                        string param = DataMarkHelper.MakeMarkCursorParam(
                            cB, changeText, value, changeShowDiffInfo, changeShowDiffTime);

                        WSingleIntervalMonitorPanel panel2 = GetFocusedMonitorPanel();
                        if (UpdateMarkEvent != null)
                        {
                            UpdateMarkEvent(this, panel2.MonitorGroupNo, markCursor, markCursor.DataNo, param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests a vertical mark on the focused panel at cursor A, or at the newest sample when
        /// no cursor is placed.
        /// </summary>
        private void OnAddMarkVertical(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                var monitorInfo = this.GetFocusMonitorGroupInfo(panel.MonitorGroupNo);
                if (monitorInfo != null)
                {
                    int groupNo = this.GetActiveGroupNo();
                    List<short> validNos = monitorInfo.DisplaySetting.groups[groupNo].waves.ToList().FindAll(item => item.use).Select(item => item.index).ToList();
                    if (!validNos.Exists(item => item == MarkVerticalSettingPanel.stcWaveNo))
                    {
                        MarkVerticalSettingPanel.stcWaveNo = (validNos.Count > 0 ? validNos[0] : 0);
                    }
                    int waveNo = MarkVerticalSettingPanel.stcWaveNo;
                    double yMin = 0;
                    double yMax = 0;
                    string text = tbMark.Text;
                    bool showDiffInfo = true;

                    long groupMask = (1L << panel.GroupNo);

                    long cA, cB;
                    panel.GetCursor(out cA, out cB);

                    if (cA < 0)
                    {
                        cA = monitorInfo.DataProvider.NextNo - 1;
                    }

                    // The Y range comes from the focused panel's current axis display range for
                    // the chosen wave.
                    this.GetMarkVerticalInitValue(panel, waveNo, out yMin, out yMax);

                    string param = DataMarkHelper.MakeMarkVerticalParam(waveNo, yMin, yMax, text, showDiffInfo);
                    if (AppendMarkEvent != null)
                    {
                        AppendMarkEvent(this, panel.MonitorGroupNo, cA, groupMask, param);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the wave's displayed Y range from the panel and lets DataMarkHelper derive the
        /// mark's Y range from it.
        /// </summary>
        void GetMarkVerticalInitValue(WSingleIntervalMonitorPanel panel, int waveNo, out double yMin, out double yMax)
        {
            double minValue, maxValue;
            panel.GetYAxisDisplayRange(waveNo, out minValue, out maxValue);
            DataMarkHelper.CalcMarkVerticalValueRange(minValue, maxValue, out yMin, out yMax);
        }

        /// <summary>
        /// Edits a vertical mark; the wave, text and diff flag can change, while the Y range parsed
        /// from Param is kept.
        /// </summary>
        private void OnChangeMarkVertical(MarkVertical markVertical)
        {
            int waveNo;
            double origYMin, origYMax;
            string text;
            bool showDiffInfo;
            if (DataMarkHelper.TryParseMarkVerticalParam(
                markVertical.Param,
                out waveNo, out origYMin, out origYMax, out text, out showDiffInfo))
            {
                int groupNo = this.GetActiveGroupNo();

                WSingleIntervalMonitorPanel panel1 = GetFocusedMonitorPanel();
                var monitorInfo = this.GetFocusMonitorGroupInfo(panel1.MonitorGroupNo);

                List<TagInfo> allTagList = monitorInfo.DataProvider.Tags;
                List<WaveSetting> tagValidList = monitorInfo.DisplaySetting.groups[groupNo].waves.ToList().FindAll(item => item.use);

                MarkVerticalSettingPanel panel = new MarkVerticalSettingPanel(allTagList, tagValidList,
                                    waveNo,
                                    text,
                                    showDiffInfo);
                string changeText = "";
                bool changeShowDiff = true;

                int changeWaveNo = 0;
                var dlg = new CustomDialog(
                    Application.Current.MainWindow, Resource.IDS_VerticalMarkSetting, true,
                    panel,
                    (sender0) =>
                    {
                        changeWaveNo = panel.waveSettingDisp.index;
                        changeText = panel.text;
                        changeShowDiff = panel.showDiffInfo;
                        return true;
                    }
                ) { Width = 500, Height = 200 };
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    if (waveNo != changeWaveNo ||
                        text.Equals(changeText) == false ||
                        showDiffInfo != changeShowDiff)
                    {
                        // The confirmed wave becomes the default for new vertical marks; the mark
                        // object itself is not changed here.
                        MarkVerticalSettingPanel.stcWaveNo = changeWaveNo;
                        // 수정한 값으로 파라미터 재구성 한 다음 전달함.
                        string param = DataMarkHelper.MakeMarkVerticalParam(
                            changeWaveNo, origYMin, origYMax, changeText, changeShowDiff);

                        if (UpdateMarkEvent != null)
                        {
                            UpdateMarkEvent(this, panel1.MonitorGroupNo, markVertical, markVertical.DataNo, param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests a channel mark; unlike most add handlers it does nothing when cursor A is not
        /// placed.
        /// </summary>
        private void OnAddMarkChannel(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = this.GetFocusedMonitorPanel();
            if (panel != null)
            {
                var monitorInfo = this.GetFocusMonitorGroupInfo(panel.MonitorGroupNo);
                if (monitorInfo != null)
                {
                    int groupNo = this.GetActiveGroupNo();
                    long groupMask = (1L << panel.GroupNo);

                    long cA, cB;
                    panel.GetCursor(out cA, out cB);

                    if (cA >= 0)
                    {
                        // Starts with empty group and channel lists, with the flags in the order
                        // TryParseMarkChannelParam reads them back: showChNo true, showChName
                        // false, showValue false.
                        string param = DataMarkHelper.MakeMarkChannelParam(new List<int>(), new List<int>(), true, false, false);
                        if (AppendMarkEvent != null)
                        {
                            AppendMarkEvent(this, panel.MonitorGroupNo, cA, groupMask, param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edits a channel mark; the group and channel lists are carried over and only the three
        /// show flags can change.
        /// </summary>
        private void OnChangeMarkChannel(MarkChannel markChannel)
        {
            bool changeShowChNo = true;
            bool changeShowChName = true;
            bool changeShowValue = true;

            List<int> groupList;
            List<int> channelList;
            bool showChNo;
            bool showChName;
            bool showValue;
            if (DataMarkHelper.TryParseMarkChannelParam(markChannel.Param,
                out groupList, out channelList,
                out showChNo, out showChName, out showValue))
            {
                int groupNo = this.GetActiveGroupNo();
                WSingleIntervalMonitorPanel panel1 = GetFocusedMonitorPanel();

                MarkChannelSettingPanel panel = new MarkChannelSettingPanel(showChNo, showChName, showValue);
                var dlg = new CustomDialog(
                    Application.Current.MainWindow, Resource.IDS_ChannelMarkSetting, true,
                    panel,
                    (sender0) =>
                    {
                        changeShowChNo = panel.showChNo;
                        changeShowChName = panel.showChName;
                        changeShowValue = panel.showValue;
                        return true;
                    }
                ) { Width = 550, Height = 160 };

                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    if (showChNo != changeShowChNo ||
                        showChName != changeShowChName ||
                        showValue != changeShowValue)
                    {
                        // Confirmed flags are stored as the static defaults of the channel mark
                        // settings panel.
                        MarkChannelSettingPanel.stcShowChNo = changeShowChNo;
                        MarkChannelSettingPanel.stcShowChName = changeShowChName;
                        MarkChannelSettingPanel.stcShowValue = changeShowValue;
                        string param = DataMarkHelper.MakeMarkChannelParam(
                            groupList, channelList, changeShowChNo, changeShowChName, changeShowValue);

                        if (UpdateMarkEvent != null)
                        {
                            UpdateMarkEvent(this, panel1.MonitorGroupNo, markChannel, markChannel.DataNo, param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other add handlers, the LVRT mark is set up in a dialog before it is sent,
        /// and cancelling sends nothing.
        /// </summary>
        private void OnAddMarkLVRT(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = this.GetFocusedMonitorPanel();
            if (panel != null)
            {
                var monitorInfo = this.GetFocusMonitorGroupInfo(panel.MonitorGroupNo);
                if (monitorInfo != null)
                {
                    int groupNo = this.GetActiveGroupNo();
                    List<short> validNos = monitorInfo.DisplaySetting.groups[groupNo].waves.ToList().FindAll(item => item.use).Select(item => item.index).ToList();
                    if (!validNos.Exists(item => item == MarkLVRTSettingPanel.stcWaveNo))
                    {
                        MarkLVRTSettingPanel.stcWaveNo = (validNos.Count > 0 ? validNos[0] : 0);
                    }
                    int waveNo = MarkLVRTSettingPanel.stcWaveNo;

                    long groupMask = (1L << panel.GroupNo);

                    long cA, cB;
                    panel.GetCursor(out cA, out cB);

                    if (cA < 0)
                    {
                        cA = monitorInfo.DataProvider.NextNo - 1;
                    }

                    // The tag of the remembered wave decides the rated value offered in the
                    // dialog.
                    string tagNo = this.GetWaveTagNo(monitorInfo, groupNo, waveNo);
                    double ratedValue = GetRatedValueForLVRTMark(tagNo);
                    // Starts from the parameters last confirmed in an LVRT dialog.
                    MarkLVRTParam LVRTParam = MarkLVRTSettingPanel.DefaultLVRTParam;

                    {
                        List<TagInfo> allTagList = monitorInfo.DataProvider.Tags;
                        List<WaveSetting> tagValidList = monitorInfo.DisplaySetting.groups[groupNo].waves.ToList().FindAll(item => item.use);

                        MarkLVRTSettingPanel dlgPanel = new MarkLVRTSettingPanel(allTagList, tagValidList,
                                            waveNo, ratedValue, LVRTParam,
                                            this.LVRTRatedValueGetter);
                        var dlg = new CustomDialog(
                            Application.Current.MainWindow, Resource.IDS_LVRTMarkSetting, true,
                            dlgPanel,
                            (sender0) =>
                            {
                                waveNo = dlgPanel.waveSettingDisp.index;
                                dlgPanel.GetLVRTParams(out ratedValue, out LVRTParam);
                                return true;
                            }
                        ) { Width = 550, Height = 480 };

                        // Confirmed choices become the defaults for the next LVRT mark.
                        if (dlg.ShowDialog().GetValueOrDefault())
                        {
                            MarkLVRTSettingPanel.stcWaveNo = waveNo;
                            MarkLVRTSettingPanel.DefaultLVRTParam = LVRTParam;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // Uses the wave, rated value and parameters returned by the dialog.
                    string param = DataMarkHelper.MakeMarkLVRTParam(
                        waveNo,
                        ratedValue,
                        LVRTParam);
                    if (AppendMarkEvent != null)
                    {
                        AppendMarkEvent(this, panel.MonitorGroupNo, cA, groupMask, param);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a wave's tag number through its logical channel; an empty string when the wave
        /// or tag is not found.
        /// </summary>
        private string GetWaveTagNo(SMonitorGroupInfo info, int groupNo, int waveNo)
        {
            string tagNo = "";
            if (info != null)
            {
                WaveSetting wave = info.DisplaySetting.groups[groupNo].waves.FirstOrDefault(w => w.index == waveNo);
                if (wave != null)
                {
                    int logicalChNo = wave.logicalChNo;
                    TagInfo tagInfo = info.DataProvider.Tags.FirstOrDefault(t => t.channelInfo.no == wave.logicalChNo);
                    if (tagInfo != null)
                    {
                        tagNo = tagInfo.tagNo;
                    }
                }
            }
            return tagNo;
        }

        /// <summary>
        /// Asks the host for the rated value and falls back to 100 when no getter is set or the
        /// getter returns false, since the getter may already have overwritten the out value.
        /// </summary>
        double GetRatedValueForLVRTMark(string tagNo)
        {
            double ratedValue = 100;
            if (this.LVRTRatedValueGetter != null &&
                !this.LVRTRatedValueGetter(tagNo, out ratedValue))
            {
                ratedValue = 100;
            }
            return ratedValue;
        }

        /// <summary>
        /// Edits an LVRT mark; when Param does not parse, no dialog is shown.
        /// </summary>
        private void OnChangeMarkLVRT(MarkLVRT markLVRT)
        {
            int origWaveNo;
            double origRatedValue;
            MarkLVRTParam origLVRTParam; ;

            if (DataMarkHelper.TryParseMarkLVRTParam(markLVRT.Param,
                out origWaveNo, out origRatedValue, out origLVRTParam))
            {
                int groupNo = this.GetActiveGroupNo();

                WSingleIntervalMonitorPanel panel1 = GetFocusedMonitorPanel();
                var monitorInfo = this.GetFocusMonitorGroupInfo(panel1.MonitorGroupNo);

                List<TagInfo> allTagList = monitorInfo.DataProvider.Tags;
                List<WaveSetting> tagValidList = monitorInfo.DisplaySetting.groups[groupNo].waves.ToList().FindAll(item => item.use);

                MarkLVRTSettingPanel panel = new MarkLVRTSettingPanel(allTagList, tagValidList,
                                    origWaveNo,
                                    origRatedValue,
                                    origLVRTParam,
                                    this.LVRTRatedValueGetter);
                int changeWaveNo = 0;
                double changeRatedValue = 0;
                MarkLVRTParam changeLVRTParam = new MarkLVRTParam();

                var dlg = new CustomDialog(
                    Application.Current.MainWindow, Resource.IDS_LVRTMarkSetting, true,
                    panel,
                    (sender0) =>
                    {
                        changeWaveNo = panel.waveSettingDisp.index;
                        panel.GetLVRTParams(out changeRatedValue, out changeLVRTParam);
                        return true;
                    }
                ) { Width = 550, Height = 480 };

                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    // Confirmed changes become the new LVRT defaults and the mark's Param is
                    // replaced before UpdateMarkEvent is raised.
                    if (origWaveNo != changeWaveNo ||
                        origRatedValue != changeRatedValue ||
                        origLVRTParam != changeLVRTParam)
                    {
                        MarkLVRTSettingPanel.stcWaveNo = changeWaveNo;
                        MarkLVRTSettingPanel.DefaultLVRTParam = changeLVRTParam;

                        string param = DataMarkHelper.MakeMarkLVRTParam(
                            changeWaveNo,
                            changeRatedValue,
                            changeLVRTParam);

                        markLVRT.Param = param;

                        WSingleIntervalMonitorPanel panel2 = GetFocusedMonitorPanel();
                        if (UpdateMarkEvent != null)
                        {
                            UpdateMarkEvent(this, panel2.MonitorGroupNo, markLVRT, markLVRT.DataNo, param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests deletion of marks between the focused panel's two cursors, passed in ascending
        /// order.
        /// </summary>
        private void OnDeleteMark(object sender, RoutedEventArgs e)
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                long cA, cB;
                panel.GetCursor(out cA, out cB);

                long start, end;
                // Orders the range: cA 500 and cB 200 give start 200 and end 500; equal cursors
                // give a single point.
                if (cA < cB)
                {
                    start = cA;
                    end = cB;
                }
                else
                {
                    start = cB;
                    end = cA;
                }

                if (DeleteMarkEvent != null)
                {
                    DeleteMarkEvent(this, panel.MonitorGroupNo, panel.GroupNo, start, end);
                }
            }
        }

        /// <summary>
        /// Forwards the click with the original sender and arguments.
        /// </summary>
        private void OnSettingClicked(object sender, RoutedEventArgs e)
        {
            if (this.DetailSettingEvent != null)
            {
                this.DetailSettingEvent(sender, e);
            }
        }

        /// <summary>
        /// After the host handles the acknowledgment, the button is re-enabled if any provider
        /// still holds an alarm.
        /// </summary>
        private void OnAlarmAck(object sender, RoutedEventArgs e)
        {
            if (AlarmAckEvent != null)
            {
                AlarmAckEvent(sender, e);
            }

            // This check reads the data providers directly, while UpdateData asks the panels.
            if (monitorGroups != null && monitorGroups.Count > 0)
            {
                btnAlarmAck.IsEnabled = false;
                for (int i = 0; i < monitorGroups.Count; ++i)
                {
                    btnAlarmAck.IsEnabled = btnAlarmAck.IsEnabled || monitorGroups[i].DataProvider.GetAlarmHold();
                }
            }
        }

        /// <summary>
        /// Minimizes panels in every tab, records the state in the static flag and raises
        /// MinimizePanelEvent; Setup calls it with null sender and arguments.
        /// </summary>
        private void OnMinimizePanel(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i)
            {
                TabItem item = tabControlGroupMonitor.Items[i] as TabItem;
                if (item != null)
                {
                    List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        panel.OnMinimize();
                    }
                }
            }
            if (maximized)
            {
                maximized = false;
            }

            if (MinimizePanelEvent != null)
            {
                MinimizePanelEvent(sender, e);
            }
        }

        /// <summary>
        /// Counterpart of OnMinimizePanel: maximizes panels in every tab, sets the static flag and
        /// raises MaximizePanelEvent.
        /// </summary>
        private void OnMaximizePanel(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i)
            {
                TabItem item = tabControlGroupMonitor.Items[i] as TabItem;
                if (item != null)
                {
                    List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(item);
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        panel.OnMaximize();
                    }
                }
            }
            if (maximized == false)
            {
                maximized = true;
            }

            if (MaximizePanelEvent != null)
            {
                MaximizePanelEvent(sender, e);
            }
        }

        /// <summary>
        /// TrendFocusPreChanged and SelectedGroupChanged are raised at once, while the focus
        /// refresh, view types, panel updates, toolbar and TrendFocusChanged run later through the
        /// dispatcher, so SelectedGroupChanged arrives before TrendFocusChanged.
        /// </summary>
        private void OnGroupMonitorChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TrendFocusPreChanged != null)
            {
                TrendFocusPreChanged(this, null);
            }

            // Deferred at Normal priority so it runs after the selection change has been applied.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                OnTrendFocused(this.GetFocusedMonitorPanel(), null);

                List<WSingleIntervalMonitorPanel> panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);
                foreach (WSingleIntervalMonitorPanel panel in panels)
                {
                    // Reapplies the type remembered for each monitor group, so a type chosen in
                    // another tab shows here too.
                    if (monitorTypes.ContainsKey(panel.MonitorGroupNo))
                    {
                        panel.SetMonitorType(monitorTypes[panel.MonitorGroupNo]);
                    }

                    panel.Update();
                }

                UpdateToolBar();

                if (TrendFocusChanged != null)
                {
                    TrendFocusChanged(this, null);
                }
            }), DispatcherPriority.Normal);

            if (SelectedGroupChanged != null)
            {
                SelectedGroupChanged(this, tabControlGroupMonitor.SelectedIndex);
            }
        }

        /// <summary>
        /// Records the sender as the focused panel of the active display group, draws the highlight
        /// border on it and clears the others, then reloads the toolbar from it.
        /// </summary>
        private void OnTrendFocused(object sender, EventArgs e)
        {
            System.Windows.EventManager.GetRoutedEvents();
            var panels = GetGroupMonitorPanels(tabControlGroupMonitor.SelectedItem as TabItem);

            // add focused monitor panel registry.
            WSingleIntervalMonitorPanel senderPanel = sender as WSingleIntervalMonitorPanel;
            // Only a move to another panel raises the focus events; a tab change raises them in
            // OnGroupMonitorChanged, where the focused panel is passed in again.
            bool focusMoved = senderPanel != this.GetFocusedMonitorPanel();
            if (focusMoved && TrendFocusPreChanged != null)
            {
                TrendFocusPreChanged(this, null);
            }
            // FindIndex gives -1 for a null sender or one outside the selected tab, and
            // GetFocusedMonitorPanel then returns null for this group.
            focusMonitorIndexs[this.GetActiveGroupNo()] = panels.FindIndex(p => p == senderPanel);

            // A new brush is created per call; only the sender gets it.
            var brush = new System.Windows.Media.SolidColorBrush(Color.FromRgb(102, 204, 255));
            foreach (WSingleIntervalMonitorPanel panel in panels)
            {
                if (panel == (sender as WSingleIntervalMonitorPanel))
                {
                    panel.SetBorder(brush);
                }
                else
                {
                    panel.SetBorder(System.Windows.Media.Brushes.Transparent);
                }
            }

            this.UpdateToolBar();

            if (focusMoved && TrendFocusChanged != null)
            {
                TrendFocusChanged(this, null);
            }
        }

        /// <summary>
        /// Loads zone, line size, auto zoom, view type and cursor value states from the focused
        /// panel into the toolbar; with no focused panel the toolbar is left as it is.
        /// </summary>
        private void UpdateToolBar()
        {
            WSingleIntervalMonitorPanel panel = GetFocusedMonitorPanel();
            if (panel != null)
            {
                TrendZone zone = panel.GetSelectedZoneType();
                TrendLineSize size = panel.GetTrendLineSize();
                bool zoomX = panel.GetAutoZoomX();
                bool zoomY = panel.GetAutoZoomY();
                GroupMonitorType type = panel.GetMonitorType();
                bool showCursor = panel.ShowCursor;

                this.UpdateTrendZoneButtons(zone);
                this.UpdateTrendLineButtons(size);
                this.UpdateAutoZoomButtons(zoomX, zoomY);
                this.UpdateMonitorTypeButtons(type);

                btnCursorValue.IsChecked = showCursor;
            }
        }

        private void UpdateTrendZoneButtons(TrendZone zone)
        {
            btnZoneFull.IsChecked = (zone == TrendZone.Full);
            btnZoneSlide.IsChecked = (zone == TrendZone.Slide);
            btnZoneAuto.IsChecked = (zone == TrendZone.Auto);
            btnZoneUser.IsChecked = (zone == TrendZone.User);
        }

        private void UpdateTrendLineButtons(TrendLineSize lineSize)
        {
            btnLineBig.IsChecked = (lineSize == TrendLineSize.Big);
            btnLineNormal.IsChecked = (lineSize == TrendLineSize.Normal);
            btnLineSmall.IsChecked = (lineSize == TrendLineSize.Small);
        }

        /// <summary>
        /// Also refreshes the manual zoom enable flags and raises their change notifications, so
        /// zoom buttons follow the newly focused panel.
        /// </summary>
        private void UpdateAutoZoomButtons(bool autoZoomX, bool autoZoomY)
        {
            btnAutoX.IsChecked = autoZoomX;
            btnAutoY.IsChecked = autoZoomY;

            IsZoomXEnable = !autoZoomX;
            IsZoomYEnable = !autoZoomY;

            this.OnPropertyChanged("IsZoomXEnable");
            this.OnPropertyChanged("IsZoomYEnable");
        }

        private void UpdateMonitorTypeButtons(GroupMonitorType monitorType)
        {
            btnShowTrend.IsChecked = (monitorType == GroupMonitorType.Trend);
            btnShowDigital.IsChecked = (monitorType == GroupMonitorType.Digital);
            btnShowBothV.IsChecked = (monitorType == GroupMonitorType.BothV);
            btnShowBothH.IsChecked = (monitorType == GroupMonitorType.BothH);
        }

        /// <summary>
        /// Maps a display group number, as returned by GetActiveGroupNo, to the index of its
        /// focused panel within the tab's panel list; Setup seeds 0 per tab and OnTrendFocused
        /// updates it.
        /// </summary>
        private Dictionary<int, int> focusMonitorIndexs;
        #endregion

        #region Delegate
        /// <summary>
        /// Public delegate fields, not events, so assigning one replaces any earlier handler. Mark
        /// requests carry the sender, monitor group number, data number, display group mask and
        /// parameter.
        /// </summary>
        public AppendMarkEventHandler AppendMarkEvent;
        public UpdateMarkEventHandler UpdateMarkEvent;
        public DeleteMarkEventHandler DeleteMarkEvent;
        /// <summary>
        /// Panels subscribe the instance held at Setup time, and SyncAllCursor detaches and
        /// reattaches whatever this field holds when it runs, so it must keep the same instance
        /// after Setup.
        /// </summary>
        public TrendCursorChangedEvent CursorChangedEventHandler;

        /// <summary>
        /// Receives the selected tab index, not a display group number.
        /// </summary>
        public SelectedGroupChanged SelectedGroupChanged;

        public EventHandler AlarmAckEvent;
        public EventHandler MinimizePanelEvent;
        public EventHandler MaximizePanelEvent;
        public EventHandler TrendFocusPreChanged;
        public EventHandler TrendFocusChanged;
        public EventHandler DetailSettingEvent;
        public EventHandler PauseOnEvent;
        public EventHandler PauseOffEvent;

        #region RealtimeMarkSettingControl
        /// <summary>
        /// Optional; returns false when it has no rated value for a tag, in which case 100 is used.
        /// </summary>
        public LVRTRatedValueGetter LVRTRatedValueGetter;

        /// <summary>
        /// Forward the panels' mark events; MarkActivated is raised after the matching settings
        /// dialog closes.
        /// </summary>
        public EventHandler MarkValueChanged;
        public EventHandler MarkActivated;
        public EventHandler MarkDeleted;
        #endregion
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscriber nothing happens.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Tool Menu
        /// <summary>
        /// Makes panel items visible in every tab; StopMonitor collapses them the same way.
        /// </summary>
        public void StartMonitor()
        {
            foreach (var o in tabControlGroupMonitor.Items)
            {
                var tabItem = o as TabItem;
                var panels = GetGroupMonitorPanels(tabItem);
                if(panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        panel.SetItemVisibility(Visibility.Visible);
                    }
                }
            }
        }
        public void StopMonitor()
        {
            foreach (var o in tabControlGroupMonitor.Items)
            {
                var tabItem = o as TabItem;
                var panels = GetGroupMonitorPanels(tabItem);
                if (panels != null)
                {
                    foreach (WSingleIntervalMonitorPanel panel in panels)
                    {
                        panel.SetItemVisibility(Visibility.Collapsed);
                    }
                }
            }
        }
        #endregion
    }
}
