/*
 * Drives the player page: it reacts to mpv player events, moves through the live, VOD, series and
 * favourite lists, opens and closes the EPG panels, and keeps favourites in step with an .m3u
 * file. Grid double-clicks, Next/Previous, repeat-on-finish and EPG archive picks all end in
 * PlayAsync, which cancels the previous service-task run, sets CurrentEntry and awaits
 * ServiceTasksAsync with a fresh token. Player events drive two timers: _positionUpdate runs while
 * media plays and copies position, duration and buffering into bound properties, and
 * _streamInfoTimer starts on load and shows stream info until the media unloads. InitializeEvent
 * must run before playback, because it attaches these handlers and the network settings.
 * Favourites live in _favoriteCollectionEntry and are written to the roaming Favorites folder
 * under the account name, made file-safe with '_'.
 */
using libmpv;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;
using belreren.Controls.Notification;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// Which list the page is showing; PlayerOnMediaFinished reads it to decide whether to
        /// advance, and None leaves the selection where it is.
        /// </summary>
        private PlayerListContent PageContent { get; set; }
        /// <summary>
        /// Runs its work on the UI thread: it clears the stream-info overlay, shows the stopped
        /// message, then either replays the selected row (repeat One) or advances one row in the
        /// selected tab. The next row starts playing only under repeat All; otherwise the selection
        /// just moves.
        /// </summary>
        private void PlayerOnMediaFinished(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (_streamInfoTimer.IsEnabled)
                {
                    _streamInfoTimer.Stop();
                    // The overlay text is blanked first so the stopped message below is not mixed
                    // with stream info.
                    _player.ShowText(string.Empty, 1);
                }

                _player.ShowText(_playerPlaybackStoppedString, 12);
                // PlaySelectedCurrent replays the row only when its Index differs from
                // CurrentEntry's or the player reports it is not playing.
                if (RepeatMode == RepeatModeKind.One)
                {
                    PlaySelectedCurrent();
                }
                else
                {
                    // Every list kind except None takes the same path. MoveCurrent picks its list
                    // from the selected tab, not from PageContent, and wraps from the last row to
                    // the first. An enum value outside these cases throws.
                    switch (PageContent)
                    {
                        case PlayerListContent.None:
                            break;
                        case PlayerListContent.LiveView:
                            MoveCurrent(RepeatMode == RepeatModeKind.All);
                            break;
                        case PlayerListContent.VodView:
                            MoveCurrent(RepeatMode == RepeatModeKind.All);
                            break;
                        case PlayerListContent.SeriesView:
                            MoveCurrent(RepeatMode == RepeatModeKind.All);
                            break;
                        case PlayerListContent.FavoriteView:
                            MoveCurrent(RepeatMode == RepeatModeKind.All);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            });
        }
        /// <summary>
        /// On a media error the UI shows the error text with the URL passed through HideUrl, hides
        /// the resize grip and notification, puts back the default title and resets the player. The
        /// OSD text is cleared once that UI work has finished.
        /// </summary>
        private async void PlayerOnMediaError(object sender, MpvErrorEventArgs e)
        {
            await DispatcherHelper.InvokeAsync(() =>
            {
                _player.ShowText(LanguageManager.GetLanguageValue(5) + UrlExtensions.HideUrl(UrlEntry), 1);
                GridResizeGrip.Visibility = Visibility.Collapsed;
                GridNotification.Visibility = Visibility.Collapsed;
                FullChannelName.Text = "MPV Player - libmpv (GPU-API VO)";
                ResetPlayer();
            });
            _player.ShowText(string.Empty, 1);
        }
        /// <summary>
        /// The stream-info timer starts before the UI updates, OnMediaLoaded is awaited on the
        /// dispatcher, and only then is LoadTracksAsync called, without await.
        /// </summary>
        private async void PlayerOnMediaLoaded(object sender, EventArgs e)
        {
            _streamInfoTimer?.Start();
            await DispatcherHelper.InvokeAsync(OnMediaLoaded);
            LoadTracksAsync();
        }
        /// <summary>
        /// Each tick copies the player state into bound properties. IsBuffering follows
        /// IsPausedForCache, but it is written false only when it was true, so an unchanged state
        /// writes nothing. Because this overwrites PositionPlayer, slider dragging stops the timer
        /// first.
        /// </summary>
        private void PositionUpdateOnTick(object sender, EventArgs e)
        {
            DispatcherHelper.InvokeOnUI(() =>
            {
                if (_player.IsPausedForCache)
                {
                    IsBuffering = true;
                }
                else if (IsBuffering)
                {
                    IsBuffering = false;
                }

                DurationPlayer = _player.Duration;
                PositionPlayer = _player.Position;
                DurationTime = FormatTimeHelper.ConvertSecToTime(DurationPlayer);
                PositionTime = FormatTimeHelper.ConvertSecToTime(PositionPlayer);
            });
        }
        /// <summary>
        /// Shows mpv stream info on every tick while media is loaded. Once nothing is loaded, the
        /// timer stops itself and blanks the OSD, so a later MediaLoaded has to start it again.
        /// </summary>
        private void StreamInfoTimerOnTick(object sender, EventArgs e)
        {
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                if (_player.IsMediaLoaded)
                {
                    _player.ShowInfo();
                }
                else
                {
                    _streamInfoTimer.Stop();
                    _player.ShowText(string.Empty, 1);
                }
            });
        }

        /// <summary>
        /// Position polling only runs while media plays. The ToggleIsPlaying check keeps a repeated
        /// resume event from posting the resumed message twice.
        /// </summary>
        private void PlayerOnMediaResumed(object sender, EventArgs e)
        {
            _positionUpdate?.Start();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (!ToggleIsPlaying)
                {
                    ToggleIsPlaying = true;
                    NotificationMessage = _playerPlaybackResumedString;
                }
            });
        }

        /// <summary>
        /// Mirror of the resume handler: it stops polling and flips the toggle to paused only once.
        /// </summary>
        private void PlayerOnMediaPaused(object sender, EventArgs e)
        {
            _positionUpdate?.Stop();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (ToggleIsPlaying)
                {
                    ToggleIsPlaying = false;
                    NotificationMessage = _playerPlaybackPausedString;
                }
            });
        }

        /// <summary>
        /// The message is chosen from the state before the switch. SwitchState returns the new
        /// window state, and 1 marks fullscreen. The page is then made its own focus scope and
        /// focused element, so it gets keyboard focus again after the window change.
        /// </summary>
        private void ToggleFullscreen()
        {
            GridResizeGrip.Visibility = Visibility.Collapsed;
            NotificationMessage = ToggleFullscreenState ? _playerRestoreScreenString : _playerFullscreenString;
            _screenState = MainWindow.SwitchState(MainWindow.MainWindowState.ToggleFullscreen);
            ToggleFullscreenState = _screenState == 1;
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        public void SearchBoxClear()
        {
            FilterText = string.Empty;
        }

        /// <summary>
        /// A programme picked in the timetable is played as a made-up TvArchive entry: the URL is
        /// HttpTimeShiftEpg plus the programme id plus "?s-", the title falls back to the current
        /// entry's title when the programme has no name, and Id carries the programme's channel id.
        /// </summary>
        private void EpgTimeTableView_OnTimeTableSelectedItem(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MagEpgDataTableItem programme)
            {
                string title = programme.name.IsNullOrEmpty() ? (CurrentEntry?.Title ?? string.Empty) : programme.name;
                string logoUrl = CurrentEntry?.LogoUrl ?? string.Empty;
                double logoSize = MainWindow.ConfigMng.Instance.LogoSize;
                Visibility logoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;
                ImageSource logo = IsLogoEnabled ? BitmapExtensions.DefaultFolderBitmapLogo : null;
                // Index is one past the live list's count, for example 121 for 120 live rows.
                int idx = _liveCollectionEntry.Count + 1;
                string url = HttpTimeShiftEpg + programme.id + "?s-";
                PlayAsync(new M3UEntry
                {
                    Index = idx,
                    Title = title,
                    Url = url,
                    LogoUrl = logoUrl,
                    LogoSize = logoSize,
                    Logo = logo,
                    LogoVisible = logoVisible,
                    Id = programme.ch_id,
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.TvArchive
                });
            }
        }

        /// <summary>
        /// Both cancel handlers play the shared close storyboard on their own panel.
        /// </summary>
        private void CancelTimeTable_OnClick(object sender, RoutedEventArgs e)
        {
            GetResource<Storyboard>("CloseStoryboard").Begin(EpgTimeTableView);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            GetResource<Storyboard>("CloseStoryboard").Begin(EpgViewInfo);
        }

        /// <summary>
        /// Toggles the timetable panel. It opens only while hidden and holding EPG data, and it
        /// closes when visible; when it is hidden and empty, a click does nothing.
        /// </summary>
        private void TimeTableButton_Click(object sender, RoutedEventArgs e)
        {
            if (EpgTimeTableView.Visibility != Visibility.Visible && EpgTimeTableView.EpgData.Count > 0)
            {
                var name = LanguageManager.GetLanguageValue(6);
                var title = CurrentEntry != null ? CurrentEntry.Title : _player.MediaTitle;
                EpgTimeTableView.EpgChannelName = name + " - " + title;
                // With no date picked yet, the panel defaults to "Today" and checks the matching
                // toggle.
                if (EpgTimeTableView.SelectedEpgData.IsNullOrEmpty())
                {
                    EpgTimeTableView.SelectedEpgData = "Today";
                    EpgTimeTableView.IsCheckedToday = true;
                }
                GetResource<Storyboard>("ShowStoryboard").Begin(EpgTimeTableView);
            }
            else if (EpgTimeTableView.Visibility == Visibility.Visible)
            {
                CancelTimeTable_OnClick(sender, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Same toggle rule for the guide panel, with a null check on EpgListItems before its count
        /// is read.
        /// </summary>
        private void EpgButton_Click(object sender, RoutedEventArgs e)
        {
            if (EpgListItems != null && EpgViewInfo.Visibility != Visibility.Visible && EpgListItems.Count > 0)
            {
                EpgViewInfo.EpgChannelName = $"TV Guide - {(CurrentEntry != null ? CurrentEntry.Title : _player.MediaTitle)}";
                GetResource<Storyboard>("ShowStoryboard").Begin(EpgViewInfo);
            }
            else if (EpgViewInfo.Visibility == Visibility.Visible)
            {
                CancelButton_OnClick(sender, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Keeps the text from the first space onward and trims it, or just trims when there is no
        /// space. For example, "ch1 path/a" has its space at 3, the substring from 3 is " path/a",
        /// and the result is "path/a".
        /// </summary>
        private static string FixUrl(string url)
        {
            var spaceIndex = url.IndexOfQuick(' ');
            if (spaceIndex != -1)
            {
                return url.UnsafeSubstring(spaceIndex, url.Length - spaceIndex).TrimFast();
            }

            return url.TrimFast();
        }
        /// <summary>
        /// Wires the mpv events to the handlers in this class and applies the user agent, the
        /// configured network timeout and, only when HttpProxy passes IsHttp, the proxy. Each +=
        /// adds another subscription, so a second call would run every handler twice.
        /// </summary>
        private void InitializeEvent()
        {
            _player.MediaPaused += PlayerOnMediaPaused;
            _player.MediaResumed += PlayerOnMediaResumed;
            _player.MediaLoaded += PlayerOnMediaLoaded;
            _player.MediaError += PlayerOnMediaError;
            _player.MediaFinished += PlayerOnMediaFinished;
            _player.UserAgent = _playerUserAgent;
            _player.NetworkTimeout = MainWindow.ConfigMng.Instance.NetworkTimeout;
            if (HttpProxy.IsHttp()) _player.HttpProxy = HttpProxy;
        }
        /// <summary>
        /// Cancels and disposes the previous service-task token before CurrentEntry changes, so
        /// only one token is live at a time. It then starts ServiceTasksAsync for the new entry,
        /// keeps the task in _serviceTasksTask and awaits it.
        /// </summary>
        private async void PlayAsync(M3UEntry entry)
        {
            if (_serviceTasksCts != null)
            {
                _serviceTasksCts.Cancel();
                _serviceTasksCts.Dispose();
                _serviceTasksCts = null;
                MainWindow.Log.TaskDebug("ok LocalPlayer._serviceTasksCts");
            }

            CurrentEntry = entry;
            // Polling stays off until the player's resumed event starts it again.
            _positionUpdate?.Stop();
            _serviceTasksCts = new CancellationTokenSource();
            _serviceTasksTask = ServiceTasksAsync(_serviceTasksCts.Token);
            await _serviceTasksTask;
        }

        /// <summary>
        /// Acts only when exactly one row is selected, and plays the collection view's current
        /// item. Exceptions thrown while dispatching are swallowed.
        /// </summary>
        private void FavoriteDataGrid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid { SelectedItems.Count: 1 })
                {
                    if (FavoriteSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        PlayAsync(entry);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void LiveDataGrid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid { SelectedItems.Count: 1 })
                {
                    if (LiveSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        // A live row with no URL is a group, so its id and title reload the grid
                        // instead of playing.
                        if (entry.Url.IsNullOrEmpty())
                        {
                            ReloadRows(entry.Id, entry.Title);
                        }
                        else
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void VodDataGrid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid { SelectedItems.Count: 1 })
                {
                    if (VodSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        // A VOD row with no URL is a category. It opens at the current _modeVod
                        // depth, and the depth then goes up by one for the next level.
                        if (entry.Url.IsNullOrEmpty())
                        {
                            SelectVodCategory(entry.Id, _modeVod, entry.Title);
                            _modeVod++;
                        }
                        else
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SeriesDataGrid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid { SelectedItems.Count: 1 })
                {
                    if (SeriesSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        // For UserPass accounts a row without a URL drills down while _modeSeries
                        // is below 3, passing the row Id as the list key. For Mac accounts a row
                        // drills down when it has no URL or while _modeSeries is below 4, passing
                        // StreamType, so rows at levels 0 to 3 load as lists even with a URL. For
                        // example, a Mac account at level 2 loads and moves to 3, and at level 4 a
                        // row with a URL plays.
                        if (AccountType == PortalType.UserPass && entry.Url.IsNullOrEmpty() && _modeSeries < 3)
                        {
                            LoadPlaylistAsync(_modeSeries, entry.Id, entry.Title, entry.Id);
                            _modeSeries++;
                        }
                        else if (AccountType == PortalType.Mac && (entry.Url.IsNullOrEmpty() || _modeSeries < 4))
                        {
                            LoadPlaylistAsync(_modeSeries, entry.StreamType, entry.Title, entry.Id);
                            _modeSeries++;
                        }
                        else
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Stops position polling so ticks do not overwrite PositionPlayer while dragging. It
        /// pauses playback and, every 500 ms, seeks mpv to PositionPlayer. The seek timer is
        /// created once and then only stopped and restarted.
        /// </summary>
        private void VideoSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _positionUpdate.Stop();
            if (_sliderSeekTimer == null)
            {
                _sliderSeekTimer = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 500),
                    IsEnabled = false
                };
                _sliderSeekTimer.Tick += (s, ev) =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI((() =>
                    {
                        _player.Position = PositionPlayer;
                    }));
                };
            }
            else
            {
                _sliderSeekTimer.Stop();
            }
            _player.Pause();
            _sliderSeekTimer.Start();
        }

        /// <summary>
        /// Does a final seek to the released position, stops the seek timer, resumes, and starts
        /// polling again.
        /// </summary>
        private void VideoSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _player.Position = PositionPlayer;
            _sliderSeekTimer?.Stop();
            _player.Resume();
            _positionUpdate.Start();
        }
        private void ToggleMute_Click(object sender, RoutedEventArgs e)
        {
            // The new state comes from the player's own mute flag, not from the toggle, so the two
            // cannot drift apart.
            ToggleIsMuted = !_player.IsMuted;
            _player.IsMuted = ToggleIsMuted;
            NotificationMessage = ToggleIsMuted ? _playerMutedString : _playerUnmutedString;
        }
        /// <summary>
        /// Only asks mpv to pause or resume; the toggle and message are updated by the paused and
        /// resumed event handlers.
        /// </summary>
        private void TogglePlay_Click(object sender, RoutedEventArgs e)
        {
            if (_player.IsPlaying)
            {
                _player.Pause();
            }
            else
            {
                _player.Resume();
            }
        }
        /// <summary>
        /// Looks only at the selected tab's current row. The condition reduces to: CurrentEntry is
        /// null, or the Index differs, or the player is not playing. So a row that is already
        /// playing is left alone. Group, category and series rows drill down under the same rules
        /// as the double-click handlers.
        /// </summary>
        private void PlaySelectedCurrent()
        {
            if (LiveTabItem.IsSelected)
            {
                if (LiveDataGrid.Items.Count > 0)
                {
                    if (LiveSourceCollectionView.CurrentItem is M3UEntry entry && 
                        (CurrentEntry == null || (entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying))))
                    {
                        if (entry.Url.IsNullOrEmpty())
                        {
                            ReloadRows(entry.Id, entry.Title);
                        }
                        else
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (VodTabItem.IsSelected)
            {
                if (VodDataGrid.Items.Count > 0)
                {
                    if (VodSourceCollectionView.CurrentItem is M3UEntry entry 
                        && (CurrentEntry == null || (entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying))))
                    {
                        if (entry.Url.IsNullOrEmpty())
                        {
                            SelectVodCategory(entry.Id, _modeVod, entry.Title);
                            _modeVod++;
                        }
                        else
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (SeriesTabItem.IsSelected)
            {
                if (SeriesDataGrid.Items.Count > 0)
                {
                    if (SeriesSourceCollectionView.CurrentItem is M3UEntry entry && 
                        (CurrentEntry == null || (entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying))))
                    {
                        // Same UserPass and Mac drill-down rule as SeriesDataGrid_DoubleClick,
                        // with the checks in a different order.
                        if (AccountType == PortalType.UserPass && _modeSeries < 3 && entry.Url.IsNullOrEmpty())
                        {
                            LoadPlaylistAsync(_modeSeries, entry.Id, entry.Title, entry.Id);
                            _modeSeries++;
                        }
                        else if (AccountType == PortalType.Mac && (entry.Url.IsNullOrEmpty() || _modeSeries < 4))
                        {
                            LoadPlaylistAsync(_modeSeries, entry.StreamType, entry.Title, entry.Id);
                            _modeSeries++;
                        }
                        else
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (FavoriteTabItem.IsSelected)
            {
                if (FavoriteDataGrid.Items.Count > 0)
                {
                    // Favourites have no nested levels, so a matching row always plays.
                    if (FavoriteSourceCollectionView.CurrentItem is M3UEntry entry && 
                        (CurrentEntry == null || (entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying))))
                    {
                        PlayAsync(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Advances the selected tab's current row and wraps to the first row at the end. For
        /// example, with 5 rows at position 4, 4 &gt; 4 fails and the view moves to the first row.
        /// At position -1 (before the first), the view moves to row 0. The row is scrolled into
        /// view and plays only when isPlay is true.
        /// </summary>
        private void MoveCurrent(bool isPlay)
        {
            if (LiveTabItem.IsSelected)
            {
                if (LiveDataGrid.Items.Count > 0)
                {
                    if (LiveDataGrid.Items.Count - 1 > LiveSourceCollectionView.CurrentPosition)
                    {
                        LiveSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        LiveSourceCollectionView.MoveCurrentToFirst();
                    }

                    if (LiveSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        LiveDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (VodTabItem.IsSelected)
            {
                if (VodDataGrid.Items.Count > 0)
                {
                    if (VodDataGrid.Items.Count - 1 > VodSourceCollectionView.CurrentPosition)
                    {
                        VodSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        VodSourceCollectionView.MoveCurrentToFirst();
                    }

                    if (VodSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        VodDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (SeriesTabItem.IsSelected)
            {
                if (SeriesDataGrid.Items.Count > 0)
                {
                    if (SeriesDataGrid.Items.Count - 1 > SeriesSourceCollectionView.CurrentPosition)
                    {
                        SeriesSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        SeriesSourceCollectionView.MoveCurrentToFirst();
                    }

                    if (SeriesSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        SeriesDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (FavoriteTabItem.IsSelected)
            {
                if (FavoriteDataGrid.Items.Count > 0)
                {
                    if (FavoriteDataGrid.Items.Count - 1 > FavoriteSourceCollectionView.CurrentPosition)
                    {
                        FavoriteSourceCollectionView.MoveCurrentToNext();
                    }
                    else
                    {
                        FavoriteSourceCollectionView.MoveCurrentToFirst();
                    }

                    if (FavoriteSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        FavoriteDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps back one row in the selected tab without wrapping: at position 0 or before the
        /// first row, nothing changes.
        /// </summary>
        private void PreviousCurrent(bool isPlay)
        {
            if (LiveTabItem.IsSelected)
            {
                if (LiveDataGrid.Items.Count > 0 && LiveSourceCollectionView.CurrentPosition > 0)
                {
                    LiveSourceCollectionView.MoveCurrentToPrevious();
                    if (LiveSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        LiveDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (VodTabItem.IsSelected)
            {
                if (VodDataGrid.Items.Count > 0 && VodSourceCollectionView.CurrentPosition > 0)
                {
                    VodSourceCollectionView.MoveCurrentToPrevious();
                    if (VodSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        VodDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (SeriesTabItem.IsSelected)
            {
                if (SeriesDataGrid.Items.Count > 0 && SeriesSourceCollectionView.CurrentPosition > 0)
                {
                    SeriesSourceCollectionView.MoveCurrentToPrevious();
                    if (SeriesSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        SeriesDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
            else if (FavoriteTabItem.IsSelected)
            {
                if (FavoriteDataGrid.Items.Count > 0 && FavoriteSourceCollectionView.CurrentPosition > 0)
                {
                    FavoriteSourceCollectionView.MoveCurrentToPrevious();
                    if (FavoriteSourceCollectionView.CurrentItem is M3UEntry entry)
                    {
                        FavoriteDataGrid.ScrollIntoView(entry);
                        if (isPlay)
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Next wraps around the list, while Previous stops at the first row.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            MoveCurrent(true);
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            PreviousCurrent(true);
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // Off until the next open restores the saved mode, so the stop plays nothing more.
            RepeatMode = RepeatModeKind.Off;
            CurrentEntry = null;
            if (_player != null)
            {
                // A running recording is ended through its own click handler before the player is
                // reset.
                if (_player.IsMediaLoaded && _player.IsRecording)
                {
                    RecordingStop_Click(null, new RoutedEventArgs());
                }
                if (_streamInfoTimer.IsEnabled)
                {
                    _streamInfoTimer.Stop();
                    _player.ShowText(string.Empty, 1);
                }

                // The stop message is logged and shown only if something was playing.
                if (_player.IsPlaying)
                {
                    MainWindow.Log.Write(_playerPlaybackStoppedString);
                    NotificationMessage = _playerPlaybackStoppedString;
                }

                _positionUpdate.Stop();
                ResetPlayer();
                FullChannelName.Text = string.Empty;
            }
            // The logo and EPG cleanup below runs even when _player is null.
            ToggleIsPlaying = false;
            LogoImg.Visibility = Visibility.Collapsed;
            NotificationsEpgInfo.LogoImage.Visibility = Visibility.Collapsed;
            LogoImg.Source = null;
            NotificationsEpgInfo.LogoImage.Source = null;
            EpgViewInfo.LogoChannelView.Source = null;
            EpgViewInfo.LogoChannelView.Visibility = Visibility.Collapsed;
            CurrentEntry = null;
            EpgListItems?.Clear();
        }
        private void Fullscreen_Click(object sender, RoutedEventArgs e)
        {
            ToggleFullscreen();
        }

        private void AlwaysTopIcon_Click(object sender, RoutedEventArgs e)
        {
            // SwitchState returns 0 for the normal window state; only then does the resize grip
            // show. One of two language strings is picked by that state.
            _screenState = MainWindow.SwitchState(MainWindow.MainWindowState.TogglePiP);
            GridResizeGrip.Visibility = _screenState == 0 ? Visibility.Visible : Visibility.Collapsed;
            var state = _screenState == 0 ? LanguageManager.GetLanguageValue(46) : LanguageManager.GetLanguageValue(45);
            NotificationMessage = _playerPiPString + " " + state;
        }

        /// <summary>
        /// Both back actions leave through the same Return call.
        /// </summary>
        private void BackGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Return();
        }

        private void BackAccounts_Click(object sender, RoutedEventArgs e)
        {
            Return();
        }

        private void CancelInfoKeyboardControl_OnClick(object sender, RoutedEventArgs e)
        {
            GetResource<Storyboard>("CloseStoryboard").Begin(KeyboardControlInfo);
        }

        /// <summary>
        /// Opens the keyboard help panel when hidden, otherwise closes it.
        /// </summary>
        private void InfoKeyboardControl_Click(object sender, RoutedEventArgs e)
        {
            if (KeyboardControlInfo.Visibility != Visibility.Visible)
            {
                GetResource<Storyboard>("ShowStoryboard").Begin(KeyboardControlInfo);
            }
            else if (KeyboardControlInfo.Visibility == Visibility.Visible)
            {
                CancelInfoKeyboardControl_OnClick(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Flips the favourite flag on the current live row. Adding appends the row, shows the
        /// favourites tab, selects and scrolls to the new last row, writes the M3U header to the
        /// account's file and then saves the whole collection. Removing looks up the row's stored
        /// lines and deletes the last one from the file; only if that succeeds is the first entry
        /// with the same title and URL taken out of the collection.
        /// </summary>
        private async void AddFavorite_OnClick(object sender, RoutedEventArgs e)
        {
            if (LiveSourceCollectionView.CurrentItem is M3UEntry current)
            {
                current.IsFavorite = !current.IsFavorite;
                if (current.IsFavorite)
                {
                    _favoriteCollectionEntry.Add(current);
                    FavoriteTabItem.Visibility = Visibility.Visible;
                    FavoriteSourceCollectionView.Refresh();
                    const string m3uHeader = "#EXTM3U\n";
                    // The #EXTINF line uses duration -1, the M3U value for an unbounded stream,
                    // and carries the id, name, logo and group attributes.
                    var genText = $"#EXTINF:{-1} tvg-id=\"{current.Id}\" tvg-name=\"{current.Title}\" tvg-logo=\"{current.LogoUrl}\" group-title=\"{current.Category}\"\n{current.Url}\n";
                    FavoriteSourceCollectionView.MoveCurrentToLast();
                    FavoriteDataGrid.ScrollIntoView(FavoriteSourceCollectionView.CurrentItem);
                    var safeFileName = AccNameBlock.Text.GetSafeFileName('_');
                    safeFileName.FileAppendAllText(MainWindow.ConfigMng.RoamingDir, "Favorites", ".m3u", m3uHeader);
                    await Parser.Parser.FileSaveAsync(_favoriteCollectionEntry, MainWindow.ConfigMng.RoamingDir, "Favorites", safeFileName, ".m3u");
                }
                else
                {
                    var favoriteLines = Favorites.Favorites.ExistInFavorites(current);
                    if (favoriteLines.Count > 0)
                    {
                        var lastLine = favoriteLines[favoriteLines.Count - 1];
                        var safeFileName = AccNameBlock.Text.GetSafeFileName('_');
                        if (safeFileName.RemoveLastTextLines(MainWindow.ConfigMng.RoamingDir, "Favorites", ".m3u", lastLine))
                        {
                            // Entries are matched by title and URL, not by reference; with no
                            // match (-1), the collection is left unchanged.
                            var index = _favoriteCollectionEntry.IndexOfEnumerable<M3UEntry>(entry => entry.Title == current.Title && entry.Url == current.Url);
                            if (index != -1)
                            {
                                _favoriteCollectionEntry.RemoveAt(index);
                                FavoriteSourceCollectionView.Refresh();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the favourites row matched with ==, clears the favourite flag on it and on every
        /// live row with the same title and URL, and saves the remaining list. When the list ends
        /// up empty, the account's favourites file is deleted and the tab is hidden.
        /// </summary>
        private async void RemoveFavorite_OnClick(object sender, RoutedEventArgs e)
        {
            if (FavoriteSourceCollectionView.CurrentItem is M3UEntry current && _favoriteCollectionEntry.Count > 0)
            {
                var index = _favoriteCollectionEntry.IndexOfEnumerable<M3UEntry>(entry => entry == current);
                if (index != -1)
                {
                    _favoriteCollectionEntry.RemoveAt(index);
                    // the row, and the live row it was added from, are no longer marked as favourites
                    current.IsFavorite = false;
                    foreach (var row in _liveCollectionEntry)
                    {
                        if (row.Title == current.Title && row.Url == current.Url) row.IsFavorite = false;
                    }
                    FavoriteSourceCollectionView.Refresh();
                    await Parser.Parser.FileSaveAsync(_favoriteCollectionEntry, MainWindow.ConfigMng.RoamingDir, "Favorites", AccNameBlock.Text.GetSafeFileName('_'), ".m3u");
                }

                if (_favoriteCollectionEntry.Count == 0)
                {
                    var safeFileName = AccNameBlock.Text.GetSafeFileName('_');
                    if (safeFileName != null)
                    {
                        Path.Combine(MainWindow.ConfigMng.RoamingDir, "Favorites", safeFileName + ".m3u").FileDelete();
                    }
                    FavoriteTabItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Removes the row only from the live collection; favourites and the favourites file are
        /// left as they are.
        /// </summary>
        private void DeleteItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (LiveSourceCollectionView.CurrentItem is M3UEntry current)
            {
                _liveCollectionEntry.Remove(current);
            }
        }

        private void DeleteAllItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The clear runs only when there is at least one row.
            if (_liveCollectionEntry.Count > 0)
            {
                _liveCollectionEntry.Clear();
            }
        }
    }
}
