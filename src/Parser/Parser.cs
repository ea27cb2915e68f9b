/*
 * Writes a list of entries as an M3U playlist file (the favourites file of an account).
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;

namespace belreren.Parser;

public static class Parser
{
    /// <summary>
    /// Replaces dir/folder/name+ext with the #EXTM3U header and an #EXTINF line and an address
    /// line for each entry, in the form that M3UHelpers.AnalyzeM3UData reads back.
    /// </summary>
    public static async Task FileSaveAsync(IEnumerable<M3UEntry> entries, string dir, string folder, string name, string ext)
    {
        var text = new StringBuilder(M3UFile.Start).Append('\n');
        foreach (var entry in entries)
        {
            text.Append($"#EXTINF:-1 tvg-id=\"{entry.Id}\" tvg-name=\"{entry.Title}\" tvg-logo=\"{entry.LogoUrl}\" group-title=\"{entry.Category}\",{entry.Title}\n{entry.Url}\n");
        }

        Directory.CreateDirectory(Path.Combine(dir, folder));
        await File.WriteAllTextAsync(Path.Combine(dir, folder, name + ext), text.ToString());
    }
}
