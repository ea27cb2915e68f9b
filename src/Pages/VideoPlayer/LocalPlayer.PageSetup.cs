/*
 * Sets up the player page when it loads and connects the playlist panels, drag and drop, track
 * menus and overlay pages to the mpv player. Player_Loaded creates or reuses _player and applies
 * the OSD look, config file and scripts. It then picks the audio device, sizes the playlist panel,
 * restores repeat mode and clock placement, and subscribes the grid, video and drop handlers. The
 * four Initialize methods share one pattern: they create the entry collection and its view on
 * first use, or clear it on later calls, then hand the raw list to a loader context that fills it
 * on a worker thread. AddPage and RemovePage stack overlay frames in LoadingOnTop and fade them in
 * and out with cloned storyboards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Host.Types;
using libmpv.Player;
using libmpv.Player.AudioDevice;
using belreren.Classes;
using belreren.Extensions;
using belreren.Helpers;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// The setter does not write _epgNotification. It wraps the value in an EpgItemContext
        /// owned by this page and queues that context's UpdateNotification on the UI thread. When
        /// the OSD setting is off it returns before queuing, and the value goes nowhere.
        /// </summary>
        public MagEpgItem EpgNotification
        {
            get
            {
                return _epgNotification;
            }
            set
            {
                var context = new EpgItemContext();
                context.EpgItem = value;
                context.Owner = this;
                if (!MainWindow.ConfigMng.Instance.IsOsd)
                {
                    return;
                }
                DispatcherHelper.CheckBeginInvokeOnUI(context.UpdateNotification);
            }
        }

        /// <summary>
        /// Only swapping in a whole new collection raises PropertyChanged here, so bindings switch
        /// to the new instance; adds and removes inside the collection are not reported by this
        /// setter.
        /// </summary>
        public ManualObservableCollection<MagEpgItem> EpgListItems
        {
            get
            {
                return _epgListItems;
            }
            set
            {
                _epgListItems = value;
                RaisePropertyChanged(StringResources.GetString(772627468));
            }
        }

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes, so writing the same
        /// buffering state repeatedly causes no binding updates.
        /// </summary>
        public bool IsBuffering
        {
            get
            {
                return _isBuffering;
            }
            set
            {
                if (_isBuffering != value)
                {
                    _isBuffering = value;
                    RaisePropertyChanged(StringResources.GetString(772627473));
                }
            }
        }

        /// <summary>
        /// On the first call this creates _favoriteCollectionEntry and the ListCollectionView over
        /// it. Later calls clear and reuse the same collection, so any binding to the existing view
        /// stays valid.
        /// </summary>
        public void InitializeFavoriteEntry(IList favorite)
        {
            var context = new FavoriteLoadContext();
            context.Owner = this;
            context.Items = favorite;
            if (_favoriteCollectionEntry == null)
            {
                _favoriteCollectionEntry = new ManualObservableCollection<M3UEntry>();
                FavoriteSourceCollectionView = new ListCollectionView(_favoriteCollectionEntry);
            }
            else
            {
                _favoriteCollectionEntry.Clear();
            }
            // The task is not awaited, so the method returns before any favourite is added, and
            // the list fills in as FavoriteLoadContext.LoadAllAsync progresses.
            Task.Run(() => context.LoadAllAsync());
        }

        /// <summary>
        /// This uses the same create-or-clear pattern for the live list. Before loading, the
        /// context receives the configured logo size and, when logos are disabled, a collapsed
        /// visibility and a null bitmap; otherwise it gets Visible and the default folder bitmap.
        /// These are captured once per call, so a change to IsLogoEnabled during the load does not
        /// affect it.
        /// </summary>
        public void InitializeLiveGenres(IList genres)
        {
            var context = new LiveGenreLoadContext { Player = this, Categories = genres };
            if (_liveCollectionEntry == null)
            {
                _liveCollectionEntry = new ManualObservableCollection<M3UEntry>();
                LiveSourceCollectionView = new ListCollectionView(_liveCollectionEntry);
            }
            else
            {
                _liveCollectionEntry.Clear();
            }
            context.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
            context.LogoVisibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
            context.Logo = !IsLogoEnabled ? null : BitmapExtensions.DefaultFolderBitmapLogo;
            Task.Run(() => context.LoadCategoriesAsync());
        }

        /// <summary>
        /// This is the same flow as InitializeLiveGenres for the VOD list, run through
        /// CategoryLoader.LoadAllAsync on the thread pool.
        /// </summary>
        public void InitializeVodCategories(IList categories)
        {
            var loader = new CategoryLoader { Owner = this, Items = categories };
            if (_vodCollectionEntry == null)
            {
                _vodCollectionEntry = new ManualObservableCollection<M3UEntry>();
                VodSourceCollectionView = new ListCollectionView(_vodCollectionEntry);
            }
            else
            {
                _vodCollectionEntry.Clear();
            }
            loader.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
            loader.LogoVisibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
            loader.Logo = !IsLogoEnabled ? null : BitmapExtensions.DefaultFolderBitmapLogo;
            Task.Run(() => loader.LoadAllAsync());
        }

        /// <summary>
        /// This is the same flow for the series list; this context names its visibility property
        /// LogoVisible rather than LogoVisibility.
        /// </summary>
        public void InitializeSeriesCategories(IList categories)
        {
            var context = new SeriesCategoryLoadContext { Owner = this, Items = categories };
            if (_seriesCollectionEntry == null)
            {
                _seriesCollectionEntry = new ManualObservableCollection<M3UEntry>();
                SeriesSourceCollectionView = new ListCollectionView(_seriesCollectionEntry);
            }
            else
            {
                _seriesCollectionEntry.Clear();
            }
            context.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
            context.LogoVisible = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
            context.Logo = !IsLogoEnabled ? null : BitmapExtensions.DefaultFolderBitmapLogo;
            Task.Run(() => context.LoadAllAsync());
        }

        /// <summary>
        /// The result of FindResource is cast directly. FindResource throws when the key is
        /// missing, and a resource of another type throws InvalidCastException; callers in
        /// Player_Loaded wrap these lookups in catch blocks that swallow both.
        /// </summary>
        private T GetResource<T>(string resourceKey)
        {
            return (T)FindResource(resourceKey);
        }

        /// <summary>
        /// This runs on the page's Loaded event. The video view and the notification overlay are
        /// hidden while setup runs and are made visible near the end, after the playlist panel has
        /// been toggled. _player is created only when it is still null, so a later load reuses the
        /// same instance. The OSD settings, config file and scripts are applied on every load.
        /// </summary>
        private void Player_Loaded(object sender, RoutedEventArgs e)
        {
            var context = new PlayerLoadedContext();
            context.Owner = this;
            context.Sender = sender;
            ItemCopyToClipboard.IsEnabled = false;
            Videoview.Visibility = Visibility.Hidden;
            NotificationPlayerInfo.Visibility = Visibility.Collapsed;
            if (_player == null)
            {
                // The initial volume comes from the saved configuration and is cast to int, so a
                // saved 72.6 becomes 72. The upper limit comes from _maxVolume.
                _player = new MpvPlayer
                {
                    Loop = false,
                    MaxVolume = _maxVolume,
                    Volume = (int)MainWindow.ConfigMng.Instance.Volume,
                    AutoPlay = true,
                    KeepOpen = KeepOpen.Yes
                };
            }
            if (_player != null)
            {
                _player.OsdFontSize = 25L;
                _player.OsdColor = StringResources.GetString(772627491);
                _player.OsdBorderSize = 2L;
                _player.OsdBorderColor = StringResources.GetString(772627507);
                // The config file and the scripts folder are resolved against the application's
                // base directory rather than the current working directory, so starting the
                // program from another folder still finds them.
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResources.GetString(772627523));
                _player.LoadConfig(configPath);
                string scriptsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResources.GetString(772627536));
                _player.LoadScripts(scriptsPath);
                Videoview.Player = _player;
            }

            // If no device is saved, the player's current device (trimmed) is used, falling back
            // to a resource default when it is empty, and the result is written back to the
            // configuration. If a device is saved, it is applied to the player. The menu stays
            // disabled when the list is null or empty.
            IList<AudioDeviceInfo> devices = _player.AudioDeviceList();
            AudioDeviceMenu.IsEnabled = false;
            if (devices != null && devices.Count > 0)
            {
                var deviceContext = new AudioDeviceSelectContext();
                deviceContext.LoadedContext = context;
                if (MainWindow.ConfigMng.Instance.AudioDevice.IsNullOrEmpty())
                {
                    deviceContext.CurrentDevice = _player.AudioDevice.TrimFast();
                    if (deviceContext.CurrentDevice.IsNullOrEmpty())
                    {
                        deviceContext.CurrentDevice = StringResources.GetString(772613157);
                    }
                    MainWindow.ConfigMng.Instance.AudioDevice = deviceContext.CurrentDevice;
                }
                else
                {
                    deviceContext.CurrentDevice = MainWindow.ConfigMng.Instance.AudioDevice.TrimFast();
                    _player.AudioDevice = deviceContext.CurrentDevice;
                }
                // Each device is added through the one AudioDeviceSelectContext, which carries
                // CurrentDevice and the page's loaded context into every AddDeviceMenuItem call.
                devices.ForEachEnumerable(device => deviceContext.AddDeviceMenuItem(device), default(CancellationToken));
                AudioDeviceMenu.IsEnabled = true;
            }

            // The panel width comes from configuration. Column 1 of each of the four grids gets
            // that width less 50, so a 350 panel gives 300-wide columns. Each grid must have at
            // least two columns, or the indexer throws.
            double playlistWidth = MainWindow.ConfigMng.Instance.PlaylistWidth;
            RightPanel.Width = playlistWidth;
            LiveDataGrid.Columns[1].Width = playlistWidth - 50d;
            VodDataGrid.Columns[1].Width = playlistWidth - 50d;
            SeriesDataGrid.Columns[1].Width = playlistWidth - 50d;
            FavoriteDataGrid.Columns[1].Width = playlistWidth - 50d;
            // playlistWidth - playlistWidth * 2 equals -playlistWidth, so a 350 panel gets a right
            // margin of -350. This pushes the panel out to the right by its own width until
            // ClickTogglePlaylist animates the margin back to 0.
            double rightMargin = playlistWidth - playlistWidth * 2d;
            RightPanel.Margin = new Thickness(0d, 0d, rightMargin, 0d);

            try
            {
                // The saved repeat mode is an int. Values equal to Off or One select those modes,
                // and any other value, including out-of-range ones, falls through to All. A
                // missing geometry resource is swallowed by the catch, and by then RepeatMode has
                // already been set.
                switch (MainWindow.ConfigMng.Instance.RepeatMode)
                {
                    case (int)RepeatModeKind.Off:
                        RepeatMode = RepeatModeKind.Off;
                        RepeatPath.Data = GetResource<Geometry>(StringResources.GetString(772613244));
                        break;
                    case (int)RepeatModeKind.One:
                        RepeatMode = RepeatModeKind.One;
                        RepeatPath.Data = GetResource<Geometry>(StringResources.GetString(772627333));
                        break;
                    default:
                        RepeatMode = RepeatModeKind.All;
                        RepeatPath.Data = GetResource<Geometry>(StringResources.GetString(772627370));
                        break;
                }
            }
            catch
            {
            }

            // Mouse idle tracking starts from a zero position and the current time. The 200 ms
            // idle timer is created disabled, and nothing in this method starts it.
            _lastMousePosition = new Point(0d, 0d);
            Videoview.VideoMouseDown += OnPlayerMouseDown;
            Videoview.VideoMouseUp += OnPlayerRightClick;
            _lastMouseMoveTime = UnixtimeExtensions.UtcNow;
            Videoview.VideoMouseMove += OnPlayerMouseMove;
            Videoview.VideoMouseLeave += ResetMouseIdleTimer;
            _mouseMoveTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(200d), IsEnabled = false };
            _mouseMoveTimer.Tick += UpdateMouseIdleState;
            // The clock timer ticks once a second. It is started only when the digital clock
            // setting is on, and the clock is first seeded with the current local time, so the
            // display is correct before the first tick.
            _clockTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(1d), IsEnabled = false };
            _clockTimer.Tick += UpdateDigitalClock;
            if (MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
                DateTime now = DateTime.Now;
                DigClock.Hours = now.Hour;
                DigClock.Minutes = now.Minute;
                DigClock.Seconds = now.Second;
                try
                {
                    GetResource<Storyboard>(StringResources.GetString(772627566)).Clone().Begin(DigClock);
                }
                catch
                {
                }
                _clockTimer.Start();
            }

            // Alignments 0 to 3 map to top-right, bottom-right, top-left and bottom-left. Each
            // sits 50 from the side and either 50 from the top or 110 from the bottom. Other
            // values leave the layout untouched.
            int clockAlignment = MainWindow.ConfigMng.Instance.DigitalClockAlignment;
            switch (clockAlignment)
            {
                case 0:
                    DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                    DigClock.VerticalAlignment = VerticalAlignment.Top;
                    DigClock.Margin = new Thickness(0d, 50d, 50d, 0d);
                    break;
                case 1:
                    DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                    DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                    DigClock.Margin = new Thickness(0d, 0d, 50d, 110d);
                    break;
                case 2:
                    DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                    DigClock.VerticalAlignment = VerticalAlignment.Top;
                    DigClock.Margin = new Thickness(50d, 50d, 0d, 0d);
                    break;
                case 3:
                    DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                    DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                    DigClock.Margin = new Thickness(50d, 0d, 0d, 110d);
                    break;
            }
            // The context menu entry at the same index as the alignment is checked, so the menu's
            // item order has to match the 0 to 3 cases above; out-of-range values check nothing.
            if (DigClock.ContextMenu != null && clockAlignment >= 0 && clockAlignment < 4)
            {
                ((MenuItem)DigClock.ContextMenu.Items[clockAlignment]).IsChecked = true;
            }

            // RightPanel is set to Collapsed just before ClickTogglePlaylist, which makes the
            // toggle take its show branch, so the playlist animates in on every load.
            Videoview.Visibility = Visibility.Visible;
            RightPanel.Visibility = Visibility.Collapsed;
            ClickTogglePlaylist();
            NotificationPlayerInfo.Visibility = Visibility.Visible;

            // The four grids and the video surface all route key presses to
            // PlayerPage_PreviewKeyDown, so the same shortcuts work whichever of them has focus.
            LiveDataGrid.MouseDoubleClick += LiveDataGrid_DoubleClick;
            VodDataGrid.MouseDoubleClick += VodDataGrid_DoubleClick;
            SeriesDataGrid.MouseDoubleClick += SeriesDataGrid_DoubleClick;
            FavoriteDataGrid.MouseDoubleClick += FavoriteDataGrid_DoubleClick;
            LiveDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            VodDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            SeriesDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            FavoriteDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            Videoview.VideoPreviewKeyDown += PlayerPage_PreviewKeyDown;
            Videoview.VideoDragDrop += OnFilesDropped;
            PreviewMouseWheel += MouseWheelPassThrough.Instance.OnPreviewMouseWheel;
            Videoview.VideoMouseWheel += VideoviewOnVideoMouseWheel;

            // Files can be dropped on the page itself or on the live grid. Both routes go through
            // DropBox_DragEnter and DropBox_Drop to DropFiles.
            AllowDrop = true;
            Drop += DropBox_Drop;
            DragEnter += DropBox_DragEnter;
            LiveDataGrid.AllowDrop = true;
            LiveDataGrid.Drop += DropBox_Drop;
            LiveDataGrid.DragEnter += DropBox_DragEnter;

            ContrastSlider.Value = MainWindow.ConfigMng.Instance.Contrast;
            BrightnessSlider.Value = MainWindow.ConfigMng.Instance.Brightness;
            SaturationSlider.Value = MainWindow.ConfigMng.Instance.Saturation;
            HueSlider.Value = MainWindow.ConfigMng.Instance.Hue;
            // The first aspect entry is marked checked. The catch covers an empty menu or a first
            // item that is not a MenuItem.
            try
            {
                ((MenuItem)AspectMenu.Items[0]).IsChecked = true;
            }
            catch
            {
            }
            MainWindow.DisableScreenSaver();
            MainWindow.HideContent();
            try
            {
                // The page is made its own focus scope and given focus, so keyboard input starts
                // at the page after loading.
                FocusManager.SetIsFocusScope(this, true);
                FocusManager.SetFocusedElement(this, this);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scrolling over the video changes the volume in steps of 5, up for a positive delta and
        /// down otherwise, so a zero delta also lowers it. Nothing happens while the playlist,
        /// subtitle downloader, keyboard help or either EPG view is under the pointer, which leaves
        /// the wheel free to scroll those panels.
        /// </summary>
        private void VideoviewOnVideoMouseWheel(object sender, MouseWheelDeltaEventArgs e)
        {
            if (!RightPanel.IsMouseOver && !SubDownloader.IsMouseOver && !KeyboardControlInfo.IsMouseOver && !EpgViewInfo.IsMouseOver && !EpgTimeTableView.IsMouseOver)
            {
                VolumePlayer = e.Delta > 0 ? VolumePlayer + 5d : VolumePlayer - 5d;
            }
        }

        /// <summary>
        /// The page is hosted in a new Frame spanning two grid rows, starting fully transparent and
        /// faded in by a clone of _sbOpacityUp. The clone lets each frame animate separately from
        /// the shared storyboard. Frames stack in LoadingOnTop with the newest last, and the host
        /// is made visible before the frame is added.
        /// </summary>
        public void AddPage(Page page)
        {
            var frame = new Frame();
            Grid.SetRowSpan(frame, 2);
            frame.Opacity = 0d;
            frame.Content = page;
            Storyboard storyboard = _sbOpacityUp.Clone();
            LoadingOnTop.Visibility = Visibility.Visible;
            LoadingOnTop.Children.Add(frame);
            storyboard.Begin(frame);
        }

        /// <summary>
        /// Only the topmost frame, the last child, is faded out. The storyboard's Completed event
        /// goes to RemovePageContext, while focus returns to PlayerPage immediately. With an empty
        /// stack the method just refocuses the page, and any exception is swallowed.
        /// </summary>
        public void RemovePage()
        {
            var context = new RemovePageContext();
            context.Owner = this;
            try
            {
                if (LoadingOnTop.Children.Count > 0)
                {
                    context.Element = LoadingOnTop.Children[LoadingOnTop.Children.Count - 1] as FrameworkElement;
                    if (context.Element != null)
                    {
                        Storyboard storyboard = _sbOpacityDown.Clone();
                        // Completed is subscribed before Begin, so the handler is already attached
                        // when the fade finishes.
                        storyboard.Completed += context.OnStoryboardCompleted;
                        storyboard.Begin(context.Element);
                    }
                }
                PlayerPage.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// This removes the given element and then collapses the whole overlay host regardless of
        /// how many frames are still in it.
        /// </summary>
        private void FinishedRemove(UIElement ue)
        {
            LoadingOnTop.Children.Remove(ue);
            LoadingOnTop.Visibility = Visibility.Collapsed;
            PlayerPage.Focus();
        }

        private void DropBox_DragEnter(object sender, DragEventArgs e)
        {
            // The copy effect is shown only when the drag carries files; any other data gets None,
            // so the drop is refused.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Drops are ignored until _player exists. The event is marked handled, so a drop on the
        /// live grid does not bubble up and run the page's own Drop handler a second time.
        /// </summary>
        private void DropBox_Drop(object sender, DragEventArgs e)
        {
            if (_player != null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                e.Handled = true;
                DropFiles(files);
            }
        }

        /// <summary>
        /// Each dropped file is classified by its upper-cased extension, compared against resource
        /// strings. Two extensions start a playlist load that replaces the live list. Another group
        /// is added as a subtitle to the loaded media. Anything matching Constants.DropFormats
        /// becomes a live entry. Files that match none of these are ignored, and a null or empty
        /// array does nothing.
        /// </summary>
        private void DropFiles(string[] files)
        {
            if (files != null && files.Length != 0)
            {
                AsyncEnumerableExtensions.ForEachEnumerable(files, (string file, int index) =>
                {
                    var fileContext = new DroppedFileContext();
                    fileContext.Player = this;
                    fileContext.FilePath = file;
                    fileContext.Index = index;
                    fileContext.Extension = fileContext.FilePath.SafeExtension().FastToUpper();
                    var dropContext = new DropHandlingContext();
                    dropContext.DroppedFile = fileContext;
                    string extension = dropContext.DroppedFile.Extension;

                    if (extension == StringResources.GetString(772625220) ||
                        extension == StringResources.GetString(772625233))
                    {
                        // The playlist load runs under a fresh _magCancelToken, which
                        // BackCategory_Click cancels. The token passed to Task.Run only stops the
                        // task from starting if cancellation comes first. The live list is cleared
                        // before the load begins, and a PleaseWait page is shown with its cancel
                        // button wired to the drop context.
                        _magCancelToken = new CancellationTokenSource();
                        dropContext.WaitPage = new PleaseWait();
                        dropContext.WaitPage.CancelClick += dropContext.OnCancelClick;
                        AddPage(dropContext.WaitPage);
                        _liveCollectionEntry.Clear();
                        Task.Run(() => dropContext.LoadPlaylistAsync(), _magCancelToken.Token);
                        return;
                    }

                    if (extension == StringResources.GetString(772625261) ||
                        extension == StringResources.GetString(772625254) ||
                        extension == StringResources.GetString(772625267) ||
                        extension == StringResources.GetString(772625036) ||
                        extension == StringResources.GetString(772624394) ||
                        extension == StringResources.GetString(772624391))
                    {
                        // Subtitle drops are skipped silently when no media is loaded. Otherwise
                        // the current subtitle is removed before the dropped file is added, and
                        // the notification shows the file name.
                        if (!_player.IsMediaLoaded)
                        {
                            return;
                        }
                        _player.RemoveSubtitle();
                        _player.AddSubtitle(dropContext.DroppedFile.FilePath);
                        NotificationMessage = StringResources.GetString(772613307) + dropContext.DroppedFile.FilePath.SafeFileName();
                        return;
                    }

                    // The logo size, visibility and bitmap are copied the same way as in the
                    // Initialize methods, and the entry is added through CheckBeginInvokeOnUI so
                    // the list is changed on the UI thread.
                    if (Constants.DropFormats.AnyEnumerable(format => dropContext.DroppedFile.MatchesExtension(format)))
                    {
                        var notification = new DropNotificationContext { Owner = dropContext };
                        notification.Title = notification.Owner.DroppedFile.FilePath.SafeFileName();
                        notification.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
                        notification.LogoVisibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
                        notification.Logo = !IsLogoEnabled ? null : BitmapExtensions.DefaultFolderBitmapLogo;
                        DispatcherHelper.CheckBeginInvokeOnUI(notification.AddLiveEntry);
                    }
                }, _liveCollectionEntry.Count + 1, default(CancellationToken));
            }
        }

        /// <summary>
        /// Any running load is cancelled, and any search filter is cleared, before the selected
        /// tab's cached category list is restored into its entry collection under a new token. The
        /// Live tab restores only when its cache is non-empty and sets no mode. The VOD and Series
        /// tabs reset their mode to 1 even when nothing is cached.
        /// </summary>
        private void BackCategory_Click(object sender, RoutedEventArgs e)
        {
            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
            {
                _magCancelToken.Cancel();
                // The field is nulled after Cancel, so a second click does not cancel the same
                // source again.
                _magCancelToken = null;
            }
            if (FilterText.Any())
            {
                SearchBoxClear();
            }
            if (LiveTabItem.IsSelected)
            {
                if (_liveCategory != null && _liveCategory.Count > 0)
                {
                    _magCancelToken = new CancellationTokenSource();
                    _liveCollectionEntry.Clear();
                    _liveCollectionEntry.ReplaceRange(_liveCategory, _magCancelToken.Token);
                    return;
                }
            }
            else
            {
                if (VodTabItem.IsSelected)
                {
                    if (_vodCategory != null && _vodCategory.Count > 0)
                    {
                        _magCancelToken = new CancellationTokenSource();
                        _vodCollectionEntry.Clear();
                        _vodCollectionEntry.ReplaceRange(_vodCategory, _magCancelToken.Token);
                    }
                    _modeVod = 1;
                    return;
                }
                if (SeriesTabItem.IsSelected)
                {
                    if (_seriesCategory != null && _seriesCategory.Count > 0)
                    {
                        _magCancelToken = new CancellationTokenSource();
                        _seriesCollectionEntry.Clear();
                        _seriesCollectionEntry.ReplaceRange(_seriesCategory, _magCancelToken.Token);
                    }
                    _modeSeries = 1;
                }
            }
        }

        private void VideoTrack_Click(object sender, RoutedEventArgs e)
        {
            var context = new VideoTrackClickContext();
            context.Player = this;
            // The hard cast throws if the sender is not a MenuItem; the null check only covers a
            // null sender. Clicking the track that is already checked does nothing.
            MenuItem item = (MenuItem)sender;
            if (item == null || item.IsChecked)
            {
                return;
            }
            // The header text is the track name. Every menu item goes through CheckMenuItem before
            // the switch is queued on the UI thread.
            context.TrackName = (string)item.Header;
            AsyncEnumerableExtensions.ForEachEnumerable(VideoTrackMenu.Items, menuItem => context.CheckMenuItem(menuItem), default(CancellationToken));
            DispatcherHelper.CheckBeginInvokeOnUI(context.ApplyVideoTrack);
        }

        /// <summary>
        /// This follows the same flow as VideoTrack_Click, applied to the audio track menu.
        /// </summary>
        private void AudioTrack_Click(object sender, RoutedEventArgs e)
        {
            var context = new AudioTrackClickContext();
            context.Player = this;
            MenuItem item = (MenuItem)sender;
            if (item == null || item.IsChecked)
            {
                return;
            }
            context.TrackName = (string)item.Header;
            AsyncEnumerableExtensions.ForEachEnumerable(AudioTrackMenu.Items, menuItem => context.CheckMenuItem(menuItem), default(CancellationToken));
            DispatcherHelper.CheckBeginInvokeOnUI(context.ApplyAudioTrack);
        }

        /// <summary>
        /// This follows the same flow for subtitles, using the subtitle-specific check and select
        /// methods.
        /// </summary>
        private void SubTrack_Click(object sender, RoutedEventArgs e)
        {
            var context = new SubTrackClickContext();
            context.Player = this;
            MenuItem item = (MenuItem)sender;
            if (item == null || item.IsChecked)
            {
                return;
            }
            context.TrackName = (string)item.Header;
            AsyncEnumerableExtensions.ForEachEnumerable(SubTrackMenu.Items, menuItem => context.CheckSubtitleMenuItem(menuItem), default(CancellationToken));
            DispatcherHelper.CheckBeginInvokeOnUI(context.SelectSubtitleTrack);
        }

        /// <summary>
        /// The device comes from the item's Uid, not its header. It is saved to configuration
        /// before ApplyAudioDevice is queued, so the choice is already stored when the switch runs.
        /// </summary>
        private void AudioDevice_Click(object sender, RoutedEventArgs e)
        {
            var context = new AudioDeviceClickContext();
            context.Player = this;
            MenuItem item = (MenuItem)sender;
            if (item == null || item.IsChecked)
            {
                return;
            }
            context.AudioDevice = item.Uid;
            AsyncEnumerableExtensions.ForEachEnumerable(AudioDeviceMenu.Items, menuItem => context.SetMenuItemChecked(menuItem), default(CancellationToken));
            MainWindow.ConfigMng.Instance.AudioDevice = context.AudioDevice;
            DispatcherHelper.CheckBeginInvokeOnUI(context.ApplyAudioDevice);
        }

        /// <summary>
        /// Each menu's Click handlers are detached before the menu is cleared, so the removed items
        /// hold no reference back to this page; the menu is then disabled. Items that are not
        /// MenuItems are skipped, and a menu that is already empty keeps its IsEnabled state.
        /// </summary>
        private void TrackInfoClear()
        {
            MenuItem item;
            int count = VideoTrackMenu.Items.Count;
            if (count > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    item = VideoTrackMenu.Items[index] as MenuItem;
                    if (item != null)
                    {
                        item.Click -= VideoTrack_Click;
                    }
                }
                VideoTrackMenu.Items.Clear();
                VideoTrackMenu.IsEnabled = false;
            }
            count = AudioTrackMenu.Items.Count;
            if (count > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    item = AudioTrackMenu.Items[index] as MenuItem;
                    if (item != null)
                    {
                        item.Click -= AudioTrack_Click;
                    }
                }
                AudioTrackMenu.Items.Clear();
                AudioTrackMenu.IsEnabled = false;
            }
            count = SubTrackMenu.Items.Count;
            if (count > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    item = SubTrackMenu.Items[index] as MenuItem;
                    if (item != null)
                    {
                        item.Click -= SubTrack_Click;
                    }
                }
                SubTrackMenu.Items.Clear();
                SubTrackMenu.IsEnabled = false;
            }
        }
    }
}
