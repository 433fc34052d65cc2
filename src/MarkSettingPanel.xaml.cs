/*
 * Shows a mark's text together with its time-display and lock flags in a WPF panel that binds to
 * itself. lockMark defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class MarkSettingPanel : UserControl
    {
        public string text { get; set; }
        public bool showTime { get; set; }
        public bool lockMark { get; set; }

        public MarkSettingPanel(string text, bool showTime, bool lockMark = false)
        {
            this.InitializeComponent();

            this.text = text;
            this.showTime = showTime;
            this.lockMark = lockMark;
            // This is assigned after the fields are set, since these auto-properties raise no
            // change notification.
            this.DataContext = this;
        }
    }
}
