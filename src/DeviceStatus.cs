/*
 * Device status values, with None as the default zero value.
 */
namespace MelviRix.WPF.Controls.Monitor {
    public enum DeviceStatus {
        None,
        Normal,
        Error,
        Retrying
    }
}
