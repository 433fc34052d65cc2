using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// The view state of WMultiGroupMonitorPanelEx that a host keeps between sessions: the main
    /// and sub trends' maximum time scales, the trend/digital split, auto zoom, label and time
    /// modes and the realtime layout. The ratios and layout start as the panel's own defaults
    /// (1:1, BothH).
    /// </summary>
    public class GroupMonitorViewSetting
    {
        public int mainTrendMaxScale;
        public int subTrendMaxScale;
        public double trendDisplayRatio = 1.0;
        public double digitalDisplayRatio = 1.0;
        public bool isAutoX;
        public bool isAutoY;
        public LabelMode labelMode;
        public TimeMode timeMode;
        public GroupMonitorType realtimeMonitorType = GroupMonitorType.BothH;
    }
}
