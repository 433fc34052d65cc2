using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// The members every monitor control shares (trend, digital, analog and the value views).
    /// </summary>
    public interface IMonitor
    {
        void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo);
        void Start();
        void Stop();
        void UpdateData(bool flush);
        void UpdateCursor(long cursorA, long cursorB);
        void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true);
    }
}
