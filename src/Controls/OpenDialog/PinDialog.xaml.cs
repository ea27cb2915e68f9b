/*
 * Shows a PIN prompt as a page over a LocalPlayer and lets an async caller await the outcome. Show
 * adds the page on the UI thread, then polls every 100 ms until a button handler or the finalizer
 * clears the shared _isRunning flag. It then removes the page and hands back the static _result,
 * which it resets to null for the next prompt. All state is static, so a second Show closes the
 * first page, resumes playback and takes over.
 */
using System.Threading.Tasks;
using System.Windows;
using libmpv.Extensions;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using belreren.Pages.VideoPlayer;

namespace belreren.Controls.OpenDialog
{
    /// <summary>
    /// PinDialog.xaml 的互動邏輯
    /// </summary>
    public partial class PinDialog
    {
        private readonly string _pinPassword;

        public PinDialog(string password)
        {
            InitializeComponent();
            _pinPassword = password;
        }
        private static MsgBoxResult? _result = null;
        private static LocalPlayer _localPlayer;
        private static volatile bool _isRunning;
        // Counts the dialogs made; a wait ends early when a later dialog replaces its own.
        private static volatile int _shown;
        /// <summary>
        /// The initializer runs before the constructor body, so the first dialog gets 1 and the
        /// second gets 2, and Show reads this number back as its id.
        /// </summary>
        private readonly int _id = ++_shown;

        public async static Task<MsgBoxResult> Show(string password, LocalPlayer localPlayer)
        {
            if (_isRunning)
            {
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    _localPlayer?.Commands?.Play.Action?.Invoke();
                    _localPlayer?.RemovePage();
                });
                _isRunning = false;
            }
            

            var id = 0;
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                _localPlayer = localPlayer;

                _localPlayer.AddPage(new PinDialog(password));
                id = _shown;
            });

            _isRunning = true;
            await Task.Run(async () =>
            {
                while (_isRunning && id == _shown)
                {
                    await Task.Delay(100);
                }
            });
            if (id != _shown)
            {
                // A later Show removed this dialog and waits for its own.
                return MsgBoxResult.Cancel;
            }

            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                _localPlayer.RemovePage();
            });
            
            var result = _result;
            _result = null;
            // When no button set a result, as when the finalizer ends the wait, the caller gets
            // Cancel.
            return result ?? MsgBoxResult.Cancel;
        }

        private void Unlock_OnClick(object sender, RoutedEventArgs e)
        {
            var pin = PinBox.Password;
            // Yes only for a non-empty exact match; an empty box gives No even when the stored
            // password is empty.
            if (pin.Any() && pin == _pinPassword)
            {
                _result = MsgBoxResult.Yes;
            }
            else
            {
                _result = MsgBoxResult.No;
            }

            _isRunning = false;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            _result = MsgBoxResult.Cancel;
            _isRunning = false;
        }

        ~PinDialog()
        {
            if (_id == _shown)
            {
                _isRunning = false;
            }
        }
    }
}
