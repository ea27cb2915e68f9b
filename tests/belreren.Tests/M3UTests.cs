/*
 * Exercises M3UHelpers and the favourites files. The tests read a playlist from a local path, turn
 * #EXTINF lines into M3UEntry rows and a source type, and write, trim and reload a favourites
 * .m3u. Each test uses a fresh GUID-named file or folder under the temp directory and deletes it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using belreren.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using Xunit;

namespace belreren.Tests;

public class M3UTests
{
    [Fact]
    public async Task GetM3ULinkContentAsync_ReadsAPlaylistFile()
    {
        var text = "#EXTM3U\n#EXTINF:-1 tvg-id=\"1\" tvg-name=\"One\" group-title=\"News\",One\nhttp://127.0.0.1/live/one.ts\n";
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".m3u");
        await File.WriteAllTextAsync(file, text);
        try
        {
            // A local file path is given where a link could go, and the test expects the file's
            // text back unchanged with error 0.
            var content = await M3UHelpers.GetM3ULinkContentAsync(file, Constants.ConnectClient(Constants.HttpClientUserAgent));

            Assert.Equal(0, content.Error);
            Assert.Equal(text, content.Playlist);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task GetM3ULinkContentAsync_MissingFileIsAnError()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".m3u");

        var content = await M3UHelpers.GetM3ULinkContentAsync(file, Constants.ConnectClient(Constants.HttpClientUserAgent));

        // A missing file is expected to be reported through the FileNotFound code with no
        // playlist, not by an exception.
        Assert.Equal(M3ULinkContent.FileNotFound, content.Error);
        Assert.Null(content.Playlist);
    }

    [Fact]
    public void AnalyzeM3UData_ReadsExtinfLinesIntoLiveRows()
    {
        // The first tvg-name holds a comma inside quotes, yet the title is expected to be the text
        // after the attributes. The second entry has nothing after its comma, so its title is
        // expected to come from tvg-name.
        var playlist = "#EXTM3U\r\n#EXTINF:-1 tvg-id=\"n1\" tvg-name=\"News, One\" tvg-logo=\"http://127.0.0.1/n1.png\" group-title=\"News\",News One HD\r\nhttp://127.0.0.1/live/u/p/1.ts\r\n#EXTINF:-1 tvg-name=\"Two\",\r\nhttp://127.0.0.1/live/u/p/2.ts\r\n";
        List<M3UEntry> entries = null;

        var type = M3UHelpers.AnalyzeM3UData(playlist, ref entries);

        Assert.Equal(M3U_SourceType.Live, type);
        Assert.Equal(2, entries.Count);
        Assert.Equal(("News One HD", "http://127.0.0.1/live/u/p/1.ts", "http://127.0.0.1/n1.png", "n1", "News"), (entries[0].Title, entries[0].Url, entries[0].LogoUrl, entries[0].Id, entries[0].Category));
        // Index counts entries from zero, so the second row has 1.
        Assert.Equal((1, "Two", "http://127.0.0.1/live/u/p/2.ts"), (entries[1].Index, entries[1].Title, entries[1].Url));
    }

    [Fact]
    public void AnalyzeM3UData_FilmsOnlyIsVod()
    {
        List<M3UEntry> entries = null;

        var type = M3UHelpers.AnalyzeM3UData("#EXTM3U\n#EXTINF:-1,Film\nhttp://127.0.0.1/movie/u/p/7.mkv\n", ref entries);

        Assert.Equal(M3U_SourceType.VOD, type);
    }

    [Fact]
    public async Task Favourites_SavedRemovedAndLoadedBack()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // The colon is expected to be replaced so that the name can be used as a file name.
        var name = "My: Account".GetSafeFileName('_');
        var favourites = new List<M3UEntry>
        {
            new M3UEntry { Id = "1", Title = "One", LogoUrl = "http://127.0.0.1/1.png", Category = "News", Url = "http://127.0.0.1/live/1.ts" },
            new M3UEntry { Id = "2", Title = "Two", Category = "Films", Url = "http://127.0.0.1/live/2.ts" }
        };
        try
        {
            // The #EXTM3U header is written first, and the two entries are then saved into the
            // same Favorites file.
            name.FileAppendAllText(dir, "Favorites", ".m3u", "#EXTM3U\n");
            await belreren.Parser.Parser.FileSaveAsync(favourites, dir, "Favorites", name, ".m3u");
            // Removing by the first entry's address is expected to succeed, which leaves only
            // entry 2. Its LogoUrl reads back as null because none was saved.
            Assert.True(name.RemoveLastTextLines(dir, "Favorites", ".m3u", "http://127.0.0.1/live/1.ts"));

            var entries = await M3UFile.Instance.LoadFromFileAsync(Path.Combine(dir, "Favorites", name + ".m3u"), CancellationToken.None);

            var entry = Assert.Single(entries);
            Assert.Equal(("2", "Two", null, "Films", "http://127.0.0.1/live/2.ts"), (entry.Id, entry.Title, entry.LogoUrl, entry.Category, entry.Url));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
