/*
 * What a login or a list load hands to the player page: the rows or categories, the account's
 * kind and its account information.
 */
using System.Collections;
using belreren.M3U.Xtream.Entities;

// ReSharper disable CheckNamespace

namespace belreren.M3U.Models;

public class PlaylistData
{
    public PlaylistData(object source, IList entry, IList vodCategories, IList seriesCategories, IList favoriteEntry, PortalType entryType, MagUserInfo accountInfo)
    {
        Entry = entry;
        VodCategories = vodCategories;
        SeriesCategories = seriesCategories;
        FavoriteEntry = favoriteEntry;
        EntryType = entryType;
        AccountInfo = accountInfo;
    }

    /// <summary>
    /// Rows (M3UEntry) or, at login, the live categories.
    /// </summary>
    public IList Entry { get; }

    public IList VodCategories { get; }

    public IList SeriesCategories { get; }

    public IList FavoriteEntry { get; set; }

    public PortalType EntryType { get; }

    public MagUserInfo AccountInfo { get; }
}
