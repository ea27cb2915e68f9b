/*
 * Three tables share one fetch routine. It builds a player_api.php request from the XtreamClient
 * singleton's address, credentials, user agent, proxy and method, runs it on a worker thread, and
 * compares the reply with the JSON held for the id. Get* calls only read what is held and never
 * write it, so until the matching Update* stores a reply, every later fetch of the same data still
 * reports a change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using libmpv.HttpWeb;
using belreren.M3U.Xtream;

namespace belreren.Classes.DataBaseHelpers
{
    /// <summary>
    /// Holds the last VOD, series and live-stream info fetched from the account's Xtream server,
    /// so that a refresh (Ctrl+F7) can tell whether the server's info changed: each Get* call
    /// fetches the JSON afresh and hands it to its callback, returning true, only when it differs
    /// from what is held; the Update* calls store it.
    /// </summary>
    public class CloudDb
    {
        public VodTable Vod { get; } = new VodTable();

        public SeriesTable Series { get; } = new SeriesTable();

        public LiveTable Live { get; } = new LiveTable();

        public abstract class Table
        {
            /// <summary>
            /// Held JSON by id, one dictionary per table, so VOD id 5 and series id 5 never
            /// collide; the live table uses the single key 0.
            /// </summary>
            private readonly Dictionary<long, string> _rows = new Dictionary<long, string>();

            protected async Task<bool> FetchAsync(long id, string query, Action<string> onJson)
            {
                var client = XtreamClient.GetInstance();
                // With no base URL there is no request at all, and the caller sees "no change".
                if (string.IsNullOrEmpty(client.BaseUrl))
                {
                    return false;
                }

                // Credentials are escaped and null becomes empty; for example, user "a b" is sent
                // as "username=a%20b".
                string parameters = $"username={Uri.EscapeDataString(client.Username ?? string.Empty)}&password={Uri.EscapeDataString(client.Password ?? string.Empty)}&{query}";
                string url = client.BaseUrl.TrimEnd('/') + "/player_api.php";
                string json = await Task.Run(() =>
                {
                    try
                    {
                        using (var web = new HttpWebClient())
                        {
                            web.UserAgent = client.UserAgent;
                            web.HttpProxy = client.HttpProxy;
                            // GET puts the parameters in the query string; any other method sends
                            // them as the POST body.
                            return client.RequestMethod == HttpRequestMethods.Get
                                ? web.GetString(url + "?" + parameters)
                                : web.PostString(url, parameters);
                        }
                    }
                    catch
                    {
                        // Any failure becomes null, which the check below treats like unchanged
                        // data, so a failed request also returns false.
                        return null;
                    }
                });
                // For example, if "{}" is held and the reply is "{}", the result is false; if no
                // row is held for the id, any non-empty reply counts as a change.
                if (string.IsNullOrEmpty(json) || (_rows.TryGetValue(id, out var held) && held == json))
                {
                    return false;
                }

                onJson(json);
                return true;
            }

            protected void Store(long id, string json)
            {
                _rows[id] = json;
            }
        }

        public sealed class VodTable : Table
        {
            public Task<bool> GetVodStreamInfoAsync(long id, Action<string> onJson) => FetchAsync(id, "action=get_vod_info&vod_id=" + id, onJson);

            public void UpdateVodStreamInfo(long id, string json) => Store(id, json);
        }

        public sealed class SeriesTable : Table
        {
            public Task<bool> GetSeriesInfoAsync(long id, Action<string> onJson) => FetchAsync(id, "action=get_series_info&series_id=" + id, onJson);

            public void UpdateSeriesInfo(long id, string json) => Store(id, json);
        }

        public sealed class LiveTable : Table
        {
            public Task<bool> GetLiveStreamsAsync(Action<string> onJson) => FetchAsync(0L, "action=get_live_streams", onJson);

            public void UpdateLiveStreamAll(string json) => Store(0L, json);
        }
    }
}
