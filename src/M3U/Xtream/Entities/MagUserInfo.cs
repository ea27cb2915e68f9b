/*
 * Account information shown by the player: status, connections and expiry date (a Unix time
 * as text until the page formats it).
 */
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.M3U.Xtream.Entities;

public class MagUserInfo
{
    public string status { get; set; }

    public string active_cons { get; set; }

    public string max_connections { get; set; }

    public string exp_date { get; set; }

    public string username { get; set; }

    public string password { get; set; }
}
