using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace MelviRix.WPF.Controls.Monitor
{
    public static class DataGridHelper
    {
        /// <summary>
        /// The DataGridCell that contains the given element (for example a click's OriginalSource),
        /// or null when it lies in no cell.
        /// </summary>
        public static DataGridCell GetDataGridCell(DependencyObject source)
        {
            while (source != null && !(source is DataGridCell))
            {
                // Text runs are content elements with no visual parent; they are walked up logically.
                source = (source is Visual || source is Visual3D) ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            return source as DataGridCell;
        }
    }
}
