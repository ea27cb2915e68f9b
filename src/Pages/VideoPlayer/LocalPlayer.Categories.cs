/*
 * Loads and shows the player page's content and builds its audio menus. Live channel rows, VOD
 * categories and programme-guide rows are each fetched on a worker task or asynchronously, then
 * written into bound collections on the UI thread. The loads share two cancellation sources:
 * _magCancelToken for data fetches and _logoCancelToken for logo downloads. Each new live reload
 * cancels the previous ones, and a PleaseWait page added on top is removed when the load ends or
 * its cancel button is pressed. The audio track and device menus are rebuilt from the mpv player's
 * lists, with a bilingual stream inspection as the track fallback.
 */
using MediaStream;
using libmpv.Extensions;
using belreren.Controls.MessageBox;
using belreren.Controls.OpenDialog;
using belreren.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static MainWindow;
using static belreren.Helpers.DispatcherHelper;
using LibMpv = libmpv.Extensions.StringExtensions;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page
    {

        #region [Show Password Dialog & Reload Content]

        /// <summary>
        /// Reloads the live rows for one category. An empty category becomes the localized start
        /// key, and the PIN prompt runs both for that key and for genres containing an adult
        /// marker, matched case-insensitively. For example, genre "XXX Live" with a PIN configured
        /// shows the dialog, while "News" does not.
        /// </summary>
        private async void ReloadRows(string category, string genre)
        {
            string _reload_start = "_reload_start".RES();

            // Any logo download left from a previous load is cancelled and dropped; a fresh source
            // is created further down, after the PIN check has passed.
            if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
            {
                _logoCancelToken.Cancel();
                _logoCancelToken = null;
            }

            if (LibMpv.IsNullOrEmpty(category))
            {
                category = _reload_start;
            }

            // The search filter is cleared before the rows are replaced.
            if (LibMpv.Any(FilterText))
            {
                SearchBoxClear();
            }

            string pinValue = ConfigMng.Instance.Pin;
            // Prompts only when a PIN is configured; with no PIN set, every group loads directly.
            if (LibMpv.Any(pinValue) && (category == _reload_start || LibMpv.IndexOfAnyArrayInsensitive(genre, new[] { "18+", "adult", "xxx", "for adult" }) != -1))
            {
                // Any result other than Yes aborts the reload. Only No sets the PIN notification
                // message; any other result returns without a message.
                if (await PinDialog.Show(pinValue, this) is MsgBoxResult result && result != MsgBoxResult.Yes)
                {
                    if (result == MsgBoxResult.No)
                    {
                        NotificationMessage = _playerPinString;
                    }
                    return;
                }
            }

            if (!LibMpv.IsNullOrEmpty(genre))
            {
                NotificationMessage = _playerGenreString + "200,202,466,444,455,11210".ToByte2String(100)
                     + genre;
            }

            // The previous fetch is cancelled before a new source replaces it, so only the newest
            // reload's token drives the fetch and the row update.
            if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
            {
                _magCancelToken.Cancel();
                _magCancelToken = null;
            }

            _magCancelToken = new CancellationTokenSource();
            _logoCancelToken = new CancellationTokenSource();
            PleaseWait pl = new PleaseWait();
            // Cancel stops both the fetch and the logo work and removes the wait page through a
            // queued UI call. It sets _modeVod to 0, where the VOD loader's handler sets 1.
            pl.CancelClick += (s, e2) =>
            {
                _modeVod = 0;
                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                {
                    _magCancelToken.Cancel();
                }

                if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
                {
                    _logoCancelToken.Cancel();
                }

                CheckBeginInvokeOnUI(() =>
                {
                    pl.IsArcsActive = false;
                    RemovePage();
                });

            };
            AddPage(pl);
            // Rows are cleared before the fetch starts, so a cancelled, failed or empty load
            // leaves the list empty.
            _liveCollectionEntry.Clear();
            await Task.Run(async () =>
            {
                // User/password accounts fetch the category through XtreamClient; every other
                // account type goes through the playlist service with page 0.
                PlaylistData playlist = AccountType == PortalType.UserPass
                    ? await XtreamClient.GetInstance().LoadFilteredPlaylistAsync(category, _magCancelToken.Token)
                    : await PlaylistServiceLocator.GetInstance().LoadPlaylistAsync(category, 0, _magCancelToken.Token);

                // The collection change and page removal run on the UI thread at Send, the highest
                // dispatcher priority, because WPF-bound collections must be changed on the thread
                // that owns them.
                await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
                {
                    await Task.Delay(5);

                    // A null or empty playlist leaves the rows cleared; ReplaceRange receives the
                    // same fetch token.
                    if (playlist?.Entry != null && playlist.Entry.Count > 0)
                    {
                        _liveCollectionEntry.ReplaceRange(playlist.Entry, _magCancelToken.Token);
                    }

                    pl.IsArcsActive = false;
                    RemovePage();
                    // Only called when the right panel is not visible, so an already open panel is
                    // left as it is.
                    if (RightPanel.Visibility != Visibility.Visible)
                    {
                        ClickTogglePlaylist();
                    }
                }, DispatcherPriority.Send);
            }, _magCancelToken.Token);
        }

        /// <summary>
        /// Refreshes all account sources behind a wait page whose cancel button is collapsed, so
        /// this refresh offers no cancel from the UI. A clone of the refresh storyboard animates
        /// ReloadPathAcc.
        /// </summary>
        private async void RefreshContent_Click(object sender, RoutedEventArgs e)
        {
            PleaseWait plW = new PleaseWait
            {
                CancelButton =
                {
                    Visibility = Visibility.Collapsed
                }
            };
            AddPage(plW);

            Storyboard storyboard = GetResource<Storyboard>("RefreshAccountStoryboard");
            storyboard?.Clone().Begin(ReloadPathAcc);

            // Passed the default token, so nothing here can cancel the load.
            await PlaylistServiceLocator.GetInstance().LoadSourcesAsync(default);
            plW.IsArcsActive = false;
            RemovePage();
        }

        #endregion

        #region [Playlist & Music panels & Archive EPG]

        /// <summary>
        /// Fills EpgListItems with guide rows for one entry. Mag accounts use MagClient's short EPG
        /// and return early; all others use the Xtream table. Base64 text is decoded where
        /// possible, and descriptions are cut at the first "--&gt;", so a decoded "News at
        /// six--&gt;extra" becomes "News at six".
        /// </summary>
        private async void EpgLoad(M3UEntry m3UEntry)
        {
            // Cleared first so the list never mixes rows from the previously selected channel.
            EpgListItems.Clear();

            if (AccountType == PortalType.Mac)
            {
                MagEpgResult magRes = await MagClient.Instance.GetShortEpg(PlaylistData, PlaylistInfo.IsMagAccount, m3UEntry.Id,
                          stbRefreshUrl: m3UEntry.BaseUrl, token: _magCancelToken.Token);
                if (magRes != null && magRes.epg_data != null)
                {
                    // Only rows whose raw name field equals the entry's title are kept; the
                    // comparison happens before any decoding.
                    foreach (MagEpgDataTableItem item in magRes.epg_data.ToList().FindAll(c => c.name == m3UEntry.Title).GetSafeRange(0))
                    {
                        // A descr that does not decode keeps its original text.
                        if (item.descr.TryGetFromBase64String(out string s1))
                        {
                            int indexString = s1.FastIndexOfString("-->");

                            if (indexString != -1)
                            {
                                s1 = s1.UnsafeSubstring(0, indexString);
                            }
                            item.descr = s1;
                        }

                        _ = item.name.TryGetFromBase64String(out string s);
                        // The name always takes the decode output s, whereas the Xtream path below
                        // replaces the title only on a successful decode.
                        EpgListItems.Add(new MagEpgItem
                        {
                            name = s,
                            descr = item.descr,
                            start_timestamp = item.start_timestamp,
                            stop_timestamp = item.stop_timestamp,
                            t_time = item.t_time,
                            t_time_to = item.t_time_to
                        });
                    }
                }
                return;
            }

            // Xtream path: listings come from FetchEpgAsync using the shared fetch token.
            XtreamEpgListings res = await XtreamClient.GetInstance()
                .FetchEpgAsync(m3UEntry.Id, _magCancelToken.Token);

            if (res != null && res.epg_listings != null)
            {
                res.epg_listings.GetSafeRange(0).ForEach(c =>
                {
                    if (c.description.TryGetFromBase64String(out string s1))
                    {
                        int indexString = s1.FastIndexOfString("-->");

                        if (indexString != -1)
                        {
                            s1 = s1.UnsafeSubstring(0, indexString);
                        }

                        c.description = s1;
                    }

                    // The title is replaced only when it decodes; otherwise the raw title is
                    // shown.
                    if (c.title.TryGetFromBase64String(out string s))
                    {
                        c.title = s;
                    }

                    EpgListItems.Add(new MagEpgItem
                    {
                        name = c.title,
                        descr = c.description,
                        start_timestamp = c.start_timestamp,
                        stop_timestamp = c.stop_timestamp,
                        t_time = c.start,
                        t_time_to = !LibMpv.IsNullOrEmpty(c.end) ? c.end : c.stop
                    });
                });
            }
        }

        /// <summary>
        /// Fetches one VOD category page behind a wait page, then settles the shared tokens. Once
        /// loading returns, the fetch token is cancelled and cleared. The logo token is then either
        /// handed to UpdateLogo for VOD logos, or cancelled and cleared when logos are off.
        /// </summary>
        private async Task LoadVodCategories(string accountName, int pageNumber)
        {
            PleaseWait pl = new PleaseWait();
            pl.CancelClick += (s, e2) =>
            {
                // Cancel sets _modeVod to 1, against 0 in the live reload's handler.
                _modeVod = 1;
                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                {
                    _magCancelToken.Cancel();
                }

                if (_logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
                {
                    _logoCancelToken.Cancel();
                }

                CheckBeginInvokeOnUI(() =>
                {
                    pl.IsArcsActive = false;
                    RemovePage();
                });

            };
            AddPage(pl);

            await Task.Run(async () =>
            {
                // pageNumber reaches only the playlist service; the Xtream path loads the filtered
                // playlist by account name alone.
                PlaylistData playlistData = AccountType == PortalType.UserPass
                    ? await XtreamClient.GetInstance().LoadFilteredPlaylistAsync(accountName, _magCancelToken.Token)
                    : await PlaylistServiceLocator.GetInstance().LoadPlaylistAsync(accountName, pageNumber, _magCancelToken.Token);

                // A load that gives rows fills the VOD list and closes the wait page; one that
                // gives none closes the wait page and shows the load-failed page.
                if (playlistData?.Entry != null)
                {
                    await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new VodListRefreshContext { Holder = new VodCategoryLoadContext { Owner = this, WaitPage = pl }, Data = playlistData }.RefreshAsync, DispatcherPriority.Send);
                }
                else
                {
                    await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
                    {
                        pl.IsArcsActive = false;
                        RemovePage();
                        (NavigationExtensions.FindParentOfType<ContentControl>(this) as MainWindow)
                            .FrameContent.Navigate(new Pages.Generic.LoadSourcesFailed(LastLoginState()));
                    }, DispatcherPriority.Send);
                }

                // Cancelling the finished fetch's source and nulling it lets the next load start
                // with a fresh one.
                if (_magCancelToken != null && !_magCancelToken.IsCancellationRequested)
                {
                    _magCancelToken.Cancel();
                    _magCancelToken = null;
                }

                // Logos download only when enabled and the logo source is still live. Otherwise
                // the source is cancelled if needed and set to null, so no later check finds a
                // stale token.
                if (IsLogoEnabled && _logoCancelToken != null && !_logoCancelToken.IsCancellationRequested)
                {
                    await UpdateLogoAsync(_logoCancelToken.Token, UrlTypeEnum.Vod);
                }
                else if (_logoCancelToken != null)
                {
                    if (!_logoCancelToken.IsCancellationRequested)
                    {
                        _logoCancelToken.Cancel();
                    }
                    _logoCancelToken = null;
                }
            });
        }

        /// <summary>
        /// Builds VOD category rows from a list of Mag channels, returning after the worker task
        /// completes. On a worker task each channel is converted and given logo settings and a
        /// downloaded logo, one at a time (maxThread 1). The collection is then rebuilt on the UI
        /// thread in the order of the configured categories. A null or empty list instead fills the
        /// collection with a random count of blank placeholder rows from RandomFrom(14, 22).
        /// </summary>
        private async void CategoryView(IList mixedLists)
        {
            if (mixedLists != null && mixedLists.Count > 0)
            {
                await Task.Run(async () =>
                {
                    // Read once before the loop, so every converted entry gets the same size and
                    // visibility.
                    var logoSize = ConfigMng.Instance.LogoSize;
                    Visibility logoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;

                    await mixedLists.ForEachAsync<MagChannel>(async (magEntry, i) =>
                    {
                        M3UEntry m3UEntry = PlaylistInfo.MagConvertToM3U8(magEntry, i, _vodMagListEntry);
                        m3UEntry.LogoSize = logoSize;
                        m3UEntry.LogoVisible = logoVisible;
                        // These downloads use the default token, so they are not tied to
                        // _logoCancelToken; ConfigureAwait(false) lets each resume off the UI
                        // context.
                        m3UEntry.Logo = await BitmapExtensions.DownloadRemoteImageAsync(m3UEntry.LogoUrl, _stbUserAgent, default).ConfigureAwait(false);
                    }, maxThread: 1);

                    InvokeOnUI(() =>
                    {
                        _vodCollectionEntry.Clear();
                        // The outer loop runs over the configured categories and the inner loop
                        // over the channels. Row order therefore follows the configuration, and a
                        // channel whose id matches no category Id gets no row.
                        ConfigMng.Instance.Categories.ForEach(c =>
                        {
                            foreach (MagChannel mag in mixedLists)
                            {
                                if (c.Id == mag.id)
                                {
                                    // DirId comes from int.Parse(mag.id), which throws on a
                                    // non-numeric or out-of-range id. Url, Series, StreamType and
                                    // Description stay null for category rows, and the logo is
                                    // taken from the channel object itself.
                                    _vodCollectionEntry.Add(new M3UEntry
                                    {
                                        Index = mag.Index,
                                        Title = mag.Name,
                                        Url = null,
                                        Id = mag.id,
                                        BaseUrl = mag.BaseUrl,
                                        DirId = int.Parse(mag.id),
                                        InpointToSec = mag.InpointToSec,
                                        OutpointToSec = mag.OutpointToSec,
                                        Cmd = mag.Cmd,
                                        Series = null,
                                        StreamType = null,
                                        Description = null,
                                        UseHttpTmpLink = 0,
                                        UserStopMode = GetCatMode(ConfigMng.Instance.UserStopMode),
                                        UrlType = UrlTypeEnum.Vod,
                                        LineEntryGroupId = c.Index,
                                        LogoUrl = mag.LogoUrl,
                                        LogoSize = ConfigMng.Instance.LogoSize,
                                        Logo = mag.Logo,
                                        LogoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed,
                                    });
                                }
                            }
                        });

                        // VOD favourites are added once the category rows are in place.
                        AddFavToCategory(_vodFavoriteM3U8, UrlTypeEnum.Vod);
                    });

                    // Favourite logos download on the UI dispatcher at Background priority, with
                    // at most two at a time; the empty catch means a failure here never reaches
                    // the rest of the view code.
                    if (IsLogoEnabled) try
                        {
                            await RunAsyncOnUI(async () =>
                            {
                                if (_favoriteCollectionEntry != null && _favoriteCollectionEntry.Count > 0)
                                {
                                    await _favoriteCollectionEntry.ParallelForEachAsync(async (m3UEntry, token) =>
                                    {
                                        m3UEntry.Logo = await BitmapExtensions.DownloadRemoteImageAsync(m3UEntry.LogoUrl, _stbUserAgent, token);
                                    }, maxThread: 2).ConfigureAwait(false);
                                }
                            }, DispatcherPriority.Background);
                        }
                        catch { }
                });
            }
            else
            {
                // Placeholder rows have an empty title and a collapsed logo, so the list shows
                // blank slots instead of nothing.
                InvokeOnUI(() =>
                {
                    _vodCollectionEntry.Clear();
                    _vodCollectionEntry.AddRange(MediaExtensions.CreateRepeat(index =>
                    {
                        return new M3UEntry
                        {
                            Title = string.Empty,
                            LogoVisible = Visibility.Collapsed
                        };
                    }, IntExtensions.RandomFrom(14, 22)));
                });
            }

            // In the first branch this runs only after the worker task, including the category
            // rebuild, has completed.
            ReLoadOnAppending();

        }
        #endregion

        #region [Media Element & Player Actions]

        /// <summary>
        /// Rebuilds the audio track menu while the player is open. With mpv tracks, each named
        /// track becomes an item, and the one whose id equals the current audio id is checked. With
        /// no mpv tracks but more than one codec from the metadata inspection, items come from
        /// XtreamBilingual stream info. Otherwise the menu is hidden.
        /// </summary>
        private void AddAudioTrack()
        {
            if (MediaElement.PlayerState != PlayerEngine.PlayerState.Closed)
            {
                // Keys are the shown names and values are track ids, as the comparison with
                // AudioId below relies on.
                Dictionary<string, string> audioTracks = MediaElement?.MediaPlayer?.AudioTracks;
                if (audioTracks != null && audioTracks.Count > 0)
                {
                    string currentAudioId = MediaElement.AudioId;

                    // Old items are removed before the mpv tracks are added.
                    AudioTrackMenu.Items.Clear();

                    audioTracks.ToList().ForEach(audio =>
                    {
                        if (LibMpv.Any(audio.Key))
                        {
                            MenuItem submenuItem = new MenuItem
                            {
                                Header = audio.Key
                            };

                            if (currentAudioId == audio.Value)
                            {
                                submenuItem.IsChecked = true;
                            }

                            submenuItem.Click += AudioTrack_Click;
                            AudioTrackMenu.Items.Add(submenuItem);
                        }
                    });
                }
                else if (_metaInspect.GetAudioCodecs.Count > 1)
                {
                    // Old items are removed before the streams are added.
                    AudioTrackMenu.Items.Clear();
                    // The using block disposes the bilingual inspector once its items have been
                    // built.
                    using (XtreamBilingual xtreamBilingual = new XtreamBilingual(_configPaths.AudioStreamIndex, MediaElement.URL))
                    {
                        List<string> bilSampleFmt = _metaInspect.BilSampleFmts;

                        if (xtreamBilingual.AVBilingualIndex != null
                        && LibMpv.Any(xtreamBilingual.GetAudioStreamId))
                        {
                            foreach (KeyValuePair<int, XtreamBilingual.StreamInfo> streamInfo in
                                xtreamBilingual.AVBilingualIndex)
                            {
                                string itemHeader = LibMpv.ToStringSafeNullEmptyWhiteSpace(streamInfo.Value.Language);

                                // A stream whose language comes back as the localized track label
                                // gets a 1-based number. For example, IndexValue 0 gives the label
                                // plus " 1", followed by the sample format at that index in
                                // brackets when any formats exist.
                                if (itemHeader == "_Track".RES())
                                {
                                    itemHeader = $"{"_Track".RES()} {streamInfo.Value.IndexValue + 1}";

                                    if (LibMpv.Any(bilSampleFmt))
                                    {
                                        itemHeader += $"[{bilSampleFmt.ElementAtOrDefault(streamInfo.Value.IndexValue)}]";
                                    }
                                }

                                if (LibMpv.Any(itemHeader))
                                {
                                    // Uid stores the stream key shifted to 1-based, so key 0 gives
                                    // "1".
                                    MenuItem submenuItem = new MenuItem
                                    {
                                        Header = itemHeader,
                                        Uid = (streamInfo.Key + 1).ToStringSafeNullEmptyWhiteSpace()
                                    };

                                    submenuItem.Click += AudioStream_Click;

                                    AudioTrackMenu.Items.Add(submenuItem);
                                }
                            }
                        }
                    }
                }
                else
                {
                    AudioTrackMenu.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Appends one item per named mpv audio device, showing its description and keeping the
        /// trimmed name in Uid. The item whose name equals selectedDevice is checked. Nothing is
        /// added when the player is closed or reports no devices.
        /// </summary>
        private void AddAudioDevice(string selectedDevice)
        {
            if (MediaElement.PlayerState != PlayerEngine.PlayerState.Closed)
            {
                List<libmpv.Player.AudioDevice.AudioDeviceInfo> audioDevices = MediaElement?.MediaPlayer?.AudioDevice.AudioDeviceList;
                if (audioDevices != null && audioDevices.Count > 0)
                {
                    audioDevices.ForEach(deviceInfo =>
                    {
                        if (LibMpv.Any(deviceInfo.name))
                        {
                            MenuItem submenuItem = new MenuItem
                            {
                                Header = deviceInfo.description,
                                Uid = LibMpv.TrimFast(deviceInfo.name)
                            };

                            // The check uses the untrimmed device name, while Uid holds the
                            // trimmed one.
                            if (LibMpv.EqualsFast(selectedDevice, deviceInfo.name))
                            {
                                submenuItem.IsChecked = true;
                            }

                            submenuItem.Click += AudioDevice_Click;
                            AudioDeviceMenu.Items.Add(submenuItem);
                        }
                    });
                }
            }
        }

        #endregion
    }
}
