/*
 * Monitor kinds: trend, digital or both, with Trend as the default zero value.
 */
namespace MelviRix.WPF.Controls.Monitor
{
    public enum MonitorType { Trend, Digital, Both }
}
