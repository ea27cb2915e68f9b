/*
 * Main window that holds the account list, the frame hosting the player page, and the dialog frame
 * with its overlay. Other pages reach it through static helpers that go through Instance, which is
 * set in the constructor. SwitchState moves the window between normal, fullscreen and
 * picture-in-picture, restoring the remembered normal bounds on the way back. The display is kept
 * awake through the Win32 SetThreadExecutionState call. Accounts are added and edited through
 * AddAccountDialog and saved to config.json, and Logger appends timestamped lines to a log file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using belreren.Controls.OpenDialog;

public partial class MainWindow : Window
{
    /// <summary>
    /// Each static helper below dereferences this, so it must not be called before the constructor
    /// has run.
    /// </summary>
    public static MainWindow Instance;

    /// <summary>Frame for the dialog pages shown over <c>_Overlay</c>.</summary>
    public static Frame DialogContent;

    public static readonly Logger Log = new Logger();

    /// <summary>
    /// Starts at 2, normal; the values are listed on SwitchState.
    /// </summary>
    private static int _screenState = 2;
    /// <summary>
    /// Written only when the window leaves normal mode, so it holds the last normal placement.
    /// </summary>
    private static Rect _normalBounds;

    /// <summary>Whether a local playlist starts its first entry once loaded.</summary>
    public bool AutoPlay { get; set; } = true;

    public enum MainWindowState
    {
        LivestreamPlayer,
        LocalFiles,
        ToggleFullscreen,
        TogglePiP
    }

    public enum PlayerPage
    {
        Livestream,
        VOD,
        Series,
        Favorites
    }

    public sealed class Site
    {
        public string SiteName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UrlString { get; set; }
        public string M3ULink { get; set; }
        public string EPGLink { get; set; }
    }

    /// <summary>Application log, appended to belreren.log under RoamingDir.</summary>
    public sealed class Logger
    {
        private readonly object _lock = new object();

        public void Write(string message) => Append("", message);

        public void Info(string message) => Append("INFO ", message);

        public void TaskDebug(string message) => Append("DEBUG ", message);

        private void Append(string level, string message)
        {
            try
            {
                // The lock keeps lines from threads of this process from interleaving in the file.
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(ConfigMng.RoamingDir, "belreren.log"),
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level}{message}{Environment.NewLine}");
                }
            }
            catch
            {
                // the log never stops the program
            }
        }
    }

    public MainWindow()
    {
        Instance = this;
        InitializeComponent();
        DialogContent = DialogFrame;
        _Overlay.IsVisibleChanged += (s, e) => RootContent.Effect = _Overlay.IsVisible ? new BlurEffect { Radius = 8 } : null;
        // The list object itself is the source, so Add and Edit change it in place; a List raises
        // no change events, which is why SaveAccounts refreshes the items.
        AccountList.ItemsSource = ConfigMng.Instance.Accounts;
        // the player's settings (volume, repeat, clock, audio device) are kept when the window closes
        Closing += (s, e) => ConfigMng.SaveConfig();
        FrameContent.Navigated += (s, e) =>
        {
            // an emptied frame keeps no page in its journal
            while (e.Content == null && FrameContent.CanGoBack)
            {
                FrameContent.RemoveBackEntry();
            }
        };
    }

    private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        await UpdateChecker.CheckForUpdatesAsync();
    }

    /// <summary>
    /// Switches the window mode and returns the screen state: 0 picture-in-picture (on top),
    /// 1 fullscreen, 2 normal.
    /// </summary>
    public static int SwitchState(MainWindowState state)
    {
        var window = Instance;
        var previous = _screenState;
        switch (state)
        {
            case MainWindowState.ToggleFullscreen:
                // Fullscreen toggles against normal: 2 becomes 1, 1 becomes 2, and
                // picture-in-picture (0) becomes 1.
                _screenState = _screenState == 1 ? 2 : 1;
                break;
            case MainWindowState.TogglePiP:
                _screenState = _screenState == 0 ? 2 : 0;
                break;
            default:
                _screenState = 2;
                break;
        }
        // Leaving fullscreen for picture-in-picture saves nothing, so the bounds from before
        // fullscreen are the ones restored.
        if (previous == 2 && _screenState != 2)
        {
            _normalBounds = window.RestoreBounds;
        }

        // Un-maximizing first lets the size and position set below take effect.
        window.WindowState = WindowState.Normal;
        window.Topmost = _screenState == 0;
        window.WindowStyle = _screenState == 2 ? WindowStyle.SingleBorderWindow : WindowStyle.None;
        if (_screenState == 1)
        {
            window.WindowState = WindowState.Maximized;
        }
        else if (_screenState == 0)
        {
            // In picture-in-picture mode the window is 480 by 270, a 16:9 size.
            window.Width = 480;
            window.Height = 270;
        }
        else if (previous != 2)
        {
            window.Left = _normalBounds.Left;
            window.Top = _normalBounds.Top;
            window.Width = _normalBounds.Width;
            window.Height = _normalBounds.Height;
        }
        return _screenState;
    }

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint esFlags);

    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;
    private const uint EsDisplayRequired = 0x00000002;

    public static void DisableScreenSaver()
    {
        // Keeps both the system and the display awake until EnableScreenSaver sets ES_CONTINUOUS
        // alone. The Win32 state belongs to the calling thread, so both calls need to come from
        // the same thread.
        SetThreadExecutionState(EsContinuous | EsSystemRequired | EsDisplayRequired);
    }

    public static void EnableScreenSaver()
    {
        SetThreadExecutionState(EsContinuous);
    }

    /// <summary>Hides the home view while a page plays in FrameContent.</summary>
    public static void HideContent()
    {
        Instance.HomeView.Visibility = Visibility.Hidden;
    }

    public static void ShowContent()
    {
        Instance.HomeView.Visibility = Visibility.Visible;
    }

    /// <summary>Takes the player page off the window, back to the home view.</summary>
    public static void RemovePage()
    {
        Instance.FrameContent.Content = null;
        ShowContent();
    }

    /// <summary>Shows the overlay again, with the window behind it blurred.</summary>
    public static void SetBlurEffect()
    {
        Instance._Overlay.Visibility = Visibility.Visible;
    }

    private async void Add_Click(object sender, RoutedEventArgs e)
    {
        // A null account and false open the dialog for a new account; only a Yes result is saved.
        var result = await AddAccountDialog.Show(null, false);
        if (result?.Result == AccountButtonResult.Yes)
        {
            ConfigMng.Instance.Accounts.Add(result.Account);
            SaveAccounts();
        }
    }

    private async void Edit_Click(object sender, RoutedEventArgs e)
    {
        var index = AccountList.SelectedIndex;
        if (index < 0)
        {
            return;
        }
        // the dialog makes MAC accounts only: an account with a user name is edited in config.json
        if (!string.IsNullOrEmpty(ConfigMng.Instance.Accounts[index].Username))
        {
            StatusText.Text = "An Xtream account is edited in config.json, with the program closed: " + ConfigMng.Instance.Accounts[index].Name;
            return;
        }
        var result = await AddAccountDialog.Show(ConfigMng.Instance.Accounts[index], true);
        if (result?.Result == AccountButtonResult.Yes)
        {
            // The selected index also indexes Accounts, because the list is the ItemsSource of
            // AccountList.
            ConfigMng.Instance.Accounts[index] = result.Account;
            SaveAccounts();
        }
    }

    private void SaveAccounts()
    {
        ConfigMng.SaveConfig();
        AccountList.Items.Refresh();
    }
}
