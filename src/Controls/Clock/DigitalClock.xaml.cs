/*
 * Each setter stores its part and rebuilds the whole text, so setting hours, minutes and seconds
 * in turn rewrites it three times.
 */
using System.Windows.Controls;

namespace belreren.Controls.Clock
{
    /// <summary>
    /// The clock over the video: shows the Hours, Minutes and Seconds the page sets as HH:mm:ss.
    /// </summary>
    public partial class DigitalClock : UserControl
    {
        private int _hours;
        private int _minutes;
        private int _seconds;

        public DigitalClock()
        {
            InitializeComponent();
        }

        public int Hours
        {
            get => _hours;
            set
            {
                _hours = value;
                UpdateText();
            }
        }

        public int Minutes
        {
            get => _minutes;
            set
            {
                _minutes = value;
                UpdateText();
            }
        }

        public int Seconds
        {
            get => _seconds;
            set
            {
                _seconds = value;
                UpdateText();
            }
        }

        private void UpdateText()
        {
            // Parts are zero-padded to two digits but not clamped: 7 shows as 07, 125 as 125 and
            // -3 as -03.
            TimeText.Text = $"{_hours:00}:{_minutes:00}:{_seconds:00}";
        }
    }
}
