/*
 * The MAC-portal side of a loaded playlist: whether the account logged in is a MAC account, and the
 * turning of a portal item into a list row.
 */
using System.Collections.Generic;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

// ReSharper disable CheckNamespace

namespace belreren.M3U;

public static class PlaylistInfo
{
    /// <summary>
    /// Set by MagClient.LoginAsync: true after a MAC account has logged in.
    /// </summary>
    public static bool IsMagAccount { get; set; }

    /// <summary>
    /// Makes a film row (Url = the portal's cmd, for create_link) from a portal item and adds it to
    /// entries when they are given. Logo size, logo and visibility are left to the caller.
    /// </summary>
    public static M3UEntry MagConvertToM3U8(MagChannel channel, int index, ICollection<M3UEntry> entries)
    {
        var entry = new M3UEntry
        {
            Index = index,
            Title = channel.name,
            Url = channel.cmd,
            Cmd = channel.cmd,
            LogoUrl = channel.logo,
            Id = channel.id,
            BaseUrl = channel.BaseUrl,
            InpointToSec = channel.InpointToSec,
            OutpointToSec = channel.OutpointToSec,
            UseHttpTmpLink = channel.use_http_tmp_link,
            UrlType = UrlTypeEnum.Vod
        };
        entries?.Add(entry);
        return entry;
    }
}
