/*
 * A message with a title and Yes/No/Cancel buttons, shown over the main window. Show waits until
 * a button is pressed and returns it; closing it any other way gives Cancel.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using belreren.Helpers;
using belreren.Language;

// ReSharper disable CheckNamespace

namespace belreren.Controls.MessageBox;

public partial class MessageBox : Page
{
    private static MsgBoxResult? _result;
    private static volatile bool _isRunning;

    public MessageBox(string message, string title)
    {
        InitializeComponent();
        TbMessage.Text = message;
        TbTitle.Text = LanguageManager.GetLanguageValue(title);
    }

    /// <summary>
    /// The owner is the page it is asked from (none at present); the box shows over the main window.
    /// Every button set has Yes, No and Cancel (YesNoCancel is the only one).
    /// </summary>
    public static async Task<MsgBoxResult> Show(Page owner, string message, string title, MsgBoxButtons buttons = MsgBoxButtons.YesNoCancel)
    {
        DispatcherHelper.CheckInvokeOnUI(() =>
        {
            MainWindow.Instance._Overlay.Visibility = Visibility.Visible;
            MainWindow.DialogContent.Navigate(new MessageBox(message, title));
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
            MainWindow.Instance._Overlay.Visibility = Visibility.Hidden;
            if (MainWindow.DialogContent.CanGoBack)
            {
                MainWindow.DialogContent.GoBack();
            }
        });

        var result = _result;
        _result = null;
        return result ?? MsgBoxResult.Cancel;
    }

    private void Yes_Click(object sender, RoutedEventArgs e)
    {
        _result = MsgBoxResult.Yes;
        _isRunning = false;
    }

    private void No_Click(object sender, RoutedEventArgs e)
    {
        _result = MsgBoxResult.No;
        _isRunning = false;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        _result = MsgBoxResult.Cancel;
        _isRunning = false;
    }
}
