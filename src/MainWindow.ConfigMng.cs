/*
 * Keeps the settings, saved accounts, sites and categories as one JSON file under the roaming
 * application-data folder. Instance is built once, on first use of the class, by Load. Load falls
 * back to a default object when the file is missing, holds JSON null or cannot be read, and only
 * logs the failure. Each save method writes the whole Instance back, so callers change lists or
 * properties first and save afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using belreren.Classes;

public partial class MainWindow
{
    /// <summary>
    /// The settings, saved accounts and sites, kept as one JSON file under RoamingDir and loaded once.
    /// </summary>
    public sealed class ConfigMng
    {
        /// <summary>
        /// The favourites folder and the log file are also placed under this folder.
        /// </summary>
        public static readonly string RoamingDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "belreren");

        private static string ConfigFile => Path.Combine(RoamingDir, "config.json");

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>
        /// Static initializers run in textual order, so RoamingDir and Options are set before Load
        /// runs here. If this line were moved above them, Load and the SubtitleLocation default
        /// would see null.
        /// </summary>
        public static ConfigMng Instance { get; } = Load();

        public sealed class Category
        {
            public string Id { get; set; }
            public int Index { get; set; }
        }

        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<Site> Sites { get; set; } = new List<Site>();
        public List<Category> Categories { get; set; } = new List<Category>();

        public string AudioDevice { get; set; }
        public bool AutohidePlaylist { get; set; } = true;
        public double Brightness { get; set; }
        public double Contrast { get; set; }
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public int DigitalClockAlignment { get; set; }
        public double DigitalClockFontSize { get; set; } = 30;
        public bool IsDigitalClock { get; set; }
        public bool IsLogo { get; set; } = true;
        public bool IsOsd { get; set; } = true;
        public double LogoSize { get; set; } = 40;
        public double MaxVolume { get; set; } = 130;
        public int NetworkTimeout { get; set; } = 30;
        public string Pin { get; set; } = "";
        public double PlayerFontSize { get; set; } = 14;
        public double PlaylistWidth { get; set; } = 360;
        public string RecordingLocation { get; set; }
        public bool RecordingPreview { get; set; }
        public int RepeatMode { get; set; }
        public string SnapshotsLocation { get; set; }
        public string SubtitleLocation { get; set; } = Path.Combine(RoamingDir, "Subtitles");
        public int UserStopMode { get; set; }
        public double Volume { get; set; } = 100;

        private static ConfigMng Load()
        {
            try
            {
                Directory.CreateDirectory(RoamingDir);
                if (File.Exists(ConfigFile))
                {
                    // A file holding the JSON literal null deserializes to null, hence the
                    // fallback to defaults.
                    return JsonSerializer.Deserialize<ConfigMng>(File.ReadAllText(ConfigFile), Options) ?? new ConfigMng();
                }
            }
            catch (Exception e)
            {
                Log.Write("Config not loaded: " + e.Message);
            }
            return new ConfigMng();
        }

        public static void SaveConfig()
        {
            try
            {
                Directory.CreateDirectory(RoamingDir);
                // On a write failure only the log records it; the values in memory stay changed.
                File.WriteAllText(ConfigFile, JsonSerializer.Serialize(Instance, Options));
            }
            catch (Exception e)
            {
                Log.Write("Config not saved: " + e.Message);
            }
        }

        public static void SaveSites(Site site)
        {
            // Keeps site names unique: saving "Home" twice leaves one entry, the newer one, placed
            // at the end of the list.
            Instance.Sites.RemoveAll(s => s.SiteName == site.SiteName);
            Instance.Sites.Add(site);
            SaveConfig();
        }

        /// <summary>Drops the saved site of that name (the playlist and EPG names name no saved data here).</summary>
        public static void RemoveSites(string siteName, string playlistName, string epgName)
        {
            // The file is rewritten only when at least one site was actually removed.
            if (Instance.Sites.RemoveAll(s => s.SiteName == siteName) > 0)
            {
                SaveConfig();
            }
        }
    }
}
