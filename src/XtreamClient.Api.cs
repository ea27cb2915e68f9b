/*
 * The Xtream player API half of XtreamClient: every call goes to BaseUrl/player_api.php with the
 * account's username and password and an action, through PostOrGetJsonAsync (a form body when
 * RequestMethod is Post, the address's query when it is Get). The load contexts turn the answers
 * into M3UEntry rows the way BuildUrl reads them: the stream id in Url, the path segment in
 * StreamType, the container extension of films and episodes in Id, and an episode's series id in
 * CatId.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using libmpv.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

public sealed partial class XtreamClient
{
    private string PlayerApiUrl
    {
        get
        {
            return string.Concat(this.BaseUrl, "/player_api.php");
        }
    }

    private string Credentials
    {
        get
        {
            return string.Concat("username=", Uri.EscapeDataString(this.Username), "&password=", Uri.EscapeDataString(this.Password));
        }
    }

    /// <summary>
    /// The account check, sent by the client's RequestMethod.
    /// </summary>
    private Task<XtreamPlayerApi> RequestPlayerApiAsync(CancellationToken ct)
    {
        return this.RequestActionAsync<XtreamPlayerApi>(null, ct);
    }

    /// <summary>
    /// The account check with the credentials in the address, a plain GET whatever RequestMethod
    /// says (JsonRequest gets when there are no parameters), for servers that refuse the first.
    /// </summary>
    private Task<XtreamPlayerApi> RequestAlternatePlayerApiAsync(CancellationToken ct)
    {
        return this.PostOrGetJsonAsync<XtreamPlayerApi>(string.Concat(this.PlayerApiUrl, "?", this.Credentials), null, ct);
    }

    /// <summary>
    /// One player API call; action holds "&amp;action=..." and its own parameters. JsonRequest
    /// appends Get parameters to the address as they are, so they start with "?" there.
    /// </summary>
    private Task<T> RequestActionAsync<T>(string action, CancellationToken ct)
    {
        string parameters = string.Concat(this.Credentials, action);
        if (this.RequestMethod == belreren.M3U.Xtream.HttpRequestMethods.Get)
        {
            parameters = string.Concat("?", parameters);
        }
        return this.PostOrGetJsonAsync<T>(this.PlayerApiUrl, parameters, ct);
    }

    public Task<List<XtreamCategory>> FetchLiveCategoriesAsync(CancellationToken ct)
    {
        return this.RequestActionAsync<List<XtreamCategory>>("&action=get_live_categories", ct);
    }

    public Task<List<XtreamCategory>> FetchVodCategoriesAsync(CancellationToken ct)
    {
        return this.RequestActionAsync<List<XtreamCategory>>("&action=get_vod_categories", ct);
    }

    public Task<List<XtreamCategory>> FetchSeriesCategoriesAsync(CancellationToken ct)
    {
        return this.RequestActionAsync<List<XtreamCategory>>("&action=get_series_categories", ct);
    }

    public Task<List<XtreamChannels>> FetchAllChannelsAsync(CancellationToken ct)
    {
        return this.RequestActionAsync<List<XtreamChannels>>("&action=get_live_streams", ct);
    }

    public Task<List<XtreamChannels>> FetchLiveChannelsAsync(CancellationToken ct)
    {
        return this.FetchAllChannelsAsync(ct);
    }

    /// <summary>
    /// The live channels whose name holds the filter, without regard to case.
    /// </summary>
    public async Task<List<XtreamChannels>> FetchFilteredChannelsAsync(string filter, CancellationToken ct)
    {
        List<XtreamChannels> channels = await this.FetchAllChannelsAsync(ct);
        return channels?.FindAll(c => c.name != null && c.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1);
    }

    /// <summary>
    /// The streams of one category. The page lists live and VOD categories through this one call,
    /// and a category id belongs to one kind only, so a category with no live streams is asked
    /// for its films.
    /// </summary>
    public async Task<List<XtreamChannels>> FetchChannelsByCategoryAsync(string categoryId, CancellationToken ct)
    {
        string category = string.Concat("&category_id=", Uri.EscapeDataString(categoryId));
        List<XtreamChannels> channels = await this.RequestActionAsync<List<XtreamChannels>>(string.Concat("&action=get_live_streams", category), ct);
        if (channels == null || channels.Count == 0)
        {
            channels = await this.RequestActionAsync<List<XtreamChannels>>(string.Concat("&action=get_vod_streams", category), ct);
        }
        return channels;
    }

    public Task<List<XtreamSeries>> FetchSeriesByCategoryAsync(string categoryId, CancellationToken ct)
    {
        return this.RequestActionAsync<List<XtreamSeries>>(string.Concat("&action=get_series&category_id=", Uri.EscapeDataString(categoryId)), ct);
    }

    public Task<XtreamSeriesInfo> FetchSeriesInfoAsync(string seriesId, CancellationToken ct)
    {
        return this.RequestActionAsync<XtreamSeriesInfo>(string.Concat("&action=get_series_info&series_id=", Uri.EscapeDataString(seriesId)), ct);
    }

    public Task<XtreamEpgListings> FetchEpgForStreamAsync(string streamId, CancellationToken ct)
    {
        return this.RequestActionAsync<XtreamEpgListings>(string.Concat("&action=get_short_epg&stream_id=", Uri.EscapeDataString(streamId)), ct);
    }

    /// <summary>
    /// A playable stream row. Live rows keep the stream id in Id too, the key the page asks the
    /// guide with; the page passes a film's Id to BuildUrl as its extension.
    /// </summary>
    private static M3UEntry ChannelEntry(XtreamChannels channel, int index, double logoSize, Visibility logoVisibility)
    {
        bool isVod = channel.stream_type == "movie";
        string streamId = channel.stream_id.ToString();
        return new M3UEntry
        {
            Index = index,
            Title = channel.name,
            Url = streamId,
            LogoUrl = channel.stream_icon,
            LogoSize = logoSize,
            LogoVisible = logoVisibility,
            Id = isVod ? channel.container_extension : streamId,
            StreamType = isVod ? "movie" : "live",
            UrlType = isVod ? UrlTypeEnum.Vod : UrlTypeEnum.Live
        };
    }

    private sealed partial class ChannelLoadContext
    {
        internal void AddChannel(XtreamChannels channel, int index)
        {
            this.Entries.Add(ChannelEntry(channel, index, this.LogoSize, this.LogoVisibility));
        }
    }

    private sealed partial class CategoryLoadContext
    {
        internal void AddChannel(XtreamChannels channel, int index)
        {
            this.Entries.Add(ChannelEntry(channel, index, this.LogoSize, this.LogoVisibility));
        }
    }

    private sealed partial class SeriesLoadContext
    {
        /// <summary>
        /// A series folder: no Url, so the page opens it by its Id, the series id.
        /// </summary>
        internal void AddSeries(XtreamSeries series)
        {
            this.Entries.Add(new M3UEntry
            {
                Index = this.Entries.Count,
                Title = series.name,
                LogoUrl = series.cover,
                LogoSize = this.LogoSize,
                LogoVisible = this.LogoVisibility,
                Id = series.series_id.ToString(),
                UrlType = UrlTypeEnum.Series
            });
        }
    }

    private sealed partial class SeriesInfoLoadContext
    {
        public string SeriesId;

        internal void AddSeason(KeyValuePair<string, List<XtreamSeriesEpisode>> season)
        {
            if (this.OnEpisode == null)
            {
                this.OnEpisode = new Action<XtreamSeriesEpisode>(this.AddEpisode);
            }
            AsyncEnumerableExtensions.ForEachEnumerable<XtreamSeriesEpisode>(season.Value, this.OnEpisode, this.CancellationToken);
        }

        private void AddEpisode(XtreamSeriesEpisode episode)
        {
            this.Entries.Add(new M3UEntry
            {
                Index = this.Entries.Count,
                Title = episode.title,
                Url = episode.id,
                LogoSize = this.LogoSize,
                LogoVisible = this.LogoVisibility,
                Id = episode.container_extension,
                CatId = this.SeriesId,
                StreamType = "series",
                UrlType = UrlTypeEnum.Series
            });
        }
    }
}
