/*
 * One live, VOD or series category of the Xtream player API (get_live_categories,
 * get_vod_categories, get_series_categories).
 */
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace belreren.M3U.Xtream.Entities;

public class XtreamCategory
{
    public string category_id { get; set; }

    public string category_name { get; set; }
}
