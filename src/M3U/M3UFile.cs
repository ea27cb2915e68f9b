/*
 * Loads M3U playlists (a file, an address fetched with a user agent, or an open stream) into
 * M3UEntry rows through the parser of M3UHelpers, and reads the account behind an Xtream
 * playlist address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U;

public sealed class M3UFile : IM3UFile
{
    public static readonly M3UFile Instance = new M3UFile();

    /// <summary>
    /// The first line of every M3U playlist; also the site name under which the page saves a
    /// local playlist.
    /// </summary>
    public static readonly string Start = "#EXTM3U";

    public Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct)
    {
        return LoadAsync(file, null, ct);
    }

    public Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct)
    {
        return LoadAsync(url, Constants.ConnectClient(userAgent), ct);
    }

    public async Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        List<M3UEntry> entries = null;
        M3UHelpers.AnalyzeM3UData(await reader.ReadToEndAsync(ct), ref entries);
        return entries;
    }

    /// <summary>
    /// An Xtream playlist address (…/get.php?username=…&amp;password=…) answers its account
    /// through player_api.php beside it; a refused login or any other address has none (null).
    /// </summary>
    public async Task<MagUserInfo> GetUserInfoAsync(string url, string userAgent, CancellationToken ct)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.AbsolutePath.EndsWith("/get.php", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var query = HttpUtility.ParseQueryString(uri.Query);
        var api = new UriBuilder(uri)
        {
            Path = uri.AbsolutePath.Substring(0, uri.AbsolutePath.Length - "get.php".Length) + "player_api.php",
            Query = $"username={Uri.EscapeDataString(query["username"] ?? "")}&password={Uri.EscapeDataString(query["password"] ?? "")}"
        };
        try
        {
            using var json = JsonDocument.Parse(await Constants.ConnectClient(userAgent).GetStringAsync(api.Uri, ct));
            var user = json.RootElement.GetProperty("user_info");
            string Text(string name) => !user.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null ? null : value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            // A refused login answers "auth": 0 and no account.
            return Text("auth") == "0" ? null : new MagUserInfo
            {
                status = Text("status"),
                active_cons = Text("active_cons"),
                max_connections = Text("max_connections"),
                exp_date = Text("exp_date"),
                username = Text("username"),
                password = Text("password")
            };
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static async Task<List<M3UEntry>> LoadAsync(string address, HttpClient client, CancellationToken ct)
    {
        var content = await M3UHelpers.GetM3ULinkContentAsync(address, client, ct);
        if (content.Error != M3ULinkContent.Ok)
        {
            return null;
        }

        List<M3UEntry> entries = null;
        M3UHelpers.AnalyzeM3UData(content.Playlist, ref entries);
        return entries;
    }
}
