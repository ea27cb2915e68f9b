/*
 * What MagClient.BuildStreamAsync hands the player: the playable link a portal made for a channel,
 * film, episode or archived programme, and the channel's guide.
 */
using System;
using System.Collections.Generic;
using belreren.M3U.Xtream.Entities;

// ReSharper disable CheckNamespace

namespace belreren.M3U;

public class PlayEntry
{
    public PlayEntry(string link, List<MagEpgItem> epg)
    {
        Link = link;
        Epg = epg;
    }

    public string Link { get; }

    public List<MagEpgItem> Epg { get; }

    public MagEpgItem EpgFirstOrDefault(Func<MagEpgItem, bool> predicate)
    {
        return Epg?.Find(new Predicate<MagEpgItem>(predicate));
    }
}
