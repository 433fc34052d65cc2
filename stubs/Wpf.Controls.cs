// Stands in for the maker's MelviRix.Wpf.Controls library part (assembly LibWpfControls): ColorAnimationTabItem,
// the tab item the monitor panels add their group tabs as. NumericUpDown is in NumericUpDown.cs.
using System.Windows.Controls;

namespace MelviRix.Wpf.Controls
{
    public class ColorAnimationTabItem : TabItem
    {
    }
}
