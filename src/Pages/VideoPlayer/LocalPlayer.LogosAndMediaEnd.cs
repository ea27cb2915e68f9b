/*
 * Handles the end of a stream by resetting the page and then, depending on RepeatMode, replaying
 * the current entry or moving on. It also opens categories behind an optional PIN check,
 * cancelling earlier loads and showing a PleaseWait page while a background task fills the lists.
 * Logo refreshes are sent to a loader chosen by content type. The small context classes get their
 * fields set first, and then one of their methods is queued on the UI thread. They reach the
 * LocalPlayer through Owner chains, and that is how they share its collections and its two
 * cancellation sources, _magCancelToken and _logoCancelToken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.Controls.MessageBox;
using belreren.Controls.OpenDialog;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using static belreren.Helpers.DispatcherHelper;
using static libmpv.Extensions.StringExtensions;
using Page = System.Windows.Controls.Page;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps the page and token in a LogoLoadContext and queues the loader for urlType
        /// on the UI thread at Background priority, so logo work waits behind input and rendering.
        /// </summary>
        private async Task UpdateLogoAsync(CancellationToken token, UrlTypeEnum urlType)
        {
            var context = new LogoLoadContext { Player = this, CancelToken = token };
            // Exceptions from the loaders, cancellation included, are absorbed here, so awaiting
            // this task never throws.
            try
            {
                switch (urlType)
                {
                    case UrlTypeEnum.Vod:
                        await RunAsyncOnUI(context.LoadVodLogos, DispatcherPriority.Background);
                        break;
                    case UrlTypeEnum.Series:
                        await RunAsyncOnUI(context.LoadSeriesLogos, DispatcherPriority.Background);
                        break;
                    case UrlTypeEnum.Live:
                        await RunAsyncOnUI(context.LoadLiveLogos, DispatcherPriority.Background);
                        break;
                    default:
                        // For any other type no loader runs; the logo source is disposed and
                        // nulled, so later checks of _logoCancelToken see no logo load in
                        // progress.
                        _logoCancelToken?.Dispose();
                        _logoCancelToken = null;
                        break;
                }
            }
            catch { }
        }
        /// <summary>
        /// The reason argument is not read. The reset step is skipped while IsOpeningUrl is set,
        /// but the repeat logic below runs in either case.
        /// </summary>
        public async void Player_MediaEnd(string reason)
        {
            if (!IsOpeningUrl)
            {
                _positionUpdate?.Stop();
                await RunAsyncOnUI(() =>
                {
                    FullChannelName.Text = Empty;
                    NotificationMessage = _playbackFinishedString;
                    MainWindow.Log.Write("PlaybackFinished");
                    ResetPlayer();
                });
            }

            // One replays CurrentEntry only when there is one, All advances with
            // MoveCurrent(true), and any other mode leaves the player stopped after the reset.
            if (RepeatMode == RepeatModeKind.One)
            {
                if (CurrentEntry != null)
                {
                    // A half-second pause separates the reset above from the next open.
                    await Task.Delay(500);
                    await RunAsyncOnUI(() =>
                    {
                        // Subtitle download is disabled before the next play starts. PlayAsync is
                        // not awaited, so the notice is set as soon as the open begins.
                        ItemSubDownload.IsEnabled = false;
                        PlayAsync(CurrentEntry);
                        NotificationMessage = _repeatOneString;
                    });
                }
            }
            else if (RepeatMode == RepeatModeKind.All)
            {
                await Task.Delay(500);
                await RunAsyncOnUI(() =>
                {
                    ItemSubDownload.IsEnabled = false;
                    MoveCurrent(true);
                    NotificationMessage = _repeatAllString;
                });
            }
        }
        /// <summary>
        /// pageNumber is stored as the holder's PageNumber. The load runs only after the PIN check
        /// passes; a refused PIN returns before any new cancellation source or wait page is
        /// created.
        /// </summary>
        private async void SelectVodCategory(string categoryId, int pageNumber, string categoryName)
        {
            var holder = new VodCategoryLoadContext { Owner = this, CategoryId = categoryId, PageNumber = pageNumber };
            // Only a source that is still live is cancelled and nulled; either way a new one
            // is made below, once the PIN check passes.
            if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
            {
                _logoCancelToken.Cancel();
                _logoCancelToken = null;
            }
            // A null category id becomes an empty string, and an empty one is itself one of the
            // conditions that ask for the PIN.
            if (holder.CategoryId.IsNullOrEmpty())
                holder.CategoryId = "";
            if (FilterText.Any())
                SearchBoxClear();

            string pin = MainWindow.ConfigMng.Instance.Pin;
            // The PIN is asked only when one is configured and either the category id is empty or
            // categoryName contains one of the listed strings, compared without regard to case.
            if (pin.Any() && (holder.CategoryId == "" || categoryName.IndexOfAnyArrayInsensitive(new[] { "18+", "adult", "xxx", "for adult" }) != -1))
            {
                var pinResult = await PinDialog.Show(pin, this);
                // Yes continues. No shows _playerPinString, and any other result returns without a
                // notice.
                if (pinResult != MsgBoxResult.Yes)
                {
                    if (pinResult == MsgBoxResult.No)
                        NotificationMessage = _playerPinString;
                    return;
                }
            }

            if (!categoryName.IsNullOrEmpty())
                NotificationMessage = _playerCategoryString + "" + categoryName;

            // An unfinished earlier load is cancelled, then this load gets fresh sources for both
            // list work and logo work.
            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
            {
                _magCancelToken.Cancel();
                _magCancelToken = null;
            }
            _magCancelToken = new CancellationTokenSource();
            _logoCancelToken = new CancellationTokenSource();
            holder.WaitPage = new PleaseWait();
            // Cancelling on the wait page calls holder.OnCancelClick.
            holder.WaitPage.CancelClick += holder.OnCancelClick;
            AddPage(holder.WaitPage);
            // LoadVodAsync runs on the thread pool; the token passed to Task.Run only stops the
            // task from starting if it is already cancelled.
            await Task.Run(holder.LoadVodAsync, _magCancelToken.Token);
        }

        private sealed partial class LiveGenreLoadContext
        {
            public LocalPlayer Player;
            /// <summary>
            /// Holds XtreamCategory items for UserPass accounts and MagGenre items otherwise,
            /// matching the casts in LoadCategoriesAsync.
            /// </summary>
            public IList Categories;
            public double LogoSize;
            public ImageSource Logo;
            public Visibility LogoVisibility;

            internal async Task LoadCategoriesAsync()
            {
                // The walk is given no cancellation token, so the page's cancellation sources do
                // not cut it short.
                if (Player.AccountType == PortalType.UserPass)
                    await Categories.ForEachAsync<XtreamCategory>(AddCategoryAsync, 1, default(CancellationToken));
                else
                    await Categories.ForEachAsync<MagGenre>(AddCategoryAsync, 1, default(CancellationToken));
                // Runs only after every category add has been queued and awaited.
                InvokeOnUI(OnCategoriesLoaded);
            }

            /// <summary>
            /// Each add is queued at Send, the highest dispatcher priority, and awaited, so the
            /// walk waits for each entry before it continues.
            /// </summary>
            internal async Task AddCategoryAsync(XtreamCategory category, int index)
            {
                var item = new XtreamCategoryItemContext { Context = this, Index = index, Category = category };
                await RunAsyncOnUI(item.AddCategoryEntry, DispatcherPriority.Send);
            }

            internal async Task AddCategoryAsync(MagGenre genre, int index)
            {
                var item = new GenreEntryAdder { Context = this, Index = index, Genre = genre };
                await RunAsyncOnUI(item.AddLiveEntry, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Builds a Series-typed folder entry with the Xtream category id as Id, a null Url and
        /// logo settings copied from the owning context.
        /// </summary>
        private sealed class XtreamCategoryEntryAdder
        {
            public int Index;
            public XtreamCategory Category;
            public SeriesCategoryLoadContext Owner;

            internal void AddCategoryEntry()
            {
                Owner.Owner._seriesCollectionEntry.Add(new M3UEntry
                {
                    Index = Index,
                    Title = Category.category_name,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = Owner.LogoSize,
                    Logo = Owner.Logo,
                    LogoVisible = Owner.LogoVisible,
                    Id = Category.category_id.ToString(),
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Series
                });
            }
        }

        private sealed class LiveEntriesUpdater
        {
            public List<M3UEntry> Entries;
            public DropHandlingContext Owner;

            /// <summary>
            /// Swaps the whole live list for Entries under the current _magCancelToken token, then
            /// disables the VOD tab and hides BackLiveCategory.
            /// </summary>
            internal void ApplyLiveEntries()
            {
                Owner.DroppedFile.Player._liveCollectionEntry.ReplaceRange(Entries, Owner.DroppedFile.Player._magCancelToken.Token);
                Owner.DroppedFile.Player.VodTabItem.IsEnabled = false;
                Owner.DroppedFile.Player.BackLiveCategory.Visibility = Visibility.Collapsed;
            }
        }

        private sealed class PlaylistState
        {
            public PlaylistData Playlist;
            public PlaylistLoadContext Owner;

            /// <summary>
            /// The short delay is awaited first, so the rest always runs as a continuation rather
            /// than inline with the caller.
            /// </summary>
            internal async Task ReloadSeriesAsync()
            {
                await Task.Delay(5);
                // A null or empty playlist leaves the series list as it is and sets _modeSeries to
                // 1. Either way the wait page is stopped and removed, and the playlist panel is
                // opened if hidden.
                if (Playlist?.Entry != null && Playlist.Entry.Count > 0)
                {
                    Owner.Owner._seriesCollectionEntry.Clear();
                    Owner.Owner._seriesCollectionEntry.ReplaceRange(Playlist.Entry, Owner.Owner._magCancelToken.Token);
                }
                else
                {
                    Owner.Owner._modeSeries = 1;
                }
                Owner.WaitPage.IsArcsActive = false;
                Owner.Owner.RemovePage();
                if (Owner.Owner.RightPanel.Visibility != Visibility.Visible)
                    Owner.Owner.ClickTogglePlaylist();
            }
        }

        private sealed class SubTrackClickContext
        {
            public string TrackName;
            public LocalPlayer Player;

            /// <summary>
            /// Called for each menu item: checks the one whose header equals TrackName and unchecks
            /// all others; items that are not MenuItem are skipped.
            /// </summary>
            internal void CheckSubtitleMenuItem(object item)
            {
                if (item is MenuItem menuItem)
                    menuItem.IsChecked = (string)menuItem.Header == TrackName;
            }

            internal void SelectSubtitleTrack()
            {
                // Switches the active subtitle by track name through the _player property.
                Player._player.SubtitleTrack = TrackName;
            }
        }

        private sealed class RemoveFavoriteContext
        {
            public M3UEntry Entry;

            internal bool MatchesTitle(M3UEntry item)
            {
                // Entries match on title alone, so two entries with the same title but different
                // URLs count as the same.
                return item.Title == Entry.Title;
            }
        }

        private sealed class SubtitleFileContext
        {
            public string SubtitlePath;
            public ClipboardPlayJob Owner;

            internal void ReplaceSubtitle()
            {
                // The current subtitle is removed before the file is added. The notice then shows
                // the safe file name of the context's PlaylistPath, not of the subtitle.
                Owner.Context.Owner._player.RemoveSubtitle();
                Owner.Context.Owner._player.AddSubtitle(SubtitlePath);
                Owner.Context.Owner.NotificationMessage = "" + Owner.Context.PlaylistPath.SafeFileName();
            }
        }

        private sealed partial class XtreamCategoryItemContext
        {
            public int Index;
            public XtreamCategory Category;
            public LiveGenreLoadContext Context;
        }

        private sealed class MagCategoryEntryAdder
        {
            public int Index;
            public MagCategory Category;
            public SeriesCategoryLoadContext Owner;

            /// <summary>
            /// Unlike the Xtream adder, the category id goes into StreamType and Id stays null, so
            /// readers of these entries must look at StreamType for this source.
            /// </summary>
            internal void AddCategoryEntry()
            {
                Owner.Owner._seriesCollectionEntry.Add(new M3UEntry
                {
                    Index = Index,
                    Title = Category.title,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = Owner.LogoSize,
                    Logo = Owner.Logo,
                    LogoVisible = Owner.LogoVisible,
                    Id = null,
                    Series = null,
                    StreamType = Category.id,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Series
                });
            }
        }

        private sealed class DropNotificationContext
        {
            public string Title;
            public double LogoSize;
            public ImageSource Logo;
            public Visibility LogoVisibility;
            public DropHandlingContext Owner;

            /// <summary>
            /// Builds a Live entry whose Index and Url are the dropped file's index and path, while
            /// the logo settings come from this context.
            /// </summary>
            internal void AddLiveEntry()
            {
                Owner.DroppedFile.Player._liveCollectionEntry.Add(new M3UEntry
                {
                    Index = Owner.DroppedFile.Index,
                    Title = Title,
                    Url = Owner.DroppedFile.FilePath,
                    LogoUrl = null,
                    LogoSize = LogoSize,
                    Logo = Logo,
                    LogoVisible = LogoVisibility,
                    Id = null,
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Live
                });
            }
        }

        private sealed partial class LogoLoadContext
        {
            public LocalPlayer Player;
            public CancellationToken CancelToken;
        }
    }
}
