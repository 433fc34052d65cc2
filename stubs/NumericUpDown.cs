// Stands in for the maker's MelviRix.Wpf.Controls library part (assembly LibWpfControls): NumericUpDown, a
// number box with up and down buttons whose bounds are asked from its owner.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MelviRix.Wpf.Controls
{
    public delegate decimal GetValueEventHandler();

    // The user commits a value by typing and pressing Enter or leaving the box, or with the up/down buttons
    // (steps of 1). A committed value is kept within the bounds that GetMinValueEvent/GetMaxValueEvent give,
    // and ValueChangedEvent is raised when it differs from the old one. Text that is no number is dropped.
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, (d, e) => ((NumericUpDown)d).textBox.Text = ((decimal)e.NewValue).ToString(CultureInfo.CurrentCulture)));

        public GetValueEventHandler GetMinValueEvent;
        public GetValueEventHandler GetMaxValueEvent;
        public event EventHandler ValueChangedEvent;

        private readonly TextBox textBox = new TextBox { Text = "0", VerticalContentAlignment = VerticalAlignment.Center };

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public NumericUpDown()
        {
            RepeatButton up = new RepeatButton { Content = "▲", FontSize = 7 };
            RepeatButton down = new RepeatButton { Content = "▼", FontSize = 7 };
            up.Click += (s, e) => Step(1);
            down.Click += (s, e) => Step(-1);
            textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                    FinishInput();
            };
            textBox.LostKeyboardFocus += (s, e) => FinishInput();

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRowSpan(textBox, 2);
            Grid.SetColumn(up, 1);
            Grid.SetColumn(down, 1);
            Grid.SetRow(down, 1);
            grid.Children.Add(textBox);
            grid.Children.Add(up);
            grid.Children.Add(down);
            Content = grid;
        }

        // Commits what has been typed and not yet committed.
        public void FinishInput()
        {
            decimal value;
            if (decimal.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
                Commit(value);
            else
                textBox.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private void Step(decimal delta)
        {
            FinishInput();
            Commit(Value + delta);
        }

        private void Commit(decimal value)
        {
            if (GetMaxValueEvent != null)
                value = Math.Min(value, GetMaxValueEvent());
            if (GetMinValueEvent != null)
                value = Math.Max(value, GetMinValueEvent());
            decimal old = Value;
            SetCurrentValue(ValueProperty, value);
            textBox.Text = value.ToString(CultureInfo.CurrentCulture);
            if (value != old)
                ValueChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
