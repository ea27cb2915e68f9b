using System.Windows;
using System.Windows.Controls;

namespace belreren.Pages.Generic
{
    /// <summary>
    /// The page the main frame shows when an account's sources could not be loaded: the message
    /// it is given, and Back to the page before it.
    /// </summary>
    public partial class LoadSourcesFailed : Page
    {
        public LoadSourcesFailed(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null && NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
