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

        public async static Task<MsgBoxResult> Show(string password, LocalPlayer lp)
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
            

            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                _localPlayer = lp;

                _localPlayer.AddPage(new PinDialog(password));
            });

            _isRunning = true;
            await Task.Run(async () =>
            {
                while (_isRunning)
                {
                    await Task.Delay(100);
                }
            });
            
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                _localPlayer.RemovePage();
            });
            
            var result = _result;
            _result = null;
            return result ?? MsgBoxResult.Cancel;
        }

        private void Unlock_OnClick(object sender, RoutedEventArgs e)
        {
            var txt = PinBox.Password;
            if (txt.Any() && txt == _pinPassword)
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
            _isRunning = false;
        }
    }
}
