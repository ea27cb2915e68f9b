/*
 * Runs XtreamClient against the player API of the fixture's loopback server, logged in as demo
 * with its own client in each test. Answers come from the xtream section of portal.json through
 * Xtream.Answer, and stream addresses are checked by Server.Stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace belreren.Tests;

/// <summary>XtreamClient against the portal stand-in's player API on 127.0.0.1.</summary>
public class XtreamClientTests : IClassFixture<PortalFixture>
{
    private readonly PortalFixture _portal;

    public XtreamClientTests(PortalFixture portal)
    {
        _portal = portal;
    }

    private async Task<(XtreamClient, PlaylistData)> LoginAsync(string password = "demo", HttpRequestMethods method = HttpRequestMethods.Post)
    {
        // Xtream.Answer finds the user by the username and password parameters. Query.Merge reads
        // these from both the address and a form body, so GET and POST logins are answered alike.
        XtreamClient client = new XtreamClient { RequestMethod = method };
        PlaylistData data = await client.LoadAccountPlaylistAsync(_portal.Address, null, "demo", password, CancellationToken.None);
        return (client, data);
    }

    [Fact]
    public async Task LoginLoadsCategoriesAndUserInfo()
    {
        (_, PlaylistData data) = await LoginAsync();

        Assert.Equal(PortalType.UserPass, data.EntryType);
        Assert.Equal(new[] { "News", "Sports" }, data.Entry.Cast<XtreamCategory>().Select(c => c.category_name));
        Assert.Equal(new[] { "Action", "Comedy" }, data.VodCategories.Cast<XtreamCategory>().Select(c => c.category_name));
        Assert.Equal(new[] { "Drama", "Documentary" }, data.SeriesCategories.Cast<XtreamCategory>().Select(c => c.category_name));
        Assert.Equal("Active", data.AccountInfo.status);
        // Account values arrive as text, so the counts and timestamps are compared as strings.
        Assert.Equal("2", data.AccountInfo.max_connections);
        Assert.Equal("1893456000", data.AccountInfo.exp_date);
    }

    [Fact]
    public async Task LoginByGetPutsTheParametersInTheAddress()
    {
        (_, PlaylistData data) = await LoginAsync(method: HttpRequestMethods.Get);

        Assert.Equal(2, data.Entry.Count);
        Assert.Equal("demo", data.AccountInfo.username);
    }

    [Fact]
    public async Task WrongPasswordGivesNoCategories()
    {
        (_, PlaylistData data) = await LoginAsync("wrong");

        // Unknown credentials get only user_info with auth 0 for every action. The client is
        // therefore expected to leave every list and the account info null.
        Assert.Null(data.Entry);
        Assert.Null(data.VodCategories);
        Assert.Null(data.SeriesCategories);
        Assert.Null(data.AccountInfo);
    }

    [Fact]
    public async Task FetchEpgGivesTheStreamsListings()
    {
        (XtreamClient client, _) = await LoginAsync();

        XtreamEpgListings epg = await client.FetchEpgAsync("103", CancellationToken.None);

        // Titles arrive Base64-encoded and are decoded here before comparing. The listings are the
        // epg entry for stream 103, wrapped in epg_listings.
        Assert.Equal(new[] { "Harbour Cup Live", "Match Review" },
            epg.epg_listings.Select(l => Encoding.UTF8.GetString(Convert.FromBase64String(l.title))));
        Assert.Equal("1748786400", epg.epg_listings[0].start_timestamp);
    }

    [Fact]
    public async Task CategoryGivesItsLiveChannelsOrItsFilms()
    {
        (XtreamClient client, _) = await LoginAsync();

        // One call serves both kinds of category. Category 2 is expected to hold live stream 103
        // only, and category 10 two films, both filtered by category_id in ByCategory.
        List<XtreamChannels> live = await client.FetchChannelsByCategoryAsync("2", CancellationToken.None);
        List<XtreamChannels> films = await client.FetchChannelsByCategoryAsync("10", CancellationToken.None);

        Assert.Equal(new long[] { 103 }, live.Select(c => c.stream_id));
        Assert.Equal(new[] { "Night Chase", "Long Road" }, films.Select(c => c.name));
        Assert.Equal(new[] { "mp4", "mkv" }, films.Select(c => c.container_extension));
    }

    [Fact]
    public async Task SeriesInfoGivesEpisodesBySeason()
    {
        (XtreamClient client, _) = await LoginAsync();

        XtreamSeriesInfo info = await client.FetchSeriesInfoAsync("301", CancellationToken.None);

        // Episodes are keyed by season number as text. An unknown series_id would get the text []
        // from the server.
        Assert.Equal(new[] { "1", "2" }, info.episodes.Keys);
        Assert.Equal(new[] { "3011", "3012" }, info.episodes["1"].Select(e => e.id));
        Assert.Equal("mp4", info.episodes["2"][0].container_extension);
    }

    [Fact]
    public async Task BuildUrlGivesTheStreamAddresses()
    {
        (XtreamClient client, _) = await LoginAsync();
        string b = _portal.Address;

        // Addresses follow the pattern base/type/username/password/id.extension. Server.Stream
        // answers such a four-part path only for a known user and gives 403 otherwise.
        Assert.Equal($"{b}/live/demo/demo/101.ts", client.BuildUrl("101", UrlTypeEnum.Live, "live", "ts"));
        Assert.Equal($"{b}/movie/demo/demo/201.mp4", client.BuildUrl("201", UrlTypeEnum.Vod, "movie", "mp4"));
        Assert.Equal($"{b}/series/demo/demo/3011.mkv", client.BuildUrl("3011", UrlTypeEnum.Series, "series", "mkv"));
    }
}
