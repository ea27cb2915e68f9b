// Stand-in for the IPTV middleware that accounts log in to (MAC portal and Xtream player API).
// It binds 127.0.0.1 on the port given on its command line and answers from portal.json beside it.
// Usage: dotnet run --project stubs/portal -- 8123 [path/to/portal.json]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace portal;

public static class Program
{
    public static async Task Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8123;
        string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "portal.json");
        using Server server = Server.Start(port, file);
        Console.WriteLine($"portal: listening on {server.Prefix}");
        await Task.Delay(-1);
    }
}

/// <summary>The loopback listener; the tests start it in-process.</summary>
public sealed class Server : IDisposable
{
    private readonly HttpListener _listener = new();
    public JsonNode Data { get; }
    public string Prefix { get; }

    private Server(int port, string file)
    {
        Data = JsonNode.Parse(File.ReadAllText(file));
        Prefix = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Prefix);
    }

    public static Server Start(int port, string file = null)
    {
        Server server = new(port, file ?? Path.Combine(AppContext.BaseDirectory, "portal.json"));
        server._listener.Start();
        _ = server.LoopAsync();
        return server;
    }

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        try
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            (int status, string type, string text) = Route(context.Request, body);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(bytes);
        }
        catch (Exception e)
        {
            context.Response.StatusCode = 500;
            Console.Error.WriteLine(e);
        }
        finally
        {
            context.Response.Close();
        }
    }

    private (int, string, string) Route(HttpListenerRequest request, string body)
    {
        string path = request.Url.AbsolutePath;
        if (path.EndsWith("player_api.php", StringComparison.OrdinalIgnoreCase))
        {
            return (200, "application/json", Xtream.Answer(Data["xtream"], Query.Merge(request, body)));
        }
        if (path.EndsWith("load.php", StringComparison.OrdinalIgnoreCase) || path.EndsWith("portal.php", StringComparison.OrdinalIgnoreCase))
        {
            return (200, "application/json", Mac.Answer(Data["mac"], Query.Merge(request, body), request.Headers));
        }
        return Stream(path.Trim('/').Split('/'));
    }

    /// <summary>
    /// A stream address: the stand-in has no media, so a stream it would serve answers with an empty
    /// MPEG-TS body. Xtream's /live|movie|series/user/password/id.ext needs a known user; the MAC
    /// portal's /live|vod|archive/… addresses are the ones create_link gives.
    /// </summary>
    private (int, string, string) Stream(string[] parts)
    {
        bool xtream = parts.Length == 4 && parts[0] is "live" or "movie" or "series";
        if (xtream && Data["xtream"]["users"].AsArray().Any(u => (string)u["username"] == parts[1] && (string)u["password"] == parts[2]))
        {
            return (200, "video/mp2t", "");
        }
        if (parts.Length == 2 && parts[0] is "live" or "vod" || parts.Length == 4 && parts[0] is "vod" or "archive")
        {
            return (200, "video/mp2t", "");
        }
        return (xtream ? 403 : 404, "text/plain", "not found");
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
