/*
 * Monitor enums; TrendZone and TrendLineSize use explicit numeric values with no member at zero.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    public enum TrendZone { Full = 1, Slide = 2, Auto = 3, User = 4 }
    public enum GroupMonitorType {  Trend,  Digital,    BothV,  BothH  }
    public enum TrendLineSize{ Small = 1, Normal = 3, Big = 5 }
}
