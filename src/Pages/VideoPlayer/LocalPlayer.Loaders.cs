/*
 * Page members and nested helper classes of LocalPlayer: the open pipeline behind PlayAsync, the
 * series load behind LoadPlaylistAsync, the members PinDialog calls, the keyboard navigation of
 * the lists, the loaders of the live, VOD, series and favourite lists, and the small contexts the
 * menus, the drop handler and the storyboards use. Each context has its public fields set first,
 * then one of its methods is queued on the UI thread.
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
using libmpv.Player;
using libmpv.Player.AudioDevice;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using MediaStream;

namespace belreren.Pages.VideoPlayer;

public partial class LocalPlayer : Page, INotifyPropertyChanged
{
    private CancellationTokenSource _serviceTasksCts;

    private Task _serviceTasksTask;

    /// <summary>
    /// Prefix of a programme's archive address (time table): prefix + programme id + "?s-".
    /// </summary>
    private string HttpTimeShiftEpg { get; set; } = string.Empty;

    /// <summary>
    /// The address of the entry being opened, shown without its credentials when it fails.
    /// </summary>
    private string UrlEntry => CurrentEntry?.Url;

    private PlaylistData PlaylistData { get; set; }

    /// <summary>
    /// The site records that OpenFile_Click and OpenClipboard_Click save for auto-play.
    /// </summary>
    private readonly MainWindow.Site _m3USite = new MainWindow.Site();

    private readonly MainWindow.Site _xtreamCodesSite = new MainWindow.Site();

    private string _playlistName;

    private string _epgName;

    private object _currentGroup;

    /// <summary>
    /// The open pipeline of PlayAsync: notes the list the entry comes from (tab order Live, VOD,
    /// Series, Favourites), and makes the entry that list's current row, so the end of playback
    /// replays it or moves on from it, then opens it.
    /// </summary>
    private async Task ServiceTasksAsync(CancellationToken token)
    {
        PageContent = (PlayerListContent)(PlaylistTabs.SelectedIndex + 1);
        var view = _playerSourceViews[(int)_currentPlayerPage];
        if (view.Contains(CurrentEntry))
        {
            view.MoveCurrentTo(CurrentEntry);
        }
        if (!token.IsCancellationRequested)
        {
            await InitMediaUrl(CurrentEntry);
        }
    }

    /// <summary>
    /// Plays a row taken from a DataGrid's SelectedItem.
    /// </summary>
    private void PlayAsync(object item) => PlayAsync(item as M3UEntry);

    /// <summary>
    /// The series load of LoadPlaylistAsync: a PlaylistLoadContext for the chosen row.
    /// </summary>
    private Task RunLoadAsync(int mode, string seriesId, string title, string extraInfo, PleaseWait waitPage)
    {
        return new PlaylistLoadContext { Owner = this, Index = mode, SeriesId = seriesId, Title = title, ExtraInfo = extraInfo, WaitPage = waitPage }.LoadPlaylistAsync();
    }

    #region PinDialog

    public sealed class PageCommand
    {
        public Action Action;
    }

    public sealed class PageCommands
    {
        public PageCommand Play;
    }

    /// <summary>
    /// PinDialog resumes playback through Commands.Play.Action when a second PIN request aborts
    /// the first.
    /// </summary>
    public PageCommands Commands => new PageCommands { Play = new PageCommand { Action = () => _player?.Resume() } };

    #endregion

    #region Keyboard navigation of the lists

    /// <summary>
    /// The selected tab, in the order of MainWindow.PlayerPage, its DataGrid and its view.
    /// </summary>
    private MainWindow.PlayerPage _currentPlayerPage => (MainWindow.PlayerPage)PlaylistTabs.SelectedIndex;

    private DataGrid[] _playerDataGrid => new[] { LiveDataGrid, VodDataGrid, SeriesDataGrid, FavoriteDataGrid };

    private ICollectionView[] _playerSourceViews => new[] { LiveSourceCollectionView, VodSourceCollectionView, SeriesSourceCollectionView, FavoriteSourceCollectionView };

    /// <summary>
    /// Gives the selected tab's DataGrid its collection view back.
    /// </summary>
    private void SwitchPlayerSource()
    {
        _playerDataGrid[(int)_currentPlayerPage].ItemsSource = _playerSourceViews[(int)_currentPlayerPage];
    }

    /// <summary>
    /// 0 while the series tab shows categories, 1 while it shows a series list. The list state is
    /// marked by SeriesListMenu as the series grid's context menu.
    /// </summary>
    private int _seriesSelection;

    private readonly ContextMenu SeriesListMenu = new ContextMenu();

    private const bool SeriesListPath = true;

    private const bool SeriesCategoryPath = false;

    /// <summary>
    /// This page has no series-information panel: these stand for it, stay collapsed and are never
    /// shown, because GetSeriesInfo finds no information to show (a series' seasons open in the
    /// list itself).
    /// </summary>
    private readonly UIElement SeriesInfo = new Grid(), SeriesViewbox = new Grid(), _seriesInteractiveRectangle = new Grid(), BackButton = new Grid { Visibility = Visibility.Collapsed };

    private Task<bool> GetSeriesInfo(bool show) => Task.FromResult(false);

    /// <summary>
    /// Opens the selected series row (the list), or goes back to the categories.
    /// </summary>
    private void ChangeSeriesList(bool showList)
    {
        SeriesDataGrid.ContextMenu = showList ? SeriesListMenu : null;
        if (showList)
        {
            PlaySelectedCurrent();
        }
        else
        {
            BackCategory_Click(null, null);
        }
    }

    #endregion

    #region Members of the M3U, VOD category, guide and audio-track loaders

    private readonly PlayerElement LocalPlayerElement = new PlayerElement();

    private List<M3UEntry> _vodMagListEntry;

    private IList _vodFavoriteM3U8;

    private void ChannelList(List<M3UEntry> entries)
    {
        _liveCollectionEntry.ReplaceRange(entries, _magCancelToken.Token);
    }

    private async Task RefreshPlaylistAsync(PlaylistData playlist)
    {
        await Task.Delay(5);
        if (playlist?.Entry != null && playlist.Entry.Count > 0)
        {
            _liveCollectionEntry.ReplaceRange(playlist.Entry, _magCancelToken.Token);
        }
        RemovePage();
    }

    private string LastLoginState() => NotificationMessage;

    private int GetCatMode(int userStopMode) => userStopMode;

    private void AddFavToCategory(IList favorites, UrlTypeEnum urlType)
    {
        if (favorites == null) return;
        foreach (M3UEntry entry in favorites)
        {
            if (entry.UrlType == urlType) _vodCollectionEntry.Add(entry);
        }
    }

    private void ReLoadOnAppending() => _vodSourceCollectionView.Refresh();

    private sealed class PlayerElement
    {
        public string MrlValue;
    }

    /// <summary>
    /// The media element of AddAudioTrack and AddAudioDevice, with the stream
    /// inspection they read: it stands closed, so they add nothing.
    /// </summary>
    private readonly MediaElementState MediaElement = new MediaElementState();

    private readonly MediaInspection _metaInspect = new MediaInspection();

    private readonly (int AudioStreamIndex, string) _configPaths = (0, null);

    private sealed class MediaElementState
    {
        public PlayerEngine.PlayerState PlayerState = PlayerEngine.PlayerState.Closed;
        public MediaElementPlayer MediaPlayer;
        public string AudioId;
        public string URL;
    }

    private sealed class MediaElementPlayer
    {
        public Dictionary<string, string> AudioTracks;
        public (List<AudioDeviceInfo> AudioDeviceList, int) AudioDevice;
    }

    private sealed class MediaInspection
    {
        public List<string> GetAudioCodecs = new List<string>();
        public List<string> BilSampleFmts = new List<string>();
    }

    /// <summary>
    /// A bilingual audio stream chosen by its 1-based stream number (the item's Uid).
    /// </summary>
    private void AudioStream_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem item)
        {
            _player.AudioTrack = item.Uid;
        }
    }

    #endregion

    private static void AddTrackMenuItem(MenuItem menu, RoutedEventHandler click, KeyValuePair<string, string> track, string selectedTrack)
    {
        if (!StringExtensions.Any(track.Key)) return;
        var item = new MenuItem { Header = track.Key, IsChecked = selectedTrack == track.Key };
        item.Click += click;
        menu.Items.Add(item);
    }

    /// <summary>
    /// The folder row of an Xtream category: no address, the category id as Id.
    /// </summary>
    private static M3UEntry CategoryRow(int index, XtreamCategory category, double logoSize, ImageSource logo, Visibility logoVisible, UrlTypeEnum urlType)
    {
        return new M3UEntry { Index = index, Title = category.category_name, LogoSize = logoSize, Logo = logo, LogoVisible = logoVisible, Id = category.category_id, UrlType = urlType };
    }

    private sealed class EpgItemContext
    {
        public MagEpgItem EpgItem;
        public LocalPlayer Owner;

        internal void UpdateNotification()
        {
            Owner._epgNotification = EpgItem;
            Owner.RaisePropertyChanged(nameof(EpgNotification));
        }
    }

    private sealed class FavoriteLoadContext
    {
        public LocalPlayer Owner;
        public IList Items;

        internal async Task LoadAllAsync()
        {
            await Items.ForEachAsync<M3UEntry>((entry, index) => DispatcherHelper.RunAsyncOnUI(() =>
            {
                // Rows read back from the favourites file carry no logo size or visibility.
                entry.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
                entry.LogoVisible = Owner.IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;
                Owner._favoriteCollectionEntry.Add(entry);
            }, DispatcherPriority.Send), 1);
        }
    }

    private sealed class ChannelContext
    {
        public ChannelItemContext ChannelState;
        public int Index;
        public MagChannel Channel;

        internal void ApplyChannel()
        {
            var entry = PlaylistInfo.MagConvertToM3U8(Channel, Index, ChannelState.Overlay.Owner._favoriteCollectionEntry);
            entry.LogoSize = ChannelState.LogoSize;
            entry.LogoVisible = ChannelState.Visibility;
        }
    }

    private sealed class SeriesCategoryLoadContext
    {
        public LocalPlayer Owner;
        public IList Items;
        public double LogoSize;
        public ImageSource Logo;
        public Visibility LogoVisible;

        internal async Task LoadAllAsync()
        {
            if (Owner.AccountType == PortalType.UserPass)
                await Items.ForEachAsync<XtreamCategory>((category, index) => DispatcherHelper.RunAsyncOnUI(new XtreamCategoryEntryAdder { Owner = this, Index = index, Category = category }.AddCategoryEntry, DispatcherPriority.Send), 1);
            else
                await Items.ForEachAsync<MagCategory>((category, index) => DispatcherHelper.RunAsyncOnUI(new MagCategoryEntryAdder { Owner = this, Index = index, Category = category }.AddCategoryEntry, DispatcherPriority.Send), 1);

            DispatcherHelper.InvokeOnUI(() =>
            {
                Owner._seriesCategory = new List<M3UEntry>(Owner._seriesCollectionEntry);
                Owner.BackSeriesCategory.IsEnabled = true;
            }, DispatcherPriority.Send);
        }
    }

    private sealed partial class CategoryLoader
    {
        internal async Task LoadMagCategoryAsync(MagCategory category, int index)
        {
            await DispatcherHelper.RunAsyncOnUI(new ActivationContext { Loader = this, Index = index, Category = category }.AddVodEntry, DispatcherPriority.Send);
        }
    }

    private sealed class CategoryUiUpdate
    {
        public CategoryLoader Owner;
        public int Index;
        public XtreamCategory Category;

        internal void Apply()
        {
            Owner.Owner._vodCollectionEntry.Add(CategoryRow(Index, Category, Owner.LogoSize, Owner.Logo, Owner.LogoVisibility, UrlTypeEnum.Vod));
        }
    }

    private sealed partial class LiveGenreLoadContext
    {
        internal void OnCategoriesLoaded()
        {
            Player._liveCategory = new List<M3UEntry>(Player._liveCollectionEntry);
            Player.BackLiveCategory.IsEnabled = true;
        }
    }

    private sealed partial class XtreamCategoryItemContext
    {
        internal void AddCategoryEntry()
        {
            Context.Player._liveCollectionEntry.Add(CategoryRow(Index, Category, Context.LogoSize, Context.Logo, Context.LogoVisibility, UrlTypeEnum.Live));
        }
    }

    private sealed class GenreEntryAdder
    {
        public LiveGenreLoadContext Context;
        public int Index;
        public MagGenre Genre;

        internal void AddLiveEntry()
        {
            Context.Player.AddLiveEntry(Genre, Index, Context.LogoSize, Context.Logo, Context.LogoVisibility);
        }
    }

    private sealed class PlayerLoadedContext
    {
        public LocalPlayer Owner;
        public object Sender;
    }

    private sealed class AudioDeviceSelectContext
    {
        public PlayerLoadedContext LoadedContext;
        public string CurrentDevice;

        /// <summary>
        /// One item per named device: its description shown, its trimmed name kept in Uid and
        /// checked when it is the current device.
        /// </summary>
        internal void AddDeviceMenuItem(AudioDeviceInfo device)
        {
            if (!StringExtensions.Any(device.name)) return;
            var item = new MenuItem { Header = device.description, Uid = device.name.TrimFast() };
            item.IsChecked = item.Uid == CurrentDevice;
            item.Click += LoadedContext.Owner.AudioDevice_Click;
            LoadedContext.Owner.AudioDeviceMenu.Items.Add(item);
        }
    }

    private sealed class RemovePageContext
    {
        public LocalPlayer Owner;
        public FrameworkElement Element;

        internal void OnStoryboardCompleted(object sender, EventArgs e)
        {
            Owner.FinishedRemove(Element);
        }
    }

    private sealed class VideoTrackItemContext
    {
        public LocalPlayer Owner;
        public string CurrentTrack;

        internal void AddTrackItem(KeyValuePair<string, string> track)
        {
            Owner.AddVideoTrackItem(track, CurrentTrack);
        }
    }

    private sealed class AudioTrackItemContext
    {
        public LocalPlayer Owner;
        public string CurrentTrack;

        internal void AddTrackItem(KeyValuePair<string, string> track)
        {
            AddTrackMenuItem(Owner.AudioTrackMenu, Owner.AudioTrack_Click, track, CurrentTrack);
        }
    }

    private sealed class SubTrackItemContext
    {
        public LocalPlayer Owner;
        public string CurrentTrack;

        internal void AddTrackItem(KeyValuePair<string, string> track)
        {
            AddTrackMenuItem(Owner.SubTrackMenu, Owner.SubTrack_Click, track, CurrentTrack);
        }
    }

    private sealed class ErrorEventContext
    {
        public LocalPlayer Owner;
        public MpvErrorEventArgs ErrorArgs;

        internal void HandlePlayerError()
        {
            Owner.HandlePlayerError(ErrorArgs);
        }
    }

    /// <summary>
    /// A dropped playlist file: parsed into the live list behind the wait page.
    /// </summary>
    private sealed class DropHandlingContext
    {
        public DroppedFileContext DroppedFile;
        public PleaseWait WaitPage;

        internal void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (DroppedFile.Player._magCancelToken != null && !DroppedFile.Player._magCancelToken.IsCancellationRequested)
            {
                DroppedFile.Player._magCancelToken.Cancel();
            }
            DispatcherHelper.CheckBeginInvokeOnUI(HideWaitPage);
        }

        internal async Task LoadPlaylistAsync()
        {
            var entries = await M3UFile.Instance.LoadFromFileAsync(DroppedFile.FilePath, DroppedFile.Player._magCancelToken.Token);
            if (entries != null && entries.Count > 0)
            {
                DispatcherHelper.InvokeOnUI(new LiveEntriesUpdater { Owner = this, Entries = entries }.ApplyLiveEntries);
            }
            DispatcherHelper.InvokeOnUI(HideWaitPage);
        }

        internal void HideWaitPage()
        {
            WaitPage.IsArcsActive = false;
            DroppedFile.Player.RemovePage();
        }
    }

    /// <summary>
    /// The VOD load of SelectVodCategory: the category's rows fill the VOD list through
    /// VodListRefreshContext, then the logos load. A MAC film category is asked as page 1 or more,
    /// page 0 being a live genre.
    /// </summary>
    private sealed class VodCategoryLoadContext
    {
        public LocalPlayer Owner;
        public string CategoryId;
        public int PageNumber;
        public PleaseWait WaitPage;

        internal void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Owner._modeVod = 1;
            if (Owner._magCancelToken != null && !Owner._magCancelToken.IsCancellationRequested)
            {
                Owner._magCancelToken.Cancel();
            }
            if (Owner._logoCancelToken != null && !Owner._logoCancelToken.IsCancellationRequested)
            {
                Owner._logoCancelToken.Cancel();
            }
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WaitPage.IsArcsActive = false;
                Owner.RemovePage();
            });
        }

        internal async Task LoadVodAsync()
        {
            PlaylistData data = Owner.AccountType == PortalType.UserPass
                ? await XtreamClient.GetInstance().LoadFilteredPlaylistAsync(CategoryId, Owner._magCancelToken.Token)
                : await PlaylistServiceLocator.GetInstance().LoadPlaylistAsync(CategoryId, Math.Max(PageNumber, 1), Owner._magCancelToken.Token);

            await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new VodListRefreshContext { Holder = this, Data = data }.RefreshAsync, DispatcherPriority.Send);

            if (Owner._magCancelToken != null && !Owner._magCancelToken.IsCancellationRequested)
            {
                Owner._magCancelToken.Cancel();
                Owner._magCancelToken = null;
            }
            if (Owner.IsLogoEnabled && Owner._logoCancelToken != null && !Owner._logoCancelToken.IsCancellationRequested)
            {
                await Owner.UpdateLogoAsync(Owner._logoCancelToken.Token, UrlTypeEnum.Vod);
            }
            else if (Owner._logoCancelToken != null)
            {
                Owner._logoCancelToken.Cancel();
                Owner._logoCancelToken = null;
            }
        }
    }

    private sealed partial class PlaylistLoadContext
    {
        public LocalPlayer Owner;
        public int Index;
        public string SeriesId;
        public string Title;
        public string ExtraInfo;
        public PleaseWait WaitPage;
    }

    private sealed partial class LogoLoadContext
    {
        internal void LoadVodLogos() => LoadLogos(Player._vodCollectionEntry);

        internal void LoadLiveLogos() => LoadLogos(Player._liveCollectionEntry);

        /// <summary>
        /// As LoadSeriesLogos, for another list: two logos at a time, then the logo source is
        /// released.
        /// </summary>
        private async void LoadLogos(IList<M3UEntry> entries)
        {
            if (entries != null && entries.Count > 0)
            {
                await entries.ParallelForEachAsync(LoadLogoAsync, 2, CancelToken).ConfigureAwait(false);
            }

            Player._logoCancelToken?.Dispose();
            Player._logoCancelToken = null;
        }
    }

    private sealed class ClipboardContext
    {
        public LocalPlayer Owner;
        public int LoadMode;
        public string PlaylistPath;
        public string PlaylistName;
    }
}
