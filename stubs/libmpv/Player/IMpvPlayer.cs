// Stand-in for the player interface of the mpv wrapper library (libmpv.Player), which is not part of
// this program's source: the members the page calls on its player.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using libmpv.Helpers;
using libmpv.Player.AudioDevice;

namespace libmpv.Player
{
    public interface IMpvPlayer
    {
        event EventHandler MediaLoaded;
        event EventHandler MediaPaused;
        event EventHandler MediaResumed;
        event EventHandler MediaFinished;
        event EventHandler<MpvErrorEventArgs> MediaError;

        MpvApi Api { get; }
        double MaxVolume { get; set; }
        double Volume { get; set; }
        bool IsMuted { get; set; }
        bool IsMediaLoaded { get; }
        bool IsPlaying { get; }
        bool IsPausedForCache { get; }
        bool IsRecording { get; }
        double Duration { get; }
        double Position { get; set; }
        string MediaTitle { get; }
        string CurrentUrl { get; }
        string UserAgent { get; set; }
        int NetworkTimeout { get; set; }
        string HttpProxy { get; set; }
        long OsdFontSize { get; set; }
        string OsdColor { get; set; }
        long OsdBorderSize { get; set; }
        string OsdBorderColor { get; set; }
        string AudioDevice { get; set; }
        string AspectRatio { get; set; }
        long Contrast { get; set; }
        long Brightness { get; set; }
        long Saturation { get; set; }
        long Hue { get; set; }
        bool IsDeinterlace { get; set; }
        bool IsAddedSub { get; }
        int SubFontSize { get; set; }
        int SubPos { get; set; }
        double SubDelay { get; set; }
        int SubSeek { get; set; }
        Dictionary<TrackType, Dictionary<string, string>> TrackList { get; }
        string VideoTrack { get; set; }
        string AudioTrack { get; set; }
        string SubtitleTrack { get; set; }

        void Load(string url, string title, bool replace);
        void Pause();
        void Resume();
        void Stop();
        void Quit();
        Task SeekAsync(double seconds, bool backward = false);
        void ShowText(string text, int duration = 0);
        void ShowInfo();
        void LoadConfig(string path);
        void LoadScripts(string path);
        List<AudioDeviceInfo> AudioDeviceList();
        void AddSubtitle(string path);
        void RemoveSubtitle();
        void TakeSnapshot(string filePath);
        void StartRecording(string path);
        void StopRecording();
    }

    public enum KeepOpen
    {
        No,
        Yes
    }

    /// <summary>The kinds of track in TrackList.</summary>
    public enum TrackType
    {
        Video,
        Audio,
        Sub
    }

    public class MpvErrorEventArgs : EventArgs
    {
        public MpvErrorEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace libmpv.Player.AudioDevice
{
    /// <summary>One entry of the audio device list: the device's name and its readable description.</summary>
    public class AudioDeviceInfo
    {
        public string name;
        public string description;
    }
}

namespace libmpv.Helpers
{
    /// <summary>The player's property interface: options set by their mpv names, kept as given.</summary>
    public class MpvApi
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public void SetPropertyString(string name, string value)
        {
            lock (_properties)
            {
                // This stub only stores the value, and nothing in it reads the value back, so no
                // option reaches an mpv engine. In mpv, setting a property by name changes the
                // running player.
                _properties[name] = value;
            }
        }
    }
}
