/*
 * Wraps a Windows Forms trend graph, TrendMonitor, so it can be used as a WPF UserControl: the
 * constructor applies colours and sizes from TrendDrawingConfig, re-raises the monitor's events as
 * this control's own public delegates, and places the monitor in windowsFormsHost. Most public
 * methods pass straight through to the monitor. Setup must run before UpdateData or
 * SetYZoomAutoMode, because it stores the data provider and display setting and sizes the per-axis
 * arrays that CheckYAxis uses. With Y auto-zoom on, each UpdateData scans the visible data range
 * for each wave's min and max, widens or narrows the Y scale in the shared DisplaySetting, and
 * pushes the result back to the monitor.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MelviRix.Data.Core;
using MelviRix.Windows.Controls;
using MelviRix.Graph.Trend;

using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Drawing defaults for the trend graph, held in mutable static fields; a WTrendControl reads
    /// them once in its constructor, so later changes only affect controls created afterwards.
    /// </summary>
    public class TrendDrawingConfig
    {
        public static System.Drawing.Color Back = System.Drawing.Color.FromArgb(34, 34, 34);  // Back color
        public static System.Drawing.Color Fore = System.Drawing.Color.FromArgb(136, 136, 136);  // Fore ground color
        public static System.Drawing.Color Grid = System.Drawing.Color.FromArgb(160, 160, 160);  // Grid color
        public static System.Drawing.Color Cursor = System.Drawing.Color.Yellow;  // Cursor color
        public static System.Drawing.Color Splitter = System.Drawing.Color.FromArgb(85, 85, 85);  // Splitter color
        public static System.Drawing.Color Scroll = System.Drawing.Color.FromArgb(44, 44, 44);  // Scroll bar color
        public static System.Drawing.Color mark = System.Drawing.Color.FromArgb(0, 255, 0);       // Mark color
        public static int FontSize = 12;
    }
    //*****************************************************************
    // WTrendControl
    //*****************************************************************
    public partial class WTrendControl : UserControl, IMonitor
    {
        /// <summary>
        /// The hosted graph; every drawing, zoom, cursor and mark operation of this control is
        /// delegated to it.
        /// </summary>
        private TrendMonitor monitor = new TrendMonitor();   // Trend Graph
        private int groupNo;
        private bool yZoomAuto;
        private DisplaySetting dispSetting = null;
        private IDataProvider dataProvider = null;
        /// <summary>
        /// View range last scanned by CheckYAxis; -1 means no scan yet, so the next check that
        /// compares ranges always sees a change.
        /// </summary>
        private long viewRangeA = -1, viewRangeB = -1;
        public TrendCursorChangedEvent CursorChangedEvent;
        public EventHandler PauseOnEvent;
        public EventHandler PauseOffEvent;
        /// <summary>
        /// Per-axis extreme values indexed by yAxis.no, sized to the group's wave count in Setup
        /// and refilled or extended by CheckYAxis.
        /// </summary>
        private double[] minArray = null, maxArray = null;
        public EventHandler DispSettingChanged;
        public RangeChangedHandler RangeChangedEvent;
        public RangeChangedHandler ViewRangeChangedEvent;
        public EventHandler DataOutOfView;
        public UpdateModeChangedHander UpdateModeChangedEvent;
        public EventHandler ZoneTypeChanged;
        public MouseEventHandler MouseDownEventHandler;
        public EventHandler MarkActivated;
        public EventHandler MarkValueChanged;
        public EventHandler MarkDeleted;

        /// <summary>
        /// Reports false when monitor is null and ignores the assignment in that case.
        /// </summary>
        public bool IsHistoryWave
        {
            get
            {
                bool b = false;
                if (monitor != null)
                {
                    b = monitor.IsHistoryWave;
                }
                return b;
            }
            set
            {
                if (monitor != null)
                {
                    monitor.IsHistoryWave = value;
                }
            }
        }

        public WTrendControl()
        {
            InitializeComponent();

            // Colours are pushed to the monitor before it is hosted, so the first paint already
            // uses them.
            monitor.SetColor(
                TrendDrawingConfig.Back,
                TrendDrawingConfig.Fore,
                TrendDrawingConfig.Grid,
                TrendDrawingConfig.Cursor,
                TrendDrawingConfig.Splitter,
                TrendDrawingConfig.Scroll,
                TrendDrawingConfig.mark);
            monitor.SetFontSize(TrendDrawingConfig.FontSize);
            monitor.SetScrollbarSize(12);

            // Register monitor event
            monitor.CursorChangedEvent += new CursorChangedHandler(OnCursorChangedEvent);
            monitor.PauseOnEvent += (sender, args) =>
            {
                PauseOnEvent?.Invoke(sender, args);
            };
            monitor.PauseOffEvent += (sender, args) =>
            {
                PauseOffEvent?.Invoke(sender, args);
            };

            monitor.RangeChangedEvent += (rangeA, rangeB) =>
            {
                RangeChangedEvent?.Invoke(rangeA, rangeB);
            };

            monitor.ViewRangeChangedEvent += (rangeA, rangeB) =>
            { 
                ViewRangeChangedEvent?.Invoke(rangeA, rangeB);
            };

            monitor.DataOutOfView += (sender, args) =>
            {
                DataOutOfView?.Invoke(sender, args);
            };

            monitor.UpdateModeChangedEvent += newMode =>
            {
                UpdateModeChangedEvent?.Invoke(newMode);
            };
            monitor.ZoneTypeChanged += (s, args) =>
            {
                ZoneTypeChanged?.Invoke(s, args);
            };

            // The original event args are not passed on; subscribers receive null instead.
            monitor.MouseDownEventHandler += (s, e) =>
            {
                MouseDownEventHandler?.Invoke(s, null);
            };

            monitor.MarkActivated += (s, e) =>
            {
                MarkActivated?.Invoke(s, e);
            };
            monitor.MarkValueChanged += (s, e) =>
            {
                MarkValueChanged?.Invoke(s, e);
            };
            // Right-clicks on marks or cursors reach OnTrendContextMenu, which builds the WPF menu
            // for them.
            monitor.ContextActivated += OnTrendContextMenu;

            // Setting Child puts the Windows Forms monitor inside the WPF element tree.
            this.windowsFormsHost.Child = monitor;
        }

        /// <summary>
        /// Needs dataProvider from Setup; GetTime must assign its out parameter, so the returned
        /// value is whatever the provider writes, not the MinValue start value.
        /// </summary>
        public DateTime GetCursorTime(long cursor)
        {
            DateTime time = DateTime.MinValue;
            dataProvider.GetTime(cursor, out time);

            return time;
        }

        /// <summary>
        /// Destroys the monitor before disposing the host that contains it.
        /// </summary>
        public void FinalizeControl()
        {
            monitor.Destroy();
            windowsFormsHost.DisposeManually();
        }

        public void ZoomIn()
        {
            monitor.ZoomIn();
        }
        public void ZoomOut()
        {
            monitor.ZoomOut();
        }
        public void SetZoom(int scale)
        {
            monitor.SetZoom(scale);
        }

        /// <summary>
        /// Assigning rather than adding replaces every handler on monitor.DataOutOfView, including
        /// the forwarding lambda set in the constructor; with auto on, data leaving the view makes
        /// the X axis zoom out.
        /// </summary>
        public void SetZoomAutoMode(bool auto)
        {
            if (auto)
            {
                monitor.DataOutOfView = (sender, args) =>
                {
                    monitor.ZoomOut();
                };
            }
            else
            {
                monitor.DataOutOfView = null;
            }
        }

        /// <summary>
        /// The mark is forwarded only if group is -1 or its bit for this control's group number is
        /// set. For example, groupNo 2 tests bit 4.
        /// </summary>
        public void AppendMark(int markNo, long group, string mark, bool flush = true)
        {
            long g = 1L << groupNo;
            if (group == -1 || (group & g) > 0)
            {
                monitor.AppendMark(markNo, group, mark, flush);
            }
        }

        /// <summary>
        /// Applies the same group bit filter as the overload above before passing the data number
        /// to the monitor.
        /// </summary>
        public void AppendMark(int markNo, long group, long dataNo, string mark, bool flush = true)
        {
            long g = 1L << groupNo;
            if (group == -1 || (group & g) > 0)
            {
                monitor.AppendMark(markNo, group, dataNo, mark, flush);
            }
        }

        /// <summary>
        /// Deletes marks between start and end only for this control's group number.
        /// </summary>
        public void DeleteMark(long start, long end)
        {
            monitor.DeleteMark(groupNo, start, end);
        }

        public void UpdateMark(MarkBase mark, long dataNo, string param)
        {
            monitor.UpdateMark(mark, dataNo, param);
        }

        public void SetYAxisZone(TrendZone zoneType)
        {
            monitor.SetYAxisZone((int)zoneType);
        }

        public void ZoomInYAxis()
        {
            monitor.ZoomInYAxis();
        }

        public void ZoomOutYAxis()
        {
            monitor.ZoomOutYAxis();
        }

        /// <summary>
        /// Turning auto on scans the whole current view at once and, if any scale moved, resends
        /// the setting; turning it off leaves the current scales as they are.
        /// </summary>
        public void SetYZoomAutoMode(bool auto)
        {
            yZoomAuto = auto;
            if(yZoomAuto && CheckYAxis(true))
            {
                UpdateSetting(dispSetting, groupNo);
            }
        }

        public void SetLimitMode(bool limit)
        {
            monitor.SetLimitMode(limit);
        }

        public void AutoZoomXAxis(bool useCursor = true)
        {
            monitor.AutoZoomXAxis(useCursor);
        }

        public void GetCursor(out long cursorA, out long cursorB)
        {
            monitor.GetCursor(out cursorA, out cursorB);
        }

        public void HideCursor()
        {
            monitor.HideCursor();
        }

        public void SetLineWidth(TrendLineSize lineSize)
        {
            monitor.SetLineWidth((int)lineSize);
        }

        public System.Drawing.Image GetImage()
        {
            return monitor.GetImage();
        }

        /// <summary>
        /// Returns false when there is no image or Save throws; the exception message is written to
        /// the console and is not rethrown.
        /// </summary>
        public bool SaveImage(string path)
        {
            bool ret = false;
            System.Drawing.Image hardCopy = GetImage();
            if (hardCopy != null)
            {
                try
                {
                    hardCopy.Save(path);
                    ret = true;
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
            }

            return ret;
        }

        public void Reset()
        {
            monitor.Reset();
        }

        public void SetActiveWaveNo(int waveNo)
        {
            monitor.SetActiveWaveNo(waveNo);
        }

        public void SetMinScale(int scale)
        {
            monitor.SetMinScale(scale);
        }

        public void SetMaxScale(int scale)
        {
            monitor.SetMaxScale(scale);
        }

        public void ShowAlarm(bool show)
        {
            monitor.ShowAlarm(show);
        }

        public void ShowCursorValue(bool visible)
        {
            monitor.ShowCursorValue(visible);
        }

        public int GetScale()
        {
            return monitor.GetScale();
        }

        public void UpdateRangePos(long rangeA, long rangeB)
        {
            monitor.UpdateRangePos(rangeA, rangeB);
        }

        public void SetViewStartDataNo(long dataNo)
        {
            monitor.SetViewStartDataNo(dataNo);
        }

        public void GetViewRange(out long rangeA, out long rangeB)
        {
            monitor.GetViewRange(out rangeA, out rangeB);
        }

        public Bitmap PrintToImage(int bmWidth = 0, int bmHeight = 0)
        {
            return monitor.PrintToImage(bmWidth, bmHeight);
        }

        public Bitmap PrintToRangeImage(int bmWidth = 0, int bmHeight = 0)
        {
            return monitor.PrintToRangeImage(bmWidth, bmHeight);
        }

        public void Print(System.Drawing.Graphics gr, float xScale, float yScale, int x, int y, int width, int height, long startNo, long endNo, double gridTime, out long pageEndDataNo, bool printOut = true)
        {
            monitor.Print(gr, xScale, yScale, x, y, width, height, startNo, endNo, gridTime, out pageEndDataNo, printOut);
        }

        public void GetYAxisDisplayRange(int waveNo, out double yMin, out double yMax)
        {
            monitor.GetYAxisDisplayRange(waveNo, out yMin, out yMax);
        }
        /// <summary>
        /// Builds a WPF popup menu for the object that was right-clicked: marks get Edit and, where
        /// allowed, Delete entries, a TrendCursor gets zoom and hide entries, and any other sender
        /// gets no menu.
        /// </summary>
        public void OnTrendContextMenu(object sender, EventArgs args)
        {
            if (sender is MarkBase)
            {
                // A MarkBase subclass that none of the branches below match leaves kind empty, so
                // headers read as the bare Edit or Delete text plus a space.
                string kind = "";
                if (sender is Mark)
                {
                    kind = Resource.IDS_GroupMark;
                }
                else if (sender is MarkNote)
                {
                    kind = Resource.IDS_SingleMark;
                }
                else if (sender is MarkChannel)
                {
                    kind = Resource.IDS_ChannelMark;
                }
                else if (sender is MarkVertical)
                {
                    kind = Resource.IDS_VerticalMark;
                }
                else if (sender is MarkCursor)
                {
                    kind = Resource.IDS_RangeMark;
                }
                else if (sender is MarkLVRT)
                {
                    kind = Resource.IDS_LVRTMark;
                }
                else if (sender is MarkLVRTStatistics)
                {
                    kind = Resource.IDS_LVRTStatisticMark;
                }

                ContextMenu menu = new ContextMenu();
                MenuItem item1 = new MenuItem()
                {
                    Header = Resource.IDS_Edit + " " + kind
                };
                // The lambdas capture the original sender and args, so MarkActivated and
                // MarkDeleted receive the mark itself as sender.
                item1.Click += (s, e) =>
                {
                    MarkActivated?.Invoke(sender, args);
                };
                menu.Items.Add(item1);

                // Only Mark instances are checked for a lock; Delete is offered for every other
                // mark kind.
                bool addDelete = true;
                if(sender is Mark)
                {
                    addDelete = !DataMarkHelper.IsMarkLocked(((Mark)sender).GetDataMark().label);
                }
                if (addDelete)
                {
                    MenuItem item2 = new MenuItem()
                    {
                        Header = Resource.IDS_Delete + " " + kind
                    };
                    item2.Click += (s, e) =>
                    {
                        MarkDeleted?.Invoke(sender, args);
                    };
                    menu.Items.Add(item2);
                }
                
                menu.IsOpen = true;
            }

            else if (sender is TrendCursor)
            {
                ContextMenu menu = new ContextMenu();

                MenuItem item1 = new MenuItem()
                {
                    Header = Resource.IDS_XAxisZoomIn
                };
                item1.Click += (s, e) =>
                {
                    ZoomIn();
                };
                menu.Items.Add(item1);

                MenuItem item2 = new MenuItem()
                {
                    Header = Resource.IDS_XAixsZoomOut
                };
                item2.Click += (s, e) =>
                {
                    ZoomOut();
                };
                menu.Items.Add(item2);

                MenuItem item3 = new MenuItem()
                {
                    Header = Resource.IDS_XAxisZoomFull
                };
                // Full-range zoom passes false to AutoZoomXAxis, while the cursor zoom below
                // relies on the default true.
                item3.Click += (s, e) =>
                {
                    AutoZoomXAxis(false);
                };
                menu.Items.Add(item3);

                MenuItem item4 = new MenuItem()
                {
                    Header = Resource.IDS_XAxisZoomCursor
                };
                item4.Click += (s, e) =>
                {
                    AutoZoomXAxis();
                };
                menu.Items.Add(item4);

                MenuItem item5 = new MenuItem()
                {
                    Header = Resource.IDS_HideCurosr
                };
                item5.Click += (s, e) =>
                {
                    HideCursor();
                };
                menu.Items.Add(item5);

                menu.IsOpen = true;
            }
        }

        public void DeleteMark(MarkBase mark)
        {
            monitor.DeleteMark(mark);
        }

        /// <summary>
        /// The wave count of setting.groups[groupNo] fixes the length of minArray and maxArray, so
        /// a later setting with more waves in this group needs Setup again before CheckYAxis
        /// indexes them.
        /// </summary>
        public void Setup(IDataProvider dataProvider, DisplaySetting setting, int groupNo)
        {
            this.groupNo = groupNo;
            monitor.Setup(dataProvider, setting, groupNo);
            this.dataProvider = dataProvider;
            dispSetting = setting;
            // Resetting the stored view range makes the first UpdateData with auto Y zoom do a
            // full scan.
            viewRangeA = -1;
            viewRangeB = -1;
            int waveCount = setting.groups[groupNo].waves.Length;
            minArray = new double[waveCount];
            maxArray = new double[waveCount];
        }

        public void Start()
        {
            monitor.Start();
        }

        public void Stop()
        {
            monitor.Stop();
        }

        /// <summary>
        /// When auto Y zoom is on and the view range has changed, the scale is recomputed,
        /// UpdateSetting runs CheckYAxis once more over the whole view, DispSettingChanged is
        /// raised with the setting as sender, and only then is the monitor told to redraw the data.
        /// </summary>
        public void UpdateData(bool flush = true)
        {
            if (yZoomAuto && CheckYAxis(false))
            {
                UpdateSetting(dispSetting, groupNo, flush);
                DispSettingChanged?.Invoke(dispSetting, null);
            }
            monitor.UpdateData(flush);
        }

        /// <summary>
        /// With auto Y zoom on, the scales in setting are adjusted in place over the full view
        /// range before the monitor receives the setting.
        /// </summary>
        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true)
        {
            dispSetting = setting;
            if (yZoomAuto)
            {
                CheckYAxis();
            }
            monitor.UpdateSetting(setting, groupNo, flush);
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            monitor.UpdateCursor(cursorA, cursorB);
        }

        public void SetUpdateMode(UpdateMode mode)
        {
            monitor.SetUpdateMode(mode);
        }

        public UpdateMode GetUpdateMode()
        {
            return monitor.GetUpdateMode();
        }

        public void DrawAlarmAndData(long startNo, long endNo)
        {
            monitor.DrawAlarmAndData(startNo, endNo);
        }

        /// <summary>
        /// Re-raises the monitor's cursor change with this control as sender.
        /// </summary>
        private void OnCursorChangedEvent(long cursorA, long cursorB)
        {
            if (CursorChangedEvent != null)
            {
                CursorChangedEvent(this, cursorA, cursorB);
            }
        }

        /// <summary>
        /// Fits each Y axis scale to the data in the current view and returns true if any scaleMin
        /// or scaleMax in dispSetting was changed. With skipCheckViewRange true it always rescans
        /// the whole view; with false it does nothing unless the view moved since the last scan.
        /// </summary>
        private bool CheckYAxis(bool skipCheckViewRange = true)
        {
            bool scaleUpdated = false;
            long viewDataA, viewDataB;
            GetViewRange(out viewDataA, out viewDataB);
            // No scan happens without an origin, without data, or with a negative view bound; the
            // stored view range is then left as it was.
            if (dataProvider.OriginNo >= 0 &&
                dataProvider.DataNum > 0 &&
                viewDataA >= 0 && viewDataB >= 0 &&
                (skipCheckViewRange || viewRangeA != viewDataA || viewRangeB != viewDataB))
            {
                // When only the right edge has grown, for example from 100..200 to 100..250, the
                // old extremes are kept and only 201..250 is read, so extremes build up over time
                // instead of being recomputed.
                bool isScrollRight = (!skipCheckViewRange && viewRangeA == viewDataA && viewRangeB < viewDataB);
                GroupSetting gs = dispSetting.groups[groupNo];
                // Initialize scale
                for (int i = 0; i < gs.waves.Length; ++i)
                {
                    if (!isScrollRight)
                    {
                        minArray[i] = double.MaxValue;
                        maxArray[i] = double.MinValue;
                    }
                }
                // Save scale min and max
                for (int i = 0; i < gs.waves.Length; ++i)
                {
                    IChannel channel = null;
                    WaveSetting ws = gs.waves[i];
                    if (ws.use)
                    {
                        // Linear search for the first channel whose logical channel number matches
                        // the wave; unused waves and unmatched numbers leave channel null and the
                        // wave is skipped.
                        for (int ch = 0; ch < dataProvider.TagNum && channel == null; ch++)
                        {
                            IChannel channelTemp = dataProvider.GetChannel(ch);
                            if (channelTemp != null && channelTemp.GetTagInfo().channelInfo.no == ws.logicalChNo)
                            {
                                channel = channelTemp;
                            }
                        }
                    }

                    if (channel != null)
                    {
                        double valueMin = 0.0, valueMax = 0.0;
                        DataStatus status = DataStatus.Normal;
                        byte alarmInfo = 0x00;
                        if (!isScrollRight)
                        {
                            channel.GetNormalMinMax(viewDataA, viewDataB, ref valueMin, ref valueMax, ref status, ref alarmInfo);
                        }
                        else
                        {
                            channel.GetNormalMinMax(viewRangeB + 1, viewDataB, ref valueMin, ref valueMax, ref status, ref alarmInfo);
                        }
                        // The status byte carries two flags, the min status in the high nibble and
                        // the max status in the low nibble.
                        DataStatus minStatus = (DataStatus)((((byte)status) & 0x0F0) >> 4);
                        DataStatus maxStatus = (DataStatus)(((byte)status) & 0x00F);
                        // Extremes are gathered per Y axis, so several waves sharing one axis
                        // number combine into a single min and max; axis numbers outside the wave
                        // count are ignored.
                        if (ws.yAxis.no >= 0 && ws.yAxis.no < gs.waves.Length)
                        {
                            // Only finite values with Normal status count; NaN, infinities and the
                            // MinValue and MaxValue sentinels are ignored.
                            if (minStatus == DataStatus.Normal && valueMin < minArray[ws.yAxis.no] && !double.IsNaN(valueMin) && valueMin != double.MinValue && valueMin != double.MaxValue && !double.IsInfinity(valueMin))
                            {
                                minArray[ws.yAxis.no] = valueMin;
                            }

                            if (maxStatus == DataStatus.Normal && valueMax > maxArray[ws.yAxis.no] && !double.IsNaN(valueMax) && valueMax != double.MinValue && valueMax != double.MaxValue && !double.IsInfinity(valueMax))
                            {
                                maxArray[ws.yAxis.no] = valueMax;
                            }
                        }
                    }
                }

                // Rescaling uses a margin of 10% of the current span; for example, with scaleMin 0
                // and scaleMax 100 the margin is 10. A min of -5 sets scaleMin to -15, a min of 30
                // narrows it to 20, and a min of 5 leaves it at 0.
                double percent = 0.1;// 10%
                for (int i = 0; i < gs.waves.Length; ++i)
                {
                    WaveSetting ws = gs.waves[i];
                    double min = minArray[i];
                    double max = maxArray[i];
                    // Only the wave that owns its axis, where yAxis.no equals its index, is
                    // rescaled, and only if at least one valid extreme was found for that axis.
                    if (ws.yAxis.no == ws.index && min != double.MaxValue && max != double.MinValue)
                    {
                        // The margin comes from the span before this update, so the min and max
                        // changes below both use the same value.
                        double oldScale = Math.Abs(ws.scaleMax - ws.scaleMin);
                        if (min != max)
                        {
                            if (min <= ws.scaleMin)
                            {
                                ws.scaleMin = min - (oldScale * percent);
                                scaleUpdated = true;
                            }
                            else if (min > ws.scaleMin + (oldScale * percent))
                            {
                                ws.scaleMin = min - (oldScale * percent);
                                scaleUpdated = true;
                            }
                            // The max side mirrors the min side: with scale 0..100, a max of 105
                            // gives 115, a max of 60 narrows to 70, and a max of 95 leaves 100.
                            if (max >= ws.scaleMax)
                            {
                                ws.scaleMax = max + (oldScale * percent);
                                scaleUpdated = true;
                            }
                            else if (max < ws.scaleMax - (oldScale * percent))
                            {
                                ws.scaleMax = max + (oldScale * percent);
                                scaleUpdated = true;
                            }
                        }
                        else if (min < ws.scaleMin || max > ws.scaleMax)
                        {
                            // Flat data gives no span to scale from, so a fixed band of plus or
                            // minus 5 is used, but only when the value is outside the current
                            // scale; for example, a constant 150 on scale 0..100 gives 145..155.
                            ws.scaleMax = max + 5;
                            ws.scaleMin = min - 5;
                            scaleUpdated = true;
                        }
                    }
                }

                // The scanned range is stored even when no scale changed, so the same view is not
                // scanned again on the next non-forced check.
                viewRangeA = viewDataA;
                viewRangeB = viewDataB;
            }

            return scaleUpdated;
        }
    }
}
