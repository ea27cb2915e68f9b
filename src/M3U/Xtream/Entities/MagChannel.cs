/*
 * An item of a MAC portal's lists (type=itv|vod|series&action=get_ordered_list): a channel, film,
 * series, season or episode. Name, Cmd and LogoUrl read the portal's own fields.
 */
using System.Text.Json.Serialization;
using System.Windows.Media;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.M3U.Xtream.Entities;

public class MagChannel
{
    public string id { get; set; }

    public string name { get; set; }

    public string cmd { get; set; }

    public string logo { get; set; }

    public int use_http_tmp_link { get; set; }

    public int Index { get; set; }

    public string Name => name;

    public string Cmd => cmd;

    public string LogoUrl => logo;

    public string BaseUrl { get; set; }

    public int InpointToSec { get; set; }

    public int OutpointToSec { get; set; }

    [JsonIgnore]
    public ImageSource Logo { get; set; }
}
