/*
 * Logs MagClient.Instance in to the MAC portal served by PortalFixture and checks genres,
 * categories, account info, stream links and the guide. The client is one shared instance, so each
 * test that needs an open account logs in first. After Logout or a refused login, LoadPlayerAPI is
 * expected to answer null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using belreren.Classes;
using belreren.Config;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace belreren.Tests;

/// <summary>MagClient against the portal stand-in's MAC portal on 127.0.0.1.</summary>
public class MagClientTests : IClassFixture<PortalFixture>
{
    /// <summary>
    /// This is the MAC the portal data is expected to accept, while UnknownMacIsRefused uses one
    /// with different last three bytes.
    /// </summary>
    private const string KnownMac = "00:1A:79:12:34:56";
    private readonly PortalFixture _portal;

    public MagClientTests(PortalFixture portal)
    {
        _portal = portal;
    }

    /// <summary>
    /// Builds an account on the fixture's address. The default path ends in /c/, and a test can
    /// name /server/load.php instead or switch to GET.
    /// </summary>
    private Task<PlaylistData> LoginAsync(string mac = KnownMac, string address = "/c/", string method = "POST")
    {
        var account = new Account { Name = "test", Address = _portal.Address + address, Mac = mac, SerialNumber = "SN1", StbModel = "MAG250", RequestMethod = method };
        return MagClient.Instance.LoginAsync(account, CancellationToken.None);
    }

    [Fact]
    public async Task KnownMacGivesGenresCategoriesAndAccountInfo()
    {
        PlaylistData data = await LoginAsync(method: "GET");

        Assert.Equal(PortalType.Mac, data.EntryType);
        // Genres are expected in exactly this order, with All first.
        Assert.Equal(new[] { "All", "News", "Sports", "Kids" }, data.Entry.Cast<MagGenre>().Select(g => g.title));
        Assert.Equal(new[] { "Drama", "Comedy" }, data.VodCategories.Cast<MagCategory>().Select(c => c.title));
        Assert.Equal(new[] { "20" }, data.SeriesCategories.Cast<MagCategory>().Select(c => c.id));
        Assert.Equal("Active", data.AccountInfo.status);
        Assert.Equal("1924992000", data.AccountInfo.exp_date);
    }

    [Fact]
    public async Task UnknownMacIsRefused()
    {
        Assert.Null(await LoginAsync("00:1A:79:00:00:00", "/server/load.php"));
        Assert.Null(await MagClient.Instance.LoadPlayerAPI(null, CancellationToken.None));
    }

    [Fact]
    public async Task AccountInfoIsAnsweredOnlyWhileTheAccountIsOpen()
    {
        await LoginAsync();
        Assert.Equal("Active", (await MagClient.Instance.LoadPlayerAPI(null, CancellationToken.None)).status);

        MagClient.Instance.Logout();

        Assert.Null(await MagClient.Instance.LoadPlayerAPI(null, CancellationToken.None));
    }

    [Fact]
    public async Task ChannelLinkComesWithItsGuide()
    {
        await LoginAsync();
        string[] names = { "Night News", "Morning News", "Midday Report", "Evening News" };

        // The link is expected to come from the portal's answer and not from the cmd given, which
        // names another host.
        PlayEntry entry = await MagClient.Instance.BuildStreamAsync(UrlTypeEnum.Live, "ffmpeg http://localhost/ch/101_", ConstantStrings.NoSeries, "101", CancellationToken.None);

        Assert.Equal(_portal.Address + "/live/101.ts", entry.Link);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The test expects the UTC day to be split into four six-hour programmes. At 14:00 UTC, 14
        // / 6 = 2 picks Midday Report as the one running now.
        Assert.Equal(names[DateTime.UtcNow.Hour / 6], entry.EpgFirstOrDefault(x => x.StartTimestamp <= now && x.StopTimestamp > now).name);
    }

    [Fact]
    public async Task RefusedLinkIsNull()
    {
        await LoginAsync();

        // A VOD cmd for which the portal gives no link is expected to yield no entry at all.
        Assert.Null(await MagClient.Instance.BuildStreamAsync(UrlTypeEnum.Vod, "/media/none.mpg", ConstantStrings.NoSeries, "1", CancellationToken.None));
    }

    [Fact]
    public async Task GuideTableOfADateHasAllItsPages()
    {
        await LoginAsync();
        // Yesterday's date is sent in the Format_dd_mm_yyyy form. It is expected back as entry
        // times starting with yyyy-MM-dd, holding the day's four programmes from all the table's
        // pages.
        DateTime day = DateTime.UtcNow.Date.AddDays(-1);

        var table = await MagClient.Instance.GetAllEpgByDateAsync("101", day.ToString(ConstantStrings.Format_dd_mm_yyyy, CultureInfo.InvariantCulture), CancellationToken.None);

        Assert.Equal(new[] { "Night News", "Morning News", "Midday Report", "Evening News" }, table.Select(e => e.name));
        Assert.All(table, e => Assert.StartsWith(day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), e.time));
        Assert.All(table, e => Assert.Equal("101", e.ch_id));
    }
}
