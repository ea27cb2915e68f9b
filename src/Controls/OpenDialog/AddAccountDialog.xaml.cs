/*
 * Shows a page-based dialog for adding or editing an account and hands the result back to an
 * awaiting caller. The static Show method covers the main window with an overlay, navigates the
 * dialog host to a new instance, then polls on a background task. The polling stops when a button
 * handler stores a result in the shared static _result and clears _isRunning. The constructor
 * fills the fields from an existing account, and Yes_Click validates them and builds a new Account
 * from them. Because the result and the running flag are static, one dialog is tracked at a time,
 * and constructing a newer one makes the earlier Show return Cancel.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using belreren.Classes;
using belreren.Controls.MessageBox;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;
using libmpv.Extensions;
using libthemes.Controls;
using libmpv.VistaDialog;

namespace belreren.Controls.OpenDialog
{
    public partial class AddAccountDialog: Page
    {
        /// <summary>
        /// Shared by every instance: a button handler writes it, and Show reads it and then resets
        /// it to null, so each result is handed over once.
        /// </summary>
        private static AccountDialogResult _result;
        /// <summary>
        /// True while Show is waiting. A button handler, a new Show, or the finalizer of the newest
        /// dialog sets it false to end the wait. It is volatile because the polling task reads it
        /// on a thread-pool thread while UI handlers write it.
        /// </summary>
        private static volatile bool _isRunning;
        // Counts the dialogs made; a wait ends early when a later dialog replaces its own.
        private static volatile int _shown;
        /// <summary>
        /// Field initializers run before the constructor body, so each instance takes the next
        /// count; for example, the third dialog made gets 3. The finalizer compares it with _shown
        /// to tell whether this dialog is still the newest.
        /// </summary>
        private readonly int _id = ++_shown;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddAccountDialog"/> class.
        /// </summary>
        public AddAccountDialog(Account account, bool isEdit)
        {
            InitializeComponent();

            // Each clear method is wrapped in a command and exposed as a public property so it can
            // be bound.
            NameBoxClearCommand = new RelayCommand(NameBoxClear);
            AddressBoxClearCommand = new RelayCommand(AddressBoxClear);
            SnBoxClearCommand = new RelayCommand(SnBoxClear);
            DeviceIdBoxClearCommand = new RelayCommand(DeviceIdBoxClear);
            DeviceId2BoxClearCommand = new RelayCommand(DeviceId2BoxClear);
            FirmwareBoxClearCommand = new RelayCommand(FirmwareBoxClear);
            StbModelBoxClearCommand = new RelayCommand(StbModelBoxClear);
            TimeZoneBoxClearCommand = new RelayCommand(TimeZoneBoxClear);
            UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);
            PlayerUserAgentBoxClearCommand = new RelayCommand(PlayerUserAgentBoxClear);
            HttpProxyBoxClearCommand = new RelayCommand(HttpProxyBoxClear);

            if (isEdit)
            {
                TbHeader.Text = LanguageManager.GetLanguageValue("EDIT_ACCOUNT");
            }
            else
            {
                TbHeader.Text = LanguageManager.GetLanguageValue("ADD_ACCOUNT");
            }

            if (account != null)
            {
                tbName.Text = account.Name;
                tbAddress.Text = account.Address;
                // The MAC goes into both the masked and the plain box, so it is present in
                // whichever one is visible when Yes is pressed.
                MacUnmask.Value = account.Mac;
                MacHidden.Text = account.Mac;
                tbSerialNumber.Text = account.SerialNumber;
                tbDeviceId.Text = account.DeviceID;
                tbDeviceId2.Text = account.DeviceID2;
                tbFirmware.Text = account.Firmware;
                tbStbModel.Text = account.StbModel;
                tbTimeZone.Text = account.TimeZone;
                tbUserAgent.Text = account.UserAgent;
                tbPlayerUserAgent.Text = account.PlayerUserAgent;
                tbHttpProxy.Text = account.HttpProxy;
                // Only the first letter is checked. A method starting with 'G', such as GET,
                // selects the first item. Anything else, including an empty string whose
                // FirstOrDefault is '\0', selects the second.
                cbRequestMethod.SelectedItem = account.RequestMethod.FirstOrDefault() != 'G' ? cbRequestMethod.Items[1] : cbRequestMethod.Items[0];
                PosterPath = account.Poster;
                
                if (PosterPath.Any())
                {
                    // The poster loads on a thread-pool task so the constructor does not block.
                    // The image is applied on the UI thread, and the placeholder is hidden only
                    // once it arrives.
                    Task.Run(async () =>
                    {
                        var image = await PosterPath.LoadImage();
                        DispatcherHelper.InvokeOnUI(() =>
                        {
                            PosterImage.Source = image;
                            PosterImage.Visibility = Visibility.Visible;
                            ViewboxPoster.Visibility = Visibility.Hidden;
                        });
                    });
                }
            }
            else
            {
                // A new account starts on the second request method item, the same one an edit
                // with a non-G method selects.
                cbRequestMethod.SelectedItem = cbRequestMethod.Items[1];
            }
        }

        public IRelayCommand NameBoxClearCommand { get; }

        public IRelayCommand AddressBoxClearCommand { get; }

        public IRelayCommand SnBoxClearCommand { get; }

        public IRelayCommand DeviceIdBoxClearCommand { get; }

        public IRelayCommand DeviceId2BoxClearCommand { get; }

        public IRelayCommand FirmwareBoxClearCommand { get; }

        public IRelayCommand StbModelBoxClearCommand { get; }

        public IRelayCommand TimeZoneBoxClearCommand { get; }

        public IRelayCommand UserAgentBoxClearCommand { get; }

        public IRelayCommand PlayerUserAgentBoxClearCommand { get; }

        public IRelayCommand HttpProxyBoxClearCommand { get; }

        private string PosterPath { get; set; }

        public static async Task<AccountDialogResult> Show(Account account, bool isEdit)
        {
            // An earlier dialog that is still waiting is ended here: the overlay is hidden and the
            // flag cleared. Its Show also sees _shown change once the new page is constructed, and
            // it returns Cancel.
            if (_isRunning)
            {
                DispatcherHelper.CheckInvokeOnUI(() => 
                {
                    MainWindow.Instance._Overlay.Visibility = Visibility.Hidden;
                });
                _isRunning = false;
            }
            var id = 0;
            DispatcherHelper.CheckInvokeOnUI(() => 
            {
                MainWindow.Instance._Overlay.Visibility = Visibility.Visible;
                MainWindow.DialogContent.Navigate(new AddAccountDialog(account, isEdit));
                // The constructor has just incremented _shown, so id now holds the new dialog's
                // number.
                id = _shown;
            });

            _isRunning = true;
            await Task.Run(async () =>
            {
                // Polls every 100 ms. The loop ends when a handler clears _isRunning or when
                // another dialog is constructed and changes _shown.
                while (_isRunning && id == _shown)
                {
                    await Task.Delay(100);
                }
            });
            if (id != _shown)
            {
                // A later Show replaced this dialog and waits for its own.
                return new AccountDialogResult(AccountButtonResult.Cancel, null);
            }

            // Hides the overlay and navigates the host back from the dialog page. Any exception
            // here is swallowed so the result is still returned.
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                try
                {
                    MainWindow.Instance._Overlay.Visibility = Visibility.Hidden;
                    MainWindow.DialogContent.GoBack();
                }
                catch
                {
                    // ignored
                }
            });

            // The result is read and cleared so a later Show starts empty. If the wait ended
            // without a handler storing one, as through the finalizer, this returns null.
            var result = _result;
            _result = null;
            return result;
        }

        /// <summary>
        /// Each clear method resets one text box; the MAC has no clear command.
        /// </summary>
        public void NameBoxClear()
        {
            tbName.Text = StringExtensions.Empty;
        }

        public void AddressBoxClear()
        {
            tbAddress.Text = StringExtensions.Empty;
        }

        public void SnBoxClear()
        {
            tbSerialNumber.Text = StringExtensions.Empty;
        }

        public void DeviceIdBoxClear()
        {
            tbDeviceId.Text = StringExtensions.Empty;
        }

        public void DeviceId2BoxClear()
        {
            tbDeviceId2.Text = StringExtensions.Empty;
        }

        public void FirmwareBoxClear()
        {
            tbFirmware.Text = StringExtensions.Empty;
        }

        public void StbModelBoxClear()
        {
            tbStbModel.Text = StringExtensions.Empty;
        }

        public void TimeZoneBoxClear()
        {
            tbTimeZone.Text = StringExtensions.Empty;
        }

        public void UserAgentBoxClear()
        {
            tbUserAgent.Text = StringExtensions.Empty;
        }

        public void PlayerUserAgentBoxClear()
        {
            tbPlayerUserAgent.Text = StringExtensions.Empty;
        }

        public void HttpProxyBoxClear()
        {
            tbHttpProxy.Text = StringExtensions.Empty;
        }

        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing counts as Cancel with no account, the same value a replaced dialog's Show
            // returns.
            _result = new AccountDialogResult(AccountButtonResult.Cancel, null);
            _isRunning = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the page keyboard focus once its grid has loaded.
            Focus();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // When the plain MAC box is showing, its text may have been edited there. It is copied
            // into the masked control, which validation and the new account read from.
            if (MacHidden.Visibility == Visibility.Visible)
            {
                MacUnmask.Value = MacHidden.Text;
            }

            string error = null;
            // Checks run in order and stop at the first failure, so with an empty name and a bad
            // MAC only the name error is shown.
            if (tbName.Text.IsNullOrEmpty())
            {
                error = LanguageManager.GetLanguageValue("NameCantNull");
            }
            else if (!tbAddress.Text.IsValidPortal())
            {
                error = LanguageManager.GetLanguageValue("PortalInvalid");
            }
            else if (!MacUnmask.Value.IsValidMac())
            {
                error = LanguageManager.GetLanguageValue("MacAddressInvalid");
            }


            if (!error.IsNullOrEmpty())
            {
                // The error is shown at Send priority, and after the message box is awaited the
                // main window's blur is set again. Returning leaves _isRunning true, so the dialog
                // stays open for correction.
                DispatcherHelper.InvokeOnUI(async () =>
                {
                    await MessageBox.MessageBox.Show(null, error, "msg_title_error");
                    MainWindow.SetBlurEffect();
                }, System.Windows.Threading.DispatcherPriority.Send);
                return;
            }

            // Falls back to GET when the selection is not a ComboBoxItem with string content.
            var requestMethod = (cbRequestMethod.SelectedItem as ComboBoxItem)?.Content as string;
            if (requestMethod.IsNullOrEmpty())
            {
                requestMethod = "GET";
            }



            // A new Account is built even when editing. Username and password are always reset,
            // and the poster path is whatever was loaded, picked or cleared.
            var account = new Account
            {
                Name = tbName.Text,
                Poster = PosterPath,
                Address = tbAddress.Text,
                Mac = MacUnmask.Value,
                Username = StringExtensions.Empty,
                Password = StringExtensions.Empty,
                SerialNumber = tbSerialNumber.Text,
                DeviceID = tbDeviceId.Text,
                DeviceID2 = tbDeviceId2.Text,
                Firmware = tbFirmware.Text,
                StbModel = tbStbModel.Text,
                TimeZone = tbTimeZone.Text,
                UserAgent = tbUserAgent.Text,
                PlayerUserAgent = tbPlayerUserAgent.Text,
                HttpProxy = tbHttpProxy.Text,
                RequestMethod = requestMethod
            };
            // _result is set before _isRunning is cleared, so the polling Show finds it once its
            // loop exits.
            _result = new AccountDialogResult(AccountButtonResult.Yes, account);
            _isRunning = false;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            // No returns no account, a value distinct from the Cancel sent by the close control.
            _result = new AccountDialogResult(AccountButtonResult.No, null);
            _isRunning = false;
        }

        private void RevealButtonMac_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles between the masked control and the plain text box, copying the value across
            // in each direction so both agree. The icon and button height change with the state.
            if (MacHidden.Visibility != Visibility.Visible)
            {
                MacHidden.Text = MacUnmask.Value;
                MacHidden.Visibility = Visibility.Visible;
                MacUnmask.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry)FindResource("PathShowPassword");
                RevealButtonMac.Height = 16;
            }
            else
            {
                MacUnmask.Value = MacHidden.Text;
                MacUnmask.Visibility = Visibility.Visible;
                MacHidden.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry)FindResource("PathRevealPassword");
                RevealButtonMac.Height = 12;
            }
        }

        private void RevealButtonMac_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight for the reveal button; the leave handler restores the transparent
            // brush.
            RevealButtonMac.Background = (SolidColorBrush)FindResource("MouseEnterBrush");
        }

        private void RevealButtonMac_OnMouseLeave(object sender, MouseEventArgs e)
        {
            RevealButtonMac.Background = (Brush)FindResource("TransparentBrush");
        }

        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Clearing the path means a saved account carries no poster, and the placeholder
            // viewbox replaces the image.
            PosterPath = StringExtensions.Empty;
            PosterImage.Source = null;
            PosterImage.Visibility = Visibility.Collapsed;
            ViewboxPoster.Visibility = Visibility.Visible;

        }

        private void PosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            VistaOpenFileDialog dlg =
                new VistaOpenFileDialog
                {
                    Multiselect = false,
                    Title = "Select",
                    RestoreDirectory = true,
                    Filter = 
                    "All Picture Files|*.avif;*.bmp;*.gif;*.ico;*.jpg;*.jpeg;*.jfif;*.png;*.svg;*.webp|" +
                    "AVIF files (*.avif)|*.avif|" +
                    "Bitmap files (*.bmp)|*.bmp|" +
                    "GIF files (*.gif)|*.gif|" +
                    "Icon files (*.ico)|*.ico|" +
                    "JPEG files (*.jpg, *.jpeg, *.jfif)|*.jpg;*.jpeg;*.jfif|" +
                    "PNG files (*.png)|*.png|" +
                    "SVG files (*.svg)|*.svg|" +
                    "WebP files (*.webp)|*.webp"
                };

            // PosterPath is set before the load starts, so the account keeps the chosen file even
            // if Yes is pressed before the image appears.
            if (dlg.ShowDialog(MainWindow.Instance).Value)
            {
                PosterPath = dlg.FileName;
                Task.Run(async () =>
                {
                    var image = await PosterPath.LoadImage();
                    DispatcherHelper.InvokeOnUI(() =>
                    {
                        PosterImage.Source = image;
                        PosterImage.Visibility = Visibility.Visible;
                        ViewboxPoster.Visibility = Visibility.Hidden;
                    });
                });
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute opens the link with the system's default handler. Marking the event
            // handled stops the page from navigating to it itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        ~AddAccountDialog()
        {
            // Only the newest dialog may end the wait, so collecting an older, replaced page
            // leaves a current Show running.
            if (_id == _shown)
            {
                _isRunning = false;
            }
        }
    }
}
