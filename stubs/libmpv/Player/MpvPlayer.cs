// Stand-in for the mpv player of the mpv wrapper library (libmpv.Player). mpv is a video engine and
// renderer, which is not rebuilt here: this player decodes and draws nothing. It keeps the state the page
// reads (loaded, playing, paused, volume, mute, tracks, position, subtitle settings, recording) and raises
// the events a player raises, on the thread that created it. Load opens a local file that exists or an
// http(s) address that answers: MediaLoaded, then MediaResumed when playback starts; anything else gives
// MediaError with the reason. The position runs with the clock while playing. The duration of a local
// file is read from its headers (TagLibSharp); when the position reaches it, MediaFinished is raised. An
// address has no known duration (0, as for a live stream) and never finishes. Without a picture there is no snapshot (TakeSnapshot throws), and recording is kept as a
// state only; no file is written.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using libmpv.Helpers;
using libmpv.Player.AudioDevice;

namespace libmpv.Player
{
    public sealed class MpvPlayer : IMpvPlayer
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly object _gate = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private readonly Dictionary<string, string> _subtitles = new Dictionary<string, string>();
        private double _position;
        private double _volume = 100d;
        private int _loadId;
        private bool _paused;
        private Timer _endTimer;

        public event EventHandler MediaLoaded;
        public event EventHandler MediaPaused;
        public event EventHandler MediaResumed;
        public event EventHandler MediaFinished;
        public event EventHandler<MpvErrorEventArgs> MediaError;

        public bool Loop { get; set; }
        public bool AutoPlay { get; set; }
        public KeepOpen KeepOpen { get; set; }
        public MpvApi Api { get; } = new MpvApi();
        public double MaxVolume { get; set; } = 100d;
        public double Volume { get => _volume; set => _volume = Math.Max(0d, Math.Min(value, MaxVolume)); }
        public bool IsMuted { get; set; }
        public bool IsMediaLoaded { get; private set; }
        public bool IsPlaying => IsMediaLoaded && !_paused;
        public bool IsPausedForCache { get; private set; }
        public bool IsRecording { get; private set; }
        public double Duration { get; private set; }
        public string MediaTitle { get; private set; }
        public string CurrentUrl { get; private set; }
        public string UserAgent { get; set; }
        public int NetworkTimeout { get; set; }
        public string HttpProxy { get; set; }
        public long OsdFontSize { get; set; }
        public string OsdColor { get; set; }
        public long OsdBorderSize { get; set; }
        public string OsdBorderColor { get; set; }
        public string AudioDevice { get; set; } = "auto";
        public string AspectRatio { get; set; }
        public long Contrast { get; set; }
        public long Brightness { get; set; }
        public long Saturation { get; set; }
        public long Hue { get; set; }
        public bool IsDeinterlace { get; set; }
        public int SubFontSize { get; set; } = 55;
        public int SubPos { get; set; } = 100;
        public double SubDelay { get; set; }
        public int SubSeek { get; set; }
        public string VideoTrack { get; set; }
        public string AudioTrack { get; set; }
        public string SubtitleTrack { get; set; }

        public bool IsAddedSub
        {
            get
            {
                lock (_gate) return _subtitles.Count > 0;
            }
        }

        /// <summary>Per kind, the tracks by shown name, with their ids as values. Only added subtitle files are known.</summary>
        public Dictionary<TrackType, Dictionary<string, string>> TrackList
        {
            get
            {
                lock (_gate)
                {
                    var tracks = new Dictionary<TrackType, Dictionary<string, string>>();
                    if (!IsMediaLoaded) return tracks;
                    tracks[TrackType.Video] = new Dictionary<string, string>();
                    tracks[TrackType.Audio] = new Dictionary<string, string>();
                    tracks[TrackType.Sub] = new Dictionary<string, string>(_subtitles);
                    return tracks;
                }
            }
        }

        public double Position
        {
            get
            {
                lock (_gate) return IsMediaLoaded ? _position + _clock.Elapsed.TotalSeconds : 0d;
            }
            set
            {
                lock (_gate)
                {
                    if (!IsMediaLoaded) return;
                    _position = Math.Max(0d, value);
                    if (_clock.IsRunning) _clock.Restart(); else _clock.Reset();
                }
            }
        }

        /// <summary>Opens the media in place of the current one; the answer comes as MediaLoaded or MediaError.</summary>
        public void Load(string url, string title, bool replace)
        {
            int id;
            lock (_gate)
            {
                Unload();
                id = _loadId;
                CurrentUrl = url;
                MediaTitle = string.IsNullOrEmpty(title) ? url : title;
                IsPausedForCache = true;
                _paused = !AutoPlay;
            }
            string userAgent = UserAgent, proxy = HttpProxy;
            int timeout = NetworkTimeout;
            Task.Run(async () =>
            {
                string error = await CheckSourceAsync(url, userAgent, proxy, timeout);
                double duration = error == null ? ReadDuration(url) : 0d;
                bool playing;
                lock (_gate)
                {
                    if (id != _loadId) return;
                    IsPausedForCache = false;
                    IsMediaLoaded = error == null;
                    Duration = duration;
                    if (duration > 0d) _endTimer = new Timer(CheckEnd, id, 500, 500);
                    playing = IsPlaying;
                    if (playing) _clock.Start();
                }
                if (error != null)
                {
                    Raise(MediaError, new MpvErrorEventArgs(error));
                    return;
                }
                Raise(MediaLoaded, EventArgs.Empty);
                Raise(playing ? MediaResumed : MediaPaused, EventArgs.Empty);
            });
        }

        /// <summary>The length of a local media file from its headers; 0 when it is not known.</summary>
        private static double ReadDuration(string url)
        {
            try
            {
                using (TagLib.File file = TagLib.File.Create(url))
                    return file.Properties?.Duration.TotalSeconds ?? 0d;
            }
            catch (Exception)
            {
                return 0d;
            }
        }

        /// <summary>Raises MediaFinished when the playing position reaches the duration, and pauses at the end.</summary>
        private void CheckEnd(object loadId)
        {
            lock (_gate)
            {
                if ((int)loadId != _loadId || !IsPlaying || Position < Duration) return;
                _paused = true;
                _position = Duration;
                _clock.Reset();
            }
            Raise(MediaFinished, EventArgs.Empty);
        }

        private static async Task<string> CheckSourceAsync(string url, string userAgent, string proxy, int timeoutSeconds)
        {
            if (string.IsNullOrWhiteSpace(url)) return "No media address was given.";
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.IsFile)
            {
                string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                return File.Exists(path) ? null : "File not found: " + path;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return "The player stand-in opens local files and http(s) addresses only: " + uri.Scheme;
            }
            try
            {
                using (HttpClient client = HttpWeb.HttpWebClient.CreateClient(proxy))
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    if (timeoutSeconds > 0) client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
                    if (!string.IsNullOrEmpty(userAgent)) request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                    using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                    {
                        return response.IsSuccessStatusCode ? null : "HTTP error " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                return e.Message;
            }
        }

        public void Pause()
        {
            lock (_gate)
            {
                if (_paused) return;
                _paused = true;
                if (!IsMediaLoaded) return;
                _position += _clock.Elapsed.TotalSeconds;
                _clock.Reset();
            }
            Raise(MediaPaused, EventArgs.Empty);
        }

        public void Resume()
        {
            lock (_gate)
            {
                if (!_paused) return;
                _paused = false;
                if (!IsMediaLoaded) return;
                _clock.Start();
            }
            Raise(MediaResumed, EventArgs.Empty);
        }

        /// <summary>Unloads the media (no event, as a stop is no end of the media).</summary>
        public void Stop()
        {
            lock (_gate)
            {
                Unload();
                CurrentUrl = null;
                MediaTitle = null;
            }
        }

        public void Quit() => Stop();

        private void Unload()
        {
            _loadId++;
            IsMediaLoaded = false;
            IsPausedForCache = false;
            IsRecording = false;
            _position = 0d;
            Duration = 0d;
            _endTimer?.Dispose();
            _endTimer = null;
            _clock.Reset();
            _subtitles.Clear();
            SubtitleTrack = null;
        }

        public Task SeekAsync(double seconds, bool backward = false)
        {
            Position += backward ? -seconds : seconds;
            return Task.CompletedTask;
        }

        /// <summary>On-screen text: nothing is drawn.</summary>
        public void ShowText(string text, int duration = 0)
        {
        }

        /// <summary>On-screen stream information: nothing is drawn.</summary>
        public void ShowInfo()
        {
        }

        /// <summary>mpv's config file configures the engine, which the stand-in does not have.</summary>
        public void LoadConfig(string path)
        {
        }

        /// <summary>mpv's scripts run inside the engine, which the stand-in does not have.</summary>
        public void LoadScripts(string path)
        {
        }

        /// <summary>Only mpv's default output, "auto", is known to the stand-in.</summary>
        public List<AudioDeviceInfo> AudioDeviceList() =>
            new List<AudioDeviceInfo> { new AudioDeviceInfo { name = "auto", description = "Autoselect device" } };

        /// <summary>Adds the subtitle file as a track and selects it.</summary>
        public void AddSubtitle(string path)
        {
            if (!File.Exists(path)) return;
            lock (_gate)
            {
                string name = Path.GetFileName(path);
                _subtitles[name] = (_subtitles.Count + 1).ToString();
                SubtitleTrack = name;
            }
        }

        /// <summary>Removes the selected subtitle track.</summary>
        public void RemoveSubtitle()
        {
            lock (_gate)
            {
                if (SubtitleTrack != null) _subtitles.Remove(SubtitleTrack);
                SubtitleTrack = null;
            }
        }

        public void TakeSnapshot(string filePath) =>
            throw new NotSupportedException("The player stand-in draws no video, so it has no picture to save.");

        public void StartRecording(string path) => IsRecording = true;

        public void StopRecording() => IsRecording = false;

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs => Post(() => handler?.Invoke(this, args));

        private void Raise(EventHandler handler, EventArgs args) => Post(() => handler?.Invoke(this, args));

        private void Post(Action action)
        {
            if (_context != null) _context.Post(_ => action(), null);
            else action();
        }
    }
}
