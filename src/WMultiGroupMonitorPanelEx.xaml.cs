/*
 * Hosts a tabbed set of single-group monitor panels, one tab for each group whose setting is
 * marked as used, with a shared toolbar above them. Setup must run first: it stores the data
 * provider, the main and sub display settings and the view setting, then builds the tabs. After
 * that, toolbar handlers either act on the focused panel (tracked through focusTabItem) or write
 * into the shared display settings and push them to every panel. Panel events such as cursor,
 * focus, mark and view-range changes are re-raised through this control's public delegates, and
 * mark additions are handed to AppendMarkEvent. History mode forces the trend-only layout, while
 * realtime layout changes are saved back into the view setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Markup;
using System.Linq;
using System.Threading;
using System.Drawing;

using MelviRix.Platform;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using MelviRix.Wpf.Controls;

namespace MelviRix.WPF.Controls.Monitor {

	public partial class WMultiGroupMonitorPanelEx : UserControl, INotifyPropertyChanged {
		
		/// <summary>
		/// Set by Setup and cleared by Reset. It supplies NextNo when a mark has no cursor, Tags
		/// for the mark dialogs, and the alarm-hold state.
		/// </summary>
		private IDataProvider dataProvider;
		private DisplaySetting mainDisplaySetting;
		private DisplaySetting subDisplaySetting;
		/// <summary>
		/// Holds the scales, layout, auto-zoom and ratio state that Setup, SetMonitorType,
		/// UpdateToolButton and GetViewSetting read. Most paths dereference it without a null
		/// check, so it must be set through SetViewSetting or Setup before they run.
		/// </summary>
		private GroupMonitorViewSetting viewSetting;

		/// <summary>
		/// Changed only through Setup and SetHistoryMode. Both raise the change notifications that
		/// the visibility properties below depend on.
		/// </summary>
		public bool IsHistoryMode { get; private set; }
        public bool IsZoomXEnable { get; private set; }     // for trend monitor control
        public bool IsZoomYEnable { get; private set; }     // for trend monitor control

		/// <summary>
		/// These flags only feed the computed visibility properties below, and their setters raise
		/// no change notification.
		/// </summary>
		public bool ShowMarkTool { set; get; }
		public bool ShowAlarmTool { set; get; }
		public bool ShowDetailSettingTool { set; get; }
		/// <summary>
		/// Read only while Setup builds tabs, so changing it later leaves existing tabs as they
		/// are.
		/// </summary>
		public bool ShowTabHeader { set; get; }

		/// <summary>
		/// The two mode visibilities are always opposite: realtime tools collapse in history mode,
		/// and history tools collapse in realtime mode.
		/// </summary>
		public Visibility RealTimeModeToolVisibility {
			get { return IsHistoryMode ? Visibility.Collapsed : Visibility.Visible; }
		}
		public Visibility HistoryModeToolVisibility {
			get { return IsHistoryMode ? Visibility.Visible : Visibility.Collapsed; }
		}
		public Visibility MarkToolVisibility {
			get { return ShowMarkTool ? Visibility.Visible : Visibility.Collapsed; }
		}
		/// <summary>
		/// Unlike the other tool visibilities, this one uses Hidden, so the alarm tool keeps its
		/// layout space when it is not shown.
		/// </summary>
		public Visibility AlarmToolVisibility {
			get { return ShowAlarmTool ? Visibility.Visible : Visibility.Hidden; }
		}
		public Visibility DetailSettingToolVisibility {
			get { return ShowDetailSettingTool ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>
		/// False until Setup has stored both a provider and a main setting, and false again after
		/// Reset clears them.
		/// </summary>
		public bool IsToolbarEnabled {	
			get { return dataProvider != null && mainDisplaySetting != null;}
		}

		// for external callback
		public TrendCursorChangedEvent CursorChangedEvent;
		/// <summary>
		/// Every mark-adding handler reports through this delegate rather than adding the mark
		/// itself; the second argument is 0 for plain marks and the group number for note, range
		/// and vertical marks.
		/// </summary>
		public AppendMarkEventHandler AppendMarkEvent;
		public DeleteMarkEventHandler DeleteMarkEvent;
		public EventHandler AlarmAckEvent;
		public EventHandler MinimizePanelEvent;
		public EventHandler MaximizePanelEvent;
		/// <summary>
		/// TrendFocusPreChanged is raised synchronously when the tab selection changes, and
		/// TrendFocusChanged is raised after the deferred focus update has finished.
		/// </summary>
		public EventHandler TrendFocusPreChanged;
		public EventHandler TrendFocusChanged;
		public EventHandler DetailSettingEvent;
		public EventHandler MarkDeleted;
		/// <summary>
		/// The tab whose panel GetFocusMonitor returns. It is assigned only in Setup, Reset and the
		/// queued action of OnGroupMonitorChanged.
		/// </summary>
		private System.Windows.Controls.TabItem focusTabItem;
		/// <summary>
		/// The ratios come from the view setting and from each panel's DisplayRatioChanged event,
		/// and they are pushed to all panels by UpdateRatioToAllMonitor.
		/// </summary>
		private double trendRatio = 1.0f;
		private double digitalRatio = 1.0f;
        /// <summary>
        /// Panels forward view-range changes to this delegate through OnViewRangeChanged.
        /// </summary>
        public ViewRangeChangedHandler ViewRangeChangedEvent;

		/// <summary>
		/// The defaults give a realtime control with X and Y manual zoom enabled and the mark,
		/// alarm and tab header tools shown.
		/// </summary>
		public WMultiGroupMonitorPanelEx () {
			InitializeComponent();

			IsHistoryMode = false;
			IsZoomXEnable = true;
			IsZoomYEnable = true;
			ShowMarkTool = true;
			ShowAlarmTool = true;
			ShowDetailSettingTool = false;
			ShowTabHeader = true;

			// Data binding in the XAML resolves against this control's own properties, such as the
			// visibility and zoom-enable flags.
			this.DataContext = this;
		}

		/// <summary>
		/// The settings and mode are stored first, because SetViewSetting writes labelMode and
		/// timeMode into both display settings, which must already be assigned.
		/// </summary>
		public void Setup (IDataProvider provider, DisplaySetting mainSetting, DisplaySetting subSetting, GroupMonitorViewSetting viewSetting = null, bool historyMode = false) {

			dataProvider = provider;
			mainDisplaySetting = mainSetting;
			subDisplaySetting = subSetting;
			IsHistoryMode = historyMode;

			// When viewSetting is null the previously stored view setting is kept, as the loop
			// below relies on it.
			if (viewSetting != null)
				SetViewSetting(viewSetting);

			// Old panels are hidden and finalized before new ones are built, so repeated Setup
			// calls do not leave stale tabs.
			ClearGroupMonitor();
			
			// The tab index differs from the group index when groups are skipped. For example, if
			// only groups 0 and 2 are used, tab 0 holds group 0 and tab 1 holds group 2.
			for (int i = 0; i < mainDisplaySetting.groups.Length; ++i) {
				var groupSetting = mainDisplaySetting.groups[i];

				// Unused groups get no tab, so per-tab loops elsewhere never see them.
				if (!groupSetting.use)
					continue;

				var tab = new ColorAnimationTabItem();
				var panel = new WSingleGroupMonitorPanelEx();

				// The group index i is passed to the panel, which the rest of this class reads
				// back through GroupNo.
				panel.Setup(provider, mainDisplaySetting, subDisplaySetting, i);
				panel.SetHistoryMode(IsHistoryMode);
				// The stored view setting is used, so Setup may be called without one once a view
				// setting has been given.
				panel.SetMaxScale(this.viewSetting.mainTrendMaxScale, this.viewSetting.subTrendMaxScale);
				// The saved auto X/Y state shown on the toggles is applied to the panel too.
				panel.SetZoomAutoMode(this.viewSetting.isAutoX);
				panel.SetYZoomAutoMode(this.viewSetting.isAutoY);
                // Cursor changes keep the panel as sender, while focus changes below are re-raised
                // with this control as sender.
                panel.CursorChangedEvent += delegate(object sender, long cursorA, long cursorB) {
                    if (CursorChangedEvent != null)
                        CursorChangedEvent(sender, cursorA, cursorB);
                };
                // The panel's sender is replaced by this control, so TrendFocusChanged subscribers
                // always receive the multi-group panel here.
                panel.TrendFocusChanged += delegate(object sender, EventArgs args) {
					if (TrendFocusChanged != null)
						TrendFocusChanged(this, args);
				};
				// A ratio change on any panel is stored in the fields and the view setting, which
				// is how GetViewSetting later reports it; other panels are not updated here.
				panel.DisplayRatioChanged += delegate(object sender, EventArgs args) {
					var trend = (WSingleGroupMonitorPanelEx)sender;
					trendRatio = trend.TrendRatio;
					digitalRatio = trend.DigitalRatio;
					this.viewSetting.trendDisplayRatio = trendRatio;
					this.viewSetting.digitalDisplayRatio = digitalRatio;
				};
				panel.MarkActivated += OnMarkSetting;
				// Mark deletion is re-raised with the panel as sender, while MarkActivated is
				// routed to OnMarkSetting to open an edit dialog.
				panel.MarkDeleted += (s, args) => MarkDeleted?.Invoke(s, args);
                // Assigned with = rather than +=, so this replaces any handler already on the new
                // panel's delegate.
                panel.ViewRangeChangedEvent = delegate(object sender, long rangeA, long rangeB) {
                    OnViewRangeChanged(sender, rangeA, rangeB);
                };

				tab.Content = panel;
				tab.Header = groupSetting.groupName;
				// A collapsed tab hides its header only, and its panel is still reachable through
				// the selection.
				tab.Visibility = ShowTabHeader ? Visibility.Visible : Visibility.Collapsed;

				tabControlGroupMonitor.Items.Add(tab);
			}

			// focusTabItem is set directly here so GetFocusMonitor works immediately for the calls
			// below, without waiting for the deferred selection handler.
			if (tabControlGroupMonitor.Items.Count > 0) {
				tabControlGroupMonitor.SelectedIndex = 0;
				focusTabItem = tabControlGroupMonitor.SelectedItem as System.Windows.Controls.TabItem;
			} else {
				focusTabItem = null;
			}

			// Re-raised because the provider, settings and mode just changed and the bound toolbar
			// must re-read them.
			OnPropertyChanged("IsToolbarEnabled");
			OnPropertyChanged("IsHistoryMode");
			OnPropertyChanged("RealTimeModeToolVisibility");

			UpdateToolButton();
			UpdateRatioToAllMonitor();

			// History mode always opens on the trend layout. Realtime mode restores the saved
			// layout, or BothH when no view setting is held.
			if (IsHistoryMode) {
				SetMonitorType(GroupMonitorType.Trend);
			} else {
				if (this.viewSetting != null) {
					SetMonitorType(this.viewSetting.realtimeMonitorType);
				} else {
					SetMonitorType(GroupMonitorType.BothH);
				}
			}
		}

		/// <summary>
		/// Removes all panels and disables the toolbar. The sub setting and view setting keep their
		/// values.
		/// </summary>
		public void Reset() {
			ClearGroupMonitor();
			focusTabItem = null;
			dataProvider = null;
			mainDisplaySetting = null;
			OnPropertyChanged("IsToolbarEnabled");
		}

		/// <summary>
		/// The auto X/Y toggles are set directly, but their click handlers do not run here, so
		/// panels get the auto state from Setup's per-panel calls instead.
		/// </summary>
		public void SetViewSetting(GroupMonitorViewSetting setting) {

			viewSetting = setting;
			trendRatio = setting.trendDisplayRatio;
			digitalRatio = setting.digitalDisplayRatio;

			btnAutoX.IsChecked = setting.isAutoX;
			btnAutoY.IsChecked = setting.isAutoY;

			// timeMode is stored as an int in the display settings and as an enum in the view
			// setting, hence the casts in both directions.
			mainDisplaySetting.labelMode = setting.labelMode;
			mainDisplaySetting.timeMode = (int)setting.timeMode;

			subDisplaySetting.labelMode = setting.labelMode;
			subDisplaySetting.timeMode = (int)setting.timeMode;
		}

		/// <summary>
		/// Round-trips with SetViewSetting: ratios come from the fields, auto flags from the
		/// toggles, and label and time modes from the main display setting.
		/// </summary>
		public void GetViewSetting(GroupMonitorViewSetting setting) {
			// The caller's object is filled: the scales and layout from the stored view setting,
			// the rest from the current panel state.
			setting.mainTrendMaxScale = viewSetting.mainTrendMaxScale;
			setting.subTrendMaxScale = viewSetting.subTrendMaxScale;
			setting.realtimeMonitorType = viewSetting.realtimeMonitorType;
			setting.trendDisplayRatio = trendRatio;
			setting.digitalDisplayRatio = digitalRatio;
			setting.isAutoX = (bool)btnAutoX.IsChecked;
			setting.isAutoY = (bool)btnAutoY.IsChecked;
			setting.labelMode = mainDisplaySetting.labelMode;
			setting.timeMode = (TimeMode)mainDisplaySetting.timeMode;
		}

		/// <summary>
		/// IsHistoryMode is assigned before SetMonitorType, so the forced Trend layout does not
		/// overwrite the saved realtime layout in the view setting.
		/// </summary>
		public void SetHistoryMode(bool history) {
			IsHistoryMode = history;
			OnPropertyChanged("IsHistoryMode");
			OnPropertyChanged("RealTimeModeToolVisibility");
			OnPropertyChanged("HistoryModeToolVisibility");
		
			// Entering history mode turns off auto X and Y and replays the toggle handlers, which
			// push manual mode to all panels and re-enable manual zoom. Leaving history mode
			// changes only the panels' mode.
			if (history) {
				SetMonitorType(GroupMonitorType.Trend);

				// The toggles are unchecked first because OnAutoX and OnAutoY read their state
				// rather than a parameter.
				btnAutoX.IsChecked = false;
				btnAutoY.IsChecked = false;
				OnAutoX(this, null);
				OnAutoY(this, null);
			}
			
			// Every panel switches mode, not only the focused one.
			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
				var groupMonitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				groupMonitor.SetHistoryMode(history);
			}
		}

		/// <summary>
		/// Only the focused panel is refreshed, always with true; the others are skipped until they
		/// gain focus.
		/// </summary>
		public void UpdateData() {
			var focusMonitor = GetFocusMonitor();

			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
				var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				// The inner conditional is always true inside this if, so the argument is always
				// true.
				if (monitor == focusMonitor)
					monitor.UpdateData(monitor == focusMonitor ? true : false);
			}

			// The alarm-ack button follows the provider's hold state on every refresh.
			if (dataProvider != null) {
                btnAlarmAck.IsEnabled = dataProvider.GetAlarmHold();
            }
		}

		/// <summary>
		/// The new settings are stored and sent to every panel, but only the focused panel receives
		/// true for its third argument.
		/// </summary>
		public void UpdateSetting(DisplaySetting mainSetting, DisplaySetting subSetting) {
			mainDisplaySetting = mainSetting;
			subDisplaySetting = subSetting;

			var focusMonitor = GetFocusMonitor();

			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
				var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				monitor.UpdateSetting(mainSetting, subSetting, monitor == focusMonitor ? true : false);
			}
		}
		
		/// <summary>
		/// Only the focused panel's cursors move; UpdateCursorEx moves all panels.
		/// </summary>
		public void UpdateCursor(long cursorA, long cursorB) {

			var focusMonitor = GetFocusMonitor();

			if (focusMonitor != null)
				focusMonitor.UpdateCursor(cursorA, cursorB);
		}

        /// <summary>
        /// Applied to every panel.
        /// </summary>
        public void SetUpdateMode(UpdateMode mode) {
			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
				var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				monitor.SetUpdateMode(mode);
			}
		}

        public void OnViewRangeChanged(object sender, long rangeA, long rangeB)
        {
            if (ViewRangeChangedEvent != null)
                ViewRangeChangedEvent(sender, rangeA, rangeB);
        }
		
		/// <summary>
		/// Returns 0 when no panel has focus, which cannot be told apart from group 0 by the return
		/// value.
		/// </summary>
		public int GetActiveGroupNo() {
			var groupNo = 0;
			var focusMonitor = GetFocusMonitor();

			if (focusMonitor != null) {
				groupNo = focusMonitor.GroupNo;
			}

			return groupNo;
		}

		/// <summary>
		/// Finds the tab whose panel has the given group number, falling back to the first tab.
		/// This method does not set focusTabItem; the focus only changes once
		/// OnGroupMonitorChanged's queued action runs.
		/// </summary>
		public void SetActiveGroupNo(int groupNo) {

			System.Windows.Controls.TabItem foundTab = null;
			// The loop stops at the first match.
			for (int i = 0; foundTab == null && i < tabControlGroupMonitor.Items.Count; ++i) {
				var tab = tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem;
				if ((tab.Content as WSingleGroupMonitorPanelEx).GroupNo == groupNo)
					foundTab = tab;
			}

			// An unknown group number selects tab 0 rather than leaving the selection unchanged.
			if (foundTab != null)
				tabControlGroupMonitor.SelectedItem = foundTab;
			else
				tabControlGroupMonitor.SelectedIndex = 0;
		}

		/// <summary>
		/// Both wrappers call the button handlers, so they toggle the same buttons and raise the
		/// same events as a click, passing this as sender and null args.
		/// </summary>
		public void MaximizePanel() {
			OnMaximizePanel(this, null);
		}

		public void RestorePanel() {
			OnMinimizePanel(this, null);
		}

		/// <summary>
		/// Null when no tab holds focus, for example after Reset or when Setup found no used group.
		/// </summary>
		public WSingleGroupMonitorPanelEx GetFocusMonitor() {
			WSingleGroupMonitorPanelEx focusMonitor = null;

			if (focusTabItem != null)
				focusMonitor = focusTabItem.Content as WSingleGroupMonitorPanelEx;

			return focusMonitor;
		}

		/// <summary>
		/// Both cursors are -1 when no panel has focus; otherwise the focused panel fills them.
		/// </summary>
		public void GetCursor(out long cursorA, out long cursorB) {
			cursorA = -1;
			cursorB = -1;

			var focusMonitor = GetFocusMonitor();
			if (focusMonitor != null) {

				focusMonitor.GetCursor(out cursorA, out cursorB);
			}
		}

		/// <summary>
		/// Acts only while a tab is selected, then moves the cursors on every panel, not just the
		/// focused one.
		/// </summary>
		public void UpdateCursorEx(long cursorA, long cursorB) {
			if (tabControlGroupMonitor.SelectedItem is System.Windows.Controls.TabItem) {

				var groupMonitors = GetGroupMonitorPanels();
				if (groupMonitors != null) {
					foreach(var monitor in groupMonitors) {
						monitor.UpdateCursor(cursorA, cursorB);
						// Each panel is put back into the Default update mode after its cursors
						// are moved.
						monitor.SetUpdateMode(UpdateMode.Default);
					}
				}
			}

		}

		/// <summary>
		/// Returns the focused panel's image, or null when there is no focus.
		/// </summary>
		public System.Drawing.Image GetImage() {
			System.Drawing.Image image = null;
			var focusMonitor = GetFocusMonitor();

			if (focusMonitor != null) {
				image = focusMonitor.GetImage();
			}

			return image;
		}

		/// <summary>
		/// These setters change only button enablement. UpdateData and OnAlarmAck also overwrite
		/// the alarm-ack button from the provider's hold state.
		/// </summary>
		public void SetAlarmAckEnable(bool enable) {
			btnAlarmAck.IsEnabled = enable;
		}

		public void SetAppendMarkEnable(bool enable) {
			btnAddMark.IsEnabled = enable;
			btnAddMarkAll.IsEnabled = enable;
		}

		public void SetDeleteMarkEnable(bool enable) {
			btnDeleteMark.IsEnabled = enable;
		}

		/// <summary>
		/// The call is forwarded only when a panel has focus.
		/// </summary>
		public void SetFocusMonitorActiveYAxisNo(int waveNo) {

			var monitor = GetFocusMonitor();
			if (monitor != null)
				monitor.SetActiveYAxisNo(waveNo);
		}

		/// <summary>
		/// Sets the scales on existing panels only; Setup applies the view setting's scales to
		/// newly built panels.
		/// </summary>
		public void SetMaxScale(int mainTrendMaxScale, int subTrendMaxScale) {
		
			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
				var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				monitor.SetMaxScale(mainTrendMaxScale, subTrendMaxScale);
			}
		}

		/// <summary>
		/// monitorGroupNo is not used. The group mask decides the target: -1 marks every panel,
		/// each with its own bit; any other value marks the focused panel with its own bit,
		/// whatever bits the mask holds.
		/// </summary>
		public void AddMark(int monitorGroupNo, long dataNo, long groupMask, string mark, bool flush = true) {

			var monitor = GetFocusMonitor();
			// For -1, each panel gets 1 shifted by its own group number, so groups 0 and 2 receive
			// masks 1 and 4.
			if (groupMask == -1) {
				var allMonitor = GetGroupMonitorPanels();
				if (allMonitor != null) {
					foreach (var m in allMonitor) {
						m.AddMark(dataNo, 1L << m.GroupNo, mark, flush);
					}
				}
			}
			else {
				// The focused panel is dereferenced here without the null check used elsewhere.
				monitor.AddMark(dataNo, 1L << monitor.GroupNo, mark, flush);
			}
		}

		/// <summary>
		/// monitorGroupNo is not used; only the focused panel deletes marks in the given range.
		/// </summary>
		public void DeleteMark(int monitorGroupNo, int groupNo, long start, long end) {
		
			var monitor = GetFocusMonitor();
			if (monitor != null)
				monitor.DeleteMark(groupNo, start, end);
		}

        // trend tool callback -----------------------------------
        void OnShowTrend(object sender, RoutedEventArgs e) {
            // The four layout buttons all go through SetMonitorType, which keeps exactly one of
            // them checked.
            SetMonitorType(GroupMonitorType.Trend);
        }

        void OnShowDigital(object sender, RoutedEventArgs e) {
            SetMonitorType(GroupMonitorType.Digital);
        }

        void OnShowBothV(object sender, RoutedEventArgs e) {
			SetMonitorType(GroupMonitorType.BothV);
        }

        void OnShowBothH(object sender, RoutedEventArgs e) {
			SetMonitorType(GroupMonitorType.BothH);
        }

        /// <summary>
        /// Shows or hides the sub trend on the focused panel only, following the detail toggle.
        /// </summary>
        void OnShowTrendDetail(object sender, RoutedEventArgs e) {
            
            // focus monitor
            var focusMonitor = GetFocusMonitor();
            if (focusMonitor != null) {
                var visible = (bool)btnShowDetail.IsChecked;
                focusMonitor.ShowSubTrend(visible);
            }
        }

        /// <summary>
        /// The link-cursor toggle is applied to every panel.
        /// </summary>
        void OnTrendLinkCursor(object sender, RoutedEventArgs e) {
            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
                    var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
                monitor.SetLinkMode((bool)btnLinkCursor.IsChecked);
            }
        }

        /// <summary>
        /// After zooming, the focused panel's scale is copied into the display settings so it
        /// persists.
        /// </summary>
        void OnZoomIn(object sender, RoutedEventArgs e) {
            var monitor = GetFocusMonitor();
            if (monitor != null) {
                monitor.ZoomIn();
                // Zooming changes the scale only through UpdateSettingScale, which writes
                // dataPerLine for every group of the setting that matches the focused trend.
                UpdateSettingScale();
            }
        }

        void OnZoomOut(object sender, RoutedEventArgs e) {
            var monitor = GetFocusMonitor();
            if (monitor != null) {
                monitor.ZoomOut();
                UpdateSettingScale();
            }
		}

        /// <summary>
        /// Both auto-zoom buttons call ZoomAuto on the focused panel; they differ only in the flag
        /// described by each call's comment.
        /// </summary>
        void OnZoomAuto(object sender, RoutedEventArgs e) {
            var monitor = GetFocusMonitor();
            if (monitor != null) {
                monitor.ZoomAuto(true);    // shift safe
                UpdateSettingScale();
            }
        }

        void OnZoomAutoFull(object sender, RoutedEventArgs e) {
            var monitor = GetFocusMonitor();
            if (monitor != null) {
                monitor.ZoomAuto(false);    // shift nonsafe
                UpdateSettingScale();
            }
		}

        /// <summary>
        /// Checking auto X sets every panel to auto mode and runs a full auto zoom on each.
        /// Unchecking only clears the auto mode.
        /// </summary>
        void OnAutoX(object sender, RoutedEventArgs e) {
            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
                var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;

                monitor.SetZoomAutoMode(btnAutoX.IsChecked == true);
                // ZoomAuto(false) is the same call the auto-full button makes.
                if (btnAutoX.IsChecked == true)
                    monitor.ZoomAuto(false);
            }

			// Manual X zoom is enabled exactly when auto X is off.
			IsZoomXEnable = btnAutoX.IsChecked != true;
			OnPropertyChanged("IsZoomXEnable");
        }

		/// <summary>
		/// The Y zoom buttons act on the focused panel only and, unlike the X zoom buttons, do not
		/// write a scale back into the settings.
		/// </summary>
		void OnZoomInY(object sender, RoutedEventArgs e) {
			var monitor = GetFocusMonitor();
			if (monitor != null) {
				monitor.ZoomInY();
			}
		}

		void OnZoomOutY(object sender, RoutedEventArgs e) {
			var monitor = GetFocusMonitor();
			if (monitor != null) {
				monitor.ZoomOutY();
			}
		}

        /// <summary>
        /// Unlike OnAutoX, checking auto Y triggers no immediate auto zoom on the panels.
        /// </summary>
        void OnAutoY(object sender, RoutedEventArgs e) {

			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
				var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				monitor.SetYZoomAutoMode(btnAutoY.IsChecked == true);
			}

			IsZoomYEnable = btnAutoY.IsChecked != true;
			OnPropertyChanged("IsZoomYEnable");
        }

        /// <summary>
        /// The zone mode is chosen from whichever button raised the event. Any other source falls
        /// back to Full.
        /// </summary>
        void OnSelectZone(object sender, RoutedEventArgs e) {

            // change tool
            var zoneMode = TrendZone.Full;
            // Comparing e.Source with each button lets one handler serve all four zone buttons.
            if (e.Source == btnZoneFull)
                zoneMode = TrendZone.Full;
            else if (e.Source == btnZoneSlide)
                zoneMode = TrendZone.Slide;
            else if (e.Source == btnZoneAuto)
                zoneMode = TrendZone.Auto;
			else if (e.Source == btnZoneUser) {
				zoneMode = TrendZone.User;
			}
            else
                zoneMode = TrendZone.Full;

			// The toggles are updated first so exactly one zone button is checked, including in
			// the fallback case.
			UpdateZoneTypeTool(zoneMode);

            // change setting
            for (int i = 0; i < mainDisplaySetting.groups.Length; ++i) {
                // Every group of both settings gets the new zone mode, including groups that have
                // no tab.
                mainDisplaySetting.groups[i].zoneMode = (int)zoneMode;
			}
            for (int i = 0; i < subDisplaySetting.groups.Length; ++i) {
                subDisplaySetting.groups[i].zoneMode = (int)zoneMode;
			}

            // update setting to groups
			UpdateSettingToAllMonitor();
        }

        /// <summary>
        /// As with zones, the source button picks the width, but an unknown source falls back to
        /// Small, not to the Normal initial value.
        /// </summary>
        void OnSelectLineSize(object sender, RoutedEventArgs e) {
			var lineWidth = TrendLineSize.Normal;

			if (e.Source == btnLineSmall)
				lineWidth = TrendLineSize.Small;
			else if (e.Source == btnLineNormal)
				lineWidth = TrendLineSize.Normal;
			else if (e.Source == btnLineBig)
				lineWidth = TrendLineSize.Big;
			else
				lineWidth = TrendLineSize.Small;

            // change tool
			UpdateLineWidthTool(lineWidth);

            // change setting
			for (int i = 0; i < mainDisplaySetting.groups.Length; ++i) {
				mainDisplaySetting.groups[i].lineWidth = (int)lineWidth;
			}
			for (int i = 0; i < subDisplaySetting.groups.Length; ++i) {
				subDisplaySetting.groups[i].lineWidth = (int)lineWidth;
			}

            // update setting to groups
            UpdateSettingToAllMonitor();
        }

        /// <summary>
        /// Hides the cursor on the focused panel only.
        /// </summary>
        void OnEraseCursor(object sender, RoutedEventArgs e) {
            var monitor = GetFocusMonitor();
            if (monitor != null)
                monitor.HideCursor();
        }

        /// <summary>
        /// The choice is written into every group of both settings but shown at once only on the
        /// focused panel; other panels pick it up when settings are pushed to them, such as on
        /// focus change.
        /// </summary>
        void OnCursorValue(object sender, RoutedEventArgs e) {
			var show = (bool)btnCursorValue.IsChecked;

            // all monitor
            for (int i = 0; i < mainDisplaySetting.groups.Length; ++i) {
				// Writing into all groups makes the choice outlive a change of focus.
				mainDisplaySetting.groups[i].showCursorValue = show;
            }
            for (int i = 0; i < subDisplaySetting.groups.Length; ++i) {
				subDisplaySetting.groups[i].showCursorValue = show;
            }

            // focus monitor
            var focusMonitor = GetFocusMonitor();
            // The cursor-value display is applied here only when a panel has focus.
            if (focusMonitor != null) {
				focusMonitor.ShowCursorValue(show);
            }
        }
        
        /// <summary>
        /// The clip-Y toggle is applied to every panel.
        /// </summary>
        void OnTrendClipY(object sender, RoutedEventArgs e) {
            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
                var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
                monitor.SetLimitMode((bool)btnClipY.IsChecked);
            }
        }

		// mark method
        void OnAddMark(object sender, RoutedEventArgs e) {
			
			// Adds a plain text mark on the focused panel. Nothing happens without focus or when
			// the mark text is empty.
			var monitor = GetFocusMonitor();
			// monitor
			string markText = tbMark.Text;
			if (monitor != null && markText.Length > 0) {
				// Each group owns one bit of the mask: group 3 gives 1L << 3 = 8.
				long groupMask = 1L << monitor.GroupNo;
				long cur_a, cur_b;

				// cursor info
				monitor.GetCursor(out cur_a, out cur_b);
				// A negative cursor means none is placed, so the mark goes on the newest sample.
				// With NextNo at 500, the mark goes at 499.
				if (cur_a < 0) {
					cur_a = dataProvider.NextNo - 1;
				}

				// Callback
				if (AppendMarkEvent != null)
					AppendMarkEvent(this, 0, cur_a, groupMask, markText);
			}
        }

        /// <summary>
        /// Raises one AppendMarkEvent per tab, each with that panel's own cursor, or the newest
        /// sample, and its own group bit.
        /// </summary>
        void OnAddMarkAll(object sender, RoutedEventArgs e) {

			string markText = tbMark.Text;
			// An empty mark text adds nothing, as in OnAddMark.
			if (markText.Length > 0) {

				// monitor
				for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
					var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
					long cur_a, cur_b;

					// cursor info
					monitor.GetCursor(out cur_a, out cur_b);
					long groupMask = 1L << monitor.GroupNo;
					// The same fallback to NextNo - 1 is used when that panel has no cursor.
					if (cur_a < 0) {
						cur_a = dataProvider.NextNo - 1;
					}

					// Callback
					if (AppendMarkEvent != null)
						AppendMarkEvent(this, 0, cur_a, groupMask, markText);
				}
			}
        }

		// single mark note 
        void OnAddMarkSingle(object sender, RoutedEventArgs e) {
            // Builds a note mark from the static defaults held by MarkNoteSettingPanel, anchored
            // at the focused panel's cursor A.
            var monitor = GetFocusMonitor();

            // monitor
            if (monitor != null) {

				// Collects the index of every used wave in the focused panel's group from the main
				// setting.
				var list = mainDisplaySetting.groups[monitor.GroupNo].waves.ToList().FindAll(item => item.use).Select(item => item.index).ToList();
				
				// The shared default wave number is reset to the first used wave, or 0 when none
				// is used, whenever it is not a used wave of this group.
				if (!list.Exists(item => item == MarkNoteSettingPanel.stcWaveNo)) {
					MarkNoteSettingPanel.stcWaveNo = list.Count > 0 ? list[0] : 0;
				}

				string markText = tbMark.Text;
				var waveNo			= MarkNoteSettingPanel.stcWaveNo;
				// Both value ratios are fixed at 10 for new notes; OnChangeMarkNote keeps whatever
				// ratios a note already has.
				var valueRatioH		= 10;
				var valueRatioV		= 10;
				var showChNo		= MarkNoteSettingPanel.stcShowChNo;
				var showChName		= MarkNoteSettingPanel.stcShowChName;
				var showValue		= MarkNoteSettingPanel.stcShowValue;
				var showTime		= MarkNoteSettingPanel.stcShowTime;

				long groupMask = 1L << monitor.GroupNo;
				long cur_a, cur_b;

				// cursor info
				monitor.GetCursor(out cur_a, out cur_b);
				if (cur_a < 0) {
					cur_a = dataProvider.NextNo - 1;
				}
				// The parameter string is built by DataMarkHelper, and the same helper parses it
				// again in OnChangeMarkNote.
				var param = DataMarkHelper.MakeMarkNoteParam(waveNo, valueRatioH, valueRatioV, markText, showChNo, showChName, showValue, showTime);

				// Callback
				if (AppendMarkEvent != null)
					AppendMarkEvent(this, monitor.GroupNo, cur_a, groupMask, param);
			}
        }

        /// <summary>
        /// Adds a range mark between the two cursors of the focused panel.
        /// </summary>
        void OnAddMarkRange(object sender, RoutedEventArgs e) {
            var monitor = GetFocusMonitor();

            // monitor
            if (monitor != null) {
				long cur_a, cur_b;
				string markText		= tbMark.Text;
				double heightRatio	= 0.5;
				bool showDiffInfo	= true;
				bool showDiffTime	= true;
                long groupMask = 1L << monitor.GroupNo;

				// cursor info
				monitor.GetCursor(out cur_a, out cur_b);
				// Both cursors must be placed. Unlike the other mark types, this one has no
				// fallback to the newest sample, so nothing is added otherwise.
				if (cur_a >= 0 && cur_b >= 0) {
					// Cursor B and the fixed 0.5 height ratio go into the parameter, while cursor
					// A becomes the mark's data number in the callback.
					var param = DataMarkHelper.MakeMarkCursorParam(cur_b, markText, heightRatio, showDiffInfo, showDiffTime);

					// Callback
					if (AppendMarkEvent != null)
						AppendMarkEvent(this, monitor.GroupNo, cur_a, groupMask, param);
				}
			}
		}

		/// <summary>
		/// Routes an activated mark to the dialog for its runtime type. The first matching test
		/// wins, and a null or unmatched sender is ignored.
		/// </summary>
		private void OnMarkSetting(object sender, EventArgs e) {
			if (sender != null) {
				if (sender is Mark) {
					OnChangeMark(sender as Mark);
				} else if (sender is MarkNote) {
					OnChangeMarkNote(sender as MarkNote);
				} else if (sender is MarkCursor) {
					OnChangeMarkCursor(sender as MarkCursor);
				} else if (sender is MarkVertical) {
					OnChangeMarkVertical(sender as MarkVertical);
				}
			}
		}
		
		/// <summary>
		/// Opens the plain mark dialog and rewrites the mark only when OK was pressed and some
		/// value changed.
		/// </summary>
		private void OnChangeMark(Mark mark) {
			var changeText = "";
			bool changeShowTime = false;
			bool changeLockMark = false;

			string text = "";
			bool showTime = false;
			bool lockMark = false;

            // When the parameter does not parse, the whole raw string is taken as the text and
            // both flags as false.
            if (!DataMarkHelper.TryParseMarkParam(mark.Param, ref text, ref showTime, ref lockMark)) {
				text = mark.Param;
				showTime = false;
				lockMark = false;
			}
			
			var panel = new MarkSettingPanel(text, showTime, lockMark);
			var title = Resource.IDS_MarkSetting;
			// The OK handler copies the panel's values into locals and returns true to let the
			// dialog close; ShowDialog blocks until then.
			var win = new CustomWindow.CustomDialog(Application.Current.MainWindow, title, true, panel, new CustomWindow.OkClickedHandler((sender0) => {
				changeText = panel.text;
                changeShowTime = panel.showTime;
                changeLockMark = panel.lockMark;

				return true;	// for close
			})){ Width = 500, Height = 160 };

			var result = win.ShowDialog();
			if (result == true) {
				// An unchanged dialog writes nothing back, so no UpdateMark call is made.
				if (changeText != text || showTime != changeShowTime || lockMark != changeLockMark) {

					// 값이 변경되었다
					var param = DataMarkHelper.MakeMarkParam(changeText, changeShowTime, changeLockMark);
					UpdateMark(mark, mark.DataNo, param);
				}
			}
		}

		/// <summary>
		/// Edits a note mark. The wave list comes from the active group, which is group 0 when no
		/// panel has focus.
		/// </summary>
		private void OnChangeMarkNote(MarkNote markNote) {
			int changeWaveNo = 0;
			int waveNo = 0;
			int valueRatioH = 0;
			int valueRatioV = 0;
			var changeText = "";
			bool changeShowChNo = true;
			bool changeShowChName = true;
			bool changeShowValue = true;
			bool changeShowTime = true;

			string text = null;
			bool showChNo = false;
			bool showChName = false;
			bool showValue = false;
			bool showTime = false;

			// A parameter that fails to parse opens no dialog at all.
			if (DataMarkHelper.TryParseMarkNoteParam(markNote.Param, ref waveNo, ref valueRatioH, ref valueRatioV, ref text, ref showChNo, ref showChName, ref showValue, ref showTime)) {
				var activeGroupNo = GetActiveGroupNo();
				var tagList = dataProvider.Tags;
				// Only used waves are offered in the dialog.
				var waveList = mainDisplaySetting.groups[activeGroupNo].waves.ToList().FindAll(item => item.use);
						
				var panel = new MarkNoteSettingPanel(tagList, waveList, waveNo, text, showChNo, showChName, showValue, showTime);
				var title = Resource.IDS_SingleMarkSetting;
				var win = new CustomWindow.CustomDialog(Application.Current.MainWindow, title, true, panel, new CustomWindow.OkClickedHandler((sender0) => {
					changeWaveNo = panel.waveSettingDisp.index;
					changeText = panel.text;
					changeShowChNo = panel.showChNo;
					changeShowChName = panel.showChName;
					changeShowValue = panel.showValue;
					changeShowTime = panel.showTime;
					
					return true;	// for close
				})) { Width = 500, Height = 280 };

				var result = win.ShowDialog();
				if (result == true) {
					// When any field changed, the new choices also become the shared defaults for
					// the next note added through OnAddMarkSingle.
					if (waveNo != changeWaveNo || text != changeText || showChNo != changeShowChNo || showChName != changeShowChName || showValue != changeShowValue || showTime != changeShowTime) {
						MarkNoteSettingPanel.stcWaveNo = changeWaveNo;
						MarkNoteSettingPanel.stcShowChNo = changeShowChNo;
						MarkNoteSettingPanel.stcShowChName = changeShowChName;
						MarkNoteSettingPanel.stcShowValue = changeShowValue;
						MarkNoteSettingPanel.stcShowTime = changeShowTime;

						// The value ratios parsed from the old parameter are carried over
						// unchanged.
						var param = DataMarkHelper.MakeMarkNoteParam(changeWaveNo, valueRatioH, valueRatioV, changeText, changeShowChNo, changeShowChName, changeShowValue, changeShowTime);
						UpdateMark(markNote, markNote.DataNo, param);
					}
				}
			}
		}
		
		/// <summary>
		/// Edits a range mark's text and difference flags; its cursor B and height ratio are kept
		/// from the parsed parameter.
		/// </summary>
		private void OnChangeMarkCursor(MarkCursor markCursor) {
			var changeText = "";
			bool changeShowDiffInfo = true;
			bool changeShowDiffTime = true;

			// 분리 (text, synct, height ratio, showdiffinfo, showdifftime)
			long cursorB;
			string text;
			double heightRatio;
			bool showDiffInfo;
			bool showDiffTime;

			// A parameter that fails to parse opens no dialog.
			if (DataMarkHelper.TryParseMarkCursorParam(markCursor.Param, out cursorB, out text, out heightRatio, out showDiffInfo, out showDiffTime)) {
				var panel = new MarkCursorSettingPanel(text, showDiffInfo, showDiffTime);
				var title = Resource.IDS_RangeMarkSetting;
				var win = new CustomWindow.CustomDialog(Application.Current.MainWindow, title, true, panel, new CustomWindow.OkClickedHandler((sender0) => {
					changeText = panel.text;
					changeShowDiffInfo = panel.showDiffInfo;
					changeShowDiffTime = panel.showDiffTime;
					
					return true;	// for close
				})){ Width = 500, Height = 200 };

				var result = win.ShowDialog();
				if (result == true) {
					if (text != changeText || showDiffInfo != changeShowDiffInfo || showDiffTime != changeShowDiffTime) {
						// Cursor B and the height ratio are written back exactly as parsed.
						var param = DataMarkHelper.MakeMarkCursorParam(cursorB, changeText, heightRatio, changeShowDiffInfo, changeShowDiffTime);
						UpdateMark(markCursor, markCursor.DataNo, param);
					}
				}
			}
		}
		
		/// <summary>
		/// Adds a vertical mark on the focused panel's chosen wave, with its Y bounds taken from
		/// that wave's displayed range.
		/// </summary>
		void OnAddMarkVertical(object sender, RoutedEventArgs e) {
			var monitor = GetFocusMonitor();

            // monitor
            if (monitor != null) {

				// As in OnAddMarkSingle, the shared default wave is replaced by the group's first
				// used wave, or 0, when it is not used in this group.
				var list = mainDisplaySetting.groups[monitor.GroupNo].waves.ToList().FindAll(item => item.use).Select(item => item.index).ToList();
				
				if (!list.Exists(item => item == MarkVerticalSettingPanel.stcWaveNo)) {
					MarkVerticalSettingPanel.stcWaveNo = list.Count > 0 ? list[0] : 0;
				}

				var waveNo			= MarkVerticalSettingPanel.stcWaveNo;
				var yMin			= 0.0;
				var yMax			= 0.0;
				string markText		= tbMark.Text;
				var showDiffInfo	= true;

				long groupMask = 1L << monitor.GroupNo;
				long cur_a, cur_b;

				// cursor info
				monitor.GetCursor(out cur_a, out cur_b);
				if (cur_a < 0) {
					cur_a = dataProvider.NextNo - 1;
				}
				// Overwrites the 0.0 placeholders with bounds derived from the panel's current Y
				// display range for the wave.
				GetMarkVerticalInitValue(monitor, waveNo, out yMin, out yMax);
				var param = DataMarkHelper.MakeMarkVerticalParam(waveNo, yMin, yMax, markText, showDiffInfo);

				// Callback
				if (AppendMarkEvent != null)
					AppendMarkEvent(this, monitor.GroupNo, cur_a, groupMask, param);
			}
        }

		/// <summary>
		/// The panel reports the visible Y range, and DataMarkHelper turns it into the mark's
		/// initial bounds.
		/// </summary>
		private void GetMarkVerticalInitValue(WSingleGroupMonitorPanelEx monitor, int waveNo, out double yMin, out double yMax) {
			var tmpMin = 0.0;
			var tmpMax = 0.0;

			monitor.GetYAxisDisplayRange(waveNo, out tmpMin, out tmpMax);
			DataMarkHelper.CalcMarkVerticalValueRange(tmpMin, tmpMax, out yMin, out yMax);
		}

		/// <summary>
		/// Edits a vertical mark's wave, text and difference flag. The Y bounds are kept from the
		/// parsed parameter.
		/// </summary>
		private void OnChangeMarkVertical(MarkVertical markVertical) {

			// 분리 (yMin, yMax)
			int waveNo;
			double yMin, yMax;
			string text;
			bool showDiff;

			// A parameter that fails to parse opens no dialog.
			if (DataMarkHelper.TryParseMarkVerticalParam(markVertical.Param, out waveNo, out yMin, out yMax, out text, out showDiff)) {

				var activeGroupNo = GetActiveGroupNo();
				var tagList = dataProvider.Tags;
				var waveList = mainDisplaySetting.groups[activeGroupNo].waves.ToList().FindAll(item => item.use);

				var panel = new MarkVerticalSettingPanel(tagList, waveList, waveNo, text, showDiff);
				var title = Resource.IDS_VerticalMarkSetting;
				string changeText = "";
				bool changeShowDiff = true;
				int changeWaveNo = 0;
				var win = new CustomWindow.CustomDialog(Application.Current.MainWindow, title, true, panel, new CustomWindow.OkClickedHandler((sender0) => {
					changeWaveNo = panel.waveSettingDisp.index;
					changeText = panel.text;
					changeShowDiff = panel.showDiffInfo;
					return true;	// for close
				})) { Width = 500, Height = 200 };

				var result = win.ShowDialog();
				if (result == true) {
					// Only the wave number becomes the shared default for new vertical marks; the
					// text and flag do not.
					if (waveNo != changeWaveNo || text != changeText || showDiff != changeShowDiff) {
						MarkVerticalSettingPanel.stcWaveNo = changeWaveNo;
						// yMin and yMax are written back exactly as parsed.
						var param = DataMarkHelper.MakeMarkVerticalParam(changeWaveNo, yMin, yMax, changeText, changeShowDiff);
						UpdateMark(markVertical, markVertical.DataNo, param);
					}
				}
			}
		}

		// mark delete
        void OnDeleteMark(object sender, RoutedEventArgs e) {
            // monitor
            var monitor = GetFocusMonitor();

			// cursor info
			long c_a, c_b;
			// Nothing happens without a focused monitor. The bounds are ordered so that s ≤ ed no
			// matter which cursor is left.
			if (monitor == null)
				return;
			// The handler only reports a range; the DeleteMarkEvent subscriber performs the
			// deletion. For example, cursors A = 120 and B = 80 give the range 80 to 120.
			monitor.GetCursor(out c_a, out c_b);
			long s, ed;
			// When the cursors are equal, the else branch runs and both bounds are the same value.
			if (c_a < c_b) {
				s = c_a;
				ed = c_b;
			}
			else {
				s = c_b;
				ed = c_a;
			}

			// Callback
			if (DeleteMarkEvent != null)
				DeleteMarkEvent(this, 0, monitor.GroupNo, s, ed);
        }

		// alarm
        void OnAlarmAck(object sender, RoutedEventArgs e) {
			// The external handler runs first, so the button refresh below reads the hold state
			// after the acknowledgement.
			if (AlarmAckEvent != null)
				AlarmAckEvent(sender, e);

			// Skipped when no provider is set, leaving the button as it is.
			if (dataProvider != null)
                btnAlarmAck.IsEnabled = dataProvider.GetAlarmHold();		// Alarm Ack 가 Dv 내 Manual Ack 후 동작하도록
		}

        // detail setting
		void OnSettingClicked(object sender, RoutedEventArgs e) {
			// Opening detail settings is left entirely to the DetailSettingEvent subscriber.
			if (DetailSettingEvent != null)
				DetailSettingEvent(sender, e);
		}

		// etc
        void OnMinimizePanel(object sender, RoutedEventArgs e) {

            // toggle control visible
            btnMinimizePanel.Visibility = Visibility.Collapsed;
            // Exactly one of the two panel-size buttons is visible at a time, and each handler
            // swaps them.
            btnMaximizePanel.Visibility = Visibility.Visible;

			if (MinimizePanelEvent != null)
				MinimizePanelEvent(sender, e);
        }

        /// <summary>
        /// The sender is passed through unchanged, so it is this control when called from
        /// MaximizePanel.
        /// </summary>
        void OnMaximizePanel(object sender, RoutedEventArgs e) {

            // toggle control visible
            btnMinimizePanel.Visibility = Visibility.Visible;
            btnMaximizePanel.Visibility = Visibility.Collapsed;

			if (MaximizePanelEvent != null)
				MaximizePanelEvent(sender, e);
		}
               
        /// <summary>
        /// Raises the pre-change event at once, then queues the focus update on the dispatcher so
        /// it runs after the current selection change has finished.
        /// </summary>
        void OnGroupMonitorChanged(object sender, SelectionChangedEventArgs e) {

			// Both focus events are raised with null args.
			if (TrendFocusPreChanged != null) {
				TrendFocusPreChanged(this, null);
			}
			
			// Inside the queued action, focusTabItem takes the new selection, which may be null
			// after the items are cleared.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
	
				// change focus
				focusTabItem = tabControlGroupMonitor.SelectedItem as System.Windows.Controls.TabItem;

				// Re-applying the layout gives the new focused panel the current layout and
				// visibility, and hides the trend and digital views on the others.
				if(!IsHistoryMode) {
					SetMonitorType(viewSetting.realtimeMonitorType);
				}
				else {
					SetMonitorType(GroupMonitorType.Trend);
				}
	
				// The new focused panel receives the current settings with flush enabled.
				UpdateSettingToFocusMonitor();
				UpdateToolButtonShowDetail();
				
				if (TrendFocusChanged != null)
					TrendFocusChanged(this, null);
			}));
        }

        /// <summary>
        /// Syncs the toolbar with the settings. It takes the first used group of the main or sub
        /// setting, depending on which trend the focused panel reports as focused, and that is not
        /// necessarily the focused panel's own group.
        /// </summary>
        private void UpdateToolButton() {
            GroupSetting groupSetting = null;

            // monitor
            var monitor = GetFocusMonitor();
            if (monitor != null) {
                // IsMainTrendFocus selects whether the main or the sub display setting drives the
                // tool state.
                var display	= monitor.IsMainTrendFocus ? mainDisplaySetting : subDisplaySetting;

                // Only the first used group is read, so differing per-group values are not
                // reflected.
                for (int i = 0; i < display.groups.Length; ++i) {
                    if (display.groups[i].use) {
                        groupSetting = display.groups[i];
                        break;
                    }
                }
            }

			if (groupSetting != null) {
				UpdateZoneTypeTool((TrendZone)groupSetting.zoneMode);
				UpdateLineWidthTool((TrendLineSize)groupSetting.lineWidth);
				UpdateCursorValueTool(groupSetting.showCursorValue);
			}

            // trend zoom tool
            btnAutoX.IsChecked = viewSetting.isAutoX;
            // Auto-zoom toggles come from the view setting, and manual zoom is enabled only while
            // the matching auto mode is off.
            btnAutoY.IsChecked = viewSetting.isAutoY;

			// 실시간 모드는 유저가 컨트롤 할 수 없다.
            IsZoomXEnable = btnAutoX.IsChecked != true;
			IsZoomYEnable = btnAutoY.IsChecked != true;
			OnPropertyChanged("IsZoomXEnable");
			OnPropertyChanged("IsZoomYEnable");
        }

		/// <summary>
		/// The detail toggle follows whether the focused panel's sub trend is visible.
		/// </summary>
		private void UpdateToolButtonShowDetail() {
			var monitor = GetFocusMonitor();
            if (monitor != null) {
				btnShowDetail.IsChecked = monitor.IsSubTrendVisible;
			}
		}

        /// <summary>
        /// Exactly one zone toggle ends up checked for any of the four modes.
        /// </summary>
        private void UpdateZoneTypeTool(TrendZone zone) {
            btnZoneFull.IsChecked = (zone == TrendZone.Full);
            btnZoneSlide.IsChecked = (zone == TrendZone.Slide);
            btnZoneAuto.IsChecked = (zone == TrendZone.Auto);
			btnZoneUser.IsChecked = (zone == TrendZone.User);
        }

        /// <summary>
        /// Exactly one line-width toggle ends up checked for any of the three sizes.
        /// </summary>
        private void UpdateLineWidthTool(TrendLineSize size) {
			btnLineSmall.IsChecked = (size == TrendLineSize.Small);
			btnLineNormal.IsChecked = (size == TrendLineSize.Normal);
			btnLineBig.IsChecked = (size == TrendLineSize.Big);
        }

		private void UpdateCursorValueTool(bool show) {
			btnCursorValue.IsChecked = show;
		}
		
		/// <summary>
		/// Sends the stored settings to the focused panel, flushing by default.
		/// </summary>
		private void UpdateSettingToFocusMonitor(bool flush = true) {
            var monitor = GetFocusMonitor();
            if (monitor != null)
                monitor.UpdateSetting(mainDisplaySetting, subDisplaySetting, flush);
		}

        /// <summary>
        /// Every panel receives the settings, but only the focused one receives true for the third
        /// argument.
        /// </summary>
        private void UpdateSettingToAllMonitor() {
            var focusMonitor = GetFocusMonitor();

            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
                var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
                // Other panels get false here and receive true only after they become focused,
                // through UpdateSettingToFocusMonitor.
                monitor.UpdateSetting(mainDisplaySetting, subDisplaySetting, monitor == focusMonitor ? true : false);
            }
		}

		/// <summary>
		/// Copies the stored ratios onto every panel. Setup calls it after building the tabs.
		/// </summary>
		private void UpdateRatioToAllMonitor() {
			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
				var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				monitor.TrendRatio = trendRatio;
				monitor.DigitalRatio = digitalRatio;
			}
		}

        /// <summary>
        /// The mark update always goes to the focused panel.
        /// </summary>
        private void UpdateMark(MarkBase mark, long dataNo, string param) {
            var monitor = GetFocusMonitor();
            monitor.UpdateMark(mark, dataNo, param);
        }

        /// <summary>
        /// Chooses orientation and which views show for every panel. Horizontal orientation is used
        /// only for BothH.
        /// </summary>
        private void SetMonitorType(GroupMonitorType monitorType) {
			// Every realtime layout change writes realtimeMonitorType back into viewSetting; the
			// forced Trend layout in history mode does not. A null viewSetting makes this method
			// throw.
			if (!IsHistoryMode)
				viewSetting.realtimeMonitorType = monitorType;
			
			// Exactly one layout toggle ends up checked, and the visibility logic below reads
			// these toggles.
			btnShowTrend.IsChecked = monitorType == GroupMonitorType.Trend;
            btnShowDigital.IsChecked = monitorType == GroupMonitorType.Digital;
            btnShowBothV.IsChecked = monitorType == GroupMonitorType.BothV;
            btnShowBothH.IsChecked = monitorType == GroupMonitorType.BothH;
               
            var focusMonitor = GetFocusMonitor();
			for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
                var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
				
				// BothV and every single-view layout use vertical orientation.
				if (monitorType == GroupMonitorType.BothH) {
					monitor.SetOritation(System.Windows.Controls.Orientation.Horizontal);
				} else {
					monitor.SetOritation(System.Windows.Controls.Orientation.Vertical);
				}
                
                // The trend is shown for Trend, BothV and BothH, and the digital view for Digital,
                // BothV and BothH; both views are passed to every panel, but only the focused
                // panel gets true as its first argument.
                monitor.SetVisible(monitor == focusMonitor ? true : false, (bool)btnShowTrend.IsChecked || (bool)btnShowBothV.IsChecked || (bool)btnShowBothH.IsChecked, (bool)btnShowDigital.IsChecked || (bool)btnShowBothV.IsChecked || (bool)btnShowBothH.IsChecked);
            }
        }

        /// <summary>
        /// Tears down all panels in a fixed order: hide each panel, remove all tabs, then finalize
        /// each panel.
        /// </summary>
        private void ClearGroupMonitor() {

            // visible off
            var panelList = new List<WSingleGroupMonitorPanelEx>();
            // The panels are collected before the tabs are cleared, because afterwards they can no
            // longer be reached through the items.
            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
                var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
                monitor.SetVisible(false, false, false);
                panelList.Add(monitor);
            }

            // Clearing the items empties the selection, and focusTabItem may still point at a
            // removed tab until Setup or Reset assigns it again.
            tabControlGroupMonitor.Items.Clear();

            // finalize
            foreach (var p in panelList) {
                // Each panel is finalized only after it has left the tab control.
                p.FinalizePanel();
			}
        }

        /// <summary>
        /// Expects a focused panel, which every zoom handler checks before calling this.
        /// </summary>
        private void UpdateSettingScale() {
            var focusMonitor = GetFocusMonitor();
            var scale = focusMonitor.GetScale();

            // The scale is written into every group of the setting for whichever trend the panel
            // reports as focused, not only the panel's own group.
            var focusSetting = focusMonitor.IsMainTrendFocus ? mainDisplaySetting : subDisplaySetting;
            for (int i = 0; i < focusSetting.groups.Length; ++i) {
                focusSetting.groups[i].dataPerLine = scale;
            }
        }

        /// <summary>
        /// Returns a new list of the panels in tab order, empty when there are no tabs.
        /// </summary>
        private List<WSingleGroupMonitorPanelEx> GetGroupMonitorPanels() {
            List<WSingleGroupMonitorPanelEx> lists = new List<WSingleGroupMonitorPanelEx>();

            for (int i = 0; i < tabControlGroupMonitor.Items.Count; ++i) {
                var monitor = (tabControlGroupMonitor.Items[i] as System.Windows.Controls.TabItem).Content as WSingleGroupMonitorPanelEx;
                lists.Add(monitor);
            }

            return lists;
        }

        /// <summary>
        /// Raised for the toolbar state properties named in the calls above, which bind through
        /// DataContext.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name) {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
	}
}
