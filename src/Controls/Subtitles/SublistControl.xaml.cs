/*
 * Searches OpenSubtitles and turns each result into a bindable row that can download its file.
 * SearchButton_OnClick awaits the search, wraps every result in a SubtitleEntry and subscribes to
 * its completion. When an entry's Download finishes, the path it got, or null on failure, travels
 * out as the FilePath of a bubbling DownloadedSub event. StatusText tracks the search, and each
 * row's DownloadState tracks its download.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using belreren.Classes;

namespace belreren.Controls.Subtitles
{
    public class DownloadedSubEventArgs : RoutedEventArgs
    {
        public DownloadedSubEventArgs(RoutedEvent routedEvent, string filePath) : base(routedEvent)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }

    public class SubtitleEntry : Notify.NotifyPropertyBase
    {
        private readonly libmpv.OpenSubtitles.Models.Subtitles _subtitles;

        /// <summary>
        /// Invoked once per finished Download with the saved path; SublistControl turns it into a
        /// routed event.
        /// </summary>
        public event Action<string> DownloadCompleteAction;

        public SubtitleEntry(libmpv.OpenSubtitles.Models.Subtitles subtitles)
        {
            _subtitles = subtitles;
        }
        public string Name => _subtitles.SubFileName;

        public string Language => _subtitles.LanguageName;

        public string Rating => _subtitles.SubRating;

        public string Release => _subtitles.MovieReleaseName;

        private string _downloadState;

        public string DownloadState
        {
            get => _downloadState;
            set
            {
                _downloadState = value;
                // Raises change notification so the row's status text in the list updates during a
                // download.
                OnPropertyRaised(nameof(DownloadState));
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand bound to Download.
        /// </summary>
        public IRelayCommand DownloadCommand => new RelayCommand(Download);

        public async void Download()
        {
            // Files go to the folder in the app configuration, read at the moment of each
            // download.
            var subtitleLocation = MainWindow.ConfigMng.Instance.SubtitleLocation;
            DownloadState = "Downloading...";
            var file = await _subtitles.Download(subtitleLocation);
            // A null path marks a failed download, yet the completion action still fires with it,
            // so DownloadedSub handlers can receive a null FilePath.
            DownloadState = file != null ? "Complete!!!" : "Fail!!!";
            DownloadCompleteAction?.Invoke(file);
        }

        public libmpv.OpenSubtitles.Models.Subtitles Subtitle => _subtitles;
    }

    /// <summary>
    /// The subtitle download panel: searches OpenSubtitles for the text in SubSearchText, lists
    /// the SubtitleEntry rows with their download command, raises DownloadedSub with the file of
    /// each finished download, and CancelClick from Cancel.
    /// </summary>
    public partial class SublistControl : UserControl
    {
        public static readonly DependencyProperty SubSearchTextProperty = DependencyProperty.Register(
            nameof(SubSearchText), typeof(string), typeof(SublistControl));

        public static readonly RoutedEvent DownloadedSubEvent = EventManager.RegisterRoutedEvent(
            "DownloadedSub", RoutingStrategy.Bubble, typeof(DownloadedSubEventHandler), typeof(SublistControl));

        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent(
            "CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SublistControl));

        public SublistControl()
        {
            InitializeComponent();
            // Bindings under Root resolve against this control, for example SubSearchText, while
            // the control's own DataContext is left untouched.
            Root.DataContext = this;
        }

        public string SubSearchText
        {
            get => (string)GetValue(SubSearchTextProperty);
            set => SetValue(SubSearchTextProperty, value);
        }

        public event DownloadedSubEventHandler DownloadedSub
        {
            add { AddHandler(DownloadedSubEvent, value); }
            remove { RemoveHandler(DownloadedSubEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        private async void SearchButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Cleared first so stale rows never stay beside the new status text, even when the
            // search fails.
            SubList.ItemsSource = null;
            StatusText.Text = "Searching...";
            List<libmpv.OpenSubtitles.Models.Subtitles> found;
            try
            {
                found = await libmpv.OpenSubtitles.OpenSubtitlesClient.SearchAsync(SubSearchText);
            }
            catch (Exception)
            {
                // Any search error ends here with an empty list; no exception leaves the handler.
                StatusText.Text = "Search failed";
                return;
            }

            var entries = new List<SubtitleEntry>();
            foreach (var subtitle in found)
            {
                var entry = new SubtitleEntry(subtitle);
                entry.DownloadCompleteAction += file => RaiseEvent(new DownloadedSubEventArgs(DownloadedSubEvent, file));
                entries.Add(entry);
            }
            SubList.ItemsSource = entries;
            // Shows the row count, such as "12 found", or "0 found" when nothing matches.
            StatusText.Text = $"{entries.Count} found";
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // No source is given; RaiseEvent makes this control the source.
            RaiseEvent(new RoutedEventArgs(CancelClickEvent));
        }
    }
}
