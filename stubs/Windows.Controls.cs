// Stands in for the maker's MelviRix.Windows.Controls library part: the WinForms renderers TrendMonitor,
// DigitalMonitor and AnalogMonitor. They are not rebuilt: each keeps what its callers set and hands it
// back, draws nothing of its own and returns blank bitmaps for its images. Their events are raised only by
// user actions on a real graph, so a stand-in never raises them (CS0067 is silenced for that reason).
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;

namespace MelviRix.Windows.Controls
{
    public delegate void CursorChangedHandler(long cursorA, long cursorB);

#pragma warning disable CS0067
    public class TrendMonitor : Control
    {
        public event CursorChangedHandler CursorChangedEvent;
        public event System.EventHandler PauseOnEvent;
        public event System.EventHandler PauseOffEvent;
        public event RangeChangedHandler RangeChangedEvent;
        public event RangeChangedHandler ViewRangeChangedEvent;
        public System.EventHandler DataOutOfView;
        public event UpdateModeChangedHander UpdateModeChangedEvent;
        public event System.EventHandler ZoneTypeChanged;
        public event MouseEventHandler MouseDownEventHandler;
        public event System.EventHandler MarkActivated;
        public event System.EventHandler MarkValueChanged;
        public event System.EventHandler ContextActivated;

        private IDataProvider dataProvider;
        private DisplaySetting setting;
        private int groupNo;
        private long cursorA = -1, cursorB = -1;
        private long viewA = -1, viewB = -1;
        private int scale = 1, minScale = int.MinValue, maxScale = int.MaxValue;
        private UpdateMode updateMode = UpdateMode.Default;
        private readonly List<MarkBase> marks = new List<MarkBase>();

        [System.ComponentModel.DefaultValue(false)]
        public bool IsHistoryWave { get; set; }

        public void SetColor(Color back, Color fore, Color grid, Color cursor, Color splitter, Color scroll, Color mark)
        {
            BackColor = back;
            ForeColor = fore;
        }

        public void SetFontSize(int size)
        {
            Font = new Font(Font.FontFamily, size);
        }

        public void Setup(IDataProvider dataProvider, DisplaySetting setting, int groupNo)
        {
            this.dataProvider = dataProvider;
            cursorA = setting.groups[groupNo].cursorA;
            cursorB = setting.groups[groupNo].cursorB;
            viewA = viewB = -1;
            marks.Clear();
            UpdateSetting(setting, groupNo);
        }

        // Takes the group's scale (dataPerLine) from the setting.
        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true)
        {
            this.setting = setting;
            this.groupNo = groupNo;
            SetZoom(setting.groups[groupNo].dataPerLine);
        }

        public void Reset() { viewA = viewB = -1; }

        public void Destroy()
        {
            marks.Clear();
            Dispose();
        }

        // What only changes the drawing (running, data, zone, line width, colours of the grid, cursor and marks,
        // alarms, the active wave, y zoom) has nothing to act on here.
        public void Start() { }
        public void Stop() { }
        public void UpdateData(bool flush = true) { }
        public void DrawAlarmAndData(long startNo, long endNo) { }
        public void SetScrollbarSize(int size) { }
        public void SetYAxisZone(int zone) { }
        public void SetLineWidth(int width) { }
        public void SetLimitMode(bool limit) { }
        public void SetActiveWaveNo(int waveNo) { }
        public void ShowAlarm(bool show) { }
        public void ShowCursorValue(bool visible) { }
        public void ZoomInYAxis() { }
        public void ZoomOutYAxis() { }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            this.cursorA = cursorA;
            this.cursorB = cursorB;
        }

        public void GetCursor(out long cursorA, out long cursorB)
        {
            cursorA = this.cursorA;
            cursorB = this.cursorB;
        }

        public void HideCursor()
        {
            cursorA = cursorB = -1;
        }

        public void SetUpdateMode(UpdateMode mode) { updateMode = mode; }
        public UpdateMode GetUpdateMode() { return updateMode; }

        // The scale is kept within the minimum and maximum scale; there is no view to zoom in or out.
        public void SetZoom(int scale) { this.scale = System.Math.Max(minScale, System.Math.Min(maxScale, scale)); }
        public int GetScale() { return scale; }
        public void SetMinScale(int scale) { minScale = scale; SetZoom(this.scale); }
        public void SetMaxScale(int scale) { maxScale = scale; SetZoom(this.scale); }
        public void ZoomIn() { }
        public void ZoomOut() { }

        // Shows the cursor span (useCursor and both cursors placed) or else all the provider's data.
        public void AutoZoomXAxis(bool useCursor = true)
        {
            if (useCursor && cursorA >= 0 && cursorB >= 0)
            {
                viewA = System.Math.Min(cursorA, cursorB);
                viewB = System.Math.Max(cursorA, cursorB);
            }
            else if (dataProvider != null && dataProvider.NextNo > dataProvider.OriginNo)
            {
                viewA = dataProvider.OriginNo;
                viewB = dataProvider.NextNo - 1;
            }
        }

        public void UpdateRangePos(long rangeA, long rangeB)
        {
            viewA = rangeA;
            viewB = rangeB;
        }

        // Moves the view to start at dataNo, keeping its width.
        public void SetViewStartDataNo(long dataNo)
        {
            long width = viewA >= 0 ? viewB - viewA : 0;
            viewA = dataNo;
            viewB = dataNo + width;
        }

        public void GetViewRange(out long rangeA, out long rangeB)
        {
            rangeA = viewA;
            rangeB = viewB;
        }

        // The scale of the axis that wave waveNo is drawn on (the wave owning that axis).
        public void GetYAxisDisplayRange(int waveNo, out double yMin, out double yMax)
        {
            yMin = yMax = 0;
            WaveSetting[] waves = setting?.groups[groupNo].waves;
            WaveSetting wave = waves?.FirstOrDefault(w => w.index == waveNo);
            if (wave != null)
            {
                if (wave.yAxis.no >= 0 && wave.yAxis.no < waves.Length)
                    wave = waves[wave.yAxis.no];
                yMin = wave.scaleMin;
                yMax = wave.scaleMax;
            }
        }

        // A mark without a data number stands at the latest sample.
        public void AppendMark(int markNo, long group, string mark, bool flush = true)
        {
            AppendMark(markNo, group, dataProvider != null ? dataProvider.NextNo - 1 : -1, mark, flush);
        }

        public void AppendMark(int markNo, long group, long dataNo, string mark, bool flush = true)
        {
            marks.RemoveAll(m => m.markNo == markNo);
            marks.Add(MarkBase.Create(new DataMark { MarkNo = markNo, groupMask = group, dataNo = dataNo, label = mark }));
        }

        public void UpdateMark(MarkBase mark, long dataNo, string param)
        {
            foreach (MarkBase m in marks.Where(m => m.markNo == mark.markNo))
            {
                m.DataNo = dataNo;
                m.Param = param;
            }
        }

        public void DeleteMark(MarkBase mark)
        {
            marks.RemoveAll(m => m.markNo == mark.markNo);
        }

        // Deletes the marks of display group groupNo between start and end (inclusive, either order).
        public void DeleteMark(int groupNo, long start, long end)
        {
            long from = System.Math.Min(start, end), to = System.Math.Max(start, end);
            marks.RemoveAll(m => (m.Group & (1L << groupNo)) != 0 && m.DataNo >= from && m.DataNo <= to);
        }

        public Image GetImage()
        {
            return PrintToImage();
        }

        public Bitmap PrintToImage(int bmWidth = 0, int bmHeight = 0)
        {
            return BlankImage(this, bmWidth, bmHeight);
        }

        public Bitmap PrintToRangeImage(int bmWidth = 0, int bmHeight = 0)
        {
            return BlankImage(this, bmWidth, bmHeight);
        }

        // Draws nothing; the whole range startNo..endNo counts as printed.
        public void Print(Graphics gr, float xScale, float yScale, int x, int y, int width, int height, long startNo, long endNo, double gridTime, out long pageEndDataNo, bool printOut = true)
        {
            pageEndDataNo = endNo;
        }

        // A blank bitmap of the asked size, or of the control's size where a size is 0 (at least 1 pixel).
        internal static Bitmap BlankImage(Control control, int width = 0, int height = 0)
        {
            return new Bitmap(System.Math.Max(1, width > 0 ? width : control.Width), System.Math.Max(1, height > 0 ? height : control.Height));
        }
    }

    public class DigitalMonitor : Control
    {
        public event CursorChangedHandler CursorChangedEvent;
        public event MouseEventHandler MouseDownEventHandler;

        // Nothing is read back from this monitor: what it is given only changes its drawing.
        public void Setup(IDataProvider dataProvider, DisplaySetting setting, int groupNo) { }
        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true) { }
        public void Start() { }
        public void Stop() { }
        public void UpdateData(bool flush = true) { }
        public void UpdateCursor(long cursorA, long cursorB) { }

        public Image GetImage()
        {
            return TrendMonitor.BlankImage(this);
        }
    }

    // The same plain stand-in as the digital monitor: its callers use the same members.
    public class AnalogMonitor : DigitalMonitor
    {
    }
#pragma warning restore CS0067
}
