/*
 * One programme of a channel's guide, as a MAC portal sends it (type=itv&action=get_short_epg):
 * times as text ("2024-05-01 06:00:00", "06:00") and as Unix times.
 */
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.M3U.Xtream.Entities;

public class MagEpgItem
{
    public string name { get; set; }

    public string descr { get; set; }

    public string time { get; set; }

    public string time_to { get; set; }

    public string t_time { get; set; }

    public string t_time_to { get; set; }

    public string start_timestamp { get; set; }

    public string stop_timestamp { get; set; }

    public long StartTimestamp => long.TryParse(start_timestamp, out long value) ? value : 0;

    public long StopTimestamp => long.TryParse(stop_timestamp, out long value) ? value : 0;
}
