/*
 * Drives a media player page. Player events enable the recording and subtitle items, post
 * notifications and write to the log. Recording captures the current stream to a ts file, and
 * every stop goes through the shared stop click handler. Playlist loads show a cancellable wait
 * overlay, fetch on a worker thread using the shared cancellation tokens, build the channel list
 * on the UI thread and can then fetch logos. Mouse moves stamp the last-move time and start a
 * timer whose ticks fade the bars out after two idle seconds, fade them back in on activity, and
 * hide the cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using belreren.Helpers;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using belreren.Scheduling;
using libmpv.Extensions;
using libmpv.Host.Types;
using libmpv.Player;
using libthemes.Shells;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Puts the page into its loaded state: it unlocks the recording menu and subtitle download
        /// and shows the controls that need loaded media.
        /// </summary>
        private void OnMediaLoaded()
        {
            MenuRecording.IsEnabled = true;
            MediaLoadedVisibility = Visibility.Visible;

            // A pending EPG item is copied only when one exists, so an earlier notification stays
            // in place otherwise.
            if (_currentEpgItem != null)
                EpgNotification = _currentEpgItem;

            NotificationMessage = _playerPlayingString + @" " + _player.MediaTitle;
            ItemSubDownload.IsEnabled = true;
            MainWindow.Log.Write("Playing: " + _player.MediaTitle + " ");
        }

        /// <summary>
        /// Sends the stop request through the stop button's click handler with a null sender, so
        /// recording teardown happens in one place.
        /// </summary>
        private void OnRecordingStopRequested()
        {
            MainWindow.Log.Write("Media about to end!");
            RecordingStop_Click(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Builds the capture path from the configured recording folder, the media title and a ts
        /// extension, then switches on the recording indicator.
        /// </summary>
        private void StartRecording()
        {
            MainWindow.Log.Write("RecRemaining, PlaybackRestart!");

            // When no folder is configured, a default under the user's Personal folder is written
            // into the config, and later recordings reuse it.
            if (StringExtensions.IsNullOrEmpty(MainWindow.ConfigMng.Instance.RecordingLocation))
                MainWindow.ConfigMng.Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TelbeNia", "Recordings");

            // With the digital clock shown, the pulse and the remaining-time text move 40 pixels
            // lower (55 to 95, 120 to 160). The 65-pixel gap between them stays the same.
            if (MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
                RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
                RecRemaining.Margin = new Thickness(0, 160, 30, 0);
            }
            else
            {
                RecordingPulse.Margin = new Thickness(0, 55, 30, 0);
                RecRemaining.Margin = new Thickness(0, 120, 30, 0);
            }

            RecStart.IsChecked = true;
            _player.StartRecording(Extensions.FilePathExtensions.GetCaptureFilePath(MainWindow.ConfigMng.Instance.RecordingLocation, _player.MediaTitle, "ts"));
            NotificationMessage = LanguageManager.GetLanguageValue("Resource.RecStart");

            // A missing or mismatched resource throws here; the brush only changes appearance, so
            // the failure is swallowed and recording carries on.
            try
            {
                RecPath.Fill = GetResource<Brush>("Root");
            }
            catch
            {
                //ignore
            }

            RecordingPulse.IsActive = true;

            // Remaining-time text appears only for a schedule that has an end and a next entry.
            // Otherwise the text is cleared and hidden, and the countdown timer is stopped.
            var nextEntry = SchedulerService.GetNextEntry();
            if (RecSchedule.IsEnd && nextEntry != null)
            {
                RecRemaining.Text = nextEntry.ToString();
            }
            else
            {
                RecRemaining.Text = StringExtensions.Empty;
                RecRemaining.Visibility = Visibility.Collapsed;
                _recTimer.Stop();
            }
        }

        /// <summary>
        /// Takes the same stop path as a stop request but logs after stopping instead of before.
        /// </summary>
        private void OnRecordingStopComplete()
        {
            RecordingStop_Click(null, new RoutedEventArgs());
            MainWindow.Log.Write("Media about to end!");
        }

        #region Recording

        /// <summary>
        /// Acts only when the schedule has no start set. It stops the countdown timer and clears
        /// all schedules before the recording is stopped.
        /// </summary>
        private void OnScheduleStopped()
        {
            if (!RecSchedule.IsStart)
            {
                _recTimer.Stop();
                SchedulerService.ClearSchedules();
                RecordingStop_Click(null, new RoutedEventArgs());
                MainWindow.Log.Write("Media about to end!");
            }
        }

        #endregion

        /// <summary>
        /// Collapses the show-list arrow and gives focus back to the page.
        /// </summary>
        private void HideShowListBorder(object sender, EventArgs e)
        {
            BorderShowList.Visibility = Visibility.Collapsed;
            PlayerPage.Focus();
        }

        #region Load Logos

        /// <summary>
        /// Replaces the entry's logo with the default folder image; the token lets a cancelled logo
        /// pass abandon the image load.
        /// </summary>
        private static async Task LoadDefaultLogoAsync(M3UEntry entry, CancellationToken cancelToken)
        {
            entry.Logo = await Extensions.BitmapExtensions.DefaultFileFolderImageAsync(cancelToken);
        }

        #endregion
        #region Load Stalker

        /// <summary>
        /// Appends a genre as a live entry that carries the genre id and title but no URL, logo URL
        /// or stream type.
        /// </summary>
        private void AddLiveEntry(MagGenre genre, int index, double logoSize, ImageSource logo, Visibility logoVisibility)
        {
            _liveCollectionEntry.Add(new M3UEntry
            {
                Index = index,
                Title = genre.title,
                Url = null, LogoUrl = null,
                LogoSize = logoSize, Logo = logo, LogoVisible = logoVisibility,
                Id = genre.id,
                Series = null, StreamType = null,
                Description = null, UseHttpTmpLink = 0,
                UrlType = UrlTypeEnum.Live
            });
        }

        #endregion
        #region Load Playlists

        /// <summary>
        /// Loads a playlist file behind a wait overlay. Cancelling the overlay cancels
        /// _magCancelToken and removes the overlay on the UI thread.
        /// </summary>
        private async Task LoadM3U(string url)
        {
            PleaseWait waitPage = null;
            // waitPage is declared before it is assigned so that the cancel callback can capture
            // it.
            waitPage = new PleaseWait((s, e) =>
            {
                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                {
                    _magCancelToken.Cancel();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    waitPage.IsArcsActive = false;
                    RemovePage();
                });
            });
            AddPage(waitPage);

            // Parsing runs on a worker thread. The channel list is built on the UI thread only
            // when the file yields at least one entry, and the overlay is removed either way.
            await Task.Run(async () =>
            {
                var m3U = await M3UFile.Instance.LoadFromFileAsync(url, _magCancelToken.Token);

                if (m3U != null && m3U.Count > 0)
                    await DispatcherHelper.RunAsyncOnUI(() => ChannelList(m3U));

                DispatcherHelper.InvokeOnUI(() =>
                {
                    waitPage.IsArcsActive = false;
                    RemovePage();
                });
            });
        }

        #endregion
        #region Load 1Portal or Url
        /// <summary>
        /// Chooses the source from the account type and from whether the MRL is the portal marker.
        /// User/pass accounts go to the Xtream client and all others to the playlist service.
        /// </summary>
        private async Task LoadM3UAndOpenFileAsync()
        {
            // Adds the pleaseWait overlay
            PleaseWait waitPage = null;
            waitPage = new PleaseWait((s, e) =>
            {
                // Each source is read once: the load task may clear the field meanwhile.
                var magCancelToken = _magCancelToken;
                if (magCancelToken != null && !magCancelToken.IsCancellationRequested)
                {
                    magCancelToken.Cancel();
                }

                // The overlay's cancel also stops logo loading, because logos are fetched later in
                // the same task.
                var logoCancelToken = _logoCancelToken;
                if (logoCancelToken != null && !logoCancelToken.IsCancellationRequested)
                {
                    logoCancelToken.Cancel();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    waitPage.IsArcsActive = false;
                    RemovePage();
                });
            });

            AddPage(waitPage);

            var url = LocalPlayerElement.MrlValue;

            await Task.Run(async () =>
            {
                PlaylistData playlist;
                // For the portal marker, the Xtream call gets a null URL, while other account
                // types pass the marker on to the portal loader.
                if (url == "TelbeNia_1Portal")
                {
                    if (AccountType == PortalType.UserPass)
                    {
                        playlist = await XtreamClient.GetInstance().LoadChannelPlaylistAsync(null, _magCancelToken.Token);
                    }
                    else
                    {
                        playlist = await PlaylistServiceLocator.GetInstance().LoadPortalPlaylistAsync(url, _magCancelToken.Token);
                    }
                }
                else
                {
                    if (AccountType == PortalType.UserPass)
                    {
                        playlist = await XtreamClient.GetInstance().LoadChannelPlaylistAsync(url, _magCancelToken.Token);
                    }
                    else
                    {
                        playlist = await PlaylistServiceLocator.GetInstance().LoadUrlPlaylistAsync(url, _magCancelToken.Token);
                    }
                }

                // The refresh is awaited at Send priority, so the list exists before any logos are
                // fetched for it.
                await DispatcherHelper.InvokeSynchronouslyOnUI(() => RefreshPlaylistAsync(playlist), DispatcherPriority.Send);

                // Once the list is in place, the playlist token has done its job, so it is
                // cancelled and cleared.
                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                {
                    _magCancelToken.Cancel();
                    _magCancelToken = null;
                }

                // Logos load only when they are enabled and the token is still live. Otherwise any
                // logo token is cancelled and set to null.
                if (IsLogoEnabled && _logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
                {
                    await UpdateLogoAsync(_logoCancelToken.Token, UrlTypeEnum.Live);
                }
                else
                {
                    if (_logoCancelToken != null)
                    {
                        if (!_logoCancelToken.IsCancellationRequested)
                        {
                            _logoCancelToken.Cancel();
                        }

                        _logoCancelToken = null;
                    }
                }
            });
        }
        #endregion
        #region Mouse Action Event Handlers
        /// <summary>
        /// Only real movement, beyond the AboutEquals tolerance, refreshes the idle timestamp.
        /// Repeated events at the same screen point still store the position but leave the idle
        /// state alone.
        /// </summary>
        private void OnPlayerMouseMove(object sender, MouseStateEventArgs e)
        {
            var positionInScreen = PointToScreen(e.Location);

            if (!positionInScreen.X.AboutEquals(_lastMousePosition.X) || !positionInScreen.Y.AboutEquals(_lastMousePosition.Y))
            {
                _lastMouseMoveTime = UnixtimeExtensions.UtcNow;
            }
            _lastMousePosition = positionInScreen;

            // The idle timer stops itself after hiding the controls, so any movement has to
            // restart it.
            if (!_mouseMoveTimer.IsEnabled)
            {
                _mouseMoveTimer.Start();
            }
        }

        /// <summary>
        /// A left double-click toggles fullscreen. A single left click hides the playlist when
        /// autohide is on, and in windowed mode starts dragging the main window from the click
        /// point.
        /// </summary>
        private void OnPlayerMouseDown(object sender, MouseStateEventArgs e)
        {
            if (e.Button != MouseInput.Left) return;
            if (e.ClickCount == 2)
            {
                ToggleFullscreen();
                return;
            }

            if (TogglePlaylist && MainWindow.ConfigMng.Instance.AutohidePlaylist)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => HidePlaylist_Click(sender, new RoutedEventArgs()));
            }

            if (_screenState != 1)
            {
                _lastMousePosition = PointToScreen(e.Location);
                SysCommands.CaptionDragMove(MainWindow.Instance, _lastMousePosition);
            }
        }

        private void OnPlayerRightClick(object sender, MouseStateEventArgs e)
        {
            if (e.Button != MouseInput.Right) return;
            DispatcherHelper.CheckBeginInvokeOnUI(() => LocalPlayerMenu.IsOpen = true);
        }

        /// <summary>
        /// Moves the last-move time 10 seconds into the past, well beyond the 2-second threshold,
        /// so the next tick treats the mouse as idle at once.
        /// </summary>
        private void ResetMouseIdleTimer(object sender, EventArgs e)
        {
            try
            {
                _lastMouseMoveTime = UnixtimeExtensions.UtcNow.Subtract(TimeSpan.FromSeconds(10));
            }
            catch
            {
                //ignore
            }

            _mouseMoveTimer.Start();
        }

        /// <summary>
        /// On each tick, the bars fade out once 2000 ms pass with no movement, the pointer off
        /// every panel and the context menu closed; otherwise they fade back in.
        /// </summary>
        private void UpdateMouseIdleState(object sender, EventArgs e)
        {
            try
            {
                var diff = UnixtimeExtensions.UtcNow.Subtract(_lastMouseMoveTime);

                if (diff.TotalMilliseconds >= 2000
                    && !RightPanel.IsMouseOver && !BottomBar.IsMouseOver && !TopBar.IsMouseOver 
                    && !LocalPlayerMenu.IsOpen 
                    && !BorderShowList.IsMouseOver)
                {
                    // The first idle tick fades the bars and slides the list arrow 40 pixels off
                    // the right edge. When opacity is already 0, a tick only hides the cursor.
                    // Both paths stop the timer.
                    if (!BottomBar.Opacity.AboutEquals(0))
                    {
                        // The storyboard is cloned so that each run gets its own Completed
                        // handler, instead of handlers piling up on the shared _sbOpacityDown.
                        var storyboardOpacityDown = _sbOpacityDown.Clone();
                        storyboardOpacityDown.Completed += HideShowListAndCursor;
                        storyboardOpacityDown.Begin(TopBar);
                        storyboardOpacityDown.Begin(BottomBar);
                        storyboardOpacityDown.Begin(BorderShowList);

                        const double right = -40;
                        var marginAnimation = new ThicknessAnimation(new Thickness(0, 0, right, 0), _thicknessDuration);
                        BorderShowList.BeginAnimation(MarginProperty, marginAnimation);
                        _mouseMoveTimer.Stop();
                    }
                    else
                    {
                        Videoview.HideCursor();
                        _mouseMoveTimer.Stop();
                    }
                }
                else
                {
                    if (!BottomBar.Opacity.AboutEquals(1))
                    {
                        var storyboardOpacityUp = _sbOpacityUp.Clone();
                        storyboardOpacityUp.Begin(TopBar);
                        storyboardOpacityUp.Begin(BottomBar);

                        // The list arrow comes back only while the right panel is hidden, with its
                        // margin sliding back to zero.
                        if (RightPanel.Visibility != Visibility.Visible)
                        {
                            var storyboardOpacityUpRightArrow = _sbOpacityUpRightArrow.Clone();
                            var thickness = new Thickness(0);

                            BorderShowList.Visibility = Visibility.Visible;
                            storyboardOpacityUpRightArrow.Begin(BorderShowList);
                            var marginAnimation = new ThicknessAnimation(thickness, _thicknessDuration);
                            //Begins the animation
                            BorderShowList.BeginAnimation(MarginProperty, marginAnimation);
                        }
                    }
                }
            }
            catch
            {
                //ignore
            }
        }

        private void HideShowListAndCursor(object sender, EventArgs e)
        {
            BorderShowList.Visibility = Visibility.Collapsed;
            Videoview.HideCursor();
        }

        /// <summary>
        /// Copies the local time into the clock; it changes only as often as the timer that calls
        /// it ticks.
        /// </summary>
        private void UpdateDigitalClock(object sender, EventArgs e)
        {
            var dateValue = DateTime.Now;

            DigClock.Hours = dateValue.Hour;
            DigClock.Minutes = dateValue.Minute;
            DigClock.Seconds = dateValue.Second;
        }

        private void OnFilesDropped(object sender, MouseDragDropEventArgs e) => DropFiles(e.Files);
        #endregion

        /// <summary>
        /// Skips blank keys. The item is labelled with the key and checked when its value matches
        /// the current selection.
        /// </summary>
        private void AddVideoTrackItem(KeyValuePair<string, string> track, string selectedTrack)
        {
            if (!StringExtensions.Any(track.Key)) return;

            var item = new MenuItem
            {
                Header = track.Key
            };

            if (selectedTrack == track.Value)
            {
                item.IsChecked = true;
            }

            item.Click += VideoTrack_Click;
            VideoTrackMenu.Items.Add(item);
        }

        /// <summary>
        /// Shows the mpv error text, clears the channel name and resets the player.
        /// </summary>
        private void HandlePlayerError(MpvErrorEventArgs e)
        {
            NotificationMessage = e.Text;
            MainWindow.Log.Write($"Playing error: {e.Text} ");
            FullChannelName.Text = StringExtensions.Empty;
            ResetPlayer();
        }

        /// <summary>
        /// Repeat-all moves on to the next entry, while repeat-one replays CurrentEntry. Both turn
        /// off subtitle download until the next media load turns it back on.
        /// </summary>
        private void RepeatAll()
        {
            ItemSubDownload.IsEnabled = false;
            MoveCurrent(true);
            NotificationMessage = _repeatAllString;
        }

        private void RepeatOne()
        {
            ItemSubDownload.IsEnabled = false;
            PlayAsync(CurrentEntry);
            NotificationMessage = _repeatOneString;
        }
    }
}
