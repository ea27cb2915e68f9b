// Stand-in for the progress ring of the theme library libthemes (libthemes.Controls.ProgressRing), which
// is not part of this program's source: a dot that pulses while IsActive is true and is hidden otherwise.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace libthemes.Controls.ProgressRing
{
    public class ProgressRing : Border
    {
        private bool _isActive;

        public ProgressRing()
        {
            Child = new Ellipse { Fill = Brushes.Red, Width = 16, Height = 16 };
            Visibility = Visibility.Collapsed;
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                BeginAnimation(OpacityProperty, value
                    ? new DoubleAnimation(1d, 0.2d, TimeSpan.FromSeconds(0.8)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever }
                    : null);
            }
        }
    }
}
