/*
 * Nested helper classes of LocalPlayer that hold the state its callbacks need: downloading
 * pictures for film and series entries, marking and applying the chosen audio output device,
 * comparing a chosen value, and turning a caught exception into an on-screen notice. Each one
 * reaches back to the owning page through its Player or Owner field, which must be set before any
 * of its methods run.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using libmpv.Extensions;
using belreren.Extensions;
using belreren.Language;
using belreren.M3U.Models;

// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable SpecifyStringComparison
// ReSharper disable CheckNamespace
// ReSharper disable UnusedMember.Local
// ReSharper disable MemberCanBePrivate.Global

namespace belreren.Pages.VideoPlayer;
/// <summary>
///     Interaction logic for LocalPlayer.xaml
/// </summary>
public partial class LocalPlayer : Page, INotifyPropertyChanged
{
    private sealed partial class LogoLoadContext
    {
        internal async Task LoadLogoAsync(M3UEntry entry, CancellationToken token)
        {
            entry.Logo = await
                BitmapExtensions.DownloadRemoteImageAsync(entry.LogoUrl, Player._stbUserAgent, token);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The shared logo token is disposed and
        /// cleared after every series download finishes, or at once when the collection is empty.
        /// Because of ConfigureAwait(false), those two lines may run off the UI thread.
        /// </summary>
        internal async void LoadSeriesLogos()
        {
            if (Player._seriesCollectionEntry != null && Player._seriesCollectionEntry.Count > 0)
            {
                await Player._seriesCollectionEntry.ParallelForEachAsync(LoadSeriesLogoAsync, 2, CancelToken).ConfigureAwait(false);
            }

            Player._logoCancelToken?.Dispose();
            Player._logoCancelToken = null;
        }

        internal async Task LoadSeriesLogoAsync(M3UEntry entry, CancellationToken token)
        {
            entry.Logo = await
                BitmapExtensions.DownloadRemoteImageAsync(entry.LogoUrl, Player._stbUserAgent, token);
        }
    }

    private sealed class AudioDeviceClickContext
    {
        public string AudioDevice;
        public LocalPlayer Player;

        internal void SetMenuItemChecked(object item)
        {
            if (item is MenuItem menuItem)
            {
                // Checks only the item whose Uid equals the chosen device and unchecks the rest;
                // items that are not MenuItem are left alone.
                menuItem.IsChecked = menuItem.Uid == AudioDevice;
            }
        }

        internal void ApplyAudioDevice()
        {
            Player._player.AudioDevice = AudioDevice;
        }
    }

    private sealed class OpenFileContext
    {
        public LocalPlayer Owner;
        public string Label;
        public string ExpectedValue;

        internal bool Matches(string value)
        {
            return value == ExpectedValue;
        }
    }

    private sealed class ErrorNotificationContext
    {
        public LocalPlayer Owner;
        public Exception Error;

        internal void SetErrorNotification()
        {
            var errorText = LanguageManager.GetLanguageValue(StringResources.GetString(772613322));
            // Error must be set first, because its type and message fill the format.
            Owner.NotificationMessage = string.Format(StringResources.GetString(772613356), errorText, Error.GetType(), Error.Message);
        }
    }
}
