/*
 * Program-wide values: the media formats the player opens, and the HTTP client used to fetch
 * playlists.
 */
using System.Collections.Generic;
using System.Net.Http;

public static class Constants
{
    public const string HttpClientUserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64)";

    /// <summary>
    /// File extensions (upper case, with the dot) that the player opens when dropped or chosen.
    /// </summary>
    public static readonly IEnumerable<string> DropFormats = new[]
    {
        ".MP4", ".MKV", ".AVI", ".MOV", ".WMV", ".FLV", ".WEBM", ".M4V", ".MPG", ".MPEG", ".TS", ".M2TS",
        ".3GP", ".VOB", ".MP3", ".AAC", ".FLAC", ".WAV", ".OGG", ".OPUS", ".M4A", ".WMA"
    };

    public const string OfdFormats =
        "Media Files|*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.flv;*.webm;*.m4v;*.mpg;*.mpeg;*.ts;*.m2ts;*.3gp;*.vob;*.mp3;*.aac;*.flac;*.wav;*.ogg;*.opus;*.m4a;*.wma|" +
        "Playlists (*.m3u, *.m3u8)|*.m3u;*.m3u8|" +
        "All Files (*.*)|*.*";

    public static readonly string[] LiveCategoryIds = new string[0];

    public static HttpClient ConnectClient(string userAgent)
    {
        var client = new HttpClient();
        client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
        return client;
    }
}
