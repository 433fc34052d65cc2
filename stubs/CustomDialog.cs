// Stands in for the maker's CustomWindow library part: CustomDialog, a dialog window that shows the given
// content above OK and Cancel buttons.
using System.Windows;
using System.Windows.Controls;

namespace CustomWindow
{
    public delegate bool OkClickedHandler(object sender);

    public class CustomDialog : Window
    {
        // showButtons false hides OK and Cancel: the content then closes the dialog itself (or the user
        // closes the window, giving false). OK runs okClicked and closes with true when it returns true or
        // there is none; Cancel closes with false.
        public CustomDialog(Window owner, string title, bool showButtons, object content, OkClickedHandler okClicked = null)
        {
            Owner = owner;
            Title = title;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;

            Button ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(4) };
            ok.Click += (s, e) =>
            {
                // Taking the focus commits a text box still being edited (Enter on the default button leaves it focused).
                ok.Focus();
                if (okClicked == null || okClicked(this))
                    DialogResult = true;
            };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80, Margin = new Thickness(4) };

            StackPanel buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Visibility = showButtons ? Visibility.Visible : Visibility.Collapsed
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel.SetDock(buttons, Dock.Bottom);

            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(new ContentControl { Content = content });
            Content = panel;
        }
    }
}
