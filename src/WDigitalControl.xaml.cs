/*
 * Embeds a Windows Forms DigitalMonitor in a WPF user control through a WindowsFormsHost. Setup,
 * Start, Stop and the update calls pass straight to the monitor. The monitor's cursor and
 * mouse-down events are raised again from this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

using MelviRix.Data.Core;
using MelviRix.Windows.Controls;
using System.Drawing;
using System.Windows.Input;

namespace MelviRix.WPF.Controls.Monitor
{
	/// <summary>
	/// WDigitalControl.xaml の相互作用ロジック
	/// </summary>
	public partial class WDigitalControl : System.Windows.Controls.UserControl, IMonitor
	{
		public WDigitalControl()
		{
			this.InitializeComponent();

            // The monitor field is created by its initializer before this body runs, so it can be
            // attached as the host's child here.
            windowsFormsHost.Child = monitor;
            monitor.CursorChangedEvent += OnCursorChangedEvent;
            // Raised again with null arguments because Windows Forms mouse arguments are not WPF
            // ones. Handlers must not read e, and the sender is the monitor, not this control.
            monitor.MouseDownEventHandler += delegate (object s, System.Windows.Forms.MouseEventArgs e) {
                MouseDownEventHandler?.Invoke(s, null);
            };
		}

        DigitalMonitor monitor = new DigitalMonitor();
        public DigitalCursorChangedEvent CursorChangedEvent;
        public System.Windows.Input.MouseEventHandler MouseDownEventHandler;

        public System.Drawing.Image GetImage() {
            return monitor.GetImage();
        }


		public void FinalizeControl(){
 			// Disposes the host that holds the monitor; the monitor is reached only through this
 			// control's forwarding methods.
 			this.windowsFormsHost.DisposeManually();
		}

        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo) {
            monitor.Setup(dataProvider, displaySetting, groupNo);
        }

        public void Start() {
            monitor.Start();
        }

        public void Stop() {
            monitor.Stop();
        }

        public void UpdateData(bool flush = true) {
            monitor.UpdateData(flush);
        }

        public void UpdateCursor(long cursorA, long cursorB) {
            monitor.UpdateCursor(cursorA, cursorB);
        }

        public void UpdateSetting(DisplaySetting setting, int groupNo, bool flush = true) {
            monitor.UpdateSetting(setting, groupNo, flush);
        }

        /// <summary>
        /// Raised again with this control as the sender, so subscribers see the WPF control rather
        /// than the inner monitor.
        /// </summary>
        private void OnCursorChangedEvent(long cursorA, long cursorB) {
            if (CursorChangedEvent != null) {
                CursorChangedEvent(this, cursorA, cursorB);
            }
        }
    }
}
