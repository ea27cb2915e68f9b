// Stand-in for the MAC-portal middleware (load.php / portal.php), answering from the "mac" section of
// portal.json. A handshake gives a token; every other action needs a token given to a known MAC
// (cookie "mac", header "Authorization: Bearer …") or is refused. Answers are wrapped in {"js": …}.
// A channel's guide is a daily schedule, laid on each day asked for (times in UTC). Links are built
// on the request's own host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace portal;

/// <summary>
/// Answers every request from one fixed JSON section held in memory, and keeps handshake tokens
/// only in a static dictionary that is lost when the process ends, whereas a real MAC portal works
/// from its own stored accounts, channels and guide.
/// </summary>
public static class Mac
{
    private const string Refused = "Authorization failed.";

    // token -> the MAC it was given to
    private static readonly ConcurrentDictionary<string, string> Tokens = new();

    public static string Answer(JsonNode data, Dictionary<string, string> query, NameValueCollection headers)
    {
        string mac = Cookie(headers["Cookie"], "mac");
        string type = Get(query, "type");
        string action = Get(query, "action");
        if (type == "stb" && action == "handshake")
        {
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = mac;
            return Js(new JsonObject { ["token"] = token });
        }

        string auth = headers["Authorization"] ?? "";
        JsonObject account = Items(data, "accounts").FirstOrDefault(a => string.Equals(Str(a, "mac"), mac, StringComparison.OrdinalIgnoreCase));
        if (account == null || !auth.StartsWith("Bearer ") || !Tokens.TryGetValue(auth[7..], out string owner) || owner != mac)
        {
            return Refused;
        }

        string host = "http://" + headers["Host"];
        int page = int.TryParse(Get(query, "p"), out int p) ? Math.Max(p, 1) : 1;
        int size = data["page_size"].GetValue<int>();
        switch (type + "/" + action)
        {
            case "stb/get_profile":
                return Js(new JsonObject { ["id"] = Str(account, "id"), ["status"] = 0 });
            case "account_info/get_main_info":
                return Js(account.DeepClone());
            case "itv/get_genres":
                return Js(data["genres"].DeepClone());
            case "vod/get_categories":
                return Js(data["vod_categories"].DeepClone());
            case "series/get_categories":
                return Js(data["series_categories"].DeepClone());
            case "itv/get_all_channels":
                return Js(Page(Items(data, "channels").Select(Channel), 1, Items(data, "channels").Count()));
            case "itv/get_ordered_list":
                string genre = Get(query, "genre");
                return Js(Page(Items(data, "channels").Where(c => genre is "" or "*" || Str(c, "genre") == genre).Select(Channel), page, size));
            case "vod/get_ordered_list":
                string category = Get(query, "category");
                return Js(Page(Items(data, "vod").Where(f => category is "" or "*" || Str(f, "category") == category).Select(Clone), page, size));
            case "series/get_ordered_list":
                return Js(Page(SeriesList(data, query), page, size));
            case "itv/create_link":
            case "vod/create_link":
            case "tv_archive/create_link":
                return Js(new JsonObject { ["cmd"] = Link(data, type, Get(query, "cmd"), Get(query, "series"), host) ?? "" });
            case "itv/get_short_epg":
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                int count = int.TryParse(Get(query, "size"), out int n) ? n : 4;
                DateTime today = DateTime.UtcNow.Date;
                return Js(new JsonArray(new[] { today.AddDays(-1), today, today.AddDays(1) }
                    .SelectMany(day => Guide(data, Get(query, "ch_id"), day))
                    .Where(e => e["stop_timestamp"].GetValue<long>() > now).Take(count).ToArray()));
            case "epg/get_simple_data_table":
                bool known = DateTime.TryParseExact(Get(query, "date"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
                return Js(Page(known ? Guide(data, Get(query, "ch_id"), date) : Enumerable.Empty<JsonNode>(), page, size));
        }
        return Js(null);
    }

    /// <summary>
    /// series/get_ordered_list: the series of a category, the seasons of a series (movie_id) or
    /// the episodes of one of its seasons (movie_id and season_id).
    /// </summary>
    private static IEnumerable<JsonNode> SeriesList(JsonNode data, Dictionary<string, string> query)
    {
        string movie = Get(query, "movie_id");
        string season = Get(query, "season_id");
        if (movie == "")
        {
            string category = Get(query, "category");
            return Items(data, "series").Where(s => category is "" or "*" || Str(s, "category") == category).Select(Clone);
        }
        JsonObject series = Items(data, "series").FirstOrDefault(s => Str(s, "id") == movie);
        if (series == null)
        {
            return Enumerable.Empty<JsonNode>();
        }
        if (season is "" or "0")
        {
            return Items(series, "seasons").Select(s => (JsonNode)new JsonObject { ["id"] = Str(s, "id"), ["name"] = Str(s, "name") });
        }
        JsonObject found = Items(series, "seasons").FirstOrDefault(s => Str(s, "id") == season);
        return Enumerable.Range(1, found == null ? 0 : found["episodes"].GetValue<int>())
            .Select(e => (JsonNode)new JsonObject { ["id"] = e.ToString(), ["name"] = "Episode " + e, ["cmd"] = SeasonCmd(movie, season) });
    }

    /// <summary>
    /// create_link: a channel by its cmd, a film by its cmd, an episode by its season's cmd and its
    /// number, an archived programme by the programme id in the cmd. Null for anything else.
    /// </summary>
    private static string Link(JsonNode data, string type, string cmd, string series, string host)
    {
        if (type == "itv")
        {
            JsonObject channel = Items(data, "channels").FirstOrDefault(c => Str(c, "cmd") == cmd);
            return channel == null ? null : $"ffmpeg {host}/live/{Str(channel, "id")}.ts";
        }
        if (type == "vod")
        {
            JsonObject film = Items(data, "vod").FirstOrDefault(f => Str(f, "cmd") == cmd);
            if (film != null)
            {
                return $"ffmpeg {host}/vod/{Str(film, "id")}.mp4";
            }
            foreach (JsonObject s in Items(data, "series"))
            {
                foreach (JsonObject season in Items(s, "seasons"))
                {
                    if (SeasonCmd(Str(s, "id"), Str(season, "id")) == cmd && int.TryParse(series, out int episode)
                        && episode >= 1 && episode <= season["episodes"].GetValue<int>())
                    {
                        return $"ffmpeg {host}/vod/{Str(s, "id")}/{Str(season, "id")}/{episode}.mp4";
                    }
                }
            }
            return null;
        }
        // tv_archive: "…<programme id>?…", the id being <channel>-<yyyyMMdd>-<index>.
        string key = cmd.Split('?')[0];
        key = key[(key.LastIndexOfAny(new[] { '/', ' ' }) + 1)..];
        string[] parts = key.Split('-');
        if (parts.Length == 3 && DateTime.TryParseExact(parts[1], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)
            && Guide(data, parts[0], day).FirstOrDefault(e => Str(e, "id") == key) is JsonNode programme
            && programme["start_timestamp"].GetValue<long>() <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
        {
            return $"ffmpeg {host}/archive/{parts[0]}/{parts[1]}/{parts[2]}.ts";
        }
        return null;
    }

    /// <summary>
    /// The programmes of a channel on one day (UTC), from its daily schedule.
    /// </summary>
    private static IEnumerable<JsonNode> Guide(JsonNode data, string channelId, DateTime day)
    {
        JsonObject channel = Items(data, "channels").FirstOrDefault(c => Str(c, "id") == channelId);
        List<JsonObject> schedule = channel == null ? new List<JsonObject>() : Items(channel, "epg").ToList();
        for (int i = 0; i < schedule.Count; i++)
        {
            // Lays one fixed daily schedule on whatever date is asked for, so every day gets the
            // same programmes, where a real portal serves the listings held for that date; a stop
            // not after its start, such as 23:00 to 01:00, moves to the next day, giving 7200
            // seconds.
            DateTime start = day + TimeSpan.Parse(Str(schedule[i], "start"), CultureInfo.InvariantCulture);
            DateTime stop = day + TimeSpan.Parse(Str(schedule[i], "stop"), CultureInfo.InvariantCulture);
            if (stop <= start)
            {
                stop = stop.AddDays(1);
            }
            yield return new JsonObject
            {
                ["id"] = $"{channelId}-{day:yyyyMMdd}-{i}",
                ["ch_id"] = channelId,
                ["name"] = Str(schedule[i], "name"),
                ["descr"] = Str(schedule[i], "descr"),
                ["time"] = start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["time_to"] = stop.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["t_time"] = start.ToString("HH:mm", CultureInfo.InvariantCulture),
                ["t_time_to"] = stop.ToString("HH:mm", CultureInfo.InvariantCulture),
                ["start_timestamp"] = new DateTimeOffset(start, TimeSpan.Zero).ToUnixTimeSeconds(),
                ["stop_timestamp"] = new DateTimeOffset(stop, TimeSpan.Zero).ToUnixTimeSeconds(),
                ["duration"] = (long)(stop - start).TotalSeconds
            };
        }
    }

    private static JsonObject Page(IEnumerable<JsonNode> items, int page, int size)
    {
        List<JsonNode> all = items.ToList();
        return new JsonObject
        {
            ["total_items"] = all.Count,
            ["max_page_items"] = size,
            ["cur_page"] = page,
            ["selected_item"] = 0,
            ["data"] = new JsonArray(all.Skip((page - 1) * size).Take(size).ToArray())
        };
    }

    private static string SeasonCmd(string series, string season)
    {
        return $"/media/series-{series}-{season}.mpg";
    }

    private static JsonNode Channel(JsonObject channel)
    {
        JsonObject item = (JsonObject)channel.DeepClone();
        item.Remove("epg");
        return item;
    }

    private static JsonNode Clone(JsonObject item)
    {
        return item.DeepClone();
    }

    private static IEnumerable<JsonObject> Items(JsonNode node, string key)
    {
        return node[key]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
    }

    private static string Str(JsonNode node, string key)
    {
        return node[key]?.ToString();
    }

    private static string Get(Dictionary<string, string> query, string key)
    {
        return query.TryGetValue(key, out string value) ? value : "";
    }

    private static string Cookie(string cookie, string name)
    {
        foreach (string part in (cookie ?? "").Split(';'))
        {
            string[] pair = part.Trim().Split('=', 2);
            if (pair.Length == 2 && pair[0] == name)
            {
                return WebUtility.UrlDecode(pair[1]);
            }
        }
        return "";
    }

    private static string Js(JsonNode value)
    {
        return new JsonObject { ["js"] = value }.ToJsonString();
    }
}
