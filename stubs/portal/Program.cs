// Stand-in for the IPTV middleware that accounts log in to (MAC portal and Xtream player API).
// It binds 127.0.0.1 on the port given on its command line and answers from portal.json beside it.
// Usage: dotnet run --project stubs/portal -- 8123 [path/to/portal.json]
using System;
using System.IO;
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
        return (404, "text/plain", "not found");
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
