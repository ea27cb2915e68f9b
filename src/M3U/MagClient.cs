/*
 * The MAC-portal client. It logs a MAC account in to its portal (a handshake for the token, then the
 * profile, with the account's MAC, device values, user agents, proxy and request method), sends the
 * token with every later request, and reads the portal's genres, channels, films, series, links,
 * programme guide and account information. The portal answers JSON wrapped in {"js": …}.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using belreren.Classes;
using belreren.Config;
using belreren.M3U.Models;
using belreren.M3U.Xtream;
using belreren.M3U.Xtream.Entities;

// ReSharper disable CheckNamespace

namespace belreren.M3U;

public sealed class MagClient : PlaylistProvider
{
    private const string StbUserAgent = "Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 4 rev: 2716 Mobile Safari/533.3";

    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Converters = { new TextConverter() }
    };

    private Account _account;
    private HttpClient _http;
    private HttpRequestMethods _requestMethod;
    private string _portalUrl;
    private string _userAgent;
    private string _cookie;
    private string _token;

    public static MagClient Instance { get; } = new MagClient();

    /// <summary>
    /// Handshake and profile, then the live genres (Entry), the VOD and series categories and the
    /// account information. Null when the portal refuses the account.
    /// </summary>
    public async Task<PlaylistData> LoginAsync(Account account, CancellationToken ct)
    {
        _account = account;
        _requestMethod = account.RequestMethod?.StartsWith("G", StringComparison.OrdinalIgnoreCase) == true ? HttpRequestMethods.Get : HttpRequestMethods.Post;
        _userAgent = string.IsNullOrWhiteSpace(account.UserAgent) ? StbUserAgent : account.UserAgent.Trim();
        _cookie = "mac=" + Escape(account.Mac?.Trim()) + "; stb_lang=en; timezone=" + Escape(string.IsNullOrWhiteSpace(account.TimeZone) ? "UTC" : account.TimeZone.Trim());
        var handler = new HttpClientHandler { UseCookies = false };
        if (Uri.TryCreate(account.HttpProxy?.Trim(), UriKind.Absolute, out Uri proxy) && proxy.Scheme.StartsWith("http"))
        {
            handler.Proxy = new WebProxy(proxy);
            handler.UseProxy = true;
        }
        _http?.Dispose();
        _http = new HttpClient(handler);
        PlaylistInfo.IsMagAccount = false;

        if (!await HandshakeAsync(ct))
        {
            return null;
        }
        var genres = Read<List<MagGenre>>(await RequestAsync("type=itv&action=get_genres", ct)) ?? new List<MagGenre>();
        var vodCategories = Read<List<MagCategory>>(await RequestAsync("type=vod&action=get_categories", ct));
        var seriesCategories = Read<List<MagCategory>>(await RequestAsync("type=series&action=get_categories", ct));
        MagUserInfo accountInfo = await LoadPlayerAPI(account.Address, ct);
        PlaylistInfo.IsMagAccount = true;
        return new PlaylistData(null, genres, vodCategories, seriesCategories, null, PortalType.Mac, accountInfo);
    }

    /// <summary>
    /// Takes a new token from the portal and has the account's profile accepted with it. The
    /// portal address is tried as given when it names a .php file, else as portal.php and
    /// server/load.php beside its /c/ folder.
    /// </summary>
    public async Task<bool> HandshakeAsync(CancellationToken ct)
    {
        _token = null;
        if (_account == null)
        {
            return false;
        }
        string address = _account.Address?.Trim() ?? string.Empty;
        string[] urls = address.EndsWith(".php", StringComparison.OrdinalIgnoreCase)
            ? new[] { address }
            : new[] { PortalBase(address) + "portal.php", PortalBase(address) + "server/load.php" };
        foreach (string url in urls)
        {
            _portalUrl = url;
            _token = Text(await RequestAsync("type=stb&action=handshake&token=", ct), "token");
            if (!string.IsNullOrEmpty(_token))
            {
                break;
            }
        }
        if (string.IsNullOrEmpty(_token))
        {
            return false;
        }
        JsonNode profile = await RequestAsync("type=stb&action=get_profile&hd=1&auth_second_step=1&num_banks=2"
            + "&sn=" + Escape(_account.SerialNumber) + "&stb_type=" + Escape(_account.StbModel) + "&ver=" + Escape(_account.Firmware)
            + "&device_id=" + Escape(_account.DeviceID) + "&device_id2=" + Escape(_account.DeviceID2), ct);
        if (string.IsNullOrEmpty(Text(profile, "id")))
        {
            _token = null;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Logs the account in again, for a fresh token and lists.
    /// </summary>
    public async Task LoadSourcesAsync(CancellationToken ct)
    {
        if (_account != null)
        {
            await LoginAsync(_account, ct);
        }
    }

    /// <summary>
    /// Page 0: the channels of a live genre ("*" = all). Page 1 or more: the films of a VOD
    /// category from that page on.
    /// </summary>
    public Task<PlaylistData> LoadPlaylistAsync(string category, int page, CancellationToken ct)
    {
        return page == 0
            ? LoadRowsAsync("type=itv&action=get_ordered_list&genre=" + Escape(category), 1, UrlTypeEnum.Live, null, true, ct)
            : LoadRowsAsync("type=vod&action=get_ordered_list&category=" + Escape(category), page, UrlTypeEnum.Vod, null, true, ct);
    }

    /// <summary>
    /// The series drill-down, seriesId being the row's StreamType and extraInfo its Id: mode 1
    /// lists the series of the category seriesId, mode 2 the seasons of the series seriesId, mode 3
    /// the episodes of the season extraInfo (Url = the cmd for create_link, Id = the episode).
    /// </summary>
    public Task<PlaylistData> LoadPlaylistAsync(string title, string extraInfo, string seriesId, int mode, CancellationToken ct)
    {
        switch (mode)
        {
            case 1:
                return LoadRowsAsync("type=series&action=get_ordered_list&category=" + Escape(seriesId), 1, UrlTypeEnum.Series, null, false, ct);
            case 2:
                return LoadRowsAsync("type=series&action=get_ordered_list&movie_id=" + Escape(seriesId), 1, UrlTypeEnum.Series, seriesId, false, ct);
            default:
                return LoadRowsAsync("type=series&action=get_ordered_list&movie_id=" + Escape(seriesId) + "&season_id=" + Escape(extraInfo), 1, UrlTypeEnum.Series, seriesId, true, ct);
        }
    }

    /// <summary>
    /// Every channel of the portal.
    /// </summary>
    public Task<PlaylistData> LoadPortalPlaylistAsync(string url, CancellationToken ct)
    {
        return LoadRowsAsync("type=itv&action=get_all_channels", 1, UrlTypeEnum.Live, null, true, ct);
    }

    /// <summary>
    /// An M3U playlist at an address, fetched with the account's user agent.
    /// </summary>
    public async Task<PlaylistData> LoadUrlPlaylistAsync(string url, CancellationToken ct)
    {
        List<M3UEntry> entries = await M3UFile.Instance.LoadFromUrlAsync(url, _userAgent ?? StbUserAgent, ct);
        return new PlaylistData(null, entries, null, null, null, PortalType.Playlist, null);
    }

    /// <summary>
    /// Ends the session of the open account: nothing is answered for it until the next login.
    /// </summary>
    public void Logout()
    {
        _account = null;
        _token = null;
        PlaylistInfo.IsMagAccount = false;
    }

    /// <summary>
    /// The open account's information (status, expiry, connections); null when no MAC account is open.
    /// </summary>
    public async Task<MagUserInfo> LoadPlayerAPI(string url, CancellationToken ct)
    {
        return _account == null ? null : Read<MagUserInfo>(await RequestAsync("type=account_info&action=get_main_info", ct));
    }

    /// <summary>
    /// Has the portal make a playable link (create_link) for a channel, a film, an episode (series
    /// = its number) or an archived programme, with the guide of the channel id for the live kinds.
    /// Null when the portal gives no link.
    /// </summary>
    public async Task<PlayEntry> BuildStreamAsync(UrlTypeEnum urlType, string cmd, string series, string id, CancellationToken ct)
    {
        string type = urlType == UrlTypeEnum.Live ? "itv" : urlType == UrlTypeEnum.TvArchive ? "tv_archive" : "vod";
        string link = Text(await RequestAsync("type=" + type + "&action=create_link&cmd=" + Escape(cmd) + "&series=" + Escape(series)
            + "&forced_storage=0&disable_ad=0&download=0", ct), "cmd") ?? string.Empty;
        // "ffmpeg http://…": the address follows the player's name.
        link = link.Substring(link.IndexOf(' ') + 1).Trim();
        if (link.Length == 0)
        {
            return null;
        }
        List<MagEpgItem> epg = urlType is UrlTypeEnum.Live or UrlTypeEnum.TvArchive ? await GetAllEpgAsync(id, ct) : null;
        return new PlayEntry(link, epg);
    }

    /// <summary>
    /// The channel's guide from now on.
    /// </summary>
    public Task<List<MagEpgItem>> GetAllEpgAsync(string id, CancellationToken ct)
    {
        return ShortEpgAsync<MagEpgItem>(id, ct);
    }

    /// <summary>
    /// The channel's guide of one day (date as ConstantStrings.Format_dd_mm_yyyy), all pages.
    /// </summary>
    public Task<List<MagEpgDataTableItem>> GetAllEpgByDateAsync(string id, string date, CancellationToken ct)
    {
        if (DateTime.TryParseExact(date, ConstantStrings.Format_dd_mm_yyyy, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day))
        {
            date = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        return RequestPagesAsync<MagEpgDataTableItem>("type=epg&action=get_simple_data_table&ch_id=" + Escape(id) + "&date=" + Escape(date), 1, ct);
    }

    /// <summary>
    /// The channel's guide from now on, as table rows; null for an account that is not a MAC one.
    /// </summary>
    public async Task<MagEpgResult> GetShortEpg(PlaylistData data, bool isMag, string id, string stbRefreshUrl = null, CancellationToken token = default)
    {
        if (!isMag)
        {
            return null;
        }
        return new MagEpgResult
        {
            epg_data = await ShortEpgAsync<MagEpgDataTableItem>(id, token)
        };
    }

    private async Task<List<T>> ShortEpgAsync<T>(string id, CancellationToken ct)
    {
        return Read<List<T>>(await RequestAsync("type=itv&action=get_short_epg&size=10&ch_id=" + Escape(id), ct));
    }

    /// <summary>
    /// List rows of a portal list, all pages from page on. Rows that open a deeper list get no Url;
    /// series rows carry the series id in StreamType (streamType, or their own id).
    /// </summary>
    private async Task<PlaylistData> LoadRowsAsync(string query, int page, UrlTypeEnum urlType, string streamType, bool playable, CancellationToken ct)
    {
        List<MagChannel> items = await RequestPagesAsync<MagChannel>(query, page, ct);
        double logoSize = MainWindow.ConfigMng.Instance.LogoSize;
        Visibility logoVisible = MainWindow.ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed;
        var entries = new List<M3UEntry>(items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            M3UEntry entry = PlaylistInfo.MagConvertToM3U8(items[i], i, entries);
            entry.UrlType = urlType;
            entry.StreamType = urlType == UrlTypeEnum.Series ? streamType ?? entry.Id : null;
            entry.Url = playable ? entry.Url : null;
            entry.LogoSize = logoSize;
            entry.LogoVisible = logoVisible;
        }
        return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
    }

    /// <summary>
    /// The "data" items of a paged answer, from page on until the portal's total_items.
    /// </summary>
    private async Task<List<T>> RequestPagesAsync<T>(string query, int page, CancellationToken ct)
    {
        var items = new List<T>();
        for (int p = Math.Max(page, 1); ; p++)
        {
            JsonNode js = await RequestAsync(query + "&p=" + p, ct);
            List<T> data = Read<List<T>>((js as JsonObject)?["data"]);
            if (data == null || data.Count == 0)
            {
                break;
            }
            items.AddRange(data);
            int.TryParse(Text(js, "total_items"), out int total);
            int.TryParse(Text(js, "max_page_items"), out int size);
            if (size <= 0 || p * size >= total)
            {
                break;
            }
        }
        return items;
    }

    /// <summary>
    /// One portal request with the account's cookie, user agents and token; the "js" part of the
    /// answer, or null when there is none.
    /// </summary>
    private async Task<JsonNode> RequestAsync(string query, CancellationToken ct)
    {
        try
        {
            query += "&JsHttpRequest=1-xml";
            using var request = _requestMethod == HttpRequestMethods.Get
                ? new HttpRequestMessage(HttpMethod.Get, _portalUrl + "?" + query)
                : new HttpRequestMessage(HttpMethod.Post, _portalUrl) { Content = new StringContent(query, Encoding.UTF8, "application/x-www-form-urlencoded") };
            request.Headers.TryAddWithoutValidation("User-Agent", _userAgent);
            request.Headers.TryAddWithoutValidation("X-User-Agent", "Model: " + (string.IsNullOrWhiteSpace(_account.StbModel) ? "MAG250" : _account.StbModel.Trim()) + "; Link: Ethernet");
            request.Headers.TryAddWithoutValidation("Cookie", _cookie);
            if (!string.IsNullOrEmpty(_token))
            {
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _token);
            }
            using HttpResponseMessage response = await _http.SendAsync(request, ct);
            return JsonNode.Parse(await response.Content.ReadAsStringAsync(ct))?["js"];
        }
        catch
        {
            return null;
        }
    }

    private static T Read<T>(JsonNode node)
    {
        try
        {
            return node == null ? default : node.Deserialize<T>(Options);
        }
        catch
        {
            return default;
        }
    }

    private static string Text(JsonNode node, string key)
    {
        return (node as JsonObject)?[key]?.ToString();
    }

    private static string Escape(string value)
    {
        return Uri.EscapeDataString(value ?? string.Empty);
    }

    /// <summary>
    /// http://host/c/ and http://host/c give http://host/.
    /// </summary>
    private static string PortalBase(string address)
    {
        string url = address.TrimEnd('/');
        return (url.EndsWith("/c", StringComparison.OrdinalIgnoreCase) ? url.Substring(0, url.Length - 2) : url) + "/";
    }

    /// <summary>
    /// Portals send ids and times as numbers or as text: text fields take both.
    /// </summary>
    private sealed class TextConverter : JsonConverter<string>
    {
        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.TokenType == JsonTokenType.String ? reader.GetString() : Encoding.UTF8.GetString(reader.ValueSpan);
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value);
        }
    }
}
