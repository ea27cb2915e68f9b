/*
 * A series' info (get_series_info): its episodes keyed by season number.
 */
using System.Collections.Generic;
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace belreren.M3U.Xtream.Entities;

public class XtreamSeriesInfo
{
    public Dictionary<string, List<XtreamSeriesEpisode>> episodes { get; set; }
}
