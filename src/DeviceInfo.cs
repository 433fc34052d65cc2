using System.ComponentModel;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// One device of WDeviceMonitorControl: its name and status are the grid's columns.
    /// </summary>
    public class DeviceInfo : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public DeviceStatus Status { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdateStatus(DeviceStatus status)
        {
            Status = status;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Status"));
        }
    }
}
