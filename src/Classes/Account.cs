/*
 * A saved portal account: a MAC portal (address and MAC) or an Xtream account (user name and
 * password), with the device values and HTTP settings used to reach it.
 */
// ReSharper disable CheckNamespace

namespace belreren.Classes;

public class Account
{
    public string Name { get; set; }

    public string Address { get; set; }

    public string Mac { get; set; }

    public string SerialNumber { get; set; }

    public string DeviceID { get; set; }

    public string DeviceID2 { get; set; }

    public string Firmware { get; set; }

    public string StbModel { get; set; }

    public string TimeZone { get; set; }

    public string UserAgent { get; set; }

    public string PlayerUserAgent { get; set; }

    public string HttpProxy { get; set; }

    public string Poster { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// "GET" or "POST".
    /// </summary>
    public string RequestMethod { get; set; }
}
