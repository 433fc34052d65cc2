namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Model of the status panel's value and max/min tabs; it works as ChannelValueDataModel.
    /// </summary>
    public class ChannelValueGroupDataModel : ChannelValueDataModel
    {
    }
}
