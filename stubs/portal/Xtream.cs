// Stand-in for the Xtream player API (player_api.php) of the IPTV middleware, answering from the
// "xtream" section of portal.json: the account check, the categories, the streams of a category,
// a series' episodes by season and a stream's short EPG. Stream addresses are answered by the Server.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace portal;

public static class Xtream
{
    public static string Answer(JsonNode data, Dictionary<string, string> query)
    {
        JsonNode user = data["users"].AsArray().FirstOrDefault(u =>
            (string)u["username"] == Value(query, "username") && (string)u["password"] == Value(query, "password"));
        if (user == null)
        {
            // What a server answers to unknown credentials, whatever the action.
            return new JsonObject { ["user_info"] = new JsonObject { ["auth"] = 0 } }.ToJsonString();
        }
        switch (Value(query, "action"))
        {
            case null:
                JsonObject userInfo = user.DeepClone().AsObject();
                userInfo["auth"] = 1;
                return new JsonObject { ["user_info"] = userInfo, ["server_info"] = data["server_info"].DeepClone() }.ToJsonString();
            case "get_live_categories":
                return data["live_categories"].ToJsonString();
            case "get_vod_categories":
                return data["vod_categories"].ToJsonString();
            case "get_series_categories":
                return data["series_categories"].ToJsonString();
            case "get_live_streams":
                return ByCategory(data["live_streams"], query);
            case "get_vod_streams":
                return ByCategory(data["vod_streams"], query);
            case "get_series":
                return ByCategory(data["series"], query);
            case "get_series_info":
                return data["series_info"][Value(query, "series_id") ?? ""]?.ToJsonString() ?? "[]";
            case "get_short_epg":
                JsonNode listings = data["epg"][Value(query, "stream_id") ?? ""]?.DeepClone() ?? new JsonArray();
                return new JsonObject { ["epg_listings"] = listings }.ToJsonString();
            default:
                return "[]";
        }
    }

    private static string Value(Dictionary<string, string> query, string key)
    {
        return query.TryGetValue(key, out string value) ? value : null;
    }

    /// <summary>All the items, or those of the category_id asked for.</summary>
    private static string ByCategory(JsonNode items, Dictionary<string, string> query)
    {
        string category = Value(query, "category_id");
        JsonArray array = new(items.AsArray()
            .Where(i => category == null || (string)i["category_id"] == category)
            .Select(i => i.DeepClone()).ToArray());
        return array.ToJsonString();
    }
}
