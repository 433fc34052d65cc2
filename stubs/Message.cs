// Stands in for the maker's MelviRix.Message library part: MessageDialog, message and error boxes.
using System.Windows;

namespace MelviRix.Message
{
    public static class MessageDialog
    {
        public static void ShowMessage(Window owner, string message, string caption)
        {
            Show(owner, message, caption, MessageBoxImage.Information);
        }

        public static void ShowError(Window owner, string message, string caption)
        {
            Show(owner, message, caption, MessageBoxImage.Error);
        }

        private static void Show(Window owner, string message, string caption, MessageBoxImage icon)
        {
            if (owner != null)
                MessageBox.Show(owner, message, caption, MessageBoxButton.OK, icon);
            else
                MessageBox.Show(message, caption, MessageBoxButton.OK, icon);
        }
    }
}
