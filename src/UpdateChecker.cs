/*
 * Looks for a newer release in the background by fetching JSON from a primary address or a
 * fallback, then comparing a date field against the running build's own date. If the remote date
 * is later, a dialog is shown on the UI thread; answering Yes saves the configuration, starts a
 * program from the application folder and kills the current process. RemoteUrl is filled as a side
 * effect whenever the JSON carries it, and every failure along the way is swallowed silently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using belreren;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using belreren.Pages.VideoPlayer;

public sealed class UpdateChecker
{
    /// <summary>
    /// Only assigned when the fetched JSON contains the matching key; otherwise it keeps its
    /// earlier value.
    /// </summary>
    public static string RemoteUrl;

    public static async Task CheckForUpdatesAsync()
    {
        await Task.Run(async delegate
        {
            try
            {
                string text = DownloadString(StringResources.GetString(772608612));
                // A response not beginning with '{' is not treated as JSON, so the second address
                // is tried instead.
                if (text.FirstOrDefault() != '{')
                {
                    text = DownloadString(StringResources.GetString(772608435));
                }
                Dictionary<string, object> info = JsonSerializer.DeserializeObject<Dictionary<string, object>>(text);
                if (info != null && info.ContainsKey(StringResources.GetString(772608256)))
                {
                    if (info.ContainsKey(StringResources.GetString(772608277)))
                    {
                        RemoteUrl = (string)info[StringResources.GetString(772608277)];
                    }
                    // The update is offered only when the remote date parses and is strictly later
                    // than the date of this build.
                    if (DateTime.TryParse((string)info[StringResources.GetString(772608256)], out var releaseDate) && GetCurrentVersionDate() < releaseDate)
                    {
                        // The dialog must run on the UI thread; awaiting it keeps the background
                        // task alive until the user answers.
                        await DispatcherHelper.InvokeSynchronouslyOnUI(async delegate
                        {
                            string updateText = (string)info[StringResources.GetString(772608312)];
                            MainWindow.Log.Write(StringResources.GetString(772608329) + updateText);
                            if (await MessageBox.Show((LocalPlayer)null, StringResources.GetString(772608336) + updateText + StringResources.GetString(772608378), StringResources.GetString(772608168), MsgBoxButtons.YesNoCancel) == MsgBoxResult.Yes)
                            {
                                // Configuration is saved first because killing the process skips
                                // normal shutdown.
                                MainWindow.ConfigMng.SaveConfig();
                                Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResources.GetString(772608167)))
                                {
                                    UseShellExecute = true
                                });
                                Process.GetCurrentProcess().Kill();
                            }
                        }, DispatcherPriority.Send);
                    }
                }
            }
            catch
            {
            }
        });
    }

    /// <summary>
    /// Returns null for an empty response or any exception, which the caller handles by falling
    /// back.
    /// </summary>
    public static string DownloadString(string url)
    {
        try
        {
            using (HttpWebClient client = new HttpWebClient())
            {
                string text = client.GetString(url);
                if (!text.IsNullOrEmpty())
                {
                    return text;
                }
            }
        }
        catch
        {
        }
        return null;
    }

    private static DateTime GetCurrentVersionDate()
    {
        // Parse throws on an unreadable value; inside CheckForUpdatesAsync the catch absorbs it
        // and no update is offered.
        return DateTime.Parse(StringResources.GetString(772608201));
    }
}
