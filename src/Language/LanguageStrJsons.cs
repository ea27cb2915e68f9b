/*
 * Language keys used by the player page. The *Key members are shown as they are.
 */
// ReSharper disable CheckNamespace

namespace belreren.Language;

public static class LanguageStrJsons
{
    /// <summary>
    /// Each value must match a key in Language/en.json exactly, case included, because
    /// LanguageManager looks it up in a dictionary with the default comparer. A value the file
    /// lacks comes back as the key text itself, not as an error.
    /// </summary>
    public const string CopiedToClipboardString = "CopiedToClipboard";
    public const string ErrorCaptureScreenString = "ErrorCaptureScreen";
    public const string ErrorTypeString = "ErrorType";
    public const string NotValidPlaylistString = "NotValidPlaylist";
    public const string PlaylistUpdateSucceeded = "PlaylistUpdateSucceeded";
    public const string ScreenshotCapturedString = "ScreenshotCaptured";
    public const string StartAutomatedRecording = "StartAutomatedRecording";
    public const string StopAutomatedRecording = "StopAutomatedRecording";
    public const string SubtitleHasUploadedString = "SubtitleHasUploaded";
    public const string ThePlaylistAlsoUpToDateMsgString = "ThePlaylistAlsoUpToDate";

    /// <summary>
    /// VodKey is all capitals ("VOD"), so any lookup of it must be spelled that way too.
    /// </summary>
    public const string LiveKey = "Live";
    public const string SeriesKey = "Series";
    public const string VodKey = "VOD";
}
