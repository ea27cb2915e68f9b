/*
 * Answer of the Xtream player API (player_api.php) to the account check: the account's state and
 * the server that serves it. A refused account gets a user_info holding only auth 0.
 */
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace belreren.M3U.Xtream.Entities;

public class XtreamPlayerApi
{
    public XtreamUserInfo user_info { get; set; }

    public XtreamServerInfo server_info { get; set; }
}

public class XtreamUserInfo
{
    public string username { get; set; }

    public string password { get; set; }

    public string status { get; set; }

    public string exp_date { get; set; }

    public string active_cons { get; set; }

    public string max_connections { get; set; }
}

/// <summary>
/// An empty url means the account's own address stays the base of later calls.
/// </summary>
public class XtreamServerInfo
{
    public string url { get; set; }

    public string port { get; set; }
}
