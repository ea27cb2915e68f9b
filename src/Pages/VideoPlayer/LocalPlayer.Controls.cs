/*
 * Handles the player page's controls and shortcuts. It covers opening a local file or clipboard
 * text, loading subtitles, cycling the aspect ratio and clock corner, taking snapshots, scheduling
 * and stopping recordings, the repeat mode and the picture sliders. Most paths end by calling
 * PlayAsync or by setting NotificationMessage to show a short notice. Playlist loading runs on a
 * background task under _magCancelToken, and Return cancels and disposes that same source when the
 * page closes. Recording shares _recTimer and SchedulerService: OkRecButton_OnClick builds the
 * schedule, OnRecTimerOnTick carries it out on each tick, and RecordingStop_Click or
 * CancelRecButton_OnClick clear it. ResetPlayer clears playback state but keeps the player, while
 * Return tears the player down, unhooks every handler and leaves the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using libmpv;
using libmpv.Extensions;
using libmpv.Host;
using libmpv.Host.Types;
using libmpv.Player;
using libmpv.VistaDialog;
using belreren.Classes;
using belreren.Classes.DataBaseHelpers;
using belreren.Controls;
using belreren.Controls.Audios;
using belreren.Controls.Subtitles;
using belreren.Epg.Helpers;
using belreren.Epg.Models;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Models;
using belreren.Pages.Other;
using belreren.Scheduling;
using belreren.ThirdPart;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Timer = System.Threading.Timer;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// LocalPlayer.xaml 的互動邏輯
    /// </summary>
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        #region 控制按钮（打开文件，复制，粘贴等）

        /// <summary>
        /// Shows a single-file dialog and routes the chosen path by its upper-cased extension.
        /// Playlists are read on a background task, subtitle files are attached to the loaded
        /// media, and any other supported format is played at once as a one-entry live list.
        /// Cancelling the dialog does nothing.
        /// </summary>
        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Multiselect is off, so FileName holds exactly one path. The filter comes from
            // Constants.OfdFormats, so only those patterns are offered.
            var ofd = new VistaOpenFileDialog { Multiselect = false, Title = @"Open Source File", RestoreDirectory = true, Filter = Constants.OfdFormats };
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (ofd.ShowDialog(MainWindow.Instance) == true)
            {
                var filePath = ofd.FileName;
                // The extension is upper-cased so one switch label covers every casing; for
                // example "Show.m3u8" becomes ".M3U8".
                var ext = filePath.SafeExtension().FastToUpper();
                switch (ext)
                {
                    // Both playlist extensions share this branch, which clears the live list and
                    // replaces _magCancelToken before showing the wait page.
                    case ".M3U":
                    case ".M3U8":
                        {
                            // 播放列表(m3u)文件
                            _liveCollectionEntry.Clear();
                            // 创建 CancellationTokenSource
                            _magCancelToken = new CancellationTokenSource();
                            // The wait page sits over the player while the playlist is read. Its
                            // cancel handler, set up next, is the only way to abort the read
                            // early.
                            var pw = new PleaseWait();
                            // On cancel the token is signalled first, so the background task stops
                            // at its next ThrowIfCancellationRequested. The player is then stopped
                            // and the page is left in the LivestreamPlayer state.
                            pw.CancelClick += (o, args) =>
                            {
                                _magCancelToken.Cancel();
                                _player.Stop();
                                MainWindow.SwitchState(MainWindow.MainWindowState.LivestreamPlayer);
                                RemovePage();
                            };
                            // The wait page is added before the task starts, so the RemovePage
                            // calls at the end of the task or in the cancel handler always have a
                            // page to remove.
                            AddPage(pw);

                            // 在后台线程中获取 M3U 内容
                            Task.Run(async () =>
                            {
                                // The chosen local path is passed on as the playlist address;
                                // GetM3ULinkContentAsync receives it unchanged.
                                var url = filePath;
                                // 如果 url 包含 dornetixnew，则使用 ffmpeg 设置的参数，如果不包含，使用 HttpClient 设置的参数
                                var client = url.FastIndexOfIgnoreCase("dornetixnew") != -1 ? Constants.ConnectClient("ffmpeg/117.1") : Constants.ConnectClient(Constants.HttpClientUserAgent);
                                // The fetch result carries an Error code and the Playlist text.
                                // The cancellation checks that follow run only after this await
                                // completes, so a cancel during the fetch takes effect once it
                                // returns.
                                var playlist = await M3UHelpers.GetM3ULinkContentAsync(url, client);

                                // 如果任务被取消，则抛出异常
                                _magCancelToken.Token.ThrowIfCancellationRequested();

                                // Error 0 means the content was read; any other value goes to the
                                // else branch, which shows the invalid-playlist notice on the UI
                                // thread.
                                if (playlist.Error == 0)
                                {
                                    // entries starts as null and is filled through the ref
                                    // argument of AnalyzeM3UData, which also returns the detected
                                    // source type.
                                    List<M3UEntry> entries = null;
                                    var selectedSourceType = M3UHelpers.AnalyzeM3UData(playlist.Playlist, ref entries);

                                    // 如果任务被取消，则抛出异常
                                    _magCancelToken.Token.ThrowIfCancellationRequested();

                                    // Only a live playlist is loaded into the page. VOD, series
                                    // and unknown types all end with the same invalid-playlist
                                    // notice.
                                    switch (selectedSourceType)
                                    {
                                        case M3U_SourceType.Live:
                                            // The live list is bound to the UI, so clearing and
                                            // refilling it is posted to the dispatcher instead of
                                            // being done on the pool thread.
                                            DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                                            {
                                                _liveCollectionEntry.Clear();
                                                // Array.Clear resets every element of the shared
                                                // LiveCategoryIds array to its default value in
                                                // place, so category ids from the previous list do
                                                // not carry over.
                                                Array.Clear(Constants.LiveCategoryIds, 0, Constants.LiveCategoryIds.Length);
                                                // An empty playlist leaves the list cleared and
                                                // shows the invalid-playlist notice instead of
                                                // playing anything.
                                                if (entries.Count > 0)
                                                {
                                                    for (var i = 0; i < entries.Count; i++)
                                                    {
                                                        _liveCollectionEntry.Add(entries[i]);
                                                    }

                                                    // With AutoPlay on, the stored site data is replaced
                                                    // and the first entry starts. Without it, the list
                                                    // is filled and nothing plays.
                                                    if (MainWindow.Instance.AutoPlay)
                                                    {
                                                        // Both removals use the old _playlistName and
                                                        // _epgName, so they must run before those fields are
                                                        // renamed two lines below; otherwise the previous
                                                        // site's records would stay in the configuration.
                                                        MainWindow.ConfigMng.RemoveSites(_xtreamCodesSite.SiteName, _playlistName, _epgName);
                                                        MainWindow.ConfigMng.RemoveSites(_m3USite.SiteName, _playlistName, _epgName);

                                                        // The local playlist is stored under fixed names, so
                                                        // the next removal above can find it again.
                                                        _playlistName = "LocalM3U";
                                                        _epgName = "LocalM3UEpg";
                                                        // The M3U site record is rebuilt so that only
                                                        // M3ULink, set to the chosen path, carries data; the
                                                        // credentials and EPG link are emptied before
                                                        // SaveSites stores it.
                                                        _m3USite.SiteName = M3UFile.Start;
                                                        _m3USite.UserName = string.Empty;
                                                        _m3USite.Password = string.Empty;
                                                        _m3USite.UrlString = string.Empty;
                                                        _m3USite.M3ULink = url;
                                                        _m3USite.EPGLink = string.Empty;
                                                        MainWindow.ConfigMng.SaveSites(_m3USite);
                                                        // Clearing _currentGroup drops any group selected
                                                        // for the previous list.
                                                        _currentGroup = null;

                                                        // The idle-timer handler is called directly with a
                                                        // null sender, because it does not come from a real
                                                        // mouse event here.
                                                        ResetMouseIdleTimer(null, EventArgs.Empty);
                                                        // Starts the first entry of the freshly filled list;
                                                        // the count check above guarantees index 0 exists.
                                                        PlayAsync(_liveCollectionEntry[0]);
                                                    }
                                                }
                                                else
                                                {
                                                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.NotValidPlaylistString);
                                                    NotificationMessage = string.Format(LanguageManager.GetLanguageValue(LanguageStrJsons.ErrorTypeString), msg);
                                                }
                                            });
                                            break;
                                        case M3U_SourceType.VOD:
                                        case M3U_SourceType.Series:
                                        // This label shares the notice with VOD and Series. It
                                        // sets NotificationMessage straight from the pool thread,
                                        // unlike the live branch, which posts its work to the
                                        // dispatcher.
                                        default:
                                            // Only live playlists are opened here.
                                            var message = LanguageManager.GetLanguageValue(LanguageStrJsons.NotValidPlaylistString);
                                            NotificationMessage = string.Format(LanguageManager.GetLanguageValue(LanguageStrJsons.ErrorTypeString), message);
                                            break;
                                    }
                                }
                                else
                                {
                                    // Display error popup
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.NotValidPlaylistString);
                                        NotificationMessage = string.Format(LanguageManager.GetLanguageValue(LanguageStrJsons.ErrorTypeString), msg);
                                    });
                                }
                                // The wait page is removed on the UI thread after either result.
                                // This line is skipped only when a cancellation check throws, and
                                // in that case the cancel handler has already removed the page.
                                DispatcherHelper.CheckBeginInvokeOnUI(RemovePage);
                            }, _magCancelToken.Token);
                        }
                        // Passing _magCancelToken.Token to Task.Run above also means the delegate
                        // never starts if the token is cancelled before it is scheduled.
                        break;
                    // Text subtitle formats are attached to the current media; .TXT is treated as
                    // a subtitle here, not as a playlist.
                    case ".SRT":
                    case ".ASS":
                    case ".VTT":
                    case ".TXT":
                        // With no media loaded, a subtitle file is ignored without any notice.
                        if (_player.IsMediaLoaded)
                        {
                            // 字幕文件
                            _player.RemoveSubtitle();
                            _player.AddSubtitle(filePath);
                            // The notice is the localised uploaded text, a colon and the bare file
                            // name, for example "...:movie.srt".
                            NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.SubtitleHasUploadedString) + $":{filePath.SafeFileName()}";
                        }
                        break;
                    default:
                        // The test is a case-insensitive substring match of each drop format
                        // inside the extension. For example ".MKV" passes if ".mkv" is listed, and
                        // unlisted extensions fall through with no action.
                        if (Constants.DropFormats.AnyEnumerable(format => ext.FastIndexOfIgnoreCase(format) != -1)) // 支持的播放格式
                        {
                            // The file name becomes the entry title. The entry is given index 0
                            // because it replaces the whole live list.
                            var title = filePath.SafeFileName();

                            _liveCollectionEntry.Clear();
                            // The logo and its visibility follow IsLogoEnabled: the default folder
                            // bitmap is shown when logos are on, and no image is set when they are
                            // off. LogoSize is read from the saved configuration.
                            var entry = new M3UEntry
                            {
                                Index = 0,
                                Title = title,
                                Url = filePath,
                                LogoUrl = null,
                                LogoSize = MainWindow.ConfigMng.Instance.LogoSize,
                                Logo = IsLogoEnabled ? BitmapExtensions.DefaultFolderBitmapLogo : null,
                                LogoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed,
                                Id = null,
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Live
                            };
                            // The entry is put into the list before playback, so the grid shows
                            // the single file being played.
                            _liveCollectionEntry.Add(entry);
                            // PlayAsync is started without awaiting, so the click handler returns
                            // while loading continues.
                            PlayAsync(entry);
                        }
                        break;
                }
            }
        }

        private void OpenClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Only plain text is read, so files or images on the clipboard are ignored.
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                var filePath = Clipboard.GetText(TextDataFormat.Text);
                // IndexOfAnyArray returns -1 when neither scheme appears anywhere in the text. The
                // scheme does not have to be at the start.
                var foundIdx = filePath.IndexOfAnyArray(new[] { "http://", "https://" });
                // Any other text is ignored apart from the final Focus call.
                if (foundIdx != -1)
                {
                    // 先判断是否包含 . 没有包含则是直播流
                    var ext = filePath.FastIndexOfIgnoreCase("m3u8") != -1 ? ".m3u8" : filePath.SafeExtension();
                    switch (ext.FastToUpper())
                    {
                        // This branch follows the same steps as the playlist branch of
                        // OpenFile_Click, with the clipboard link passed to the reader instead of
                        // a local path.
                        case ".M3U":
                            {
                                // 播放列表(m3u)文件
                                _liveCollectionEntry.Clear();
                                // 创建 CancellationTokenSource
                                _magCancelToken = new CancellationTokenSource();
                                var pw = new PleaseWait();
                                pw.CancelClick += (o, args) =>
                                {
                                    _magCancelToken.Cancel();
                                    _player.Stop();
                                    MainWindow.SwitchState(MainWindow.MainWindowState.LivestreamPlayer);
                                    RemovePage();
                                };
                                AddPage(pw);

                                // 在后台线程中获取 M3U 内容
                                Task.Run(async () =>
                                {
                                    // The clipboard text is used unchanged as the playlist
                                    // address.
                                    var url = filePath;
                                    // 如果 url 包含 dornetixnew，则使用 ffmpeg 设置的参数，如果不包含，使用 HttpClient 设置的参数
                                    var client = url.FastIndexOfIgnoreCase("dornetixnew") != -1 ? Constants.ConnectClient("ffmpeg/117.1") : Constants.ConnectClient(Constants.HttpClientUserAgent);
                                    var playlist = await M3UHelpers.GetM3ULinkContentAsync(url, client);

                                    // 如果任务被取消，则抛出异常
                                    _magCancelToken.Token.ThrowIfCancellationRequested();

                                    // A non-zero Error skips parsing and shows the
                                    // invalid-playlist notice on the UI thread.
                                    if (playlist.Error == 0)
                                    {
                                        List<M3UEntry> entries = null;
                                        var selectedSourceType = M3UHelpers.AnalyzeM3UData(playlist.Playlist, ref entries);

                                        // 如果任务被取消，则抛出异常
                                        _magCancelToken.Token.ThrowIfCancellationRequested();

                                        switch (selectedSourceType)
                                        {
                                            case M3U_SourceType.Live:
                                                // The list changes are posted to the dispatcher
                                                // because the collection is bound to the data grid.
                                                DispatcherHelper.CheckBeginInvokeOnUI(async () =>
                                                {
                                                    _liveCollectionEntry.Clear();
                                                    Array.Clear(Constants.LiveCategoryIds, 0, Constants.LiveCategoryIds.Length);
                                                    if (entries.Count > 0)
                                                    {
                                                        for (var i = 0; i < entries.Count; i++)
                                                        {
                                                            _liveCollectionEntry.Add(entries[i]);
                                                        }

                                                        // With AutoPlay on, the old site records are removed
                                                        // under the old names before being renamed, exactly
                                                        // as in OpenFile_Click, and the first entry plays.
                                                        if (MainWindow.Instance.AutoPlay)
                                                        {
                                                            MainWindow.ConfigMng.RemoveSites(_xtreamCodesSite.SiteName, _playlistName, _epgName);
                                                            MainWindow.ConfigMng.RemoveSites(_m3USite.SiteName, _playlistName, _epgName);

                                                            _playlistName = "LocalM3U";
                                                            _epgName = "LocalM3UEpg";
                                                            _m3USite.SiteName = M3UFile.Start;
                                                            _m3USite.UserName = string.Empty;
                                                            _m3USite.Password = string.Empty;
                                                            _m3USite.UrlString = string.Empty;
                                                            _m3USite.M3ULink = url;
                                                            _m3USite.EPGLink = string.Empty;
                                                            MainWindow.ConfigMng.SaveSites(_m3USite);
                                                            _currentGroup = null;

                                                            ResetMouseIdleTimer(null, EventArgs.Empty);
                                                            PlayAsync(_liveCollectionEntry[0]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.NotValidPlaylistString);
                                                        NotificationMessage = string.Format(LanguageManager.GetLanguageValue(LanguageStrJsons.ErrorTypeString), msg);
                                                    }
                                                });
                                                break;
                                            case M3U_SourceType.VOD:
                                            case M3U_SourceType.Series:
                                            // Non-live playlists are refused with the same notice,
                                            // set from the pool thread.
                                            default:
                                                // Only live playlists are opened here.
                                                var message = LanguageManager.GetLanguageValue(LanguageStrJsons.NotValidPlaylistString);
                                                NotificationMessage = string.Format(LanguageManager.GetLanguageValue(LanguageStrJsons.ErrorTypeString), message);
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // Display error popup
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.NotValidPlaylistString);
                                            NotificationMessage = string.Format(LanguageManager.GetLanguageValue(LanguageStrJsons.ErrorTypeString), msg);
                                        });
                                    }
                                    // Removes the wait page once the read has finished, whatever
                                    // the result; a cancellation check that throws skips this
                                    // line.
                                    DispatcherHelper.CheckBeginInvokeOnUI(RemovePage);
                                }, _magCancelToken.Token);
                            }
                            break;
                        // Subtitle links are added on a background task, because AddSubtitle with
                        // a remote address may take time.
                        case ".SRT":
                        case ".ASS":
                        case ".VTT":
                        case ".TXT":
                            // With no media loaded, a subtitle link is ignored.
                            if (_player.IsMediaLoaded)
                            {
                                // The wait page hides its cancel button, because this task has no
                                // token and cannot be stopped.
                                var pw = new PleaseWait { CancelButton = { Visibility = Visibility.Collapsed } };
                                AddPage(pw);

                                // 在后台线程中加载字幕
                                Task.Run(() =>
                                {
                                    // 字幕文件
                                    _player.RemoveSubtitle();
                                    // The subtitle is replaced on the pool thread. Only the notice
                                    // and the page removal are posted back to the UI thread.
                                    _player.AddSubtitle(filePath);

                                    // The notice and RemovePage are posted as two separate
                                    // dispatcher items, in that order.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() => { NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.SubtitleHasUploadedString) + $":{filePath.SafeFileName()}"; });
                                    DispatcherHelper.CheckBeginInvokeOnUI(RemovePage);
                                });
                            }

                            break;
                        // Every other link, including m3u8 streams, is played as a single
                        // clipboard entry without being added to the list.
                        default:
                            // The title is the last path segment of the link as returned by
                            // SafeFileName.
                            var title = filePath.SafeFileName();
                            var thumbnailSize = MainWindow.ConfigMng.Instance.LogoSize;
                            var visibility = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;
                            var logo = IsLogoEnabled ? BitmapExtensions.DefaultFolderBitmapLogo : null;
                            // The index is taken before the list is cleared, so it is the old
                            // count plus one; with five entries shown, the new entry gets index 6.
                            var index = _liveCollectionEntry.Count + 1;
                            // The clear is posted to the dispatcher, while PlayAsync below is
                            // called at once.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => _liveCollectionEntry.Clear());

                            // UrlType Clipboard marks the entry as coming from pasted text, which
                            // the Ctrl+F7 refresh has no case for.
                            PlayAsync(new M3UEntry
                            {
                                Index = index,
                                Title = title,
                                Url = filePath,
                                LogoUrl = null,
                                LogoSize = thumbnailSize,
                                Logo = logo,
                                LogoVisible = visibility,
                                Id = null,
                                Series = null,
                                StreamType = null,
                                Description = null,
                                UseHttpTmpLink = 0,
                                UrlType = UrlTypeEnum.Clipboard
                            });
                            break;
                    }
                }
            }
            // Focus goes back to the page on every path, so the PreviewKeyDown shortcuts keep
            // working after the click.
            PlayerPage.Focus();
        }

        /// <summary>
        /// Copies the current stream address as text and confirms it with a notice.
        /// </summary>
        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Any() on a string is true when it has at least one character, so an empty address
            // copies nothing and shows no notice.
            if (_player.CurrentUrl.Any())
            {
                // 复制到剪贴板
                System.Windows.Clipboard.SetData(System.Windows.DataFormats.Text, _player.CurrentUrl);
                NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.CopiedToClipboardString);
            }
        }

        /// <summary>
        /// 显示比例选择
        /// </summary>
        private void AspectRatio_Click(object sender, RoutedEventArgs e)
        {
            // Items that are not MenuItem are ignored.
            if (sender is MenuItem menuItem)
            {
                // The header text is the ratio itself, and this same value is passed to the
                // player.
                _lastAspectRatio = menuItem.Header.ToString();
                // An empty header falls back to _contextMenuAspectDefault.
                if (_lastAspectRatio.IsNullOrEmpty())
                {
                    _lastAspectRatio = _contextMenuAspectDefault;
                }

                // The ratio is applied to the player before the menu marks are updated and the
                // notice is shown.
                _player.AspectRatio = _lastAspectRatio;
                // Checks the item with this header and unchecks every other MenuItem.
                CheckedAspectMenu(_lastAspectRatio);
                NotificationMessage = $@"{_playerAspectRatioString}: {_lastAspectRatio}";
                MainWindow.Log.Write($@"Aspect Ratio changed:{_lastAspectRatio}");
            }
        }

        /// <summary>
        /// 快捷键双击切换宽高比的动作
        /// </summary>
        private void CycleAspectRatio_Click(object sender, RoutedEventArgs e)
        {
            // Finds the first checked MenuItem; -1 means nothing is checked.
            var currentIndex = AspectMenu.Items.IndexOfEnumerable(item => item is MenuItem { IsChecked: true });
            // The checked item advances only while its index is below Count - 3. Any other case,
            // including no checked item, wraps to the first menu item in the else branch.
            if (currentIndex != -1 && currentIndex < AspectMenu.Items.Count - 3)
            {
                // -3是因为最后三个菜单是，背景，字幕，水印
                // 如果枚举到已经点中的项目，先取消
                ((MenuItem)AspectMenu.Items[currentIndex]).IsChecked = false;
                // 下一个当前菜单
                if (AspectMenu.Items[currentIndex + 1] is MenuItem nextClickedItem)
                {
                    // If the next item is not a MenuItem, the current one stays unchecked and no
                    // ratio is applied.
                    _lastAspectRatio = nextClickedItem.Header.ToString();
                    if (_lastAspectRatio.IsNullOrEmpty())
                    {
                        _lastAspectRatio = _contextMenuAspectDefault;
                    }

                    _player.AspectRatio = _lastAspectRatio;
                    nextClickedItem.IsChecked = true;
                    NotificationMessage = $@"{_playerAspectRatioString}: {_lastAspectRatio}";
                    MainWindow.Log.Write($@"Aspect Ratio changed:{_lastAspectRatio}");
                }
            }
            else
            {
                // Wrap-around: the first item becomes the ratio, and CheckedAspectMenu leaves it
                // as the only checked item.
                if (AspectMenu.Items[0] is MenuItem firstItem)
                {
                    _lastAspectRatio = firstItem.Header.ToString();
                    if (_lastAspectRatio.IsNullOrEmpty())
                    {
                        // Unlike the other fallbacks, which use _contextMenuAspectDefault, an
                        // empty first header here uses the "DefAr" application resource.
                        _lastAspectRatio = Application.Current.Resources["DefAr"] as string;
                    }

                    _player.AspectRatio = _lastAspectRatio;
                    CheckedAspectMenu(_lastAspectRatio);
                    NotificationMessage = $@"{_playerAspectRatioString}: {_lastAspectRatio}";
                    MainWindow.Log.Write($@"Aspect Ratio changed:{_lastAspectRatio}");
                }
            }
        }

        /// <summary>
        /// 时钟在四个角落显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DClockMenu_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's Uid picks the corner: 0 top-right, 1 bottom-right, 2 top-left, 3
            // bottom-left. Top corners use a 50 margin on their two sides, and bottom corners use
            // 110 from the bottom.
            if (sender is MenuItem menuItem)
            {
                var clockMenu = DigClock.ContextMenu;
                // The Uid string is parsed to an int. Values outside 0 to 3 match no case below,
                // so the clock stays where it is.
                var nextIndex = menuItem.Uid.ParseInt();
                switch (nextIndex)
                {
                    case 0:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                        DigClock.VerticalAlignment = VerticalAlignment.Top;
                        DigClock.Margin = new Thickness(0, 50, 50, 0);
                        break;
                    case 1:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                        DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                        DigClock.Margin = new Thickness(0, 0, 50, 110);
                        break;
                    case 2:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                        DigClock.VerticalAlignment = VerticalAlignment.Top;
                        DigClock.Margin = new Thickness(50, 50, 0, 0);
                        break;
                    case 3:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                        DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                        DigClock.Margin = new Thickness(50, 0, 0, 110);
                        break;
                }

                // currDig is the stored index of the corner in use before this click.
                var currDig = MainWindow.ConfigMng.Instance.DigitalClockAlignment;
                // The check marks move only when the menu exists and both the old and the new
                // index are below 4. For example, going from 0 to 3 unchecks item 0 and checks
                // item 3.
                if (clockMenu != null && currDig < 4 && nextIndex < 4)
                {
                    // 改变时钟的checkbox选项
                    ((MenuItem)clockMenu.Items[currDig]).IsChecked = false;
                    ((MenuItem)clockMenu.Items[nextIndex]).IsChecked = true;
                }

                // The new index is stored even when it matched no corner above.
                MainWindow.ConfigMng.Instance.DigitalClockAlignment = nextIndex;
            }
        }

        /// <summary>
        /// Compares each MenuItem header as a string with the given ratio; non-MenuItem entries are
        /// skipped.
        /// </summary>
        private void CheckedAspectMenu(string aspectRatio)
        {
            for (var i = 0; i < AspectMenu.Items.Count; i++)
            {
                if (AspectMenu.Items[i] is MenuItem item)
                {
                    // Every MenuItem whose header differs is unchecked, so at most the matching
                    // items stay checked.
                    item.IsChecked = item.Header.ToString() == aspectRatio;
                }
            }
        }

        #endregion

        #region 播放完成的事件

        /// <summary>
        /// 重置播放器，不退出
        /// </summary>
        private void ResetPlayer()
        {
            // 如果动态显示码流信息控件timer已开启，则关闭，关闭timer会导致控件消失
            if (_streamInfoTimer != null && _streamInfoTimer.IsEnabled)
            {
                // Stopping the stream info timer also clears the on-screen text that ShowInfo put
                // there.
                _streamInfoTimer.Stop();
                _player.ShowText(string.Empty);
            }

            // Puts the page back in the no-media state without quitting the player or unhooking
            // events, so a new item can be played afterwards.
            ItemSubDownload.IsEnabled = false;
            IsBuffering = false;
            EpgNotification = null;
            LogoImg.Visibility = Visibility.Collapsed;
            LogoImg.Source = null;

            // 关闭 _positionUpdate
            if (_positionUpdate != null && _positionUpdate.IsEnabled)
            {
                // The position timer is stopped before the player, so it does not read a position
                // while the player is stopping.
                _positionUpdate.Stop();
                MainWindow.Log.Write("Media UI update timer has been stoped");
            }

            // Only stops playback. Return, by contrast, also calls Quit and unsubscribes the
            // player's events.
            _player.Stop();

            // 隐藏录制倒计时文本
            RecRemaining.Visibility = Visibility.Collapsed;
            // Clears the track lists and resets the slider to 0 with a maximum of 100 until new
            // media sets its real duration.
            TrackInfoClear();
            ToggleIsPlaying = false;
            VideoSlider.Value = 0;
            VideoSlider.Maximum = 100;
            MediaLoadedVisibility = Visibility.Collapsed;

            // 禁用菜单的录像按钮，启用开始录像按钮
            MenuRecording.IsEnabled = false;
            RecStart.IsChecked = false;
            // A missing or unusable brush resource is ignored, so the reset still completes.
            try
            {
                RecPath.Fill = GetResource<System.Windows.Media.Brush>("OFFBrush");
            }
            catch
            {
                // ignored
            }

            // Both time labels show the placeholder "--:--:--" until new media loads.
            DurationTime = PositionTime = @"--:--:--";
        }

        /// <summary>
        /// 退出播放器
        /// </summary>
        private void Return()
        {
            // The _isReturn flag makes the teardown run once, even if several close paths call it.
            if (_isReturn) return;
            // The flag is never reset here, so a second call on this page returns at once.
            _isReturn = true;
            ItemSubDownload.IsEnabled = false;
            IsBuffering = false;
            EpgNotification = null;
            LogoImg.Visibility = Visibility.Collapsed;
            LogoImg.Source = null;

            // Loads still running are cancelled before their sources are released.
            _playCancelToken?.Cancel();
            // Each source is cancelled, then disposed and nulled, so any running load sees the
            // cancel and later code finds no live source.
            _playCancelToken?.Dispose();
            _playCancelToken = null;
            _magCancelToken?.Cancel();
            _magCancelToken?.Dispose();
            _magCancelToken = null;
            _logoCancelToken?.Cancel();
            _logoCancelToken?.Dispose();
            _logoCancelToken = null;

            // The null-conditional calls allow timers that were never created.
            _clockTimer?.Stop();
            _sliderSeekTimer?.Stop();
            _positionUpdate?.Stop();
            _mouseMoveTimer?.Stop();
            _streamInfoTimer?.Stop();

            // Stops playback and then detaches the five media events, but only if IsInstallEvent
            // says they were attached, before calling Quit.
            if (_player != null)
            {
                //离开视频页面，停止下载与播放
                _player.Stop();

                if (IsInstallEvent)
                {
                    _player.MediaPaused -= PlayerOnMediaPaused;
                    _player.MediaResumed -= PlayerOnMediaResumed;
                    _player.MediaLoaded -= PlayerOnMediaLoaded;
                    _player.MediaFinished -= PlayerOnMediaFinished;
                    _player.MediaError -= PlayerOnMediaError;
                }

                // Quit ends the player instance; after this the page no longer uses _player.
                _player.Quit();
            }

            RecRemaining.Visibility = Visibility.Collapsed;
            TrackInfoClear();

            ToggleIsPlaying = false;
            VideoSlider.Value = 0;
            VideoSlider.Maximum = 100;
            MediaLoadedVisibility = Visibility.Collapsed;

            // 禁用菜单的录像按钮，启用开始录像按钮
            MenuRecording.IsEnabled = false;
            RecStart.IsChecked = false;

            DurationTime = PositionTime = @"--:--:--";
            // Playback state goes back to its defaults, and the repeat mode is set to Off for this
            // page.
            RepeatMode = RepeatModeKind.Off;

            // Clearing CurrentEntry drops the last played item.
            CurrentEntry = null;
            // Logs out of the playlist service returned by the locator.
            PlaylistServiceLocator.GetInstance().Logout();
            // The configuration is saved here, so settings changed on this page, such as the clock
            // corner, repeat mode or slider values, are kept.
            MainWindow.ConfigMng.SaveConfig();
            MainWindow.Log.Write("Player has closed");
            if (Videoview != null)
            {
                Videoview.VideoMouseWheel -= VideoviewOnVideoMouseWheel;
                Videoview.VideoPreviewKeyDown -= PlayerPage_PreviewKeyDown;
            }

            // Every grid, key, wheel and drag handler hooked to this page is removed, so
            // page-level handlers are no longer called after it closes.
            LiveDataGrid.MouseDoubleClick -= LiveDataGrid_DoubleClick;
            VodDataGrid.MouseDoubleClick -= VodDataGrid_DoubleClick;
            SeriesDataGrid.MouseDoubleClick -= SeriesDataGrid_DoubleClick;
            FavoriteDataGrid.MouseDoubleClick -= FavoriteDataGrid_DoubleClick;

            LiveDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;
            VodDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;
            SeriesDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;
            FavoriteDataGrid.PreviewKeyDown -= PlayerPage_PreviewKeyDown;

            Drop -= DropBox_Drop;
            DragEnter -= DropBox_DragEnter;
            LiveDataGrid.Drop -= DropBox_Drop;
            LiveDataGrid.DragEnter -= DropBox_DragEnter;

            // Empties the EPG dictionary, if one was loaded.
            _epgDictionary?.Clear();

            // Turns the screen saver back on, brings back the main content and switches to the
            // LocalFiles state before the page is removed.
            MainWindow.EnableScreenSaver();
            MainWindow.ShowContent();
            MainWindow.SwitchState(MainWindow.MainWindowState.LocalFiles);
            MainWindow.RemovePage();
            // Forces a full garbage collection right after the page is released.
            GC.Collect();
        }

        #endregion

        /// <summary>
        /// A mouse press anywhere on the page makes it a focus scope and focuses the page itself,
        /// so PreviewKeyDown shortcuts reach this page and not an inner control.
        /// </summary>
        private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        #region Get User Info

        /// <summary>
        /// Starts LoadMagUserInfo; nothing is awaited in this handler.
        /// </summary>
        private async void UserInfoButton_Click(object sender, RoutedEventArgs e)
        {
            LoadMagUserInfo();
        }

        #endregion

        #region Keyboard control events

        /// <summary>
        /// 如果此页面有焦点，可以接收快捷键
        /// </summary>
        private async void PlayerPage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard shortcuts. Modifier checks use equality, so each chord fires only with
            // exactly that modifier held, for example Ctrl alone and not Ctrl+Shift.
            switch (e.Key)
            {
                // Enter toggles playback on its own. Space does so only together with Ctrl.
                case Key.Enter:
                    TogglePlay_Click(sender, e);
                    break;
                case Key.Space:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        // 暂停播放
                        TogglePlay_Click(sender, e);
                    }

                    break;
                // Escape first leaves fullscreen. Only when not in fullscreen does it stop
                // playback and leave the page.
                case Key.Escape:
                    if (ToggleFullscreenState)
                    {
                        ToggleFullscreen();
                    }
                    else
                    {
                        _player.Stop();
                        MainWindow.SwitchState(MainWindow.MainWindowState.LivestreamPlayer);
                        RemovePage();
                    }

                    break;
                // Ctrl+F5 copies the current address, with the same non-empty check as
                // CopyToClipboard_Click.
                case Key.F5:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        // 快捷复制到剪贴板
                        if (_player.CurrentUrl.Any())
                        {
                            // 复制到剪贴板
                            System.Windows.Clipboard.SetData(System.Windows.DataFormats.Text, _player.CurrentUrl);
                            NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.CopiedToClipboardString);
                        }
                    }

                    break;
                // Ctrl+F7 refreshes data for the kind of entry being played, then rebinds the grid
                // and selects the same entry again.
                case Key.F7:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        // 刷新播放列表
                        var id = CurrentEntry?.Id;
                        // The Id and CatId are saved before the refresh, because the rebind below
                        // replaces the grid's items and the old selection would be lost.
                        var catId = CurrentEntry?.CatId;
                        // Entry types with no case here, such as Clipboard, or no entry at all,
                        // skip the refresh but still rebind the grid.
                        switch (CurrentEntry?.UrlType)
                        {
                            case UrlTypeEnum.Vod:
                                // For VOD, the entry's Url is parsed as a long and used as the
                                // stream id. The callback writes the new JSON into the local
                                // store, and the returned flag chooses between the updated and
                                // up-to-date notices.
                                var updated = await MainWindow.CloudDb.Vod.GetVodStreamInfoAsync(CurrentEntry.Url.ParseLong(), json => { MainWindow.CloudDb.Vod.UpdateVodStreamInfo(CurrentEntry.Url.ParseLong(), json); });
                                if (updated)
                                {
                                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.PlaylistUpdateSucceeded);
                                    NotificationMessage = $@"{msg} ({LanguageStrJsons.VodKey})";
                                }
                                else
                                {
                                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.ThePlaylistAlsoUpToDateMsgString);
                                    NotificationMessage = $@"{msg} ({LanguageStrJsons.VodKey})";
                                }

                                break;
                            case UrlTypeEnum.Series:
                                // For series, the refresh is keyed by the category id saved above.
                                updated = await MainWindow.CloudDb.Series.GetSeriesInfoAsync(catId.ParseLong(), json => { MainWindow.CloudDb.Series.UpdateSeriesInfo(catId.ParseLong(), json); });
                                if (updated)
                                {
                                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.PlaylistUpdateSucceeded);
                                    NotificationMessage = $@"{msg} ({LanguageStrJsons.SeriesKey})";
                                }
                                else
                                {
                                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.ThePlaylistAlsoUpToDateMsgString);
                                    NotificationMessage = $@"{msg} ({LanguageStrJsons.SeriesKey})";
                                }

                                break;
                            // For live entries, the whole live stream list is fetched again, not
                            // just the current channel.
                            case UrlTypeEnum.Live:
                                // 更新全部直播信息
                                updated = await MainWindow.CloudDb.Live.GetLiveStreamsAsync(json => { MainWindow.CloudDb.Live.UpdateLiveStreamAll(json); });
                                if (updated)
                                {
                                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.PlaylistUpdateSucceeded);
                                    NotificationMessage = $@"{msg} ({LanguageStrJsons.LiveKey})";
                                }
                                else
                                {
                                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.ThePlaylistAlsoUpToDateMsgString);
                                    NotificationMessage = $@"{msg} ({LanguageStrJsons.LiveKey})";
                                }

                                break;
                        }

                        // ItemsSource is set to null first, so SwitchPlayerSource binds a fresh
                        // source.
                        _playerDataGrid[(int)_currentPlayerPage].ItemsSource = null;
                        SwitchPlayerSource();
                        // Restoring the selection is posted to the dispatcher, so it runs after
                        // the rebind has been processed.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // Walks the grid's default collection view and stops early when it is
                            // empty.
                            var collectionView = CollectionViewSource.GetDefaultView(_playerDataGrid[(int)_currentPlayerPage].ItemsSource);
                            if (collectionView.IsEmpty)
                                return;

                            // 获取列表全部的内容
                            foreach (var item in collectionView)
                            {
                                // The first entry whose Id equals the saved id is selected and
                                // scrolled into view, then the loop stops.
                                if (item is M3UEntry entry && entry.Id == id)
                                {
                                    if (_playerDataGrid[(int)_currentPlayerPage] is { Items.Count: > 0 })
                                    {
                                        _playerDataGrid[(int)_currentPlayerPage].SelectedValue = item;
                                        _playerDataGrid[(int)_currentPlayerPage].ScrollIntoView(item);
                                    }

                                    break;
                                }
                            }
                        });
                    }

                    break;
                // Tab moves to the next row of the current grid and plays it, wrapping from the
                // last row to the first. With three rows, index 2 goes to 0.
                case Key.Tab:
                    if (_playerDataGrid[(int)_currentPlayerPage].Items.Count > 0)
                    {
                        if (_playerDataGrid[(int)_currentPlayerPage].SelectedIndex == _playerDataGrid[(int)_currentPlayerPage].Items.Count - 1)
                        {
                            _playerDataGrid[(int)_currentPlayerPage].SelectedIndex = 0;
                        }
                        else
                        {
                            // With no selection, SelectedIndex is -1, so the increment selects the
                            // first row.
                            _playerDataGrid[(int)_currentPlayerPage].SelectedIndex++;
                        }

                        // Plays the newly selected item without awaiting.
                        PlayAsync(_playerDataGrid[(int)_currentPlayerPage].SelectedItem);
                    }

                    break;
                case Key.Left:
                    // If keyboard focus is not inside the element that raised the key, the page
                    // takes focus and marks the key handled, so the grid does not also move its
                    // selection.
                    if (e.OriginalSource is not IInputElement { IsKeyboardFocusWithin: true })
                    {
                        Focus();
                        e.Handled = true; // 如果你不想事件继续传播，可以将其标记为已处理
                    }

                    // Left plays the previous row of the current grid. At the first row nothing
                    // happens.
                    switch (_currentPlayerPage)
                    {
                        case MainWindow.PlayerPage.VOD:
                            if (VodDataGrid.SelectedIndex > 0)
                            {
                                VodDataGrid.SelectedIndex--;
                                PlayAsync(VodDataGrid.SelectedItem);
                            }

                            break;
                        case MainWindow.PlayerPage.Series:
                            // _seriesSelection is 0 for the category view and 1 for the episode
                            // view. The Back button being visible means the series info panel is
                            // open.
                            switch (_seriesSelection)
                            {
                                // Closes the info panel first, then after a short pause shows the
                                // series list again and focuses the grid.
                                case 0 when BackButton.Visibility == Visibility.Visible:
                                    // 关闭 show info 界面
                                    SeriesInfo.Visibility = Visibility.Collapsed;
                                    // The 200 ms wait runs on a pool thread, so the UI stays
                                    // responsive while the info panel hides.
                                    await Task.Run(() => Thread.Sleep(200));
                                    SeriesViewbox.Visibility = Visibility.Visible;
                                    _seriesInteractiveRectangle.Visibility = Visibility.Visible;
                                    SeriesDataGrid.Focus();
                                    break;
                                case 0:
                                // Used in the category view, or in the episode view when nothing
                                // is selected: moves up one row and then picks the list layout
                                // based on which context menu the grid currently has.
                                case 1 when SeriesDataGrid.SelectedIndex == -1:

                                    // Display Categories
                                    _seriesSelection = 0;
                                    if (SeriesDataGrid.SelectedIndex > 0)
                                    {
                                        SeriesDataGrid.SelectedIndex--;
                                    }

                                    // The attached context menu decides the view: SeriesListMenu
                                    // gives the episode list with selection 1, and anything else
                                    // gives categories with selection 0.
                                    if (ReferenceEquals(SeriesDataGrid.ContextMenu, SeriesListMenu))
                                    {
                                        _seriesSelection = 1;
                                        ChangeSeriesList(SeriesListPath);
                                    }
                                    else
                                    {
                                        _seriesSelection = 0;
                                        ChangeSeriesList(SeriesCategoryPath);
                                    }

                                    break;
                                // In the episode view with a selection, moves to the previous
                                // episode and plays it.
                                case 1:
                                    // Display Series List
                                    if (SeriesDataGrid.SelectedIndex > 0)
                                    {
                                        SeriesDataGrid.SelectedIndex--;
                                        PlayAsync(SeriesDataGrid.SelectedItem);
                                    }

                                    break;
                            }

                            break;
                        case MainWindow.PlayerPage.Favorites:
                            if (FavoriteDataGrid.SelectedIndex > 0)
                            {
                                FavoriteDataGrid.SelectedIndex--;
                                PlayAsync(FavoriteDataGrid.SelectedItem);
                            }

                            break;
                        case MainWindow.PlayerPage.Livestream:
                        // Live and any unlisted page share this case.
                        default:
                            if (LiveDataGrid.SelectedIndex > 0)
                            {
                                LiveDataGrid.SelectedIndex--;
                                PlayAsync(LiveDataGrid.SelectedItem);
                            }

                            break;
                    }

                    break;
                // Right plays the next row of the current grid. At the last row nothing happens.
                case Key.Right:
                    if (e.OriginalSource is not IInputElement { IsKeyboardFocusWithin: true })
                    {
                        Focus();
                        e.Handled = true; // 如果你不想事件继续传播，可以将其标记为已处理
                    }

                    switch (_currentPlayerPage)
                    {
                        case MainWindow.PlayerPage.VOD:
                            if (VodDataGrid.SelectedIndex < VodDataGrid.Items.Count - 1)
                            {
                                VodDataGrid.SelectedIndex++;
                                PlayAsync(VodDataGrid.SelectedItem);
                            }

                            break;
                        // For series, the selection moves down a row first. An episode is played
                        // only when the episode menu is attached; a category row is only selected.
                        case MainWindow.PlayerPage.Series:
                            // 如果SeriesDataGrid.ContextMenu指向 SeriesCatMenu ， 则 _seriesSelection = 0 否则 1。
                            if (ReferenceEquals(SeriesDataGrid.ContextMenu, SeriesListMenu))
                            {
                                if (SeriesDataGrid.SelectedIndex < SeriesDataGrid.Items.Count - 1)
                                {
                                    SeriesDataGrid.SelectedIndex++;
                                    PlayAsync(SeriesDataGrid.SelectedItem);
                                }
                            }
                            else
                            {
                                if (SeriesDataGrid.SelectedIndex < SeriesDataGrid.Items.Count - 1)
                                {
                                    SeriesDataGrid.SelectedIndex++;
                                }
                            }

                            // After moving, a category selection opens its episode list, and the
                            // episode view opens the info panel when it is not already showing.
                            switch (_seriesSelection)
                            {
                                // Needs a selected category, then switches to the episode list.
                                case 0 when SeriesDataGrid.SelectedIndex != -1:

                                    // Display Serie List
                                    _seriesSelection = 1;
                                    ChangeSeriesList(SeriesListPath);
                                    break;
                                case 1 when BackButton.Visibility == Visibility.Collapsed:
                                    // Waits 500 ms before loading series info. The info panel is
                                    // shown only if GetSeriesInfo(true) reports success.
                                    await Task.Delay(500);
                                    if (await GetSeriesInfo(true))
                                    {
                                        SeriesViewbox.Visibility = Visibility.Collapsed;
                                        _seriesInteractiveRectangle.Visibility = Visibility.Collapsed;
                                        SeriesInfo.Visibility = Visibility.Visible;
                                        SeriesInfo.Focus();
                                    }

                                    break;
                            }

                            break;
                        case MainWindow.PlayerPage.Favorites:
                            if (FavoriteDataGrid.SelectedIndex < FavoriteDataGrid.Items.Count - 1)
                            {
                                FavoriteDataGrid.SelectedIndex++;
                                PlayAsync(FavoriteDataGrid.SelectedItem);
                            }

                            break;
                        case MainWindow.PlayerPage.Livestream:
                        default:
                            if (LiveDataGrid.SelectedIndex < LiveDataGrid.Items.Count - 1)
                            {
                                LiveDataGrid.SelectedIndex++;
                                PlayAsync(LiveDataGrid.SelectedItem);
                            }

                            break;
                    }

                    break;
                // WPF reports Alt+Enter as Key.System with the real key in SystemKey, so
                // fullscreen is toggled from here.
                case Key.System:
                    if (e.SystemKey == Key.Enter && Keyboard.Modifiers == ModifierKeys.Alt)
                    {
                        // Fullscreen
                        ToggleFullscreen();
                    }

                    break;
            }
        }

        #endregion

        #region UI Control Events

        /// <summary>
        /// Toggles the on-screen stream info. It shows only when media is loaded, and hides
        /// whenever the timer is running.
        /// </summary>
        private void FileStreamInfo_Click(object sender, RoutedEventArgs e)
        {
            // Starts the timer and asks the player to show the info. If no media is loaded and the
            // timer is off, the click does nothing.
            if (_player.IsMediaLoaded && !_streamInfoTimer.IsEnabled)
            {
                _streamInfoTimer.Start();
                _player.ShowInfo();
            }
            else if (_streamInfoTimer.IsEnabled)
            {
                // Stopping the timer and writing empty text removes the info from the screen.
                _streamInfoTimer.Stop();
                _player.ShowText(string.Empty);
            }
        }

        /// <summary>
        /// Saves a PNG snapshot of the playing video and reports success or failure as a notice.
        /// </summary>
        private void OnTakeScreenshotClick(object sender, RoutedEventArgs e)
        {
            // IsCaptureInProgress blocks a second capture while one is running. The finally block
            // clears it even when the capture throws.
            if (IsCaptureInProgress) return;
            if (_player.IsPlaying)
            {
                IsCaptureInProgress = true;
                try
                {
                    // 如果没有设置过默认位置，则选用图片目录
                    if (MainWindow.ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty())
                    {
                        // With no folder configured, the snapshot folder is set to the user's
                        // Documents folder plus belreren_vod\images, and that choice is stored in
                        // the configuration.
                        MainWindow.ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "belreren_vod", "images");
                    }

                    // GetCaptureFilePath builds the file path inside the folder from the "VLC-"
                    // prefix and the ".png" extension.
                    _player.TakeSnapshot(MainWindow.ConfigMng.Instance.SnapshotsLocation.GetCaptureFilePath("VLC-", ".png"));
                    NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.ScreenshotCapturedString);
                }
                catch (Exception exception)
                {
                    // The notice shows the localised error text, the exception type and the quoted
                    // message.
                    var errorString = LanguageManager.GetLanguageValue(LanguageStrJsons.ErrorCaptureScreenString);
                    NotificationMessage = $@"{errorString}: {exception.GetType()}: ""{exception.Message}""";
                }
                finally
                {
                    IsCaptureInProgress = false;
                }
            }
        }

        /// <summary>
        /// Lets the user pick one subtitle file for the loaded media. With no player or no media
        /// loaded, the click is ignored.
        /// </summary>
        private void OnOpenSubtitleClick(object sender, RoutedEventArgs e)
        {
            if (_player != null && _player.IsMediaLoaded)
            {
                // The filter offers only txt, srt, ass and vtt files.
                var ofd = new VistaOpenFileDialog { Multiselect = false, Title = @"Open Subtitle", RestoreDirectory = true, Filter = @"Subtitle Files(*.txt;*.srt;*.ass;*.vtt;)|*.txt;*.srt;*.ass;*.vtt;" };
                if (ofd.ShowDialog(MainWindow.Instance) == true)
                {
                    var filePath = ofd.FileName;
                    _player.RemoveSubtitle();
                    _player.AddSubtitle(filePath);
                    var msg = LanguageManager.GetLanguageValue(LanguageStrJsons.SubtitleHasUploadedString);
                    NotificationMessage = msg + $":{filePath.SafeFileName()}";
                }
            }
        }

        #endregion

        #region 录制相关

        /// <summary>
        /// Runs on each _recTimer tick and carries out whatever the scheduler reports as due:
        /// starting a recording, stopping it, or otherwise refreshing the remaining-time text.
        /// </summary>
        private void OnRecTimerOnTick(object sender, EventArgs e)
        {
            // With no tasks left, the timer stops itself and the schedule is cleared, so ticks end
            // once every scheduled action has run.
            if (!SchedulerService.HasScheduledTasks())
            {
                _recTimer.Stop();
                // UI changes go through CheckInvokeOnUI, because the tick may arrive off the UI
                // thread.
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    RecRemaining.Visibility = Visibility.Collapsed;
                    SchedulerService.ClearSchedules();
                });
                return;
            }

            // CheckSchedules returns the action that is due on this tick.
            switch (SchedulerService.CheckSchedules())
            {
                // Before recording starts, any pending pause and unpause actions are removed.
                case ScheduledAction.StartRecording:
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        // 删除暂停录像的事件
                        SchedulerService.RemoveAction(ScheduledAction.UnPauseRecording);
                        SchedulerService.RemoveAction(ScheduledAction.PauseRecording);
                        // An all-day schedule also drops its stop action, so recording continues
                        // until it is stopped by hand.
                        if (RecSchedule.AllDay)
                        {
                            SchedulerService.RemoveAction(ScheduledAction.StopRecording);
                        }

                        // The record toggle is left unchecked when RecordingPreview is on.
                        RecStart.IsChecked = !MainWindow.ConfigMng.Instance.RecordingPreview;
                        // Recording is written to the configured RecordingLocation, and the
                        // remaining-time text is hidden while it runs.
                        _player.StartRecording(MainWindow.ConfigMng.Instance.RecordingLocation);
                        NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.StartAutomatedRecording);
                        RecordingPulse.IsActive = true;
                        RecRemaining.Visibility = Visibility.Collapsed;
                        MainWindow.Log.Info("Start the recording.");
                        try
                        {
                            RecPath.Fill = GetResource<Brush>("ONBrush");
                        }
                        catch
                        {
                            // ignored
                        }
                    });
                    break;
                case ScheduledAction.StopRecording:
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        // A due stop is carried out by clicking CancelRecButton through
                        // SimulateClick, and the record icon then gets the OFF brush.
                        CancelRecButton.SimulateClick();
                        try
                        {
                            RecPath.Fill = GetResource<Brush>("OFFBrush");
                        }
                        catch
                        {
                            // ignored
                        }
                    });
                    break;
                // When nothing is due but an end time is set and no start is pending, the time
                // left until the end is shown.
                default:
                    // 没有触发，但是当前是录像状态，需要检查剩余录像时长
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        // 同时判断录像是否开始，如果开始了时间结束时间才可用
                        if (RecSchedule.IsEnd && SchedulerService.GetStartCount() == 0)
                        {
                            // The end is the schedule's end date at EndHour:EndMinute with seconds
                            // set to 0.
                            var endDate = RecSchedule.EndDate;
                            var endTime = new TimeSpan(RecSchedule.EndHour, RecSchedule.EndMinute, 0);
                            // The remaining seconds are truncated to an int. For example, an end
                            // of 21:30 checked at 21:00:15 gives 1785 seconds.
                            var remainingSeconds = (int)(new DateTime(endDate.Year, endDate.Month, endDate.Day) + endTime - DateTime.Now).TotalSeconds;
                            // ConvertSecToTime turns the seconds into the displayed text.
                            RecRemaining.Text = FormatTimeHelper.ConvertSecToTime(remainingSeconds);
                            RecRemaining.Visibility = Visibility.Visible;
                        }
                    });
                    break;
            }
        }

        #endregion

        #region Repeat Button

        /// <summary>
        /// 重复按钮
        /// </summary>
        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The stored mode cycles Off, One, All, then back to Off. Any unknown stored value
                // also goes to Off.
                switch (MainWindow.ConfigMng.Instance.RepeatMode)
                {
                    // Each step updates the page property, the saved config value, the icon
                    // resource and the notice together.
                    case (int)RepeatModeKind.Off:
                        // change to repeat one.
                        RepeatMode = RepeatModeKind.One;
                        MainWindow.ConfigMng.Instance.RepeatMode = (int)RepeatModeKind.One;
                        RepeatPath.Data = GetResource<Geometry>("RepeatOneIcon");
                        NotificationMessage = _repeatOneString;
                        MainWindow.Log.Write("Change repeat mode to repeat once.");
                        break;
                    case (int)RepeatModeKind.One:
                        // change to repeat all.
                        RepeatMode = RepeatModeKind.All;
                        MainWindow.ConfigMng.Instance.RepeatMode = (int)RepeatModeKind.All;
                        RepeatPath.Data = GetResource<Geometry>("RepeatAllIcon");
                        NotificationMessage = _repeatAllString;
                        MainWindow.Log.Write("Change repeat mode to repeat all.");
                        break;
                    default:
                        // repeat off.
                        RepeatMode = RepeatModeKind.Off;
                        MainWindow.ConfigMng.Instance.RepeatMode = (int)RepeatModeKind.Off;
                        RepeatPath.Data = GetResource<Geometry>("RepeatIcon");
                        NotificationMessage = _repeatOffString;
                        MainWindow.Log.Write("Change repeat mode to off.");
                        break;
                }
            }
            catch
            {
                // ignored
            }
        }

        #endregion

        /// <summary>
        /// User does wish to record.
        /// </summary>
        private void RecStart_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle while playing: it opens the schedule panel when not recording and
            // stops recording when recording. When not playing, it does nothing.
            if (_player.IsPlaying && !_player.IsRecording)
            {
                RecordingStart_Click(null, new RoutedEventArgs());
            }
            else if (_player.IsPlaying && _player.IsRecording)
            {
                RecordingStop_Click(null, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// 取消录制的计划
        /// </summary>
        private void CancelRecButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A clone of the shared storyboard is started, so the resource itself is never started
            // and each panel gets its own animation.
            var cancelSb = GetResource<Storyboard>("FadeOutStoryboard").Clone();
            cancelSb.Begin(RecSchedule);
            // A schedule without a start has not begun its timer, so the timer is stopped and
            // every scheduled task is cleared.
            if (!RecSchedule.IsStart)
            {
                // 还未启动定时器
                _recTimer.Stop();
                RecRemaining.Visibility = Visibility.Collapsed;
                // 取消计划录像
                SchedulerService.ClearSchedules();
            }

            // 取消结束录像的定时器
            if (!RecSchedule.IsEnd)
            {
                // Without an end time, only the pending stop action is removed, and any start that
                // is already scheduled is kept.
                SchedulerService.RemoveAction(ScheduledAction.StopRecording);
            }
        }

        /// <summary>
        /// 计划录制开始
        /// </summary>
        private void OkRecButton_OnClick(object sender, RoutedEventArgs e)
        {
            // 强制关闭过渡动画
            var cancelSb = GetResource<Storyboard>("FadeOutStoryboard").Clone();
            // Hides the panel and then turns its fields into scheduler tasks. Any schedule already
            // running is dropped first.
            cancelSb.Begin(RecSchedule);

            // The dates are read from the panel before it is reset by any other code.
            var startDate = RecSchedule.StartDate;
            var endDate = RecSchedule.EndDate;

            // 如果已计划了录像定时器，则重置定时器，并清空任务
            if (_recTimer.IsEnabled)
            {
                _recTimer.Stop();
                RecRemaining.Visibility = Visibility.Collapsed;
                SchedulerService.ClearSchedules();
            }

            // All comparisons use this one snapshot of the current time.
            var now = DateTime.Now;
            DateTime? eDate;
            eDate = null;

            // 先判断是否有停止任务
            if (RecSchedule.IsEnd)
            {
                // 判断终止时间是否已经超过当前时间
                var endDateTime = new DateTime(endDate.Year, endDate.Month, endDate.Day, RecSchedule.EndHour, RecSchedule.EndMinute, 0);
                // An end time that has already passed is dropped, so eDate stays null.
                if (endDateTime > now)
                {
                    eDate = endDateTime;
                }
            }

            // 启用计划定时器; with only an end time, recording starts now and stops then
            if (RecSchedule.IsStart || eDate.HasValue)
            {
                // Without a start time, sDate is DateTime.MinValue, which always fails the next
                // test, so an end-only schedule records from now until the end.
                var sDate = RecSchedule.IsStart ? new DateTime(startDate.Year, startDate.Month, startDate.Day, RecSchedule.StartHour, RecSchedule.StartMinute, 0) : DateTime.MinValue;
                // Start times up to one minute in the past still count. For example, a start of
                // 21:00 set at 21:00:40 is scheduled as given, while a past start with no end
                // schedules nothing.
                if (sDate > now.AddMinutes(-1))
                {
                    SchedulerService.ScheduleRecording(sDate, eDate);
                    // Shows the start time in invariant-culture format and starts the timer that
                    // drives OnRecTimerOnTick.
                    RecRemaining.Text = $@"录像开始时间：{sDate.ToString(CultureInfo.InvariantCulture)}";
                    _recTimer.Start();
                    RecRemaining.Visibility = Visibility.Visible;
                }
                else if (eDate.HasValue)
                {
                    // 开始时间比当前时间还小
                    SchedulerService.ScheduleRecording(now, eDate);
                    // A start time already in the past with a valid end records from now until
                    // that end.
                    RecRemaining.Visibility = Visibility.Visible;
                    _recTimer.Start();
                }
            }
        }

        /// <summary>
        /// Opens the recording schedule panel. It works only while playing and not already
        /// recording.
        /// </summary>
        private void RecordingStart_Click(object sender, RoutedEventArgs e)
        {
            if (_player.IsPlaying && !_player.IsRecording)
            {
                // The panel and the scheduler tasks are reset only when no schedule timer is
                // running, so reopening the panel keeps a schedule that is still active.
                if (!_recTimer.IsEnabled)
                {
                    // 重置录制窗口的选项状态
                    RecSchedule.SetNewSchedule();
                    //重置录制任务
                    SchedulerService.ClearSchedules();
                }

                // The fade-in clone starts on the RecSchedule panel.
                var eSb = GetResource<Storyboard>("FadeInStoryboard").Clone();
                eSb.Begin(RecSchedule);
            }
        }

        #region 下载字幕

        /// <summary>
        /// Click on subtitle download.
        /// </summary>
        private void SubDownload_Click(object sender, RoutedEventArgs e)
        {
            // Opens the subtitle search panel. It works only when media is loaded.
            if (_player.IsMediaLoaded)
            {
                // 先根据设置为下载搜索书写内容
                if (CurrentEntry != null)
                {
                    // The search text is the title the player reports, or the entry title when the
                    // player has none.
                    SubDownloader.SubSearchText = !string.IsNullOrEmpty(_player.MediaTitle) ? _player.MediaTitle : CurrentEntry.Title;
                }

                var dSb = GetResource<Storyboard>("FadeInStoryboard").Clone();
                dSb.Begin(SubDownloader);
            }
        }

        /// <summary>
        /// Hides the subtitle search panel with a cloned fade-out.
        /// </summary>
        private void CancelSubDownloader_OnClick(object sender, RoutedEventArgs e)
        {
            var cancelSb = GetResource<Storyboard>("FadeOutStoryboard").Clone();
            cancelSb.Begin(SubDownloader);
        }

        /// <summary>
        /// Attaches a downloaded subtitle. Nothing happens if no media is loaded or the returned
        /// path is empty.
        /// </summary>
        private void OkDownloadFinished(object sender, DownloadedSubEventArgs e)
        {
            // The new file replaces the current subtitle, and the notice shows its file name.
            if (_player.IsMediaLoaded && e.FilePath.Any())
            {
                // 字幕文件
                _player.RemoveSubtitle();
                _player.AddSubtitle(e.FilePath);
                NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.SubtitleHasUploadedString) + $":{e.FilePath.SafeFileName()}";
            }
        }

        #endregion

        /// <summary>
        /// Resets the record toggle, pulse and remaining-time text first, so the UI is cleared even
        /// when nothing was recording.
        /// </summary>
        private void RecordingStop_Click(object sender, RoutedEventArgs e)
        {
            RecStart.IsChecked = false;
            RecordingPulse.IsActive = false;
            RecRemaining.Visibility = Visibility.Collapsed;
            // The player is told to stop only while it is playing and recording, and the icon then
            // turns to the OFF brush.
            if (_player.IsPlaying && _player.IsRecording)
            {
                _player.StopRecording();
                NotificationMessage = LanguageManager.GetLanguageValue(LanguageStrJsons.StopAutomatedRecording);
                try
                {
                    RecPath.Fill = GetResource<Brush>("OFFBrush");
                }
                catch
                {
                    // ignored
                }
            }

            // The schedule timer is always stopped, and any tasks still scheduled are cleared, so
            // a scheduled start cannot fire again.
            _recTimer.Stop();

            // 如果录制任务还存在，需要清空
            if (SchedulerService.HasScheduledTasks())
            {
                SchedulerService.ClearSchedules();
            }
        }

        #region Equalizer Button

        /// <summary>
        /// Each click opens the picture popup if it is closed and closes it if it is open.
        /// </summary>
        private void EqualizerButton_OnClick(object sender, RoutedEventArgs e)
        {
            EqualizerPopup.IsOpen = !EqualizerPopup.IsOpen;
        }

        #endregion
        #region Equalizer Event handler

        /// <summary>
        /// The slider value is cast to long for the player, which drops the fraction (12.7 becomes
        /// 12). The config keeps the exact double. The three sliders below follow the same rule.
        /// </summary>
        private void ContrastSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Contrast = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Contrast = e.NewValue;
        }

        private void BrightnessSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Brightness = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Brightness = e.NewValue;
        }

        private void SaturationSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Saturation = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Saturation = e.NewValue;
        }

        private void HueSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _player.Hue = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Hue = e.NewValue;
        }

        #endregion
    }
}
