using System;
using System.IO;
using System.Threading.Tasks;
using belreren.M3U;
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

        Assert.Equal(M3ULinkContent.FileNotFound, content.Error);
        Assert.Null(content.Playlist);
    }
}
