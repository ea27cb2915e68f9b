/*
 * The page fills EpgData with one row list per day key and sets which day tabs show and what the
 * older ones are called. Checking a tab writes its Tag into SelectedEpgData. A change to either
 * EpgData or SelectedEpgData runs one shared callback that looks the key up and replaces the day
 * list's ItemsSource. Adding a list to the same dictionary raises no change, so the page must
 * assign a new dictionary or reselect the day to show new rows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using belreren.M3U.Xtream.Entities;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// The archive time table: one tab per day the page has guide data for (EpgData, keyed by the
    /// ConstantStrings day names) and the chosen day's rows. A double-clicked row is raised as
    /// TimeTableSelectedItem with the MagEpgDataTableItem as OriginalSource; Close raises CancelClick.
    /// </summary>
    public partial class EpgTimeTable : UserControl
    {
        /// <summary>
        /// This shares OnDayChanged with SelectedEpgData, so replacing the dictionary or changing
        /// the day both refresh the rows.
        /// </summary>
        public static readonly DependencyProperty EpgDataProperty = DependencyProperty.Register(
            nameof(EpgData), typeof(Dictionary<string, List<MagEpgDataTableItem>>), typeof(EpgTimeTable),
            new PropertyMetadata(null, OnDayChanged));

        /// <summary>
        /// The empty default matches no day key, so no rows show until a tab is chosen.
        /// </summary>
        public static readonly DependencyProperty SelectedEpgDataProperty = DependencyProperty.Register(
            nameof(SelectedEpgData), typeof(string), typeof(EpgTimeTable), new PropertyMetadata(string.Empty, OnDayChanged));

        public static readonly DependencyProperty IsCheckedTodayProperty = DependencyProperty.Register(
            nameof(IsCheckedToday), typeof(bool), typeof(EpgTimeTable));

        /// <summary>
        /// The day tabs start collapsed, and only those the page makes visible can be chosen.
        /// </summary>
        public static readonly DependencyProperty YesterdayVisibilityProperty = DependencyProperty.Register(
            nameof(YesterdayVisibility), typeof(Visibility), typeof(EpgTimeTable), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty AfterYesterdayVisibilityProperty = DependencyProperty.Register(
            nameof(AfterYesterdayVisibility), typeof(Visibility), typeof(EpgTimeTable), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty OldYesterdayVisibilityProperty = DependencyProperty.Register(
            nameof(OldYesterdayVisibility), typeof(Visibility), typeof(EpgTimeTable), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty AfterYesterdayNameProperty = DependencyProperty.Register(
            nameof(AfterYesterdayName), typeof(string), typeof(EpgTimeTable));

        public static readonly DependencyProperty OldYesterdayNameProperty = DependencyProperty.Register(
            nameof(OldYesterdayName), typeof(string), typeof(EpgTimeTable));

        public static readonly DependencyProperty EpgChannelNameProperty = DependencyProperty.Register(
            nameof(EpgChannelName), typeof(string), typeof(EpgTimeTable));

        public static readonly DependencyProperty LogoVisibilityProperty = DependencyProperty.Register(
            nameof(LogoVisibility), typeof(Visibility), typeof(EpgTimeTable), new PropertyMetadata(Visibility.Collapsed));

        public static readonly RoutedEvent TimeTableSelectedItemEvent = EventManager.RegisterRoutedEvent(
            "TimeTableSelectedItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EpgTimeTable));

        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent(
            "CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EpgTimeTable));

        public EpgTimeTable()
        {
            InitializeComponent();
            Root.DataContext = this;
            // Each control gets its own dictionary as a local value; a dictionary given as the
            // default in the metadata would be shared by every instance. This assignment runs
            // OnDayChanged, which finds no "" key and leaves the list empty.
            EpgData = new Dictionary<string, List<MagEpgDataTableItem>>();
        }

        public Dictionary<string, List<MagEpgDataTableItem>> EpgData
        {
            get => (Dictionary<string, List<MagEpgDataTableItem>>)GetValue(EpgDataProperty);
            set => SetValue(EpgDataProperty, value);
        }

        /// <summary>The key of the day shown (ConstantStrings.EpgNameToday, which is "Today", and the other day keys), or empty for none.</summary>
        public string SelectedEpgData
        {
            get => (string)GetValue(SelectedEpgDataProperty);
            set => SetValue(SelectedEpgDataProperty, value);
        }

        public bool IsCheckedToday
        {
            get => (bool)GetValue(IsCheckedTodayProperty);
            set => SetValue(IsCheckedTodayProperty, value);
        }

        public Visibility YesterdayVisibility
        {
            get => (Visibility)GetValue(YesterdayVisibilityProperty);
            set => SetValue(YesterdayVisibilityProperty, value);
        }

        public Visibility AfterYesterdayVisibility
        {
            get => (Visibility)GetValue(AfterYesterdayVisibilityProperty);
            set => SetValue(AfterYesterdayVisibilityProperty, value);
        }

        public Visibility OldYesterdayVisibility
        {
            get => (Visibility)GetValue(OldYesterdayVisibilityProperty);
            set => SetValue(OldYesterdayVisibilityProperty, value);
        }

        public string AfterYesterdayName
        {
            get => (string)GetValue(AfterYesterdayNameProperty);
            set => SetValue(AfterYesterdayNameProperty, value);
        }

        public string OldYesterdayName
        {
            get => (string)GetValue(OldYesterdayNameProperty);
            set => SetValue(OldYesterdayNameProperty, value);
        }

        public string EpgChannelName
        {
            get => (string)GetValue(EpgChannelNameProperty);
            set => SetValue(EpgChannelNameProperty, value);
        }

        public Visibility LogoVisibility
        {
            get => (Visibility)GetValue(LogoVisibilityProperty);
            set => SetValue(LogoVisibilityProperty, value);
        }

        public event RoutedEventHandler TimeTableSelectedItem
        {
            add { AddHandler(TimeTableSelectedItemEvent, value); }
            remove { RemoveHandler(TimeTableSelectedItemEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        /// <summary>
        /// The callback reads both current values instead of e.NewValue, so it serves either
        /// property. For example, with "Today" and "Yesterday" held and "Yesterday" selected, that
        /// list shows; selecting the absent "OldYesterday" clears the list to null.
        /// </summary>
        private static void OnDayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (EpgTimeTable)d;
            string key = view.SelectedEpgData;
            // The null check on the key is needed because Dictionary.TryGetValue throws on a null
            // key, which a tab with no Tag would give.
            view.DayItems.ItemsSource = key != null && view.EpgData != null && view.EpgData.TryGetValue(key, out var items) ? items : null;
        }

        private void Day_OnChecked(object sender, RoutedEventArgs e)
        {
            // The tab's Tag holds its day key; a Tag that is not a string throws here.
            SelectedEpgData = (string)((RadioButton)sender).Tag;
        }

        private void DayItems_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement walks up from the clicked element to its row; a double-click on
            // empty space or outside any row finds none and raises nothing.
            if (ItemsControl.ContainerFromElement(DayItems, (DependencyObject)e.OriginalSource) is ListBoxItem row)
            {
                // The row's content, the MagEpgDataTableItem, is passed as the event source, so
                // handlers read it from Source or OriginalSource.
                RaiseEvent(new RoutedEventArgs(TimeTableSelectedItemEvent, row.Content));
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelClickEvent));
        }
    }
}
