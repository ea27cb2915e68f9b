// Stand-in for the IPTV middleware: the parameters of a request to its MAC portal or Xtream player API,
// read from the address and the form body.
using System;
using System.Collections.Generic;
using System.Net;

namespace portal;

/// <summary>The request's parameters: those of the address, then those of a form body.</summary>
public static class Query
{
    public static Dictionary<string, string> Merge(HttpListenerRequest request, string body)
    {
        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
        foreach (string text in new[] { request.Url.Query.TrimStart('?'), body })
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair[..eq]);
                values[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair[(eq + 1)..]);
            }
        }
        return values;
    }
}
