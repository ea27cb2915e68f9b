/*
 * Talks to an Xtream-style server using a base URL, username and password, and turns its JSON
 * answers into PlaylistData for the rest of the player. LoadAccountPlaylistAsync has to run first.
 * It stores the URL and credentials, builds the referer, queries the player API, may replace the
 * base URL and credentials with values the server reports, and then loads the VOD, live and series
 * categories. The later load methods read that stored state and return an empty PlaylistData while
 * BaseUrl is unset. JSON requests go through PostOrGetJsonAsync, which runs a JsonRequest on a
 * worker thread using this client's user agent, referer, proxy and request method; BuildUrl turns
 * the same state into stream addresses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using libmpv.Json;
using libmpv.HttpWeb;
using libmpv.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using static MainWindow;
using belreren.M3U.Xtream;
using belreren.M3U.Xtream.Entities;

public sealed partial class XtreamClient : PlaylistProvider {
    /// <summary>
    /// Backing field for GetInstance; it stays null until GetInstance is first called.
    /// </summary>
    private static XtreamClient instance;
    private string baseUrl;
    private string username;
    private string password;
    private string httpProxy;
    private string referer;
    /// <summary>
    /// Defaults to Post, but JsonRequest.Execute sends a POST only when this is not Get and the
    /// request has parameters.
    /// </summary>
    private belreren.M3U.Xtream.HttpRequestMethods requestMethod = belreren.M3U.Xtream.HttpRequestMethods.Post;
    /// <summary>
    /// The default user agent, which is also what the UserAgent setter falls back to when given an
    /// empty value.
    /// </summary>
    private string userAgent = StringResources.GetString(772619195);
    public belreren.M3U.Xtream.HttpRequestMethods RequestMethod
    {
        get
        {
            return this.requestMethod;
        }
        set
        {
            this.requestMethod = value;
        }
    }
    public string BaseUrl
    {
        get
        {
            return this.baseUrl;
        }
        private set
        {
            this.baseUrl = value;
        }
    }
    public string Username
    {
        get
        {
            return this.username;
        }
        private set
        {
            this.username = value;
        }
    }
    public string Password
    {
        get
        {
            return this.password;
        }
        private set
        {
            this.password = value;
        }
    }
    public string HttpProxy
    {
        get
        {
            return this.httpProxy;
        }
        set
        {
            this.httpProxy = value;
        }
    }
    public string UserAgent
    {
        get
        {
            return this.userAgent;
        }
        set
        {
            // A non-empty value has two resource-defined substrings each replaced by "/". An empty
            // value restores the default from the field initializer instead of storing an empty
            // agent.
            this.userAgent = value.Any()
                ? value.Replace(StringResources.GetString(772619263), "/").Replace(StringResources.GetString(772619022), "/")
                : StringResources.GetString(772619195);
        }
    }
    public XtreamClient()
    {
    }
    /// <summary>
    /// Creates the shared client on the first call and returns that same object afterwards. The
    /// public constructor still allows separate instances that do not share this state.
    /// </summary>
    public static XtreamClient GetInstance()
    {
        if (instance == null)
        {
            instance = new XtreamClient();
        }
        return instance;
    }
    /// <summary>
    /// An empty url returns a PlaylistData that carries only PortalType.UserPass. Any exception,
    /// including a malformed url, produces the same empty result. When the player API returns null,
    /// the method returns null because playlist is never assigned.
    /// </summary>
    public async Task<PlaylistData> LoadAccountPlaylistAsync(string url, string pathSuffix, string username, string password, CancellationToken ct)
    {
        if (url.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
        }
        PlaylistData playlist = null;
        try
        {
            // These are set before any request because FetchPlayerApiAsync checks BaseUrl, and
            // JsonRequest reads the credentials and the referer from this instance.
            this.BaseUrl = url;
            this.Username = username;
            this.Password = password;
            // The Uri constructor throws on an unparsable url, and the catch below turns that into
            // the empty result.
            Uri uri = new Uri(url);
            // The referer is the url's host and port placed into a format string from the
            // resources, so every later request sends the same referer.
            this.referer = string.Format(StringResources.GetString(772619139), uri.Host, uri.Port);
            XtreamPlayerApi playerApi = await this.FetchPlayerApiAsync(ct);
            if (playerApi != null)
            {
                MagUserInfo userInfo = new MagUserInfo();
                userInfo.status = playerApi.user_info.status;
                userInfo.active_cons = playerApi.user_info.active_cons;
                userInfo.max_connections = playerApi.user_info.max_connections;
                userInfo.exp_date = playerApi.user_info.exp_date;
                userInfo.username = playerApi.user_info.username;
                userInfo.password = playerApi.user_info.password;
                if (playerApi.server_info.url.Any())
                {
                    string scheme = url.Split(new char[] { ':' })[0];
                    this.BaseUrl = playerApi.server_info.port.Any()
                        ? string.Concat(new string[]
                        {
                            scheme,
                            StringResources.GetString(772619177),
                            playerApi.server_info.url,
                            StringResources.GetString(772619171),
                            playerApi.server_info.port
                        })
                        : string.Concat(scheme, StringResources.GetString(772619177), playerApi.server_info.url);
                    // The suffix is appended only on this rebuilt path; when the server reports no
                    // address, the caller's url is kept unchanged and pathSuffix is ignored.
                    if (pathSuffix.Any())
                    {
                        this.BaseUrl = string.Concat(this.BaseUrl, pathSuffix);
                    }
                    // The stored credentials become the server's trimmed values, so BuildUrl and
                    // later requests use what the server returned rather than the caller's input.
                    this.Username = playerApi.user_info.username.TrimFast();
                    this.Password = playerApi.user_info.password.TrimFast();
                }
                // The three category lists are fetched one after another and only after BaseUrl
                // may have changed, so they go to the server-reported address.
                List<XtreamCategory> vodCategories = await this.FetchVodCategoriesAsync(ct);
                List<XtreamCategory> liveCategories = await this.FetchLiveCategoriesAsync(ct);
                List<XtreamCategory> seriesCategories = await this.FetchSeriesCategoriesAsync(ct);
                playlist = new PlaylistData(null, liveCategories, vodCategories, seriesCategories, null, PortalType.UserPass, userInfo);
            }
        }
        catch
        {
            playlist = new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
        }
        return playlist;
    }
    /// <summary>
    /// A non-empty filter selects the filtered channel fetch; otherwise all channels are fetched.
    /// Entries stays null when nothing comes back or a step throws, and the result still wraps that
    /// null list.
    /// </summary>
    public async Task<PlaylistData> LoadChannelPlaylistAsync(string filter, CancellationToken ct)
    {
        ChannelLoadContext context = new ChannelLoadContext();
        if (this.BaseUrl.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
        }
        context.Entries = null;
        try
        {
            List<XtreamChannels> channels;
            if (filter.Any())
            {
                channels = await this.FetchFilteredChannelsAsync(filter, ct);
            }
            else
            {
                channels = await this.FetchAllChannelsAsync(ct);
            }
            if (channels != null && channels.Count > 0)
            {
                // The logo size and visibility are read from the configuration once and kept in
                // the context, so every entry added by the callback uses the same settings.
                context.LogoSize = ConfigMng.Instance.LogoSize;
                context.LogoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
                // The capacity is set to the channel count, since each channel is handed to the
                // callback.
                context.Entries = new List<M3UEntry>(channels.Count);
                // Passes each channel to context.AddChannel along with the integer argument 1,
                // observing the cancellation token.
                AsyncEnumerableExtensions.ForEachEnumerable<XtreamChannels>(channels, new Action<XtreamChannels, int>(context.AddChannel), 1, ct);
            }
        }
        catch
        {
        }
        return new PlaylistData(null, context.Entries, null, null, null, PortalType.UserPass, null);
    }
    /// <summary>
    /// A non-empty categoryId limits the result to that category; an empty one loads the live
    /// channel list. Failure or an empty list leaves Entries null.
    /// </summary>
    public async Task<PlaylistData> LoadFilteredPlaylistAsync(string categoryId, CancellationToken ct)
    {
        CategoryLoadContext context = new CategoryLoadContext();
        if (this.BaseUrl.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
        }
        context.Entries = null;
        try
        {
            List<XtreamChannels> channels;
            if (categoryId.Any())
            {
                channels = await this.FetchChannelsByCategoryAsync(categoryId, ct);
            }
            else
            {
                channels = await this.FetchLiveChannelsAsync(ct);
            }
            if (channels != null && channels.Count > 0)
            {
                context.LogoSize = ConfigMng.Instance.LogoSize;
                context.LogoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
                context.Entries = new List<M3UEntry>(channels.Count);
                AsyncEnumerableExtensions.ForEachEnumerable<XtreamChannels>(channels, new Action<XtreamChannels, int>(context.AddChannel), 1, ct);
            }
        }
        catch
        {
        }
        return new PlaylistData(null, context.Entries, null, null, null, PortalType.UserPass, null);
    }
    /// <summary>
    /// Mode 1 lists the series in the category given by id, and mode 2 lists the episodes of the
    /// series given by id. Any other mode returns an empty, non-null entry list, which differs from
    /// the null entries the guard paths return.
    /// </summary>
    public async Task<PlaylistData> LoadPlaylistByModeAsync(string id, int mode, CancellationToken ct)
    {
        switch (mode)
        {
            case 1:
                return await this.LoadSeriesPlaylistAsync(id, ct);
            case 2:
                return await this.LoadSeriesInfoPlaylistAsync(id, ct);
            default:
                return new PlaylistData(null, new List<M3UEntry>(), null, null, null, PortalType.UserPass, null);
        }
    }
    /// <summary>
    /// Both a base URL and a category id are required; a missing one returns the empty PlaylistData
    /// without making a request.
    /// </summary>
    public async Task<PlaylistData> LoadSeriesPlaylistAsync(string categoryId, CancellationToken ct)
    {
        SeriesLoadContext context = new SeriesLoadContext();
        if (this.BaseUrl.IsNullOrEmpty() || categoryId.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
        }
        context.Entries = null;
        try
        {
            List<XtreamSeries> series = await this.FetchSeriesByCategoryAsync(categoryId, ct);
            if (series != null && series.Count > 0)
            {
                context.Mode = 1;
                context.LogoSize = ConfigMng.Instance.LogoSize;
                context.LogoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
                context.Entries = new List<M3UEntry>(series.Count);
                AsyncEnumerableExtensions.ForEachEnumerable<XtreamSeries>(series, new Action<XtreamSeries>(context.AddSeries), ct);
            }
        }
        catch
        {
        }
        return new PlaylistData(null, context.Entries, null, null, null, PortalType.UserPass, null);
    }
    public async Task<PlaylistData> LoadSeriesInfoPlaylistAsync(string seriesId, CancellationToken ct)
    {
        // The context is filled before the guard so that the token and the series id are available
        // to the season callback.
        SeriesInfoLoadContext context = new SeriesInfoLoadContext();
        context.CancellationToken = ct;
        context.SeriesId = seriesId;
        if (this.BaseUrl.IsNullOrEmpty() || seriesId.IsNullOrEmpty())
        {
            return new PlaylistData(null, null, null, null, null, PortalType.UserPass, null);
        }
        context.Entries = null;
        try
        {
            XtreamSeriesInfo seriesInfo = await this.FetchSeriesInfoAsync(seriesId, context.CancellationToken);
            // The null-conditional check covers both a null response and a response without
            // episodes.
            if (seriesInfo?.episodes != null && seriesInfo.episodes.Count > 0)
            {
                context.Mode = 1;
                context.LogoSize = ConfigMng.Instance.LogoSize;
                context.LogoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
                // episodes maps a key to a list of episodes, so Count here is the number of keys
                // (seasons), not the number of episodes; the list grows past this capacity as
                // needed.
                context.Entries = new List<M3UEntry>(seriesInfo.episodes.Count);
                // Each key and its episode list is passed to context.AddSeason as one pair.
                AsyncEnumerableExtensions.ForEachEnumerable<KeyValuePair<string, List<XtreamSeriesEpisode>>>(
                    seriesInfo.episodes,
                    new Action<KeyValuePair<string, List<XtreamSeriesEpisode>>>(context.AddSeason),
                    context.CancellationToken);
            }
        }
        catch
        {
        }
        return new PlaylistData(null, context.Entries, null, null, null, PortalType.UserPass, null);
    }
    /// <summary>
    /// Tries the primary player API request first and makes the alternate request only when the
    /// first one yields null. Returns null without any request while BaseUrl is unset.
    /// </summary>
    public async Task<XtreamPlayerApi> FetchPlayerApiAsync(CancellationToken ct)
    {
        if (this.BaseUrl.IsNullOrEmpty())
        {
            return null;
        }
        XtreamPlayerApi playerApi = await this.RequestPlayerApiAsync(ct);
        if (playerApi == null)
        {
            playerApi = await this.RequestAlternatePlayerApiAsync(ct);
        }
        return playerApi;
    }
    /// <summary>
    /// Returns null without any request while BaseUrl is unset; otherwise it delegates to the
    /// per-stream EPG fetch.
    /// </summary>
    public async Task<XtreamEpgListings> FetchEpgAsync(string streamId, CancellationToken ct)
    {
        if (this.BaseUrl.IsNullOrEmpty())
        {
            return null;
        }
        return await this.FetchEpgForStreamAsync(streamId, ct);
    }
    /// <summary>
    /// Live URLs leave out streamType when either streamType or extension is empty. With BaseUrl
    /// "B", user "u", password "p", id "42", type "live" and extension "ts", the result is
    /// "B/live/u/p/42.ts". Without an extension it is "B/u/p/42".
    /// </summary>
    public string BuildUrl(string streamId, UrlTypeEnum urlType, string streamType, string extension)
    {
        if (this.BaseUrl.IsNullOrEmpty())
        {
            // No URL can be built until an account has been loaded.
            return StringExtensions.Empty;
        }
        if (urlType == UrlTypeEnum.Live)
        {
            if (extension.IsNullOrEmpty() || streamType.IsNullOrEmpty())
            {
                return string.Concat(new string[]
                {
                    this.BaseUrl,
                    "/",
                    this.Username,
                    "/",
                    this.Password,
                    "/",
                    streamId
                });
            }
            return string.Concat(new string[]
            {
                this.BaseUrl,
                "/",
                streamType,
                "/",
                this.Username,
                "/",
                this.Password,
                "/",
                streamId,
                ".",
                extension
            });
        }
        else
        {
            // Non-live URLs keep the streamType segment even when it is empty; only the extension
            // decides whether ".ext" is appended.
            if (extension.IsNullOrEmpty())
            {
                return string.Concat(new string[]
                {
                    this.BaseUrl,
                    "/",
                    streamType,
                    "/",
                    this.Username,
                    "/",
                    this.Password,
                    "/",
                    streamId
                });
            }
            return string.Concat(new string[]
            {
                this.BaseUrl,
                "/",
                streamType,
                "/",
                this.Username,
                "/",
                this.Password,
                "/",
                streamId,
                ".",
                extension
            });
        }
    }
    /// <summary>
    /// Wraps the request in a JsonRequest and runs its blocking Execute on the thread pool. The
    /// token only stops the task if it is cancelled before the task starts; ConfigureAwait(false)
    /// lets the continuation resume off the caller's context.
    /// </summary>
    private async Task<T> PostOrGetJsonAsync<T>(string url, string parameters, CancellationToken ct)
    {
        JsonRequest<T> request = new JsonRequest<T>
        {
            Owner = this,
            Parameters = parameters,
            Url = url
        };
        return await Task.Run<T>(request.Execute, ct).ConfigureAwait(false);
    }
    private sealed partial class ChannelLoadContext
    {
        /// <summary>
        /// Filled in by AddChannel, which is given the channels one at a time.
        /// </summary>
        public List<M3UEntry> Entries;
        public double LogoSize;
        public Visibility LogoVisibility;
    }
    private sealed partial class CategoryLoadContext
    {
        public List<M3UEntry> Entries;
        public double LogoSize;
        public Visibility LogoVisibility;
    }
    private sealed partial class SeriesLoadContext
    {
        public List<M3UEntry> Entries;
        public int Mode;
        public double LogoSize;
        public Visibility LogoVisibility;
    }
    private sealed partial class SeriesInfoLoadContext
    {
        /// <summary>
        /// Filled in by AddSeason; the token lets work on the seasons observe the same cancellation
        /// as the fetch.
        /// </summary>
        public List<M3UEntry> Entries;
        public CancellationToken CancellationToken;
        public int Mode;
        public double LogoSize;
        public Visibility LogoVisibility;
        public Action<XtreamSeriesEpisode> OnEpisode;
    }
    /// <summary>
    /// Carries one request's URL and parameters plus the owning client, which supplies the headers,
    /// proxy and request method at the time Execute runs.
    /// </summary>
    private sealed class JsonRequest<T>
    {
        public XtreamClient Owner;
        public string Parameters;
        public string Url;
        /// <summary>
        /// Returns default(T), which is null for reference types, when the response is empty or
        /// when anything throws, including HTTP and JSON errors.
        /// </summary>
        internal T Execute()
        {
            try
            {
                T result = default(T);
                using (HttpWebClient client = new HttpWebClient())
                {
                    // These values are read from the owner when Execute runs, so changes made
                    // between scheduling and running the request take effect.
                    client.UserAgent = this.Owner.UserAgent;
                    client.Referer = this.Owner.referer;
                    client.Accept = StringResources.GetString(772605500);
                    client.HttpProxy = this.Owner.HttpProxy;
                    string response;
                    bool noParameters = this.Parameters.IsNullOrEmpty();
                    // A POST is sent only when the method is not Get and there are parameters. In
                    // every other case a GET is sent with the parameters appended to the URL as
                    // they are, so any separator has to be part of Url or Parameters already.
                    if (this.Owner.RequestMethod != belreren.M3U.Xtream.HttpRequestMethods.Get && !noParameters)
                    {
                        response = client.PostString(this.Url, this.Parameters);
                    }
                    else
                    {
                        response = client.GetString(!noParameters ? string.Concat(this.Url, this.Parameters) : this.Url);
                    }
                    // An empty response body skips deserialization and leaves the default result.
                    if (response.Any())
                    {
                        result = JsonSerializer.DeserializeObject<T>(response);
                    }
                }
                return result;
            }
            catch
            {
                return default(T);
            }
        }
    }
}
