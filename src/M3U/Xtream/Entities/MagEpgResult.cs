/*
 * A channel's short guide as MagClient.GetShortEpg hands it on.
 */
using System.Collections.Generic;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.M3U.Xtream.Entities;

public class MagEpgResult
{
    public List<MagEpgDataTableItem> epg_data { get; set; }
}
