/*
 * Loads an M3U entry into the mpv-based player page and fills the programme guide shown beside it.
 * InitMediaUrl first resets the page (logos, repeat mode, recording, position timer, current
 * playback). It then turns the entry into a playable address according to AccountType: the raw
 * text, an Xtream-built URL, or a link from the portal service with a handshake and one retry.
 * When an address results, it applies picture and volume settings, loads and resumes playback,
 * then picks the current guide item and fills EpgListItems and the timetable, caching guides per
 * channel and date in _epgDictionary. IsOpeningUrl blocks overlapping calls, and _playCancelToken
 * lives only for one call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using libmpv;
using libmpv.Extensions;
using libthemes.Controls;
using libthemes.Controls.ProgressRing;
using libthemes.UI;
using belreren.Config;
using belreren.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the given entry for playback and refreshes every guide view tied to it. A null
        /// entry or an empty Url leaves the page reset but plays nothing. Errors raised anywhere in
        /// the resolution or loading steps end up in the catch block as a shortened notification
        /// rather than propagating to the caller.
        /// </summary>
        public async Task InitMediaUrl(M3UEntry entry)
        {
            // A second call while one is still resolving returns at once, so two loads never race
            // over _player and _playCancelToken. The finally block clears the flag on every exit
            // path, including exceptions.
            if(IsOpeningUrl) return;
            IsBuffering = false;
            IsOpeningUrl = true;
            // Subtitle download stays disabled while the new media is being opened.
            ItemSubDownload.IsEnabled = false;

            // Player event handlers are attached once per page instance. The flag keeps later
            // calls from subscribing the same handlers again, which would fire each handler more
            // than once.
            if (!IsInstallEvent)
            {
                InitializeEvent();
                IsInstallEvent = true;
            }

            // Clears the previous channel's logo from the player, the notification panel, the info
            // view and the timetable, so a stale logo never shows. They are shown again below only
            // when IsLogoEnabled is set and playback actually starts.
            LogoImg.Visibility = Visibility.Hidden;
            NotificationsEpgInfo.LogoImage.Visibility = Visibility.Hidden;
            LogoImg.Source = null;
            NotificationsEpgInfo.LogoImage.Source = null;
            EpgViewInfo.LogoChannelView.Source = null;
            EpgViewInfo.LogoChannelView.Visibility = Visibility.Hidden;
            EpgTimeTableView.LogoChannelView.Source = null;
            EpgTimeTableView.LogoVisibility = Visibility.Collapsed;

            // Repeat is forced off during the switch. If an address is resolved, it is set again
            // from the saved configuration further down.
            RepeatMode = RepeatModeKind.Off;
            // Stops any running recording so it does not keep capturing while the stream changes.
            // The handler is called directly with a null sender.
            RecordingStop_Click(null, new RoutedEventArgs());
            if (_positionUpdate != null && _positionUpdate.IsEnabled)
            {
                _positionUpdate.Stop();
            }

            // A playing player is reset and given 100 ms before the new source is loaded. When
            // nothing is playing, only the pending guide notification is dropped.
            if (_player.IsPlaying)
            {
                ResetPlayer();

                await Task.Delay(100);
            }
            else
            {
                EpgNotification = null;
            }

            // Selects mpv's GPU output through string properties. Any failure here is swallowed,
            // so playback still proceeds with mpv's current outputs.
            try
            {
                _player.Api.SetPropertyString(ConstantStrings.MpvVideoOutPut, ConstantStrings.MpvVideoOutPutGpu);
                _player.Api.SetPropertyString(ConstantStrings.AudioOutPut, ConstantStrings.MpvVideoOutPutGpu);
            }
            catch
            {
                // ignored
            }

            try
            {
                // Url is a string here, so Any() simply means non-empty. An empty Url skips all
                // resolution and playback.
                if (entry != null && entry.Url.Any())
                {
                    var isTvArchive = entry.UrlType == UrlTypeEnum.TvArchive;

                    // Archive playback keeps CurrentEntry pointing at the live channel it came
                    // from. Only other entry types replace it.
                    if (!isTvArchive)
                    {
                        CurrentEntry = entry;
                    }

                    // Each call gets a fresh token source that all awaited network calls below
                    // share. The previous one is disposed before it is replaced.
                    _playCancelToken?.Dispose();
                    _playCancelToken = null;
                    _playCancelToken = new CancellationTokenSource();
                    
                    PlayEntry ps = null;
                    string fileUrl = null;
                    // Address resolution depends on the account kind. A UserPass clipboard entry
                    // is used as typed, other UserPass entries are built by XtreamClient, Mac
                    // portal entries go through the playlist service, and every other account type
                    // plays the trimmed Url directly.
                    switch (AccountType)
                    {
                        case PortalType.UserPass when entry.UrlType == UrlTypeEnum.Clipboard:
                            fileUrl = entry.Url.TrimFast();
                            break;

                        case PortalType.UserPass:
                            // Live streams get "ts" as the last BuildUrl argument; all other types
                            // pass the entry Id in that position.
                            fileUrl = XtreamClient.GetInstance().BuildUrl(entry.Url, entry.UrlType, entry.StreamType, entry.UrlType == UrlTypeEnum.Live ? "ts" : entry.Id);
                            break;
                        case PortalType.Mac:
                        {
                            // Archive links come only from the portal service with an empty series
                            // argument. A null result leaves fileUrl null, so nothing is loaded.
                            if (isTvArchive)
                            {
                                ps = await PlaylistServiceLocator.Instance().BuildStreamAsync(UrlTypeEnum.TvArchive, entry.Url,
                                    string.Empty, entry.Id, _playCancelToken.Token);
                                if (ps != null)
                                {
                                    fileUrl = ps.Link;
                                }
                            }
                            else
                            {
                                switch (entry.UrlType)
                                {
                                    case UrlTypeEnum.Live:
                                    {
                                        // Live entries are routed through the service when
                                        // UseHttpTmpLink is non-zero or the Url contains any of
                                        // the listed markers (IndexOfAnyArray returns -1 only when
                                        // none is found). Otherwise the Url is played after
                                        // FixUrl.
                                        if (entry.UseHttpTmpLink != 0 || entry.Url.IndexOfAnyArray(new[] { "ts", "m3u8", ConstantStrings.MpegTs}) != -1)
                                        {
                                            ps = await PlaylistServiceLocator.Instance().BuildStreamAsync(UrlTypeEnum.Live, entry.Url,
                                                ConstantStrings.NoSeries, entry.Id, _playCancelToken.Token);
                                            if (ps != null)
                                            {
                                                fileUrl = ps.Link;
                                            }
                                            else
                                            {
                                                // First attempt failed: replaces the token source,
                                                // performs a handshake with the portal and tries
                                                // BuildStreamAsync once more. If that also returns
                                                // null, the code falls back to the fixed raw Url, so
                                                // a live channel always gets an address on this
                                                // path.
                                                if(_playCancelToken != null)
                                                {
                                                    _playCancelToken.Dispose();
                                                    _playCancelToken = null;
                                                }
                                                _playCancelToken = new CancellationTokenSource();
                                                await PlaylistServiceLocator.Instance().HandshakeAsync(_playCancelToken.Token);
                                                ps = await PlaylistServiceLocator.Instance().BuildStreamAsync(UrlTypeEnum.Live, entry.Url,
                                                    ConstantStrings.NoSeries, entry.Id, _playCancelToken.Token);
                                                fileUrl = ps != null ? ps.Link : FixUrl(entry.Url);
                                            }
                                        }
                                        else
                                        {
                                            // Direct live address. The channel guide is fetched
                                            // separately and, when it has items, wrapped with the
                                            // URL in a PlayEntry so the guide code below can use
                                            // ps.Epg just as it does for service-built links.
                                            fileUrl = FixUrl(entry.Url);

                                            var epgItems =
                                                (await PlaylistServiceLocator.Instance().GetAllEpgAsync(entry.Id, _playCancelToken.Token));
                                            if (epgItems != null && epgItems.Count > 0)
                                            {
                                                ps = new PlayEntry(fileUrl, epgItems);
                                            }
                                        }
                                        }
                                        break;
                                    // Only non-HTTP VOD references need the portal. They get one
                                    // handshake-and-retry, reusing the same token. If both
                                    // attempts return null, fileUrl stays null and nothing plays.
                                    // HTTP VOD URLs fall through to the default case.
                                    case UrlTypeEnum.Vod when !entry.Url.IsHttp():
                                        ps = await PlaylistServiceLocator.Instance().BuildStreamAsync(UrlTypeEnum.Vod, entry.Url,
                                            ConstantStrings.NoSeries, entry.Id, _playCancelToken.Token);
                                        if (ps != null)
                                        {
                                            fileUrl = ps.Link;
                                        }
                                        else
                                        {
                                             await PlaylistServiceLocator.Instance().HandshakeAsync(_playCancelToken.Token);
                                            ps = await PlaylistServiceLocator.Instance()
                                                .BuildStreamAsync(UrlTypeEnum.Vod, entry.Url,
                                                    ConstantStrings.NoSeries, entry.Id, _playCancelToken.Token);
                                            if (ps != null)
                                            {
                                                fileUrl = ps.Link;
                                            }
                                        }

                                        break;
                                    case UrlTypeEnum.Series when !entry.Url.IsHttp():
                                        // Series links pass entry.Id both as the series argument
                                        // and as the id. Retry and failure behave as in the VOD
                                        // case above.
                                        ps = await PlaylistServiceLocator.Instance().BuildStreamAsync(UrlTypeEnum.Series, entry.Url,
                                            entry.Id, entry.Id, _playCancelToken.Token);
                                        if (ps != null)
                                        {
                                            fileUrl = ps.Link;
                                        }
                                        else
                                        {
                                             await PlaylistServiceLocator.Instance().HandshakeAsync(_playCancelToken.Token);
                                            ps = await PlaylistServiceLocator.Instance()
                                                .BuildStreamAsync(UrlTypeEnum.Series, entry.Url,
                                                    entry.Id, entry.Id, _playCancelToken.Token);
                                            if (ps != null)
                                            {
                                                fileUrl = ps.Link;
                                            }
                                        }

                                        break;
                                    default:
                                        // Reached for HTTP VOD and series URLs and any other URL
                                        // type; the address is the Url after FixUrl.
                                        fileUrl = FixUrl(entry.Url);
                                        break;
                                }
                            }

                        }
                            break;
                        default:
                            fileUrl = entry.Url.TrimFast();
                            break;
                    }

                    // The previous guide selection and list are cleared whether or not the new
                    // address resolved.
                    _currentEpgItem = null;
                    if (EpgListItems != null && EpgListItems.Count > 0)
                    {
                        EpgListItems.Clear();
                    }

                    // The day timetable is kept for archive playback, so the channel's past days
                    // stay browsable while an archived programme plays. For any other entry it is
                    // emptied and the day tabs hidden.
                    if ((EpgTimeTableView.EpgData.Count > 0) && !isTvArchive)
                    {
                        EpgTimeTableView.EpgData.Clear();
                        EpgTimeTableView.SelectedEpgData = StringExtensions.Empty;
                        EpgTimeTableView.YesterdayVisibility = Visibility.Collapsed;
                        EpgTimeTableView.AfterYesterdayVisibility = Visibility.Collapsed;
                        EpgTimeTableView.OldYesterdayVisibility = Visibility.Collapsed;
                    }

                    // Everything below runs only when an address was produced. Otherwise the page
                    // stays in its reset state and the token is disposed.
                    if (!fileUrl.IsNullOrEmpty())
                    {
                        if (!ItemCopyToClipboard.IsEnabled)
                        {
                            ItemCopyToClipboard.IsEnabled = true;
                        }

                        // Volume and picture values are pushed from the page's current slider
                        // settings before loading, so the new stream starts with them.
                        _player.Volume = VolumePlayer;
                        _player.Contrast = (long)ContrastSlider.Value;
                        _player.Brightness = (long)BrightnessSlider.Value;
                        _player.Saturation = (long)SaturationSlider.Value;
                        _player.Hue = (long)HueSlider.Value;

                        #region RepeatMode

                        try
                        {
                            // Maps the stored integer setting to a mode and its button icon. Any
                            // value other than Off or One is treated as All. A failure, for
                            // example a missing geometry resource, leaves the mode at Off as set
                            // earlier.
                            switch (MainWindow.ConfigMng.Instance.RepeatMode)
                            {
                                case (int)RepeatModeKind.Off:
                                    RepeatMode = RepeatModeKind.Off;
                                    RepeatPath.Data = GetResource<Geometry>("Geom_Loop_Off");
                                    break;
                                case (int)RepeatModeKind.One:
                                    RepeatMode = RepeatModeKind.One;
                                    RepeatPath.Data = GetResource<Geometry>("Geom_Loop_TrackRepeat");
                                    break;
                                default:
                                    RepeatMode = RepeatModeKind.All;
                                    RepeatPath.Data = GetResource<Geometry>("Geom_Loop_Repeat");
                                    break;
                            }
                        }
                        catch
                        {
                            // ignored
                        }

                        #endregion

                        FullChannelName.Text = entry.Title;
                        NotificationMessage = _progressBarLoadingString;
                        MediaLoadedVisibility = Visibility.Visible;
                        ToggleIsPlaying = true;
                        IsBuffering = true;
                        if (IsLogoEnabled)
                        {
                            LogoImg.Visibility = Visibility.Visible;
                            // The logo download is awaited before Load, so playback start waits
                            // for it (3000 is passed as its limit). The one image is then shared
                            // by the notification, info and timetable views.
                            LogoImg.Source = await BitmapExtensions.DownloadRemoteImageAsync(entry.LogoUrl, _stbUserAgent, _playCancelToken.Token, 3000);
                            NotificationsEpgInfo.LogoImage.Source = LogoImg.Source;
                            NotificationsEpgInfo.LogoImage.Visibility = Visibility.Visible;
                            EpgViewInfo.LogoChannelView.Source = LogoImg.Source;
                            EpgViewInfo.LogoChannelView.Visibility = Visibility.Visible;
                            EpgTimeTableView.LogoChannelView.Source = LogoImg.Source;
                            EpgTimeTableView.LogoVisibility = Visibility.Visible;
                        }

                        // Load is followed by Resume, so the player is not left paused from a
                        // previous session.
                        _player.Load(fileUrl, entry.Title, true);
                        _player.Resume();
                        // Guide handling differs by type. Live and archive entries use a programme
                        // list, while other entries get a single item made from their own title
                        // and description.
                        if (entry.UrlType is UrlTypeEnum.Live or UrlTypeEnum.TvArchive)
                        {
                            if (ps?.Epg != null && ps.Epg.Count > 0)
                            {
                                // For archive playback the current item is taken from the cached
                                // "today" list of this channel: the first entry whose isEmpty flag
                                // is false. A copy is made rather than reusing the cached
                                // timetable object.
                                if (isTvArchive && _epgDictionary.TryGetValue(entry.Id, out var archiveEpg))
                                {
                                    var todayEpg = archiveEpg.Value.GetValueOrDefault(ConstantStrings.EpgNameToday);
                                    var epg = todayEpg?.FirstOrDefaultEnumerable(y => !y.isEmpty);
                                    if (epg != null)
                                    {
                                        _currentEpgItem = new MagEpgItem
                                        {
                                            name = epg.name,
                                            descr = epg.descr,
                                            t_time = epg.t_time,
                                            t_time_to = epg.t_time_to,
                                            time = epg.time,
                                            time_to = epg.time_to
                                        };
                                    }
                                }

                                // Otherwise the programme running now is chosen, with start
                                // inclusive and stop exclusive. Example: at timestamp 1000, an
                                // item spanning 900 to 1100 matches, but one ending exactly at
                                // 1000 does not. If none covers now, the first guide item is used.
                                if (_currentEpgItem == null)
                                {
                                    var unixTimestamp = UnixtimeExtensions.UnixTimestamp();
                                    _currentEpgItem = ps.EpgFirstOrDefault(x => x.StartTimestamp <= unixTimestamp && x.StopTimestamp > unixTimestamp);
                                    if (_currentEpgItem == null)
                                    {
                                        _currentEpgItem = ps.Epg[0];
                                    }
                                }

                                EpgListItems.ReplaceRange(ps.Epg);

                                // Mac live channels also get a four-day timetable. _epgDictionary
                                // maps a channel Id to a pair of the date it was built on and a
                                // day-name to items map. A cached pair is reused only when its
                                // date string equals today's.
                                if (AccountType == PortalType.Mac && !isTvArchive)
                                {
                                    var utcNow = UnixtimeExtensions.UtcNow;
                                    var todayDate = utcNow.ToString(ConstantStrings.Format_dd_mm_yyyy);
                                    if (_epgDictionary.TryGetValue(entry.Id, out var valueEpg) && valueEpg.Key == todayDate)
                                    {
                                            // The timetable receives a new dictionary over the
                                            // cached day map, so the view does not share the
                                            // cache's own dictionary object.
                                            EpgTimeTableView.EpgData = new Dictionary<string, List<MagEpgDataTableItem>>(valueEpg.Value);
                                            EpgTimeTableView.YesterdayVisibility = valueEpg.Value.ContainsKey(ConstantStrings.EpgNameYesterday) ? Visibility.Visible : Visibility.Collapsed;

                                            if (valueEpg.Value.ContainsKey(ConstantStrings.EpgNameAfterYesterday))
                                            {
                                                // Tab captions for the older days are recomputed
                                                // from the current UTC date, two and three days
                                                // back, rather than stored in the cache.
                                                var afterYesterdayDate = utcNow.AddDays(-2).ToString(ConstantStrings.Format_dd_mm_yyyy);
                                                EpgTimeTableView.AfterYesterdayName = afterYesterdayDate;
                                                EpgTimeTableView.AfterYesterdayVisibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                EpgTimeTableView.AfterYesterdayVisibility = Visibility.Collapsed;
                                                EpgTimeTableView.AfterYesterdayName = StringExtensions.Empty;
                                            }

                                            if (valueEpg.Value.ContainsKey(ConstantStrings.EpgNameOldYesterday))
                                            {
                                                var oldYesterdayDate = utcNow.AddDays(-3).ToString(ConstantStrings.Format_dd_mm_yyyy);
                                                EpgTimeTableView.OldYesterdayName = oldYesterdayDate;
                                                EpgTimeTableView.OldYesterdayVisibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                EpgTimeTableView.OldYesterdayVisibility = Visibility.Collapsed;
                                                EpgTimeTableView.OldYesterdayName = StringExtensions.Empty;
                                            }
                                    }
                                    else
                                    {
                                            // No valid cache: fetches today and the three previous
                                            // UTC days, one awaited request each in order.
                                            // Example: if today is day 10 of a month, the requests
                                            // are for days 10, 9, 8 and 7 in the dd_mm_yyyy
                                            // format. Days with no items are left out and their
                                            // tabs hidden.
                                            var epgByDay = new Dictionary<string, List<MagEpgDataTableItem>>(4);
                                            var todayEpg = await PlaylistServiceLocator.Instance().GetAllEpgByDateAsync(entry.Id, todayDate, _playCancelToken.Token);
                                            if (todayEpg != null && todayEpg.Count > 0)
                                            {
                                                epgByDay.Add(ConstantStrings.EpgNameToday, todayEpg);
                                            }

                                            var yesterdayDate = utcNow.AddDays(-1).ToString(ConstantStrings.Format_dd_mm_yyyy);
                                            var yesterdayEpg = await PlaylistServiceLocator.Instance().GetAllEpgByDateAsync(entry.Id, yesterdayDate, _playCancelToken.Token);
                                            if (yesterdayEpg != null && yesterdayEpg.Count > 0)
                                            {
                                                epgByDay.Add(ConstantStrings.EpgNameYesterday, yesterdayEpg);
                                                EpgTimeTableView.YesterdayVisibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                EpgTimeTableView.YesterdayVisibility = Visibility.Collapsed;
                                            }

                                            var afterYesterdayDate = utcNow.AddDays(-2).ToString(ConstantStrings.Format_dd_mm_yyyy);
                                            var afterYesterdayEpg = await PlaylistServiceLocator.Instance().GetAllEpgByDateAsync(entry.Id, afterYesterdayDate, _playCancelToken.Token);
                                            if (afterYesterdayEpg != null && afterYesterdayEpg.Count > 0)
                                            {
                                                EpgTimeTableView.AfterYesterdayName = afterYesterdayDate;
                                                epgByDay.Add(ConstantStrings.EpgNameAfterYesterday, afterYesterdayEpg);
                                                EpgTimeTableView.AfterYesterdayVisibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                EpgTimeTableView.AfterYesterdayName = StringExtensions.Empty;
                                                EpgTimeTableView.AfterYesterdayVisibility = Visibility.Collapsed;
                                            }

                                            var oldYesterdayDate = utcNow.AddDays(-3).ToString(ConstantStrings.Format_dd_mm_yyyy);
                                            var oldYesterdayEpg = await PlaylistServiceLocator.Instance().GetAllEpgByDateAsync(entry.Id, oldYesterdayDate, _playCancelToken.Token);
                                            if (oldYesterdayEpg != null && oldYesterdayEpg.Count > 0)
                                            {
                                                EpgTimeTableView.OldYesterdayName = oldYesterdayDate;
                                                epgByDay.Add(ConstantStrings.EpgNameOldYesterday, oldYesterdayEpg);
                                                EpgTimeTableView.OldYesterdayVisibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                EpgTimeTableView.OldYesterdayName = StringExtensions.Empty;
                                                EpgTimeTableView.OldYesterdayVisibility = Visibility.Collapsed;
                                            }

                                            // Any older cache entry for this channel is removed
                                            // first, so the Add below never meets an existing key.
                                            if (_epgDictionary.ContainsKey(entry.Id))
                                            {
                                                _epgDictionary.Remove(entry.Id);
                                            }

                                            // The cache is stored only when at least one day
                                            // returned items. With all four empty, the next call
                                            // fetches again.
                                            if (epgByDay.Count > 0)
                                            {
                                                EpgTimeTableView.EpgData = new Dictionary<string, List<MagEpgDataTableItem>>(epgByDay);
                                                _epgDictionary.Add(entry.Id, new KeyValuePair<string, Dictionary<string, List<MagEpgDataTableItem>>>(todayDate, epgByDay));
                                            }
                                    }
                                }
                            }
                            else if (AccountType == PortalType.UserPass)
                            {
                                var xtreamEpg = await XtreamClient.GetInstance().FetchEpgAsync(entry.Url, _playCancelToken.Token);
                                if (xtreamEpg?.epg_listings != null && xtreamEpg.epg_listings.Count > 0)
                                {
                                    EpgListItems.Clear();
                                    xtreamEpg.epg_listings.ForEachEnumerable(x =>
                                        {
                                            // Titles and descriptions arrive Base64-encoded and
                                            // are decoded per listing. The loop receives the
                                            // call's token, so cancelling it can stop the copy.
                                            EpgListItems.Add(new MagEpgItem
                                            {
                                                name = x.title.FromBase64(),
                                                descr = x.description.FromBase64(),
                                                t_time = x.start,
                                                t_time_to = x.end,
                                                time = x.start_timestamp,
                                                time_to = x.stop_timestamp
                                            });
                                        }, _playCancelToken.Token);

                                    // The first listing becomes the current item; no time matching
                                    // is done on this path.
                                    if (EpgListItems.Count > 0)
                                    {
                                        _currentEpgItem = EpgListItems[0];
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-live entries with an Id get one guide item built from their own
                            // title and description, which replaces the list. Clipboard entries
                            // and entries without an Id get none.
                            if (entry.UrlType != UrlTypeEnum.Clipboard && entry.Id.Any())
                            {
                                _currentEpgItem = new MagEpgItem()
                                {
                                    name = entry.Title,
                                    descr = entry.Description
                                };
                                EpgListItems.Replace(_currentEpgItem);
                            }
                        }
                    }

                    // The token source is disposed once all awaited work for this call is done, so
                    // the next call starts with a fresh one.
                    if (_playCancelToken != null)
                    {
                        _playCancelToken.Dispose();
                        _playCancelToken = null;
                    }
                    ps = null;
                    fileUrl = null;
                }
            }
            catch (Exception e)
            {
               // Any failure stops the player and the buffering indicator, then logs the trimmed
               // exception message.
               _player.Stop();
                IsBuffering = false;
                var message = e.Message.TrimFast();
                MainWindow.Log.Write(AppResources.Error + @": " + message);

                // Messages longer than 70 characters have the first space within their first 70
                // characters replaced by ConstantStrings.DoubleUnderScore. Example: a 90-character
                // message whose first space is at index 12 becomes characters 0 to 11, the
                // constant, then everything from index 13 on. With no space in that range, the
                // text is left unchanged.
                if (message.Length > 70)
                {
                    var baseIndex = message.UnsafeSubstring(0, 70).IndexOfQuick(' ');
                    if (baseIndex != -1)
                    {
                        message = message.UnsafeSubstring(0, baseIndex) +
                                  ConstantStrings.DoubleUnderScore +
                                  message.UnsafeSubstring(baseIndex + 1, (message.Length - (baseIndex + 1)));
                    }
                }

                // The (possibly reshaped) error text replaces the loading message shown earlier.
                NotificationMessage = message;
            }
            finally
            {
                // Always cleared, so a failed or empty call does not block the next InitMediaUrl.
                IsOpeningUrl = false;
            }
        }
    }
}
