using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Dialog content that edits the given ChannelCursorStatisticValid in place: which cursor
    /// columns and statistics the cursor panel shows. Visible, which decides whether the panel
    /// offers this setting at all, is left to the host.
    /// </summary>
    public partial class ChannelCursorStatisticSettingPanel : UserControl
    {
        public ChannelCursorStatisticSettingPanel(ChannelCursorStatisticValid valid)
        {
            InitializeComponent();
            this.DataContext = valid;
        }
    }
}
