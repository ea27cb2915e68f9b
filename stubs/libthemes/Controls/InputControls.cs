// Stand-in for the themed input controls of the theme library libthemes (libthemes.Controls), which is
// not part of this program's source: plain working WPF controls with the members src/ uses.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace libthemes.Controls
{
    /// <summary>A text box whose text is its Value.</summary>
    public class MaskedTextBox : TextBox
    {
        public string Value
        {
            get => Text;
            set => Text = value ?? string.Empty;
        }
    }

    /// <summary>A password box (hidden input) whose input is read as Password and read or set as Text.</summary>
    public class MaskedPasswordBox : Border
    {
        private readonly PasswordBox _box = new PasswordBox();

        public MaskedPasswordBox()
        {
            Child = _box;
        }

        public string Text
        {
            get => _box.Password;
            set => _box.Password = value ?? string.Empty;
        }

        public string Password => _box.Password;
    }

    /// <summary>A number box with up and down buttons (and arrow keys); Value is null while the text is no number.</summary>
    public class NumericUpDown : DockPanel
    {
        private readonly TextBox _box = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public NumericUpDown()
        {
            var buttons = new StackPanel();
            buttons.Children.Add(StepButton("\u25B2", 1));
            buttons.Children.Add(StepButton("\u25BC", -1));
            SetDock(buttons, Dock.Right);
            Children.Add(buttons);
            Children.Add(_box);
            _box.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    Step(e.Key == Key.Up ? 1 : -1);
                    e.Handled = true;
                }
            };
        }

        public double? Value
        {
            get => double.TryParse(_box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) ? number : (double?)null;
            set => _box.Text = value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private RepeatButton StepButton(string glyph, int step)
        {
            var button = new RepeatButton { Content = glyph, FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
            button.Click += (s, e) => Step(step);
            return button;
        }

        private void Step(int step) => Value = (Value ?? 0d) + step;
    }
}
