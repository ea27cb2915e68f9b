/*
 * A live genre of a MAC portal (type=itv&action=get_genres).
 */
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.M3U.Xtream.Entities;

public class MagGenre
{
    public string id { get; set; }

    public string title { get; set; }
}
