/*
 * One episode of a season; its id is the stream id of its address under "series".
 */
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace belreren.M3U.Xtream.Entities;

public class XtreamSeriesEpisode
{
    public string id { get; set; }

    public string title { get; set; }

    public string container_extension { get; set; }
}
