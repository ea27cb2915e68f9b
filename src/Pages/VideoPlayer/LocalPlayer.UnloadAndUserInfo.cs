/*
 * Runs after playback stops, reports account status and expiry, and holds small context objects
 * whose methods are passed to the UI dispatcher or used as callbacks. Each context keeps an Owner
 * or Player reference back to the page, so its methods read and change the page's collections,
 * cancellation sources and panels. Work that touches controls is sent to the UI thread through
 * DispatcherHelper. Playlist loads and downloads are awaited or run outside those calls.
 * Cancellation sources on the page are cancelled and then set to null when a load finishes, so
 * later checks see null rather than a spent source.
 */
using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using libmpv.Player;
using System.Threading;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// Логика взаимодействия для LocalPlayer.xaml
    /// </summary>
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Handles the end of playback with an error. The error handler is skipped while a URL is
        /// still being opened, but the repeat handling below runs in either case.
        /// </summary>
        private async void PlayerMediaUnloaded(object sender, MpvErrorEventArgs e)
        {
            var errorContext = new ErrorEventContext { Owner = this, ErrorArgs = e };

            if (!IsOpeningUrl)
            {
                // Position polling stops before the error handler runs, so nothing keeps reading
                // position from media that has gone.
                _positionUpdate?.Stop();

                await DispatcherHelper.RunAsyncOnUI(errorContext.HandlePlayerError);
            }

            // One replays the current entry and All moves on. Any other mode leaves playback
            // stopped. Both cases wait 500 ms before loading again.
            switch (RepeatMode)
            {
                case RepeatModeKind.One:
                    // Without a current entry there is nothing to replay, so One mode does
                    // nothing.
                    if (CurrentEntry != null)
                    {
                        await Task.Delay(500);
                        await DispatcherHelper.RunAsyncOnUI(RepeatOne);
                    }
                    break;
                case RepeatModeKind.All:
                    await Task.Delay(500);
                    await DispatcherHelper.RunAsyncOnUI(RepeatAll);
                    break;
            }
        }

        #region VoDEvents
        private async void LoadMagUserInfo()
        {
            // This flag stops overlapping calls while the API request is awaited. It is cleared at
            // the end.
            if (IsUserInfoOpen) return;
            IsUserInfoOpen = true;
            // The player API is queried only when a URL is loaded and it does not contain the
            // stalker portal marker. Otherwise the cached AccountInfo is shown.
            if (_player.CurrentUrl.Any() && _player.CurrentUrl.FastIndexOfString("&type=stalker_portal") == -1)
            {
                var info = await PlaylistServiceLocator.GetInstance().LoadPlayerAPI(_player.CurrentUrl, CancellationToken.None);
                if (info != null)
                {
                    // exp_date is formatted only when it is all digits and positive. For example,
                    // "0" parses to 0, so the cached expiry is used if AccountInfo has one, else
                    // "unlimited". A non-numeric value always becomes "unlimited".
                    if (info.exp_date.IsDigit())
                    {
                        long unixTimestamp = FastNumber.ParseLong(info.exp_date);
                        if (unixTimestamp > 0)
                        {
                            info.exp_date = unixTimestamp.ParseUnixTimestampToString();
                        } else {
                            info.exp_date = AccountInfo != null && AccountInfo.exp_date.Any() ? AccountInfo.exp_date : "unlimited";
                        }
                    } else {
                        info.exp_date = "unlimited";
                    }

                    NotificationMessage = $"Status: {info.status} | Expiration date: {info.exp_date} | Max. connections: {info.max_connections} | Active cons: {info.active_cons}";
                }
                else
                {
                    // When the API returns nothing, the cached account is shown instead, with only
                    // the expiry while the reload button is visible. If AccountInfo has no expiry,
                    // the message is left as it was.
                    if (AccountInfo != null && AccountInfo.exp_date.Any())
                    NotificationMessage = (ReloadAccountButton.Visibility != Visibility.Visible) ?
                        $"Status: {AccountInfo.status} | Expiration date: {AccountInfo.exp_date} | Max. connections: {AccountInfo.max_connections} | Active cons: {AccountInfo.active_cons}" :
                        $"Expiration date: {AccountInfo.exp_date}";
                }
            }
            else
            {
                if (AccountInfo != null && AccountInfo.exp_date.Any())
                {
                    NotificationMessage = (ReloadAccountButton.Visibility != Visibility.Visible) ?
                        $"Status: {AccountInfo.status} | Expiration date: {AccountInfo.exp_date} | Max. connections: {AccountInfo.max_connections} | Active cons: {AccountInfo.active_cons}" :
                        $"Expiration date: {AccountInfo.exp_date}";
                }
            }
            IsUserInfoOpen = false;
        }
        #endregion VoDEvents

        private sealed partial class PlaylistLoadContext
        {
            /// <summary>
            /// Loads the playlist for the chosen section, rebuilds the series list on the UI
            /// thread, then loads logos. Which Index means series depends on the portal type: 2 for
            /// user/password accounts, 3 or more for the others.
            /// </summary>
            internal async Task LoadPlaylistAsync()
            {
                var playlistState = new PlaylistState { Owner = this };
                bool isSeries;

                if (Owner.AccountType == PortalType.UserPass)
                {
                    isSeries = Index == 2;
                    playlistState.Playlist = await XtreamClient.GetInstance().LoadPlaylistByModeAsync(SeriesId, Index, Owner._magCancelToken.Token);
                }
                else
                {
                    isSeries = Index >= 3;
                    playlistState.Playlist = await PlaylistServiceLocator.GetInstance().LoadPlaylistAsync(Title, ExtraInfo, SeriesId, Index, Owner._magCancelToken.Token);
                }

                // The reload runs at Send priority and its task is awaited, so the collection is
                // filled before the logo pass below reads it.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(playlistState.ReloadSeriesAsync, DispatcherPriority.Send);

                // The playlist source is cancelled and cleared once loading is done. If it was
                // already cancelled, it stays set.
                if (Owner._magCancelToken != null && !Owner._magCancelToken.IsCancellationRequested)
                {
                    Owner._magCancelToken.Cancel();
                    Owner._magCancelToken = null;
                }
                // Series logos go through UpdateLogo and leave the logo source set. Other lists
                // load each entry's logo, passing 2 as the parallelism. After that the source is
                // cancelled and cleared.
                if (isSeries && Owner.IsLogoEnabled && Owner._logoCancelToken != null && !Owner._logoCancelToken.IsCancellationRequested)
                {
                    await Owner.UpdateLogoAsync(Owner._logoCancelToken.Token, UrlTypeEnum.Series);
                }
                else
                {
                    if (Owner.IsLogoEnabled && Owner._logoCancelToken != null && !Owner._logoCancelToken.IsCancellationRequested)
                    {
                        // ConfigureAwait(false) lets the token cleanup below continue off the UI
                        // thread.
                        await Owner._seriesCollectionEntry.ParallelForEachAsync(async (item, token) =>
                        {
                            await LogoProvider.LoadLogo(item, token);
                        }, 2, Owner._logoCancelToken.Token).ConfigureAwait(false);
                    }
                    if (Owner._logoCancelToken != null)
                    {
                        if (!Owner._logoCancelToken.IsCancellationRequested)
                        {
                            Owner._logoCancelToken.Cancel();
                        }
                        Owner._logoCancelToken = null;
                    }
                }
            }
        }

        /// <summary>
        /// Holds a track name for menu callbacks. CheckMenuItem is applied to each item so that
        /// only the item whose header equals the name is checked. ApplyAudioTrack passes the name
        /// to the player.
        /// </summary>
        private sealed class AudioTrackClickContext
        {
            public string TrackName;
            public LocalPlayer Player;

            internal void CheckMenuItem(object item)
            {
                // Items that are not MenuItem are skipped. A header that is not a string would
                // make the cast throw.
                if (item is MenuItem menuItem)
                {
                    menuItem.IsChecked = (string)menuItem.Header == TrackName;
                }
            }

            internal void ApplyAudioTrack()
            {
                Player._player.AudioTrack = TrackName;
            }
        }

        /// <summary>
        /// Turns playlist entries into MagChannel records. Channels must be assigned before
        /// AddChannel is called.
        /// </summary>
        private sealed class ChannelBatch
        {
            public List<MagChannel> Channels;

            internal void AddChannel(M3UEntry entry)
            {
                Channels.Add(new MagChannel
                {
                    name = entry.Title,
                    cmd = entry.Url,
                    logo = entry.LogoUrl,
                    id = entry.Id,
                    use_http_tmp_link = entry.UseHttpTmpLink
                });
            }
        }

        private sealed class ClipboardPlayJob
        {
            public PleaseWait WaitPage;
            public ClipboardContext Context;

            internal void WriteAndDisplay()
            {
                // LoadMode 1 means PlaylistPath already holds a file path. Any other mode treats
                // it as an address and downloads its text.
                string content = Context.LoadMode == 1 ? Context.PlaylistPath : UpdateChecker.DownloadString(Context.PlaylistPath);
                if (content.Any())
                {
                    var subtitleContext = new SubtitleFileContext();
                    subtitleContext.Owner = this;
                    subtitleContext.SubtitlePath = null;
                    // Downloaded text is written to a file under the application directory, named
                    // by PlaylistName, and that file is loaded. In mode 1 the path is used only if
                    // the file exists.
                    if (Context.LoadMode != 1)
                    {
                        subtitleContext.SubtitlePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "" + Context.PlaylistName);
                        File.WriteAllText(subtitleContext.SubtitlePath, content);
                    }
                    else if (File.Exists(content))
                    {
                        subtitleContext.SubtitlePath = content;
                    }
                    if (subtitleContext.SubtitlePath.Any())
                    {
                        DispatcherHelper.InvokeOnUI(subtitleContext.ReplaceSubtitle);
                    }
                }
                // The wait page is removed whether or not a subtitle was loaded.
                DispatcherHelper.InvokeOnUI(HideWaitPage);
            }

            internal void HideWaitPage()
            {
                WaitPage.IsArcsActive = false;
                Context.Owner.RemovePage();
            }
        }

        /// <summary>
        /// Carries logo size, visibility and overlay state for applying one channel.
        /// </summary>
        private sealed class ChannelItemContext
        {
            public double LogoSize;
            public Visibility Visibility;
            public FavoriteLoadContext Overlay;

            /// <summary>
            /// Wraps the index and channel together with this state, then applies them on the UI
            /// thread at Send priority.
            /// </summary>
            internal async Task DispatchChannelAsync(int channelIndex, MagChannel channel)
            {
                var channelContext = new ChannelContext { ChannelState = this, Index = channelIndex, Channel = channel };
                await DispatcherHelper.RunAsyncOnUI(channelContext.ApplyChannel, DispatcherPriority.Send);
            }
        }

        private sealed class ActivationContext
        {
            public int Index;
            public MagCategory Category;
            public CategoryLoader Loader;

            /// <summary>
            /// Adds a category as a VoD list row. It has no URL, its Id is the category id, and its
            /// logo size, icon and visibility come from the loader.
            /// </summary>
            internal void AddVodEntry()
            {
                Loader.Owner._vodCollectionEntry.Add(new M3UEntry
                {
                    Index = Index,
                    Title = Category.title,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = Loader.LogoSize,
                    Logo = Loader.Logo,
                    LogoVisible = Loader.LogoVisibility,
                    Id = Category.id,
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Vod
                });
            }
        }

        private sealed class DroppedFileContext
        {
            public string FilePath;
            public string Extension;
            public int Index;
            public LocalPlayer Player;

            /// <summary>
            /// Uses ordinal, case-sensitive comparison against Extension.
            /// </summary>
            internal bool MatchesExtension(string value)
            {
                return value == Extension;
            }
        }

        private sealed class VodListRefreshContext
        {
            public PlaylistData Data;
            public VodCategoryLoadContext Holder;

            /// <summary>
            /// Fills the VoD list from loaded data, then closes the wait page. _magCancelToken must
            /// be set here, because its Token is read.
            /// </summary>
            internal async Task RefreshAsync()
            {
                await Task.Delay(5);
                // An empty or missing result sets _modeVod to 1 instead of clearing the list, so
                // the old entries stay.
                if (Data?.Entry != null && Data.Entry.Count > 0)
                {
                    Holder.Owner._vodCollectionEntry.Clear();
                    Holder.Owner._vodCollectionEntry.ReplaceRange(Data.Entry, Holder.Owner._magCancelToken.Token);
                }
                else
                {
                    Holder.Owner._modeVod = 1;
                }
                Holder.WaitPage.IsArcsActive = false;
                Holder.Owner.RemovePage();
                // The playlist panel is opened only when it is not already visible.
                if (Holder.Owner.RightPanel.Visibility != Visibility.Visible)
                {
                    Holder.Owner.ClickTogglePlaylist();
                }
            }
        }

        /// <summary>
        /// Follows the audio-track context, but applies the name to the video track.
        /// </summary>
        private sealed class VideoTrackClickContext
        {
            public string TrackName;
            public LocalPlayer Player;

            internal void CheckMenuItem(object item)
            {
                if (item is MenuItem menuItem)
                {
                    menuItem.IsChecked = (string)menuItem.Header == TrackName;
                }
            }

            internal void ApplyVideoTrack()
            {
                Player._player.VideoTrack = TrackName;
            }
        }

        private sealed class FavoriteCandidate
        {
            public M3UEntry Target;

            /// <summary>
            /// Matches by title alone, so any entry with an equal title counts as a match.
            /// </summary>
            internal bool MatchesTitle(M3UEntry entry)
            {
                return entry.Title == Target.Title;
            }
        }

        private sealed class LiveCategoryContext
        {
            public List<M3UEntry> Entries;
            public ClipboardContext Context;

            /// <summary>
            /// Replaces the live list under the playlist token, so _magCancelToken must not be
            /// null. It then disables the VoD tab and hides the back-to-category button.
            /// </summary>
            internal void ApplyLiveEntries()
            {
                Context.Owner._liveCollectionEntry.ReplaceRange(Entries, Context.Owner._magCancelToken.Token);
                Context.Owner.VodTabItem.IsEnabled = false;
                Context.Owner.BackLiveCategory.Visibility = Visibility.Collapsed;
            }
        }
    }
}
