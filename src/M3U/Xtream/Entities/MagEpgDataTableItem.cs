/*
 * One programme of a channel's guide for a given day (type=epg&action=get_simple_data_table): the
 * programme's id (for its archive link) and its channel's id beside the guide values.
 */
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.M3U.Xtream.Entities;

public class MagEpgDataTableItem : MagEpgItem
{
    public string id { get; set; }

    public string ch_id { get; set; }

    public bool isEmpty { get; set; }
}
