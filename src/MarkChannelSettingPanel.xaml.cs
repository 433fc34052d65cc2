using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class MarkChannelSettingPanel : UserControl
    {
        /// <summary>
        /// The last confirmed flags, written by the callers; shared by every instance of this panel.
        /// </summary>
        static public bool stcShowChNo = true;
        static public bool stcShowChName = false;
        static public bool stcShowValue = false;

        public bool showChNo { get; set; }
        public bool showChName { get; set; }
        public bool showValue { get; set; }

        /// <summary>
        /// Plain properties without change notification; callers read them after the dialog closes.
        /// </summary>
        public MarkChannelSettingPanel(bool showChNo, bool showChName, bool showValue)
        {
            this.InitializeComponent();

            this.showChNo = showChNo;
            this.showChName = showChName;
            this.showValue = showValue;
            this.DataContext = this;
        }
    }
}
