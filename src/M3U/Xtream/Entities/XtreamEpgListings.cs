/*
 * A stream's guide (get_short_epg). Titles and descriptions arrive base64 encoded; the times come
 * both as text and as Unix timestamps.
 */
using System.Collections.Generic;
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace belreren.M3U.Xtream.Entities;

public class XtreamEpgListings
{
    public List<XtreamEpgListing> epg_listings { get; set; }
}

public class XtreamEpgListing
{
    public string title { get; set; }

    public string description { get; set; }

    public string start { get; set; }

    public string end { get; set; }

    public string stop { get; set; }

    public string start_timestamp { get; set; }

    public string stop_timestamp { get; set; }
}
