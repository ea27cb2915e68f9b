// Stand-in for the OpenSubtitles client of the mpv wrapper library (libmpv.OpenSubtitles), which is not
// part of this program's source. It does the real work against the OpenSubtitles REST search service
// (GET {BaseAddress}/search/query-{text}, a JSON list of subtitles), at the address set in BaseAddress.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using libmpv.OpenSubtitles.Models;

namespace libmpv.OpenSubtitles
{
    public static class OpenSubtitlesClient
    {
        internal static readonly HttpClient Http = new HttpClient();

        /// <summary>The address of the search service.</summary>
        public static string BaseAddress { get; set; } = "https://rest.opensubtitles.org";

        /// <summary>Sent as X-User-Agent, which the service asks of its clients.</summary>
        public static string UserAgent { get; set; } = "TemporaryUserAgent";

        /// <summary>The subtitles whose film matches the text. A failed request throws HttpRequestException.</summary>
        public static async Task<List<Subtitles>> SearchAsync(string text, CancellationToken ct = default)
        {
            string url = BaseAddress.TrimEnd('/') + "/search/query-" + Uri.EscapeDataString((text ?? string.Empty).Trim().ToLowerInvariant());
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.TryAddWithoutValidation("X-User-Agent", UserAgent);
                using (HttpResponseMessage response = await Http.SendAsync(request, ct))
                {
                    response.EnsureSuccessStatusCode();
                    string json = await response.Content.ReadAsStringAsync(ct);
                    return Json.JsonSerializer.DeserializeObject<List<Subtitles>>(json) ?? new List<Subtitles>();
                }
            }
        }
    }
}

namespace libmpv.OpenSubtitles.Models
{
    public class Subtitles
    {
        public string SubFileName { get; set; }
        public string LanguageName { get; set; }
        public string SubRating { get; set; }
        public string MovieReleaseName { get; set; }
        public string SubDownloadLink { get; set; }

        /// <summary>Saves the subtitle (unpacked when it comes gzipped) into the folder; its path, or null when that fails.</summary>
        public async Task<string> Download(string folder)
        {
            try
            {
                byte[] data = await OpenSubtitlesClient.Http.GetByteArrayAsync(SubDownloadLink);
                if (data.Length > 1 && data[0] == 0x1F && data[1] == 0x8B)
                {
                    using (var packed = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                    using (var unpacked = new MemoryStream())
                    {
                        await packed.CopyToAsync(unpacked);
                        data = unpacked.ToArray();
                    }
                }
                string directory = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
                Directory.CreateDirectory(directory);
                string path = Path.Combine(directory, Path.GetFileName(SubFileName ?? "subtitle.srt"));
                await File.WriteAllBytesAsync(path, data);
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
