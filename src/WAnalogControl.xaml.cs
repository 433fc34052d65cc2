/*
 * Hosts a Windows Forms AnalogMonitor in WPF through windowsFormsHost and implements IMonitor by
 * passing each call straight to that monitor. Cursor changes and mouse-down events from the
 * monitor are raised again through public delegate fields. Cursor events carry this control as the
 * sender, while mouse-down events keep the monitor's sender and carry no arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Interaction logic for WAnalogControl.xaml
    /// </summary>
    public partial class WAnalogControl : UserControl, IMonitor
    {
        MelviRix.Windows.Controls.AnalogMonitor monitor = new MelviRix.Windows.Controls.AnalogMonitor();
        public DigitalCursorChangedEvent CursorChangedEvent;
        public System.Windows.Input.MouseEventHandler MouseDownEventHandler;

        public WAnalogControl()
        {
            InitializeComponent();

            this.windowsFormsHost.Child = monitor;
            monitor.CursorChangedEvent += OnCursorChangedEvent;
            
            // The Windows Forms mouse arguments are not WPF arguments, so null is passed in their
            // place. Handlers must not read e.
            monitor.MouseDownEventHandler += delegate(object s, System.Windows.Forms.MouseEventArgs e)
                {
                    if (MouseDownEventHandler != null)
                    {
                        MouseDownEventHandler(s, null);
                    }
                };
        }


        //for save as image only
        public System.Drawing.Image GetImage()
        {
            return monitor.GetImage();
        }

        //for memory leak only
        public void FinalizeControl()
        {
            this.windowsFormsHost.DisposeManually();
        }

        #region IMonitor Members

        public void Setup(IDataProvider dataProvider, DisplaySetting displaySetting, int groupNo)
        {
            monitor.Setup(dataProvider,displaySetting, groupNo);
        }

        public void Start()
        {
            monitor.Start();
        }

        public void Stop()
        {
            monitor.Stop();
        }

        public void UpdateData(bool flush = true)
        {
            monitor.UpdateData(flush);
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            monitor.UpdateCursor(cursorA, cursorB);
        }

        public void UpdateSetting(MelviRix.Data.Core.DisplaySetting setting, int groupNo, bool flush = true)
        {
            monitor.UpdateSetting(setting, groupNo, flush);
        }

        #endregion

        private void OnCursorChangedEvent(long cursorA, long cursorB)
        {
            // Nothing is raised when no handler is attached. The sender is replaced with this
            // control, so subscribers see the WPF control rather than the hosted monitor.
            if (CursorChangedEvent != null)
            {
                CursorChangedEvent(this, cursorA, cursorB);
            }
        }
    }
}
