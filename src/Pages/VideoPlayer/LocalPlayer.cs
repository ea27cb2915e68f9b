/*
 * Sets up the player page: it loads the localized message texts, checks the stored volume and font
 * sizes against their limits, and uses the account and its portal type to decide which content
 * tabs, back buttons and account controls stay visible. Live, VOD, series and favourite entries
 * each sit in a collection wrapped by a ListCollectionView, and FilterText narrows the view of the
 * selected tab by a case-insensitive title match. The volume and font setters clamp or replace bad
 * input, pass the volume to the libmpv player and write each accepted value to the shared
 * configuration. The constructor finishes by creating the player and three timers, all stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;
using belreren.Classes;
using belreren.Language;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.Pages.VideoPlayer;

public partial class LocalPlayer : Page, INotifyPropertyChanged
{
    /// <summary>
    /// A 300 ms WPF Duration kept as a field, so every animation that uses it runs for the same
    /// length.
    /// </summary>
    private Duration _thicknessDuration = new(TimeSpan.FromMilliseconds(300.0));

    private int _modeSeries = 1;

    private int _modeVod = 1;

    /// <summary>
    /// Default user agent. It is readonly, but the constructor may still replace it with the
    /// account's own agent after swapping two tokens in that string for "Mozilla".
    /// </summary>
    private readonly string _stbUserAgent = string.Intern("Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 4 rev: 2716 Mobile Safari/533.3");

    /// <summary>
    /// Second default agent. The constructor replaces it the same way from the account's player
    /// agent, and sets it to the empty string when no account is given.
    /// </summary>
    private readonly string _playerUserAgent = string.Intern("Mozilla/5.0 (Windows; U; Windows NT 6.2; de-DE; rv:1.9.0.3) Gecko/2008092417 Firefox/3.0.3 libmpv/1.0.1");

    /// <summary>
    /// Each of these three lock objects guards exactly one flag through its property below.
    /// Screenshot, URL-opening and user-info state are therefore never locked against each other.
    /// </summary>
    private readonly object _screenshotSyncLock = new object();

    private readonly object _openingSyncLock = new object();

    private readonly object _userinfoSyncLock = new object();

    /// <summary>
    /// Localized label for the default aspect ratio. The constructor also copies it into
    /// _lastAspectRatio as that field's starting value.
    /// </summary>
    private readonly string _contextMenuAspectDefault;

    /// <summary>
    /// Every string from here down to _playerAspectRatioString is looked up once in the constructor
    /// through LanguageManager and stays fixed for the page's lifetime. A language change therefore
    /// reaches only pages created afterwards.
    /// </summary>
    private readonly string _playerVolumeString;

    private readonly string _playerGenreString;

    private readonly string _playerCategoryString;

    private readonly string _playbackFinishedString;

    private readonly string _repeatOneString;

    private readonly string _repeatAllString;

    private readonly string _repeatOffString;

    private readonly string _playerPlayingString;

    private readonly string _playerPlaybackResumedString;

    private readonly string _playerPlaybackPausedString;

    private readonly string _playerFullscreenString;

    private readonly string _playerRestoreScreenString;

    private readonly string _progressBarLoadingString;

    private readonly string _playerUnmutedString;

    private readonly string _playerMutedString;

    private readonly string _playerPlaybackStoppedString;

    private readonly string _playerPiPString;

    private readonly string _playerSubtitleFontSizeString;

    private readonly string _playerSubtitlePositionString;

    private readonly string _playerSubtitleDelayString;

    private readonly string _playerResetVideoFiltersString;

    private readonly string _equalizerContrastString;

    private readonly string _equalizerBrightnessString;

    private readonly string _equalizerSaturationString;

    private readonly string _equalizerHueString;

    private readonly string _playerJumpForwardString;

    private readonly string _playerJumpBackwardString;

    private readonly string _playerPlaylistOnString;

    private readonly string _playerPlaylistOffString;

    private readonly string _playerPinString;

    private readonly string _playerAspectRatioString;

    /// <summary>
    /// Assigned near the end of the constructor. The MaxVolume and VolumePlayer setters write
    /// through it, so they need it to be assigned first.
    /// </summary>
    private IMpvPlayer _player;

    private DispatcherTimer _sliderSeekTimer;

    /// <summary>
    /// Created stopped in the constructor with a 500 ms interval; PositionUpdateOnTick runs on each
    /// tick once the timer is enabled.
    /// </summary>
    private DispatcherTimer _positionUpdate;

    private DispatcherTimer _streamInfoTimer;

    private DispatcherTimer _clockTimer;

    private DateTime _lastMouseMoveTime;

    private Point _lastMousePosition;

    private DispatcherTimer _mouseMoveTimer;

    private DispatcherTimer _recTimer;

    private CancellationTokenSource _logoCancelToken;

    private CancellationTokenSource _magCancelToken;

    private CancellationTokenSource _playCancelToken;

    private MagEpgItem _currentEpgItem;

    private IList<M3UEntry> _liveCategory;

    private IList<M3UEntry> _vodCategory;

    private IList<M3UEntry> _seriesCategory;

    /// <summary>
    /// These four collections back the four ListCollectionViews. After the constructor each one is
    /// non-null, because an empty collection is substituted when the account supplies no data for
    /// that list.
    /// </summary>
    private ManualObservableCollection<M3UEntry> _liveCollectionEntry;

    private ManualObservableCollection<M3UEntry> _vodCollectionEntry;

    private ManualObservableCollection<M3UEntry> _seriesCollectionEntry;

    private ManualObservableCollection<M3UEntry> _favoriteCollectionEntry;

    /// <summary>
    /// The outer string key maps to a pair made of a string and an inner dictionary, whose string
    /// keys select lists of MagEpgDataTableItem. The constructor starts it empty.
    /// </summary>
    private Dictionary<string, KeyValuePair<string, Dictionary<string, List<MagEpgDataTableItem>>>> _epgDictionary;

    /// <summary>
    /// The three storyboards are fetched by resource key in the constructor: "GrowAndShow",
    /// "ShowAndShrink" and "ShowPlaylistArrow".
    /// </summary>
    private Storyboard _sbOpacityDown;

    private Storyboard _sbOpacityUp;

    private Storyboard _sbOpacityUpRightArrow;

    /// <summary>
    /// Starts as the localized default aspect label.
    /// </summary>
    private string _lastAspectRatio;

    private int _screenState;

    private bool _isReturn;

    private bool _isCaptureInProgress;

    private bool _isUserInfoOpen;

    private bool _isOpeningUrl;

    private ListCollectionView _liveSourceCollectionView;

    private ListCollectionView _vodSourceCollectionView;

    private ListCollectionView _seriesSourceCollectionView;

    private ListCollectionView _favoriteSourceCollectionView;

    private string _filterText;

    private bool _toggleFullscreenState;

    private bool _togglePlaylist;

    private bool _toggleIsPlaying;

    private Visibility _mediaLoadedVisibility = Visibility.Collapsed;

    private bool _toggleIsMuted;

    private double _positionPlayer;

    /// <summary>
    /// Duration starts at 100 while the position starts at 0, so before any media arrives the bound
    /// range is 0 to 100.
    /// </summary>
    private double _durationPlayer = 100.0;

    /// <summary>
    /// Both time texts start as "00:00" until real values are written through PositionTime and
    /// DurationTime.
    /// </summary>
    private string _positionTime = string.Intern("00:00");

    private string _durationTime = string.Intern("00:00");

    /// <summary>
    /// Both values are read from configuration by the field initializers, which run before the
    /// constructor body. The constructor then caps the volume at this maximum.
    /// </summary>
    private double _maxVolume = MainWindow.ConfigMng.Instance.MaxVolume;

    private double _volumePlayer = MainWindow.ConfigMng.Instance.Volume;

    /// <summary>
    /// Placeholder sizes, replaced in the constructor by the configured sizes through the setters,
    /// which also apply the minimum rule.
    /// </summary>
    private double _playerFont = 13.667;

    private double _digitalClockFontSize = 26.667;

    private MagEpgItem _epgNotification;

    private string _notificationMessage = string.Empty;

    private ManualObservableCollection<MagEpgItem> _epgListItems;

    private bool _isBuffering;

    private bool _resizeInProcess;

    private string FavoriteName { get; set; }

    private PortalType AccountType { get; set; }

    /// <summary>
    /// The setter casts to ListCollectionView, so assigning any other ICollectionView
    /// implementation throws InvalidCastException. The other three view properties follow the same
    /// rule.
    /// </summary>
    public ICollectionView LiveSourceCollectionView
    {
        get
        {
            return _liveSourceCollectionView;
        }
        set
        {
            _liveSourceCollectionView = (ListCollectionView)value;
            RaisePropertyChanged("LiveSourceCollectionView");
        }
    }

    public ICollectionView VodSourceCollectionView
    {
        get
        {
            return _vodSourceCollectionView;
        }
        set
        {
            _vodSourceCollectionView = (ListCollectionView)value;
            RaisePropertyChanged("VodSourceCollectionView");
        }
    }

    public ICollectionView SeriesSourceCollectionView
    {
        get
        {
            return _seriesSourceCollectionView;
        }
        set
        {
            _seriesSourceCollectionView = (ListCollectionView)value;
            RaisePropertyChanged("SeriesSourceCollectionView");
        }
    }

    public ICollectionView FavoriteSourceCollectionView
    {
        get
        {
            return _favoriteSourceCollectionView;
        }
        set
        {
            _favoriteSourceCollectionView = (ListCollectionView)value;
            RaisePropertyChanged("FavoriteSourceCollectionView");
        }
    }

    public IRelayCommand SearchBoxClearCommand { get; }

    public string FilterText
    {
        get
        {
            return _filterText;
        }
        set
        {
            // Only the view of the tab selected at the moment the text changes is filtered; the
            // other views keep whatever filter they had. Favourites is the fallback whenever Live,
            // VOD and Series are all unselected.
            _filterText = value;
            // Empty text removes the filter from the selected view, so every entry in it shows
            // again.
            if (_filterText.IsNullOrEmpty())
            {
                if (LiveTabItem.IsSelected)
                {
                    LiveSourceCollectionView.Filter = null;
                }
                else if (VodTabItem.IsSelected)
                {
                    VodSourceCollectionView.Filter = null;
                }
                else if (SeriesTabItem.IsSelected)
                {
                    SeriesSourceCollectionView.Filter = null;
                }
                else
                {
                    FavoriteSourceCollectionView.Filter = null;
                }
            }
            else if (LiveTabItem.IsSelected)
            {
                // Keeps entries whose Title contains the text in any letter case; for example,
                // "news" keeps "World News HD" and drops "Sport". The lambda reads the field, so
                // each later re-evaluation uses the current text, and assigning a new Filter makes
                // the view refresh.
                LiveSourceCollectionView.Filter = (object o) => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
            }
            else if (VodTabItem.IsSelected)
            {
                VodSourceCollectionView.Filter = (object o) => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
            }
            else if (SeriesTabItem.IsSelected)
            {
                SeriesSourceCollectionView.Filter = (object o) => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
            }
            else
            {
                FavoriteSourceCollectionView.Filter = (object o) => ((M3UEntry)o).Title.FastIndexOfIgnoreCase(_filterText) != -1;
            }
            RaisePropertyChanged("FilterText");
        }
    }

    public bool ToggleFullscreenState
    {
        get
        {
            return _toggleFullscreenState;
        }
        set
        {
            _toggleFullscreenState = value;
            RaisePropertyChanged("ToggleFullscreenState");
        }
    }

    public bool TogglePlaylist
    {
        get
        {
            return _togglePlaylist;
        }
        set
        {
            _togglePlaylist = value;
            RaisePropertyChanged("TogglePlaylist");
        }
    }

    public bool ToggleIsPlaying
    {
        get
        {
            return _toggleIsPlaying;
        }
        set
        {
            _toggleIsPlaying = value;
            RaisePropertyChanged("ToggleIsPlaying");
        }
    }

    public Visibility MediaLoadedVisibility
    {
        get
        {
            return _mediaLoadedVisibility;
        }
        set
        {
            _mediaLoadedVisibility = value;
            RaisePropertyChanged("MediaLoadedVisibility");
        }
    }

    public bool ToggleIsMuted
    {
        get
        {
            return _toggleIsMuted;
        }
        set
        {
            _toggleIsMuted = value;
            RaisePropertyChanged("ToggleIsMuted");
        }
    }

    public double PositionPlayer
    {
        get
        {
            return _positionPlayer;
        }
        set
        {
            _positionPlayer = value;
            RaisePropertyChanged("PositionPlayer");
        }
    }

    public double DurationPlayer
    {
        get
        {
            return _durationPlayer;
        }
        set
        {
            _durationPlayer = value;
            RaisePropertyChanged("DurationPlayer");
        }
    }

    public string PositionTime
    {
        get
        {
            return _positionTime;
        }
        set
        {
            _positionTime = value;
            RaisePropertyChanged("PositionTime");
        }
    }

    public string DurationTime
    {
        get
        {
            return _durationTime;
        }
        set
        {
            _durationTime = value;
            RaisePropertyChanged("DurationTime");
        }
    }

    public double MaxVolume
    {
        get
        {
            return _maxVolume;
        }
        set
        {
            // Passes the new ceiling to the player. The current volume is not clamped again here;
            // that happens only on the next VolumePlayer assignment.
            _maxVolume = value;
            _player.MaxVolume = _maxVolume;
            RaisePropertyChanged("MaxVolume");
        }
    }

    public double VolumePlayer
    {
        get
        {
            return _volumePlayer;
        }
        set
        {
            // The value is clamped to 0..MaxVolume; with MaxVolume 130, 150 becomes 130 and -5
            // becomes 0. The clamped value goes to the player, to the on-screen message and to
            // configuration, so the stored volume never exceeds the ceiling in force at that
            // moment.
            _volumePlayer = value;
            if (_volumePlayer < 0.0)
            {
                _volumePlayer = 0.0;
            }
            else if (_volumePlayer > MaxVolume)
            {
                _volumePlayer = MaxVolume;
            }
            _player.Volume = _volumePlayer;
            // The cast to int truncates for display only, so 57.8 shows as 57 while 57.8 is
            // stored.
            NotificationMessage = $"{_playerVolumeString} {(int)_volumePlayer}";
            MainWindow.ConfigMng.Instance.Volume = _volumePlayer;
            RaisePropertyChanged("VolumePlayer");
        }
    }

    public double PlayerFont
    {
        get
        {
            return _playerFont;
        }
        set
        {
            // Values under 8 are replaced by 12.667 rather than raised to 8; for example, 5
            // becomes 12.667 while 8 stays 8. The accepted value is saved to configuration.
            _playerFont = value;
            if (_playerFont < 8.0)
            {
                _playerFont = 12.667;
            }
            MainWindow.ConfigMng.Instance.PlayerFontSize = _playerFont;
            RaisePropertyChanged("PlayerFont");
        }
    }

    public double DigitalClockFontSize
    {
        get
        {
            return _digitalClockFontSize;
        }
        set
        {
            // Same rule as PlayerFont, but a value under 8 is replaced by 26.667 before it is
            // saved.
            _digitalClockFontSize = value;
            if (_digitalClockFontSize < 8.0)
            {
                _digitalClockFontSize = 26.667;
            }
            MainWindow.ConfigMng.Instance.DigitalClockFontSize = _digitalClockFontSize;
            RaisePropertyChanged("DigitalClockFontSize");
        }
    }

    public string NotificationMessage
    {
        get
        {
            return _notificationMessage;
        }
        set
        {
            _notificationMessage = value;
            RaisePropertyChanged("NotificationMessage");
        }
    }

    private RepeatModeKind RepeatMode { get; set; }

    private MagUserInfo AccountInfo { get; set; }

    private M3UEntry CurrentEntry { get; set; }

    private bool IsLogoEnabled { get; set; }

    private bool IsInstallEvent { get; set; }

    public string HttpProxy { get; set; }

    /// <summary>
    /// Each access holds the lock for a single read or write only, so a test followed by a set is
    /// two separate locked steps. The same holds for IsUserInfoOpen and IsOpeningUrl.
    /// </summary>
    private bool IsCaptureInProgress
    {
        get
        {
            lock (_screenshotSyncLock)
            {
                return _isCaptureInProgress;
            }
        }
        set
        {
            lock (_screenshotSyncLock)
            {
                _isCaptureInProgress = value;
            }
        }
    }

    private bool IsUserInfoOpen
    {
        get
        {
            lock (_userinfoSyncLock)
            {
                return _isUserInfoOpen;
            }
        }
        set
        {
            lock (_userinfoSyncLock)
            {
                _isUserInfoOpen = value;
            }
        }
    }

    private bool IsOpeningUrl
    {
        get
        {
            lock (_openingSyncLock)
            {
                return _isOpeningUrl;
            }
        }
        set
        {
            lock (_openingSyncLock)
            {
                _isOpeningUrl = value;
            }
        }
    }

    /// <summary>
    /// The constructor reads data only when account is non-null, so a call without an account never
    /// touches data. It builds the views first, then the player, then the timers.
    /// </summary>
    public LocalPlayer(Account account, PlaylistData data)
    {
        InitializeComponent();
        // Goes through the setters, so a stored size below 8 is replaced and the corrected value
        // written back to configuration.
        PlayerFont = MainWindow.ConfigMng.Instance.PlayerFontSize;
        DigitalClockFontSize = MainWindow.ConfigMng.Instance.DigitalClockFontSize;
        IsLogoEnabled = MainWindow.ConfigMng.Instance.IsLogo;
        _contextMenuAspectDefault = LanguageManager.GetLanguageValue("Default");
        _lastAspectRatio = _contextMenuAspectDefault;
        _playerVolumeString = LanguageManager.GetLanguageValue("playerVolume");
        _playerGenreString = LanguageManager.GetLanguageValue("playerGenre");
        _playerCategoryString = LanguageManager.GetLanguageValue("playerCategory");
        _playbackFinishedString = LanguageManager.GetLanguageValue("playbackFinished");
        _repeatOneString = LanguageManager.GetLanguageValue("repeatOne");
        _repeatAllString = LanguageManager.GetLanguageValue("repeatAll");
        _repeatOffString = LanguageManager.GetLanguageValue("repeatOff");
        _playerPlayingString = LanguageManager.GetLanguageValue("playerPlaying");
        _playerPlaybackResumedString = LanguageManager.GetLanguageValue("playerPlaybackResumed");
        _playerPlaybackPausedString = LanguageManager.GetLanguageValue("playerPlaybackPaused");
        _playerFullscreenString = LanguageManager.GetLanguageValue("playerFullscreen");
        _playerRestoreScreenString = LanguageManager.GetLanguageValue("playerRestoreScreen");
        _progressBarLoadingString = LanguageManager.GetLanguageValue("progressBarLoading");
        _playerUnmutedString = LanguageManager.GetLanguageValue("playerUnmuted");
        _playerMutedString = LanguageManager.GetLanguageValue("playerMuted");
        _playerPlaybackStoppedString = LanguageManager.GetLanguageValue("playerPlaybackStopped");
        _playerPiPString = LanguageManager.GetLanguageValue("playerPiP");
        _playerSubtitleFontSizeString = LanguageManager.GetLanguageValue("playerSubtitleFontSize");
        _playerSubtitlePositionString = LanguageManager.GetLanguageValue("playerSubtitlePosition");
        _playerSubtitleDelayString = LanguageManager.GetLanguageValue("playerSubtitleDelay");
        _playerResetVideoFiltersString = LanguageManager.GetLanguageValue("playerResetVideoFilters");
        _equalizerContrastString = LanguageManager.GetLanguageValue("equalizerContrast");
        _equalizerBrightnessString = LanguageManager.GetLanguageValue("equalizerBrightness");
        _equalizerSaturationString = LanguageManager.GetLanguageValue("equalizerSaturation");
        _equalizerHueString = LanguageManager.GetLanguageValue("equalizerHue");
        _playerJumpForwardString = LanguageManager.GetLanguageValue("playerJumpForward");
        _playerJumpBackwardString = LanguageManager.GetLanguageValue("playerJumpBackward");
        _playerPlaylistOnString = LanguageManager.GetLanguageValue("playerPlaylistOn");
        _playerPlaylistOffString = LanguageManager.GetLanguageValue("playerPlaylistOff");
        _playerPinString = LanguageManager.GetLanguageValue("playerPin");
        _playerAspectRatioString = LanguageManager.GetLanguageValue("playerAspectRatio");
        if (MaxVolume == 0.0)
        {
            _maxVolume = MainWindow.ConfigMng.Instance.MaxVolume;
        }
        // Writes the fields and configuration directly instead of going through MaxVolume and
        // VolumePlayer, whose setters need _player, which is still null here. For example, a
        // stored volume of 150 with a maximum of 100 leaves both at 100.
        if (VolumePlayer > MaxVolume)
        {
            MainWindow.ConfigMng.Instance.Volume = MaxVolume;
            _volumePlayer = MaxVolume;
        }
        _sbOpacityDown = GetResource<Storyboard>("GrowAndShow");
        _sbOpacityUp = GetResource<Storyboard>("ShowAndShrink");
        _sbOpacityUpRightArrow = GetResource<Storyboard>("ShowPlaylistArrow");
        if (account != null)
        {
            // The proxy and both agents are trimmed before use.
            HttpProxy = account.HttpProxy.TrimFast();
            string userAgent = account.UserAgent.TrimFast();
            // A non-empty account agent replaces the default. The two token substitutions apply
            // only to the account's string; the built-in default is kept as written.
            if (userAgent.Any())
            {
                _stbUserAgent = userAgent.Replace("QtEmbedded", "Mozilla").Replace("MAG200", "Mozilla");
            }
            string playerUserAgent = account.PlayerUserAgent.TrimFast();
            if (playerUserAgent.Any())
            {
                _playerUserAgent = playerUserAgent.Replace("QtEmbedded", "Mozilla").Replace("MAG200", "Mozilla");
            }
            AccountInfo = data.AccountInfo;
            AccountType = data.EntryType;
            long exp;
            // exp_date arrives as a string. When it is all digits and parses above zero, it is
            // read as a Unix timestamp and replaced by its text form, so later readers see a
            // display string. "0" or any non-digit value is left unchanged.
            if (AccountInfo != null && AccountInfo.exp_date.IsDigit())
            {
                exp = AccountInfo.exp_date.ParseLong();
                if (exp > 0)
                {
                    AccountInfo.exp_date = exp.ParseUnixTimestampToString();
                }
            }
            // Mac and UserPass accounts get categorized lists, while every other portal type gets
            // one flat live list.
            switch (AccountType)
            {
                case PortalType.Mac:
                case PortalType.UserPass:
                    // With no live entries only the live back button is hidden. The Live tab
                    // itself stays and receives an empty collection further down.
                    if (data.Entry != null && data.Entry.Count > 0)
                    {
                        InitializeLiveGenres(data.Entry);
                    }
                    else
                    {
                        BackLiveCategory.Visibility = Visibility.Collapsed;
                    }
                    if (data.VodCategories != null && data.VodCategories.Count > 0)
                    {
                        InitializeVodCategories(data.VodCategories);
                    }
                    else
                    {
                        VodTabItem.Visibility = Visibility.Collapsed;
                        BackVodCategory.Visibility = Visibility.Collapsed;
                    }
                    if (data.SeriesCategories != null && data.SeriesCategories.Count > 0)
                    {
                        InitializeSeriesCategories(data.SeriesCategories);
                    }
                    else
                    {
                        SeriesTabItem.Visibility = Visibility.Collapsed;
                        BackSeriesCategory.Visibility = Visibility.Collapsed;
                    }
                    if (data.FavoriteEntry != null && data.FavoriteEntry.Count > 0)
                    {
                        InitializeFavoriteEntry(data.FavoriteEntry);
                    }
                    else
                    {
                        FavoriteTabItem.Visibility = Visibility.Collapsed;
                    }
                    // Hidden keeps the button's layout space while Collapsed removes it; UserPass
                    // hides the button and Mac shows it.
                    ReloadAccountButton.Visibility = ((AccountType == PortalType.UserPass) ? Visibility.Hidden : Visibility.Visible);
                    break;
                default:
                    // Other portal types wrap data.Entry directly as the live list, without
                    // categories. They also drop the VOD and series tabs, all back buttons, EPG,
                    // reload and logos.
                    _liveCollectionEntry = new ManualObservableCollection<M3UEntry>(data.Entry);
                    LiveSourceCollectionView = new ListCollectionView(_liveCollectionEntry);
                    VodTabItem.Visibility = Visibility.Collapsed;
                    SeriesTabItem.Visibility = Visibility.Collapsed;
                    if (data.FavoriteEntry != null && data.FavoriteEntry.Count > 0)
                    {
                        InitializeFavoriteEntry(data.FavoriteEntry);
                    }
                    else
                    {
                        FavoriteTabItem.Visibility = Visibility.Collapsed;
                    }
                    BackLiveCategory.Visibility = Visibility.Collapsed;
                    BackVodCategory.Visibility = Visibility.Collapsed;
                    BackSeriesCategory.Visibility = Visibility.Collapsed;
                    EpgButton.Visibility = Visibility.Collapsed;
                    ReloadAccountButton.Visibility = Visibility.Hidden;
                    IsLogoEnabled = false;
                    break;
            }
            // The account name serves both as the visible label and as the favourites name.
            AccNameBlock.Text = account.Name;
            FavoriteName = account.Name;
        }
        else
        {
            // Without an account only the Live tab remains: account controls are hidden, logos are
            // disabled and the player agent is emptied.
            FavoriteName = StringExtensions.Empty;
            AccountType = PortalType.None;
            AccBlock.Visibility = Visibility.Collapsed;
            AccNameBlock.Visibility = Visibility.Collapsed;
            ReloadAccountButton.Visibility = Visibility.Collapsed;
            BackLiveCategory.Visibility = Visibility.Collapsed;
            VodTabItem.Visibility = Visibility.Collapsed;
            SeriesTabItem.Visibility = Visibility.Collapsed;
            FavoriteTabItem.Visibility = Visibility.Collapsed;
            BackSeriesCategory.Visibility = Visibility.Collapsed;
            EpgButton.Visibility = Visibility.Collapsed;
            BackVodCategory.Visibility = Visibility.Collapsed;
            IsLogoEnabled = false;
            _playerUserAgent = StringExtensions.Empty;
        }
        _screenState = 2;
        SearchBoxClearCommand = new RelayCommand(SearchBoxClear);
        // Track and subtitle-download menus start disabled.
        VideoTrackMenu.IsEnabled = false;
        AudioTrackMenu.IsEnabled = false;
        SubTrackMenu.IsEnabled = false;
        ItemSubDownload.IsEnabled = false;
        // Any list not filled above gets an empty collection and view. Bindings and the FilterText
        // setter, which reads the selected tab's view, therefore never meet null.
        if (_liveCollectionEntry == null)
        {
            _liveCollectionEntry = new ManualObservableCollection<M3UEntry>();
            LiveSourceCollectionView = new ListCollectionView(_liveCollectionEntry);
        }
        if (_vodCollectionEntry == null)
        {
            _vodCollectionEntry = new ManualObservableCollection<M3UEntry>();
            VodSourceCollectionView = new ListCollectionView(_vodCollectionEntry);
        }
        if (_seriesCollectionEntry == null)
        {
            _seriesCollectionEntry = new ManualObservableCollection<M3UEntry>();
            SeriesSourceCollectionView = new ListCollectionView(_seriesCollectionEntry);
        }
        if (_favoriteCollectionEntry == null)
        {
            _favoriteCollectionEntry = new ManualObservableCollection<M3UEntry>();
            FavoriteSourceCollectionView = new ListCollectionView(_favoriteCollectionEntry);
        }
        _epgDictionary = new Dictionary<string, KeyValuePair<string, Dictionary<string, List<MagEpgDataTableItem>>>>();
        EpgListItems = new ManualObservableCollection<MagEpgItem>();
        // Created only after the volume was capped, so its Volume comes from the corrected
        // configuration value, truncated to int (57.8 becomes 57). Looping is off, AutoPlay is on
        // and KeepOpen is Yes.
        _player = new MpvPlayer
        {
            Loop = false,
            MaxVolume = _maxVolume,
            Volume = (int)MainWindow.ConfigMng.Instance.Volume,
            AutoPlay = true,
            KeepOpen = KeepOpen.Yes
        };
        // Each timer is created with IsEnabled false, so none ticks until something enables it.
        // Background priority puts their ticks behind input and rendering work on the dispatcher.
        _positionUpdate = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(500.0),
            IsEnabled = false
        };
        _positionUpdate.Tick += PositionUpdateOnTick;
        // Ticks every 2 s into OnRecTimerOnTick once enabled.
        _recTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromSeconds(2.0),
            IsEnabled = false
        };
        _recTimer.Tick += OnRecTimerOnTick;
        // Ticks every second into StreamInfoTimerOnTick once enabled.
        _streamInfoTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromSeconds(1.0),
            IsEnabled = false
        };
        _streamInfoTimer.Tick += StreamInfoTimerOnTick;
    }
}
