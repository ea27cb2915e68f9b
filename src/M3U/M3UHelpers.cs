/*
 * Reads the text of an M3U playlist from a file or an address and turns it into M3UEntry rows.
 * This is the one playlist parser of the program: M3UFile and the page's open paths both use it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;

namespace belreren.M3U;

/// <summary>
/// The text of a playlist, or the reason it could not be had (Error is 0 when Playlist holds it).
/// </summary>
public sealed class M3ULinkContent
{
    public const int Ok = 0;
    public const int FileNotFound = 1;
    public const int HttpFailed = 2;
    public const int NotM3U = 3;

    public int Error { get; set; }

    public string Playlist { get; set; }
}

public static class M3UHelpers
{
    private static readonly Regex Attribute = new Regex("([\\w-]+)=\"([^\"]*)\"", RegexOptions.Compiled);

    /// <summary>
    /// Gets the text of a playlist: an http(s) address through the given client, anything else
    /// as a local file. A text that does not start with #EXTM3U is not a playlist.
    /// </summary>
    public static async Task<M3ULinkContent> GetM3ULinkContentAsync(string url, HttpClient client, CancellationToken ct = default)
    {
        var isHttp = Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        if (!isHttp && !File.Exists(url))
        {
            return new M3ULinkContent { Error = M3ULinkContent.FileNotFound };
        }

        string text;
        try
        {
            text = isHttp ? await client.GetStringAsync(uri, ct) : await File.ReadAllTextAsync(url, ct);
        }
        catch (Exception) when (isHttp)
        {
            return new M3ULinkContent { Error = M3ULinkContent.HttpFailed };
        }

        if (text == null || !text.TrimStart().StartsWith(M3UFile.Start, StringComparison.OrdinalIgnoreCase))
        {
            return new M3ULinkContent { Error = M3ULinkContent.NotM3U };
        }

        return new M3ULinkContent { Error = M3ULinkContent.Ok, Playlist = text };
    }

    /// <summary>
    /// Reads the #EXTINF lines (tvg-id, tvg-name, tvg-logo, group-title and the title after the
    /// comma) and the address line that follows each into rows. The playlist is VOD or Series when
    /// every address is of a film or of a series (Xtream's /movie/ and /series/ paths), else Live.
    /// </summary>
    public static M3U_SourceType AnalyzeM3UData(string playlist, ref List<M3UEntry> entries)
    {
        entries = new List<M3UEntry>();
        Dictionary<string, string> attributes = null;
        string title = null;
        foreach (var text in playlist.Split('\n'))
        {
            var line = text.Trim();
            if (line.StartsWith("#EXTINF:", StringComparison.OrdinalIgnoreCase))
            {
                // The title follows the first comma that is not inside a quoted attribute value.
                var comma = -1;
                var quoted = false;
                for (var i = 8; i < line.Length && comma == -1; i++)
                {
                    if (line[i] == '"') quoted = !quoted;
                    else if (line[i] == ',' && !quoted) comma = i;
                }

                title = comma == -1 ? null : line.Substring(comma + 1).Trim();
                attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match match in Attribute.Matches(comma == -1 ? line : line.Substring(0, comma)))
                {
                    attributes[match.Groups[1].Value] = match.Groups[2].Value;
                }
            }
            else if (line.Length > 0 && line[0] != '#')
            {
                string Get(string key) => attributes != null && attributes.TryGetValue(key, out var value) && value.Length > 0 ? value : null;
                entries.Add(new M3UEntry
                {
                    Index = entries.Count,
                    Title = string.IsNullOrEmpty(title) ? Get("tvg-name") ?? line : title,
                    Url = line,
                    LogoUrl = Get("tvg-logo"),
                    Id = Get("tvg-id"),
                    Category = Get("group-title"),
                    UrlType = UrlTypeEnum.Live
                });
                attributes = null;
                title = null;
            }
        }

        if (entries.Count > 0 && entries.TrueForAll(e => e.Url.Contains("/movie/", StringComparison.OrdinalIgnoreCase)))
        {
            return M3U_SourceType.VOD;
        }

        return entries.Count > 0 && entries.TrueForAll(e => e.Url.Contains("/series/", StringComparison.OrdinalIgnoreCase)) ? M3U_SourceType.Series : M3U_SourceType.Live;
    }
}
