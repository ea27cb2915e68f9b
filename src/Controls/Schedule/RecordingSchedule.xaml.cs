/*
 * Edits a recording window: start and end dates from two date pickers, hours and minutes from four
 * number boxes, plus start, end and all-day check boxes. The constructor and SetNewSchedule fill
 * every field with the current moment. The date pickers update StartDate and EndDate as soon as
 * they change, and the OK handler copies the remaining values into the public properties before
 * raising OkRecClick. Both routed events bubble, so a parent element can handle them without a
 * reference to this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using libthemes.Controls;

namespace belreren.Controls.Schedule
{
    /// <summary>
    /// RecordingSchedule.xaml 的互動邏輯
    /// </summary>
    public partial class RecordingSchedule : UserControl
    {
        public RecordingSchedule()
        {
            InitializeComponent();
            var now = DateTime.Now;
            BoxIsStart.IsChecked = true;

            StartDatePicker.SelectedDate = now;
            EndDatePicker.SelectedDate = now;
            StartDate = now;
            EndDate = now;
            // At 14:05 the four boxes read 14, 5, 14 and 5, but the hour and minute properties
            // stay 0 until OK copies them.
            NumUpDownStartHour.Value = now.Hour;
            NumUpDownStartMin.Value = now.Minute;
            NumUpDownEndHour.Value = now.Hour;
            NumUpDownEndMin.Value = now.Minute;
        }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int StartHour { get; set; }

        public int StartMinute { get; set; }

        public int EndHour { get; set; }

        public int EndMinute { get; set; }

        public bool IsEnd { get; set; }

        public bool IsStart { get; set; }

        /// <summary>
        /// Read from the check box on each access, unlike IsStart and IsEnd, which only change when
        /// OK is pressed.
        /// </summary>
        public bool AllDay => BoxAllDay.IsChecked == true;

        public static readonly RoutedEvent CancelRecClickEvent = EventManager.RegisterRoutedEvent(
            "CancelRecClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));

        public event RoutedEventHandler CancelRecClick
        {
            add { AddHandler(CancelRecClickEvent, value); }
            remove { RemoveHandler(CancelRecClickEvent, value); }
        }

        public static readonly RoutedEvent OkRecClickEvent = EventManager.RegisterRoutedEvent(
            "OkRecClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));

        public event RoutedEventHandler OkRecClick
        {
            add { AddHandler(OkRecClickEvent, value); }
            remove { RemoveHandler(OkRecClickEvent, value); }
        }

        private void OkCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            // A cleared box leaves its property at the last copied value, so a property can differ
            // from what the control shows.
            if (NumUpDownStartHour.Value.HasValue)
            {
                StartHour = (int) NumUpDownStartHour.Value.Value;
            }

            if (NumUpDownStartMin.Value.HasValue)
            {
                StartMinute = (int) NumUpDownStartMin.Value.Value;
            }

            if (NumUpDownEndHour.Value.HasValue)
            {
                EndHour = (int) NumUpDownEndHour.Value.Value;
            }

            if (NumUpDownEndMin.Value.HasValue)
            {
                EndMinute = (int) NumUpDownEndMin.Value.Value;
            }

            if (BoxIsStart.IsChecked.HasValue)
            {
                IsStart = BoxIsStart.IsChecked.Value;
            }

            if (BoxIsEnd.IsChecked.HasValue)
            {
                IsEnd = BoxIsEnd.IsChecked.Value;
            }

            if (StartDatePicker.SelectedDate.HasValue)
            {
                StartDate = StartDatePicker.SelectedDate.Value;
            }

            if (EndDatePicker.SelectedDate.HasValue)
            {
                EndDate = EndDatePicker.SelectedDate.Value;
            }

            // Raised only after every property is copied, so handlers can read them straight from
            // the event source.
            RaiseEvent(new RoutedEventArgs(OkRecClickEvent, this));
        }

        private void RecCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
        }

        /// <summary>
        /// Unlike the constructor, this also clears BoxIsEnd, so a reused control starts with only
        /// the start box ticked.
        /// </summary>
        public void SetNewSchedule()
        {
            var now = DateTime.Now;
            BoxIsStart.IsChecked = true;
            BoxIsEnd.IsChecked = false;

            StartDatePicker.SelectedDate = now;
            EndDatePicker.SelectedDate = now;
            StartDate = now;
            EndDate = now;
            NumUpDownStartHour.Value = now.Hour;
            NumUpDownStartMin.Value = now.Minute;
            NumUpDownEndHour.Value = now.Hour;
            NumUpDownEndMin.Value = now.Minute;
        }

        /// <summary>
        /// Keeps StartDate current between OK presses; a cleared picker keeps the previous date.
        /// </summary>
        private void StartDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (StartDatePicker.SelectedDate.HasValue)
            {
                StartDate = StartDatePicker.SelectedDate.Value;
            }
        }

        private void EndDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if(EndDatePicker.SelectedDate.HasValue)
            {
                EndDate = EndDatePicker.SelectedDate.Value;
            }
        }

        /// <summary>
        /// Routes a mouse-button event to the same cancel event that RecCancelButtonOnClick raises,
        /// for an element that signals with mouse events instead of Click.
        /// </summary>
        private void RecordingCancelButtonOnClick(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
        }
    }
}
