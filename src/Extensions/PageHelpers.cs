/*
 * Small helpers that only the player page calls: capture file paths, time and address texts,
 * the logo loader of the series lists, and the tree and list helpers of its loaders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using belreren.Extensions;
using belreren.M3U.Models;

namespace belreren.Extensions
{
    public static class FilePathExtensions
    {
        /// <summary>
        /// A new file in folder (created when missing) named prefix + the current time + extension,
        /// for a screenshot or a recording.
        /// </summary>
        public static string GetCaptureFilePath(this string folder, string prefix, string extension)
        {
            Directory.CreateDirectory(folder);
            extension = extension.StartsWith('.') ? extension : "." + extension;
            var name = (prefix ?? string.Empty).GetSafeFileName() + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var path = Path.Combine(folder, name + extension);
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, $"{name}-{i}{extension}");
            }
            return path;
        }

        /// <summary>
        /// Deletes the file when it is there.
        /// </summary>
        public static void FileDelete(this string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }

    public static class UrlExtensions
    {
        /// <summary>
        /// The address reduced to its scheme and host, so no user name, password or token shows.
        /// </summary>
        public static string HideUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && !uri.IsFile ? $"{uri.Scheme}://{uri.Host}/..." : url ?? string.Empty;
        }
    }

    public static class ButtonExtensions
    {
        public static void SimulateClick(this ButtonBase button)
        {
            button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, button));
        }
    }

    public static class NavigationExtensions
    {
        public static T FindParentOfType<T>(DependencyObject child) where T : DependencyObject
        {
            for (var parent = VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T found) return found;
            }
            return null;
        }
    }

    public static class MediaExtensions
    {
        public static IEnumerable<T> CreateRepeat<T>(Func<int, T> factory, int count) => Enumerable.Range(0, count).Select(factory);
    }

    public static class IntExtensions
    {
        public static int RandomFrom(int min, int max) => Random.Shared.Next(min, max + 1);
    }
}

namespace belreren.Helpers
{
    public static class FormatTimeHelper
    {
        /// <summary>
        /// Seconds as "hh:mm:ss"; a negative or unknown time is "00:00:00".
        /// </summary>
        public static string ConvertSecToTime(double seconds)
        {
            var time = TimeSpan.FromSeconds(double.IsFinite(seconds) && seconds > 0 ? seconds : 0);
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
        }
    }

    public static class LogoProvider
    {
        public static async Task LoadLogo(M3UEntry entry, CancellationToken token)
        {
            entry.Logo = await entry.LogoUrl.DownloadRemoteImageAsync(Constants.HttpClientUserAgent, token);
        }
    }

    /// <summary>
    /// Holds the page's mouse-wheel handler, which does nothing: the wheel is left to the controls
    /// under the pointer (the video's wheel sets the volume through VideoviewOnVideoMouseWheel).
    /// </summary>
    public sealed class MouseWheelPassThrough
    {
        public static readonly MouseWheelPassThrough Instance = new MouseWheelPassThrough();

        public void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
    }
}
