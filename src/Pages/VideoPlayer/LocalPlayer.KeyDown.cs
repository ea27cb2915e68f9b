/*
 * Turns key presses on the local player control into player actions, and loads category lists into
 * the player's views. UserControl_OnKeyDown ignores keys typed into text fields, makes the control
 * hold keyboard focus, and then picks one of two switch tables depending on whether Ctrl is held.
 * The Ctrl table covers menu commands and subtitle size, position and delay; the plain table
 * covers playback, fullscreen, volume, screenshots, subtitle jumps and image settings, which are
 * also written back to the shared configuration. The nested CategoryLoader walks a category list,
 * pushes each entry to the UI thread, and then snapshots the owner's VOD entries into
 * _vodCategory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.Classes;
using belreren.Enums;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Stalker.Entities;
using belreren.M3U.VideoLibrary;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Dialogs;
using belreren.Properties;
using belreren.Services;
using belreren.Themes;
using belreren.ViewModels;
using Extensions = libmpv.Extensions;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using RadioButton = System.Windows.Controls.RadioButton;
using Size = System.Drawing.Size;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// Declared async void because it is a WPF event handler; only the seek cases await
        /// anything, so every other case finishes before the handler returns.
        /// </summary>
        private async void UserControl_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Returning here keeps typing in text and password boxes, such as the letters A, C or
            // S, from firing player shortcuts.
            if (e.OriginalSource is TextBox || e.OriginalSource is PasswordBox) return;
            // Makes the control its own focus scope and focuses it, so later key presses keep
            // arriving here; any exception is swallowed so that a focus failure never blocks the
            // shortcut itself.
            try
            {
                FocusManager.SetIsFocusScope(this, true);
                FocusManager.SetFocusedElement(this, this);
            }
            catch
            {
                // Ignore all
            }

            // A bitwise test, so any combination that includes Ctrl, for example Ctrl+Shift+S,
            // still uses the Ctrl table below.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
                switch (e.Key)
                {
                    // Cycling the aspect ratio depends on the video track menu being enabled, but
                    // the key is marked handled either way so it does not travel further.
                    case Key.A:
                        if (VideoTrackMenu.IsEnabled) CycleAspectRatio_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Copying only runs while its menu item is enabled; the key is still consumed
                    // when it is disabled.
                    case Key.C:
                        if (ItemCopyToClipboard.IsEnabled) CopyToClipboard_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.B:
                        BackAccounts_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.O:
                        OpenFile_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.U:
                        OpenClipboard_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.S:
                        OnOpenSubtitleClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.K:
                        InfoKeyboardControl_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.D:
                        SubDownload_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.F:
                        AddFavorite_OnClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.R:
                        RemoveFavorite_OnClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // The check runs before the increment, so the font size stops at 100: at 99
                    // one press gives 100, and a further press changes nothing.
                    case Key.Add:
                        if (_player.IsMediaLoaded && _player.IsAddedSub && _player.SubFontSize < 100)
                        {
                            _player.SubFontSize++;
                            NotificationMessage = string.Format(StringResources.GetString(772627451), _playerSubtitleFontSizeString, _player.SubFontSize);
                        }

                        e.Handled = true;
                        break;
                    // The check runs before the decrement, so the font size stops at 0: at 1 one
                    // press gives 0, and further presses are ignored.
                    case Key.Subtract:
                        if (_player.IsMediaLoaded && _player.IsAddedSub && _player.SubFontSize > 0)
                        {
                            _player.SubFontSize--;
                            NotificationMessage = string.Format(StringResources.GetString(772627451), _playerSubtitleFontSizeString, _player.SubFontSize);
                        }

                        e.Handled = true;
                        break;
                    // Ctrl+Up lowers SubPos by one and Ctrl+Down raises it, each kept within 0 to
                    // 100 by the check made before the step.
                    case Key.Up:
                        if (_player.IsMediaLoaded && _player.IsAddedSub && _player.SubPos > 0)
                        {
                            _player.SubPos--;
                            NotificationMessage = string.Format(StringResources.GetString(772627451), _playerSubtitlePositionString, _player.SubPos);
                        }

                        e.Handled = true;
                        break;
                    case Key.Down:
                        if (_player.IsMediaLoaded && _player.IsAddedSub && _player.SubPos < 100)
                        {
                            _player.SubPos++;
                            NotificationMessage = string.Format(StringResources.GetString(772627451), _playerSubtitlePositionString, _player.SubPos);
                        }

                        e.Handled = true;
                        break;
                    // Each press adds 0.1 seconds to the subtitle delay, so from 0 the notice
                    // reads 0.1s. The invariant culture makes the decimal separator a period
                    // whatever the system locale is.
                    case Key.OemPeriod:
                        if (_player.IsMediaLoaded && _player.IsAddedSub)
                        {
                            _player.SubDelay += 0.1;
                            NotificationMessage = _playerSubtitleDelayString + StringResources.GetString(772605892) + _player.SubDelay.ToString(CultureInfo.InvariantCulture) + "s";
                        }

                        e.Handled = true;
                        break;
                    // Mirrors Ctrl+Period, taking 0.1 seconds off the delay, so one press from 0
                    // gives -0.1s.
                    case Key.OemComma:
                        if (_player.IsMediaLoaded && _player.IsAddedSub)
                        {
                            _player.SubDelay -= 0.1;
                            NotificationMessage = _playerSubtitleDelayString + StringResources.GetString(772605892) + _player.SubDelay.ToString(CultureInfo.InvariantCulture) + "s";
                        }

                        e.Handled = true;
                        break;
                }
            else
                switch (e.Key)
                {
                    // Without Ctrl, Return plays the current selection and Space toggles play and
                    // pause.
                    case Key.Return:
                        PlaySelectedCurrent();
                        e.Handled = true;
                        break;
                    case Key.Space:
                        TogglePlay_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Escape only calls ToggleFullscreen while _screenState is not 2, whereas F
                    // below toggles it unconditionally.
                    case Key.Escape:
                        if (_screenState != 2) ToggleFullscreen();
                        e.Handled = true;
                        break;
                    case Key.A:
                        UserInfoButton_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.C:
                        DigitalClockButton_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.D:
                        // Flips the current deinterlace flag, then builds the notice from a
                        // resource string followed by the localized ON or OFF label.
                        var isDeinterlace = !_player.IsDeinterlace;
                        _player.IsDeinterlace = isDeinterlace;
                        NotificationMessage = $"{StringResources.GetString(772627202)}{(isDeinterlace ? LanguageManager.GetLanguageValue("ON") : LanguageManager.GetLanguageValue("OFF"))}";
                        e.Handled = true;
                        break;
                    case Key.Add:
                        // Volume moves in steps of 5 per key press.
                        if (VolumePlayer <= MaxVolume) VolumePlayer += 5;
                        e.Handled = true;
                        break;
                    case Key.Subtract:
                        if (VolumePlayer >= 0) VolumePlayer -= 5;
                        e.Handled = true;
                        break;
                    // Runs the same conditional fullscreen toggle as Escape before stopping
                    // playback.
                    case Key.S:
                        if (_screenState != 2) ToggleFullscreen();
                        StopButton_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.F:
                        ToggleFullscreen();
                        e.Handled = true;
                        break;
                    case Key.M: // MUTE/UNMUTE THE AUDIO
                        ToggleMute_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.P: // MAKE THE PLAYER `ALWAYS ON TOP OF OTHER WINDOWS`
                        AlwaysTopIcon_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.L: // TOGGLE PLAYLIST BOX
                        ClickTogglePlaylist();
                        e.Handled = true;
                        break;
                    // Clears all four image settings on the player and in the saved configuration,
                    // so the reset also holds for later playback.
                    case Key.R: // RESET PLAYER IMAGE SETTINGS
                        if (_player != null)
                        {
                            _player.Contrast = 0;
                            MainWindow.ConfigMng.Instance.Contrast = 0;
                            _player.Brightness = 0;
                            MainWindow.ConfigMng.Instance.Brightness = 0;
                            _player.Saturation = 0;
                            MainWindow.ConfigMng.Instance.Saturation = 0;
                            _player.Hue = 0;
                            MainWindow.ConfigMng.Instance.Hue = 0;
                            NotificationMessage = _playerResetVideoFiltersString;
                        }

                        e.Handled = true;
                        break;
                    // The number keys come in pairs: 1 and 2 raise and lower contrast, 3 and 4
                    // brightness, 5 and 6 saturation, 7 and 8 hue. Each step changes the player by
                    // one, then copies the player's value into the configuration, so the saved
                    // setting follows whatever the player now reports. For example, contrast 3
                    // becomes 4 on key 1 and returns to 3 on key 2.
                    case Key.D1: // INCREASE CONTRAST LEVEL
                        if (_player.IsMediaLoaded)
                        {
                            _player.Contrast += 1;
                            MainWindow.ConfigMng.Instance.Contrast = _player.Contrast;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerContrastString, MainWindow.ConfigMng.Instance.Contrast);
                        }

                        e.Handled = true;
                        break;
                    case Key.D2: // DECREASE CONTRAST LEVEL
                        if (_player.IsMediaLoaded)
                        {
                            _player.Contrast -= 1;
                            MainWindow.ConfigMng.Instance.Contrast = _player.Contrast;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerContrastString, MainWindow.ConfigMng.Instance.Contrast);
                        }

                        e.Handled = true;
                        break;
                    case Key.D3:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Brightness += 1;
                            MainWindow.ConfigMng.Instance.Brightness = _player.Brightness;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerBrightnessString, MainWindow.ConfigMng.Instance.Brightness);
                        }

                        e.Handled = true;
                        break;
                    case Key.D4:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Brightness -= 1;
                            MainWindow.ConfigMng.Instance.Brightness = _player.Brightness;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerBrightnessString, MainWindow.ConfigMng.Instance.Brightness);
                        }

                        e.Handled = true;
                        break;
                    case Key.D5:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Saturation += 1;
                            MainWindow.ConfigMng.Instance.Saturation = _player.Saturation;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerSaturationString, MainWindow.ConfigMng.Instance.Saturation);
                        }

                        e.Handled = true;
                        break;
                    case Key.D6:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Saturation -= 1;
                            MainWindow.ConfigMng.Instance.Saturation = _player.Saturation;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerSaturationString, MainWindow.ConfigMng.Instance.Saturation);
                        }

                        e.Handled = true;
                        break;
                    case Key.D7:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Hue += 1;
                            MainWindow.ConfigMng.Instance.Hue = _player.Hue;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerHueString, MainWindow.ConfigMng.Instance.Hue);
                        }

                        e.Handled = true;
                        break;
                    case Key.D8:
                        if (_player.IsMediaLoaded)
                        {
                            _player.Hue -= 1;
                            MainWindow.ConfigMng.Instance.Hue = _player.Hue;
                            NotificationMessage = string.Format(StringResources.GetString(772627255), _equalizerHueString, MainWindow.ConfigMng.Instance.Hue);
                        }

                        e.Handled = true;
                        break;
                    case Key.I:
                        FileStreamInfo_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // PageUp and Up share a case, as do PageDown and Down, and move through the
                    // playlist with false passed to both the previous and the next move.
                    case Key.PageUp:
                    case Key.Up: // SHOW THE PREVIOUS PLAYLIST ITEM
                        PreviousCurrent(false);
                        e.Handled = true;
                        break;
                    case Key.PageDown:
                    case Key.Down: // SHOW THE NEXT PLAYLIST ITEM
                        MoveCurrent(false);
                        e.Handled = true;
                        break;
                    // Seeks 5 seconds forward; the notice is shown only after the awaited seek
                    // completes.
                    case Key.Right: // GO TO FORWARD THE PLAYER TIME
                        if (_player.IsMediaLoaded)
                        {
                            await _player.SeekAsync(5);
                            NotificationMessage = _playerJumpForwardString;
                        }

                        e.Handled = true;
                        break;
                    // Same 5-second step as Right, with the second argument true selecting a
                    // backward seek.
                    case Key.Left: // GO TO BACKWARD THE PLAYER TIME
                        if (_player.IsMediaLoaded)
                        {
                            await _player.SeekAsync(5, true);
                            NotificationMessage = _playerJumpBackwardString;
                        }

                        e.Handled = true;
                        break;
                    case Key.Back: // NAVIGATE TO BACK SCREEN
                        BackCategory_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // IsCaptureInProgress blocks a second capture from starting while one is
                    // running, and the finally block clears it even when the snapshot throws.
                    case Key.T: // SCREENSHOT
                        if (!IsCaptureInProgress && _player.IsMediaLoaded)
                        {
                            IsCaptureInProgress = true;
                            try
                            {
                                // An empty snapshot location is replaced, and saved, with a
                                // BELREREN folder under the user's Personal folder before the
                                // capture path is built.
                                if (MainWindow.ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty()) MainWindow.ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BELREREN");
                                _player.TakeSnapshot(MainWindow.ConfigMng.Instance.SnapshotsLocation.GetCaptureFilePath("CAPTURE_PICTURE_FAILED", "CAPTURE_PICTURE_FAILED_SAVE_DIRECTORY"));
                                NotificationMessage = LanguageManager.GetLanguageValue("CAPTURE_PICTURE_SUCCEED");
                            }
                            catch (Exception ex)
                            {
                                // An error message from a failed capture is shown through the UI
                                // dispatcher rather than set directly.
                                DispatcherHelper.InvokeOnUI(() => NotificationMessage = ex.Message);
                            }
                            finally
                            {
                                IsCaptureInProgress = false;
                            }
                        }

                        e.Handled = true;
                        break;
                    // Unlike the Ctrl variants, these three keys act on subtitles without Ctrl:
                    // Oem2 resets the delay to 0, Period sets SubSeek to 1 and Comma to -1 to jump
                    // between subtitle lines.
                    case Key.Oem2:
                        if (_player.IsMediaLoaded && _player.IsAddedSub)
                        {
                            _player.SubDelay = 0;
                            NotificationMessage = LanguageManager.GetLanguageValue("PLAYER_SUBTITLE_DELAY_RESET");
                        }

                        e.Handled = true;
                        break;
                    case Key.OemPeriod:
                        if (_player.IsMediaLoaded && _player.IsAddedSub)
                        {
                            _player.SubSeek = 1;
                            NotificationMessage = LanguageManager.GetLanguageValue("PLAYER_SUBTITLE_JUMP_NEXT_LINE");
                        }

                        e.Handled = true;
                        break;
                    case Key.OemComma:
                        if (_player.IsMediaLoaded && _player.IsAddedSub)
                        {
                            _player.SubSeek = -1;
                            NotificationMessage = LanguageManager.GetLanguageValue("PLAYER_SUBTITLE_JUMP_PREVIOUS_LINE");
                        }

                        e.Handled = true;
                        break;
                }
        }

        private sealed partial class CategoryLoader
        {
            /// <summary>
            /// The player whose account type, VOD entries and back button the loader reads and
            /// updates.
            /// </summary>
            public LocalPlayer Owner;
            /// <summary>
            /// Held untyped; LoadAllAsync reads it as Xtream or MAG categories depending on the
            /// owner's account type.
            /// </summary>
            public IList Items;
            public double LogoSize;
            public ImageSource Logo;
            public Visibility LogoVisibility;

            /// <summary>
            /// UserPass accounts treat Items as Xtream categories and all other account types treat
            /// them as MAG categories. Once the whole list has been walked, ApplyVodCategory is
            /// queued on the UI thread at Send priority.
            /// </summary>
            internal async Task LoadAllAsync()
            {
                if (Owner.AccountType == PortalType.UserPass)
                    await Items.ForEachAsync<XtreamCategory>(LoadXtreamCategoryAsync, 1);
                else
                    await Items.ForEachAsync<MagCategory>(LoadMagCategoryAsync, 1);

                DispatcherHelper.InvokeOnUI(ApplyVodCategory, DispatcherPriority.Send);
            }

            /// <summary>
            /// Packs this loader, the item's index and the category into a CategoryUiUpdate and
            /// runs its Apply on the UI thread at Send priority, awaiting it so the update
            /// completes before this task does.
            /// </summary>
            internal async Task LoadXtreamCategoryAsync(XtreamCategory category, int index)
            {
                await DispatcherHelper.RunAsyncOnUI(new CategoryUiUpdate { Owner = this, Index = index, Category = category }.Apply, DispatcherPriority.Send);
            }

            /// <summary>
            /// Copies the owner's current VOD entries into a new list, so later changes to
            /// _vodCollectionEntry do not show up in _vodCategory; an empty collection yields a new
            /// empty list. It then enables the back button for the VOD category.
            /// </summary>
            internal void ApplyVodCategory()
            {
                Owner._vodCategory = Owner._vodCollectionEntry.Count > 0 ? new List<M3UEntry>(Owner._vodCollectionEntry) : new List<M3UEntry>();
                Owner.BackVodCategory.IsEnabled = true;
            }
        }
    }
}
