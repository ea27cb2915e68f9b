/*
 * Looks up an entry in the favourites files (RoamingDir/Favorites/<account>.m3u).
 */
using System;
using System.Collections.Generic;
using System.IO;
using belreren.M3U.Models;

namespace belreren.Favorites;

public static class Favorites
{
    /// <summary>
    /// The #EXTINF line and the address line of each place where the entry's address stands in a
    /// favourites file, in file order; empty when it stands nowhere. The page removes an entry by
    /// the last of these lines (RemoveLastTextLines), so the file they come from does not matter.
    /// </summary>
    public static List<string> ExistInFavorites(M3UEntry entry)
    {
        var lines = new List<string>();
        var dir = Path.Combine(MainWindow.ConfigMng.RoamingDir, "Favorites");
        if (entry.Url == null || !Directory.Exists(dir))
        {
            return lines;
        }

        foreach (var file in Directory.EnumerateFiles(dir, "*.m3u"))
        {
            var text = File.ReadAllLines(file);
            for (var i = 1; i < text.Length; i++)
            {
                if (text[i] == entry.Url && text[i - 1].StartsWith("#EXTINF", StringComparison.OrdinalIgnoreCase))
                {
                    lines.Add(text[i - 1]);
                    lines.Add(text[i]);
                }
            }
        }

        return lines;
    }
}
