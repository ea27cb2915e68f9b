/*
 * One series of a category (get_series).
 */
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace belreren.M3U.Xtream.Entities;

public class XtreamSeries
{
    public long series_id { get; set; }

    public string name { get; set; }

    public string cover { get; set; }
}
