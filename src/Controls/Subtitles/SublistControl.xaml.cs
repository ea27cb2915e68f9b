using System;
using System.Windows;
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
                OnPropertyRaised(nameof(DownloadState));
            }
        }

        public IRelayCommand DownloadCommand => new RelayCommand(Download);

        public async void Download()
        {
            var subtitleLocation = MainWindow.ConfigMng.Instance.SubtitleLocation;
            DownloadState = "Downloading...";
            var file = await _subtitles.Download(subtitleLocation);
            DownloadState = file != null ? "Complete!!!" : "Fail!!!";
            DownloadCompleteAction?.Invoke(file);
        }

        public libmpv.OpenSubtitles.Models.Subtitles Subtitle => _subtitles;
    }
}
