/*
 * File-name helpers for the per-account files kept under ConfigMng.RoamingDir
 * (RoamingDir/<folder>/<name><ext>), such as the favourites playlists.
 */
using System;
using System.IO;
using System.Linq;

namespace belreren.Extensions
{
    public static class FileNameExtensions
    {
        /// <summary>
        /// The name with every character that a file name cannot hold replaced by the separator.
        /// </summary>
        public static string GetSafeFileName(this string name, char separator = '_')
        {
            if (name == null)
            {
                return null;
            }

            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? separator : c).ToArray());
        }

        /// <summary>
        /// Appends the text to dir/folder/name+ext, creating the folder and the file as needed.
        /// </summary>
        public static void FileAppendAllText(this string name, string dir, string folder, string ext, string text)
        {
            Directory.CreateDirectory(Path.Combine(dir, folder));
            File.AppendAllText(Path.Combine(dir, folder, name + ext), text);
        }

        /// <summary>
        /// Removes the last line of dir/folder/name+ext that equals the given line, together with
        /// the comment lines (#EXTINF and the like) just above it: the playlist entry that ends
        /// there. False when the file or the line is not there.
        /// </summary>
        public static bool RemoveLastTextLines(this string name, string dir, string folder, string ext, string line)
        {
            var path = Path.Combine(dir, folder, name + ext);
            if (!File.Exists(path))
            {
                return false;
            }

            var lines = File.ReadAllLines(path).ToList();
            var last = lines.LastIndexOf(line);
            if (last == -1)
            {
                return false;
            }

            var first = last;
            while (first > 0 && lines[first - 1].StartsWith("#", StringComparison.Ordinal) && !lines[first - 1].StartsWith("#EXTM3U", StringComparison.OrdinalIgnoreCase))
            {
                first--;
            }

            lines.RemoveRange(first, last - first + 1);
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
            return true;
        }
    }
}
