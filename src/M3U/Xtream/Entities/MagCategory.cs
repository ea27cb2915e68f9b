/*
 * A VOD or series category of a MAC portal (type=vod|series&action=get_categories).
 */
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.M3U.Xtream.Entities;

public class MagCategory
{
    public string id { get; set; }

    public string title { get; set; }
}
