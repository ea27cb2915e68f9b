/*
 * Produces frozen ImageSource objects off the UI thread so that any thread can display them.
 * DownloadRemoteImageAsync fetches an http address through one shared HttpClient and falls back to
 * the default movie logo on any error. LoadImage decodes a local file, and
 * DefaultFileFolderImageAsync hands back the shared folder logo.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using libmpv.Extensions;

namespace belreren.Extensions
{
    static class BitmapExtensions
    {
        public static readonly ImageSource DefaultBitmapLogo = new BitmapImage(new Uri("pack://application:,,,/Images/GeneralIcon/Movie_icon.png", UriKind.Absolute));
        public static readonly ImageSource DefaultFolderBitmapLogo = new BitmapImage(new Uri("pack://application:,,,/Images/GeneralIcon/Folder-Movie-icon.png", UriKind.Absolute));
        /// <summary>
        /// One client serves every download; per-call settings such as the user agent go on each
        /// request, not on the client.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        static BitmapExtensions()
        {
            // Frozen, so that the thread that first reads them does not own them.
            DefaultBitmapLogo.Freeze();
            DefaultFolderBitmapLogo.Freeze();
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<ImageSource> DownloadRemoteImageAsync(this string url, string userAgent,
            CancellationToken ct, int timeout = 0)
        {
            // A URL that fails IsHttp returns the default logo without starting a task. If ct is
            // already cancelled when Task.Run would start, the await throws instead of returning
            // the logo.
            return url.IsHttp() ? await Task.Run(async () =>
            {
                // The image is read whole and frozen here, so the UI thread can show it; a failed
                // download, or one that outlasts a timeout above 0 (ms), gives the default logo.
                try
                {
                    // Cancels on either the caller's token or the timeout; with a timeout of 0,
                    // only ct applies.
                    using var timeoutToken = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    if (timeout > 0)
                    {
                        timeoutToken.CancelAfter(timeout);
                    }
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                    using var response = await Client.SendAsync(request, timeoutToken.Token);
                    // Any response body is decoded as it comes; a body that is not an image throws
                    // and lands in the catch.
                    var bf = BitmapFrame.Create(new MemoryStream(await response.Content.ReadAsByteArrayAsync(timeoutToken.Token)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    bf.Freeze();
                    return (ImageSource)bf;
                }
                catch
                {
                    return DefaultBitmapLogo;
                }
            }, ct) : DefaultBitmapLogo;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<ImageSource> LoadImage(this string filePath)
        {
            return await Task.Run(() =>
            {
                // Has no catch, so a bad path or an undecodable file faults the returned task.
                var bf = BitmapFrame.Create(new Uri(filePath));
                bf.Freeze();
                return bf;
            });
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<ImageSource> DefaultFileFolderImageAsync(CancellationToken ct)
        {
            return await Task.Run(() =>
            {
                return DefaultFolderBitmapLogo;
            }, ct);
        }
    }
}
