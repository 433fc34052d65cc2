/*
 * Shows a cursor mark's text and its two diff-display flags in a WPF panel that binds to itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class MarkCursorSettingPanel : UserControl
    {
        public string text { get; set; }
        public bool showDiffInfo { get; set; }
        public bool showDiffTime { get; set; }

        public MarkCursorSettingPanel(string text, bool showDiffInfo, bool showDiffTime)
        {
            this.InitializeComponent();

            this.text = text;
            this.showDiffInfo = showDiffInfo;
            this.showDiffTime = showDiffTime;
            // This is set after the fields are filled because these auto-properties raise no
            // change notification, so bindings must first read them once they hold their values.
            this.DataContext = this;
        }
    }
}
