/*
 * Handles the player page's panels and window behaviour: resetting picture adjustments, showing
 * and hiding the playlist with margin and opacity animations, toggling the digital clock, adapting
 * the control bar to the width, and resizing the main window from a grip. It also supplies the
 * property-change plumbing, the notification fade, track menu filling from the player's track
 * list, and the actions for end of playback and repeat. ClickTogglePlaylist and HidePlaylist_Click
 * work as a pair that keeps RightPanel and the BorderShowList tab in opposite states.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using libmpv.Extensions;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Color = System.Windows.Media.Color;
using System.Collections.Generic;
using libmpv.Host;
using libmpv.Helpers;
using libmpv.Player;
using libmpv.OpenGL;
using libthemes.Controls.Windows;
using MessageBox = libthemes.Controls.Windows.MessageBox;
using libmpv.Windows;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// Interaction logic for LocalPlayer.xaml
    /// </summary>
    public partial class LocalPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// Each reset button sets its adjustment to 0 in three places, the player, the slider and
        /// the saved configuration, so the next load restores the neutral value.
        /// </summary>
        private void ContrastButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Contrast = 0;
            ContrastSlider.Value = 0;
            MainWindow.ConfigMng.Instance.Contrast = 0;
        }
        
        private void BrightnessButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Brightness = 0;
            BrightnessSlider.Value = 0;
            MainWindow.ConfigMng.Instance.Brightness =0;
        }
        
        private void SaturationButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Saturation = 0;
            SaturationSlider.Value = 0;
            MainWindow.ConfigMng.Instance.Saturation =0;
        }
        
        private void HueButton_OnClick(object sender, RoutedEventArgs e)
        {
            _player.Hue = 0;  
            HueSlider.Value = 0;
            MainWindow.ConfigMng.Instance.Hue =0;
        }

        /// <summary>
        /// Clicking the tab only ever opens the panel; closing it goes through the toggle or the
        /// hide button.
        /// </summary>
        private void BorderShowList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (RightPanel.Visibility != Visibility.Visible)
                ClickTogglePlaylist();
        }

        /// <summary>
        /// When the panel is hidden, the show tab fades out and slides to a right margin of -40.
        /// RightPanel is then made visible, faded in, and its margin animated from its negative
        /// off-screen value to 0. The tab is collapsed and focus returned only when its fade
        /// completes. When the panel is already visible, the call hides it instead.
        /// </summary>
        private void ClickTogglePlaylist()
        {
            if (RightPanel.Visibility != Visibility.Visible)
            {
                Storyboard sbOpTwoZero = _sbOpacityDown.Clone();
                sbOpTwoZero.Begin(BorderShowList);
                sbOpTwoZero.Completed += (s, e) =>
                {
                    BorderShowList.Visibility = Visibility.Collapsed;
                    PlayerPage.Focus();
                };
#pragma warning disable 618
                var timeAnimationOut = new ThicknessAnimation(new Thickness(0, 0, -40, 0), _thicknessDuration);
#pragma warning restore 618

                BorderShowList.BeginAnimation(FrameworkElement.MarginProperty, timeAnimationOut);

                RightPanel.Visibility = Visibility.Visible;
                Storyboard sbOpOne = GetResource<Storyboard>( "sbOpOne");
                sbOpOne.Begin(RightPanel);
#pragma warning disable 618
                var timeAnimationIn = new ThicknessAnimation(new Thickness(0, 0, 0, 0), _thicknessDuration);
#pragma warning restore 618
                RightPanel.BeginAnimation(FrameworkElement.MarginProperty, timeAnimationIn);
                Cursor = Cursors.Arrow;
                NotificationMessage = _playerPlaylistOnString;
                TogglePlaylist = true;
            }
            else
                HidePlaylist_Click(null, new RoutedEventArgs());
        }

        private void PlaylistButton_Click(object sender, RoutedEventArgs e)
        {
            ClickTogglePlaylist();
        }

        /// <summary>
        /// The saved setting is flipped and then applied. Turning the clock on moves the recording
        /// indicators down to 95 and 160 only while recording is checked. Turning it off always
        /// puts them back at 55 and 120, stops the timer and fades the clock out.
        /// </summary>
        private void DigitalClockButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ConfigMng.Instance.IsDigitalClock = !MainWindow.ConfigMng.Instance.IsDigitalClock;
            if(MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
                if (RecStart.IsChecked)
                {
                    RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
                    RecRemaining.Margin = new Thickness(0, 160, 30, 0);
                }

                DateTime time = DateTime.Now;
                DigClock.Hours = time.Hour;
                DigClock.Minutes = time.Minute;
                DigClock.Seconds = time.Second;
                _clockTimer.Start();
                GetResource<Storyboard>("fadeDigClockIn").Clone().Begin(DigClock);
            }else
            {
                _clockTimer.Stop();
                GetResource<Storyboard>("fadeDigClockOut").Clone().Begin(DigClock);
                RecordingPulse.Margin =new Thickness(0, 55, 30, 0);
                RecRemaining.Margin = new Thickness(0, 120, 30, 0);
            }
        }

        /// <summary>
        /// RightPanel fades out and slides to a right margin of minus the configured width, so 350
        /// gives -350. Once the fade ends, the panel collapses and TogglePlaylist is cleared. The
        /// show tab comes back only if the bottom bar's opacity is above 0, so it stays hidden
        /// while the controls are hidden.
        /// </summary>
        private void HidePlaylist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sbOpTwoZero = _sbOpacityDown.Clone();
                sbOpTwoZero.Completed += (s, t) =>
                {
                    RightPanel.Visibility = Visibility.Collapsed;
                    TogglePlaylist = false;
                    if (BottomBar.Opacity > .0)
                    {
                        Storyboard sbOpOne = _sbOpacityUpRightArrow.Clone();
                        BorderShowList.Visibility = Visibility.Visible;
                        sbOpOne.Begin(BorderShowList);
#pragma warning disable 618
                        var timeAnimationIn = new ThicknessAnimation(new Thickness(0, 0, 0, 0), _thicknessDuration);
#pragma warning restore 618
                        BorderShowList.BeginAnimation(FrameworkElement.MarginProperty, timeAnimationIn);
                    }
                };
                sbOpTwoZero.Begin(RightPanel);
                double rightMargin = MainWindow.ConfigMng.Instance.PlaylistWidth - MainWindow.ConfigMng.Instance.PlaylistWidth * 2;
#pragma warning disable 618
                var timeAnimationOut = new ThicknessAnimation(new Thickness(0, 0, rightMargin, 0), _thicknessDuration);
#pragma warning restore 618
                RightPanel.BeginAnimation(FrameworkElement.MarginProperty, timeAnimationOut);
                NotificationMessage = _playerPlaylistOffString;
                PlayerPage.Focus();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Controls drop out as the width shrinks: fullscreen below 305, always-on-top 395,
        /// equalizer 475, volume 495, record 555, mute 590, repeat 640 and timetable 700. Below 770
        /// the play buttons move in by a tenth of the width, so a 600-wide page gives them a right
        /// margin of 60.
        /// </summary>
        private void LocalPlayer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newWidth = e.NewSize.Width;

            PlayStackPanel.Margin = newWidth < 770 ? new Thickness(0, 0, (newWidth / 10), 10) : new Thickness(0, 0, 0, 10);
            TimeTableButton.Visibility = newWidth < 700 ? Visibility.Collapsed : Visibility.Visible;
            RepeatButton.Visibility = newWidth < 640 ? Visibility.Collapsed : Visibility.Visible;
            RecButton.Visibility = newWidth < 555 ? Visibility.Collapsed : Visibility.Visible;
            EqualizerButton.Visibility = newWidth < 475 ? Visibility.Collapsed : Visibility.Visible;
            AlwaysTopIcon.Visibility = newWidth < 395 ? Visibility.Collapsed : Visibility.Visible;
            FullscreenButton.Visibility = newWidth < 305 ? Visibility.Collapsed : Visibility.Visible;
            MuteButton.Visibility = newWidth < 590 ? Visibility.Collapsed : Visibility.Visible;
            VolumeSlider.Visibility = newWidth < 495 ? Visibility.Collapsed : Visibility.Visible;
        }
        
        /// <summary>
        /// The finalizer runs on the finalizer thread rather than the UI thread, and only when the
        /// page is garbage collected.
        /// </summary>
        ~LocalPlayer()
        {
            this.Return();
        }

        /// <summary>
        /// Pressing the grip starts a resize and captures the mouse, so move events keep arriving
        /// after the pointer leaves the grip.
        /// </summary>
        private void GridResizeGrip_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid grid)
            {
                _resizeInProcess = true;
                grid.CaptureMouse();
            }
        }

        private void GridResizeGrip_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid grid)
            {
                _resizeInProcess = false;
                grid.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// While resizing, the pointer position relative to the main window plus 5 becomes the new
        /// window size, so a pointer at (800, 600) gives an 805 by 605 window. A coordinate at or
        /// above or left of the window origin (0 or less) leaves that dimension unchanged.
        /// </summary>
        private void GridResizeGrip_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_resizeInProcess)
            {
                if (sender is Grid grid)
                {
                    var coordinates = e.GetPosition(MainWindow.Instance);
                    double newWidth = coordinates.X;
                    double newHeight = coordinates.Y;
                    grid.CaptureMouse();
                    newWidth += 5;
                    if (newWidth > 5)
                    {
                        MainWindow.Instance.Width = newWidth;
                    }
                    newHeight += 5;
                    if (newHeight > 5)
                    {
                        MainWindow.Instance.Height = newHeight;
                    }
                }
            }
        }
        
       public event PropertyChangedEventHandler PropertyChanged;
       /// <summary>
       /// The null-conditional invoke makes this a no-op when nothing is subscribed.
       /// </summary>
       protected virtual void RaisePropertyChanged(string propertyName)
       {
           PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
       }

        /// <summary>
        /// An empty message hides the notification by setting its opacity to 0 and raises nothing.
        /// Otherwise one of two storyboards is played, depending on IsUserInfoOpen, and a property
        /// change is raised.
        /// </summary>
        private void UpdateNotificationDisplay()
        {
            if (libmpv.Extensions.StringExtensions.IsNullOrEmpty(_notificationMessage))
            {
                NotificationPlayerInfo.Opacity = 0;
                return;
            }

            if (IsUserInfoOpen)
                GetResource<Storyboard>(StringResources.GetString(772613414)).Begin(NotificationPlayerInfo);
            else
                GetResource<Storyboard>(StringResources.GetString(772624603)).Begin(NotificationPlayerInfo);
            RaisePropertyChanged(StringResources.GetString(772624608));
        }

        /// <summary>
        /// The track menus are cleared first and then rebuilt from the player's track list. A menu
        /// is filled and enabled only when its track type has more than one entry, so a single
        /// track leaves the menu disabled. Each context is given the player's current track of that
        /// type.
        /// </summary>
        private void PopulateTrackMenus()
        {
            TrackInfoClear();
            Dictionary<TrackType, Dictionary<string, string>> trackList = _player.TrackList;
            if (trackList != null && trackList.Count > 0)
            {
                if (trackList.TryGetValue(TrackType.Video, out var videoTracks) && videoTracks != null && videoTracks.Count > 1)
                {
                    var videoContext = new VideoTrackItemContext();
                    videoContext.Owner = this;
                    videoContext.CurrentTrack = _player.VideoTrack;
                    AsyncEnumerableExtensions.ForEachEnumerable(videoTracks, videoContext.AddTrackItem, default(CancellationToken));
                    VideoTrackMenu.IsEnabled = true;
                }

                if (trackList.TryGetValue(TrackType.Audio, out var audioTracks) && audioTracks != null && audioTracks.Count > 1)
                {
                    var audioContext = new AudioTrackItemContext();
                    audioContext.Owner = this;
                    audioContext.CurrentTrack = _player.AudioTrack;
                    AsyncEnumerableExtensions.ForEachEnumerable(audioTracks, audioContext.AddTrackItem, default(CancellationToken));
                    AudioTrackMenu.IsEnabled = true;
                }

                if (trackList.TryGetValue(TrackType.Sub, out var subTracks) && subTracks != null && subTracks.Count > 1)
                {
                    var subContext = new SubTrackItemContext();
                    subContext.Owner = this;
                    subContext.CurrentTrack = _player.SubtitleTrack;
                    AsyncEnumerableExtensions.ForEachEnumerable(subTracks, subContext.AddTrackItem, default(CancellationToken));
                    SubTrackMenu.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// At the end of playback the channel title is cleared, the finished message is shown and
        /// logged, and the player is reset.
        /// </summary>
        private void OnPlaybackFinished()
        {
            FullChannelName.Text = libmpv.Extensions.StringExtensions.Empty;
            NotificationMessage = _playbackFinishedString;
            MainWindow.Log.Write(StringResources.GetString(772624400));
            ResetPlayer();
        }

        /// <summary>
        /// Subtitle download is disabled before CurrentEntry is replayed.
        /// </summary>
        private void OnRepeatOne()
        {
            ItemSubDownload.IsEnabled = false;
            PlayAsync(CurrentEntry);
            NotificationMessage = _repeatOneString;
        }

        /// <summary>
        /// Subtitle download is disabled before the playlist advances through MoveCurrent(true).
        /// </summary>
        private void OnRepeatAll()
        {
            ItemSubDownload.IsEnabled = false;
            MoveCurrent(true);
            NotificationMessage = _repeatAllString;
        }
    }
}
