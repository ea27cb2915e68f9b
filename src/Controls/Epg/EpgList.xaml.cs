/*
 * Two dependency properties carry the rows and the channel name in from the page, and Close goes
 * out as a routed event; the control holds no other state.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// The TV guide panel: the channel's name and logo and the guide rows (MagEpgItem) the page
    /// binds to ItemsSource; Close raises CancelClick.
    /// </summary>
    public partial class EpgList : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(EpgList));

        public static readonly DependencyProperty EpgChannelNameProperty = DependencyProperty.Register(
            nameof(EpgChannelName), typeof(string), typeof(EpgList));

        /// <summary>
        /// Bubbling lets a handler on the page or any other ancestor catch the event without a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent(
            "CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EpgList));

        public EpgList()
        {
            InitializeComponent();
            // The DataContext is set on the inner Root and not on the control itself, so the inner
            // XAML binds to these properties while bindings the page sets on the control still use
            // the page's own DataContext.
            Root.DataContext = this;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string EpgChannelName
        {
            get => (string)GetValue(EpgChannelNameProperty);
            set => SetValue(EpgChannelNameProperty, value);
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The event carries no data; this control is its source.
            RaiseEvent(new RoutedEventArgs(CancelClickEvent));
        }
    }
}
