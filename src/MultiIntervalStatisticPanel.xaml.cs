using System.Windows;
using System.Windows.Controls;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
}
