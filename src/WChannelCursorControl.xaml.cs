/*
 * Adds the DataModel accessor and the Editable switch, which shows or hides the first grid column
 * and the visibility toggle button.
 */
using MelviRix.Data.Core;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// WChannelCursorControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WChannelCursorControl : UserControl
    {
        public ChannelCursorDataModel DataModel => dataModel;
        private bool editable = true;
        public bool Editable
        {
            get { return this.editable; }
            set
            {
                this.editable = value;
                // Hidden, unlike Collapsed, keeps the column's space in the layout.
                this.dataGrid.Columns[0].Visibility = this.editable ? Visibility.Visible : Visibility.Hidden;
                this.btnSwitchDisplay.Visibility = this.editable ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
