using System;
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
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<ImageSource> DownloadRemoteImageAsync(this string url, string userAgent,
            CancellationToken ct, int timeout = 0)
        {
            return url.IsHttp() ? await Task.Run(() =>
            {
                return new BitmapImage(new Uri(url));
            }, ct) : DefaultBitmapLogo;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<ImageSource> LoadImage(this string filePath)
        {
            return await Task.Run(() =>
            {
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
