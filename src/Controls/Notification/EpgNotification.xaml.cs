/*
 * A dependency-property callback shows the panel for each new item and starts a five-second timer
 * whose tick hides it again. The timer is a DispatcherTimer, so its tick runs on the UI thread and
 * can touch the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using belreren.M3U.Xtream.Entities;

namespace belreren.Controls.Notification
{
    /// <summary>
    /// The on-screen guide notice: when the page's EpgNotification gives a new item, its logo,
    /// name, times and description show for a few seconds; a null item hides it.
    /// </summary>
    public partial class EpgNotification : UserControl
    {
        public static readonly DependencyProperty EpgItemProperty = DependencyProperty.Register(
            nameof(EpgItem), typeof(MagEpgItem), typeof(EpgNotification), new PropertyMetadata(null, OnEpgItemChanged));

        private readonly DispatcherTimer _hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5d) };

        public EpgNotification()
        {
            InitializeComponent();
            _hideTimer.Tick += (s, e) =>
            {
                // The timer is stopped so it hides the panel once and does not tick again every
                // five seconds.
                _hideTimer.Stop();
                Panel.Visibility = Visibility.Collapsed;
            };
        }

        public MagEpgItem EpgItem
        {
            get => (MagEpgItem)GetValue(EpgItemProperty);
            set => SetValue(EpgItemProperty, value);
        }

        private static void OnEpgItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (EpgNotification)d;
            // The timer is stopped before it is restarted, so each new item gets a full five
            // seconds: an item set at 0 s and another at 3 s hide at 8 s. Setting the same item
            // again raises no change and does not extend the time.
            view._hideTimer.Stop();
            view.Panel.DataContext = e.NewValue;
            view.Panel.Visibility = e.NewValue != null ? Visibility.Visible : Visibility.Collapsed;
            if (e.NewValue != null)
            {
                view._hideTimer.Start();
            }
        }
    }
}
