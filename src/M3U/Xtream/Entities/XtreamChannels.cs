/*
 * One stream of a get_live_streams or get_vod_streams answer. stream_type is "movie" for a film,
 * which also carries its container extension.
 */
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace belreren.M3U.Xtream.Entities;

public class XtreamChannels
{
    public string name { get; set; }

    public string stream_type { get; set; }

    public long stream_id { get; set; }

    public string stream_icon { get; set; }

    public string container_extension { get; set; }
}
