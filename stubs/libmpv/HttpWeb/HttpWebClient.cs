// Stand-in for the web client of the mpv wrapper library (libmpv.HttpWeb), which is not part of this
// program's source. It hands on to System.Net.Http.HttpClient. Header values are passed on unchecked,
// since they may be any text; HttpProxy, when set, is the proxy address ("http://host:port").
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace libmpv.HttpWeb
{
    public class HttpWebClient : IDisposable
    {
        private HttpClient _client;

        public string UserAgent { get; set; }
        public string Referer { get; set; }
        public string Accept { get; set; }
        public string HttpProxy { get; set; }

        /// <summary>The body of a GET answer; a status other than success throws HttpRequestException.</summary>
        public string GetString(string url) => Send(new HttpRequestMessage(HttpMethod.Get, url));

        /// <summary>The body of a POST answer to a form-encoded body.</summary>
        public string PostString(string url, string body) =>
            Send(new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(body ?? string.Empty, Encoding.UTF8, "application/x-www-form-urlencoded")
            });

        private string Send(HttpRequestMessage request)
        {
            using (request)
            {
                HttpRequestHeaders headers = request.Headers;
                if (!string.IsNullOrEmpty(UserAgent)) headers.TryAddWithoutValidation("User-Agent", UserAgent);
                if (!string.IsNullOrEmpty(Referer)) headers.TryAddWithoutValidation("Referer", Referer);
                if (!string.IsNullOrEmpty(Accept)) headers.TryAddWithoutValidation("Accept", Accept);
                using (HttpResponseMessage response = Client().Send(request))
                {
                    response.EnsureSuccessStatusCode();
                    using (var reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        private HttpClient Client() => _client ??= CreateClient(HttpProxy);

        /// <summary>An HttpClient going through the proxy when one is given.</summary>
        internal static HttpClient CreateClient(string proxy)
        {
            var handler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All };
            if (!string.IsNullOrEmpty(proxy))
            {
                handler.Proxy = new WebProxy(proxy);
                handler.UseProxy = true;
            }
            return new HttpClient(handler);
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }
    }
}
