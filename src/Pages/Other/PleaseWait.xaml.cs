/*
 * Code-behind of the wait page: it starts the spinning arcs on construction and passes Cancel
 * clicks on to CancelClick subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace belreren.Pages.Other
{
    /// <summary>
    /// The loading page laid over the player: arcs that spin while IsArcsActive, and a Cancel
    /// button that raises CancelClick.
    /// </summary>
    public partial class PleaseWait : Page
    {
        private bool _isArcsActive;

        public PleaseWait()
        {
            InitializeComponent();
            IsArcsActive = true;
        }

        /// <summary>
        /// The chained constructor runs first, so the arcs are already spinning when the handler is
        /// attached.
        /// </summary>
        public PleaseWait(RoutedEventHandler cancel) : this()
        {
            CancelClick += cancel;
        }

        public event RoutedEventHandler CancelClick;

        public bool IsArcsActive
        {
            get => _isArcsActive;
            set
            {
                _isArcsActive = value;
                Arcs.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                // Each animation turns the arcs 360 degrees per second forever; passing null
                // removes the animation, and the rotation goes back to its base angle.
                ArcsRotation.BeginAnimation(RotateTransform.AngleProperty,
                    value ? new DoubleAnimation(0d, 360d, TimeSpan.FromSeconds(1d)) { RepeatBehavior = RepeatBehavior.Forever } : null);
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing.
            CancelClick?.Invoke(this, e);
        }
    }
}
