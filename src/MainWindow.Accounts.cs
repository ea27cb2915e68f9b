/*
 * Logs the selected saved account in and opens the player page for it, or opens the player with no
 * account. An account without a user name goes through the MagClient singleton. One with a user
 * name first logs MagClient out, then sets the shared XtreamClient's agent, proxy and request
 * method before loading. A favourites file named after the account is attached when present. Any
 * exception is logged and handled like a load that returned no entries.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using libmpv.Extensions;
using belreren.Classes;
using belreren.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream;
using belreren.Pages.VideoPlayer;

public partial class MainWindow
{
    /// <summary>
    /// Logs the chosen account in (a MAC account through MagClient, one with a user name through
    /// XtreamClient), reads its favourites file and opens the player page.
    /// </summary>
    private async void Open_Click(object sender, RoutedEventArgs e)
    {
        if (AccountList.SelectedItem is not Account account)
        {
            return;
        }
        StatusText.Text = string.Empty;
        // HomeView stays disabled while the login awaits; the finally block turns it back on
        // whether the login succeeds or throws.
        HomeView.IsEnabled = false;
        PlaylistData data = null;
        var ct = CancellationToken.None;
        try
        {
            if (string.IsNullOrEmpty(account.Username))
            {
                data = await MagClient.Instance.LoginAsync(account, ct);
            }
            else
            {
                MagClient.Instance.Logout();
                var client = XtreamClient.GetInstance();
                client.UserAgent = account.UserAgent;
                client.HttpProxy = account.HttpProxy;
                // Only a method whose first character is capital 'G' selects GET; any other value,
                // including an empty one where FirstOrDefault gives '\0', selects POST.
                client.RequestMethod = account.RequestMethod.FirstOrDefault() != 'G' ? HttpRequestMethods.Post : HttpRequestMethods.Get;
                data = await client.LoadAccountPlaylistAsync(account.Address, null, account.Username, account.Password, ct);
            }

            var favorites = Path.Combine(ConfigMng.RoamingDir, "Favorites", account.Name.GetSafeFileName('_') + ".m3u");
            // Favourites are read only for a login that produced entries, since a failed load is
            // discarded below anyway.
            if (data?.Entry != null && File.Exists(favorites))
            {
                var entries = await M3UFile.Instance.LoadFromFileAsync(favorites, ct);
                // favourites are live rows: they carry what the live rows of the account's kind carry
                entries.ForEach(entry => { if (string.IsNullOrEmpty(account.Username)) entry.UseHttpTmpLink = 1; else entry.StreamType = "live"; });
                data.FavoriteEntry = entries;
            }
        }
        catch (Exception ex)
        {
            Log.Write("Login failed: " + ex.Message);
            data = null;
        }
        finally
        {
            HomeView.IsEnabled = true;
        }

        // A null result covers both a failed load and the catch path, which resets data to null.
        if (data?.Entry == null)
        {
            StatusText.Text = "Login failed: " + account.Name;
            return;
        }
        FrameContent.Navigate(new LocalPlayer(account, data));
    }

    private void LocalPlayer_Click(object sender, RoutedEventArgs e)
    {
        FrameContent.Navigate(new LocalPlayer(null, null));
    }
}
