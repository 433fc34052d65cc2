/*
 * Event-handler delegate signatures for the monitor controls, covering group and channel
 * selection, time and view ranges, cursor pairs, update mode, marks and data files.
 */
using System;

namespace MelviRix.WPF.Controls.Monitor
{
    public delegate void SelectedGroupChanged(object sender, int groupIndex);
    public delegate void SelectedChannelChangedEventHandler(object sender, int groupNo, int waveNo);
    public delegate void AutoZoomEventHandler(object sender, bool userCursor);

    public delegate void SelectionRangeChangedEvent(object sender, DateTime startTime, DateTime endTime);

    public delegate void ViewRangeChangedHandler(object sender, long rangeA, long rangeB);
    /// <summary>
    /// Same range pair as ViewRangeChangedHandler, plus a trend index.
    /// </summary>
    public delegate void MultiViewRangeChangedHandler(object sender, long rangeA, long rangeB, int trendIndex);

    public delegate void UpdateModeChangedEventHandler(object sender, MelviRix.Graph.Trend.UpdateMode mode);
    /// <summary>
    /// Trend and digital cursor delegates carry the same pair of long positions, A then B.
    /// </summary>
    public delegate void TrendCursorChangedEvent(object sender, long cursorA, long cursorB);
    public delegate void DigitalCursorChangedEvent(object sender, long cursorA, long cursorB);

    /// <summary>
    /// Append takes a long group mask, while the delete handler below takes one group number and a
    /// start-to-end data number span.
    /// </summary>
    public delegate void AppendMarkEventHandler(object sender, int monitorGroupNo, long dataNo, long groupMask, string mark);
    public delegate void UpdateMarkEventHandler(object sender, int monitorGroupNo, MelviRix.Graph.Trend.MarkBase mark, long dataNo, string param);
    public delegate void DeleteMarkEventHandler(object sender, int monitorGroupNo, int groupNo, long startDataNo, long endDataNo);

    public delegate void DataFileEventHandler(object sender, string fileName);
}
