// Stand-in for the licence server at LicenseConfig.ServerUrl, for the tests. It listens on
// 127.0.0.1 at a free port and refuses every activation and trial: 409 with an error message.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace VelraRa.Stubs;

public sealed class LicenseServer : IDisposable
{
    public const string Refusal = "This licence server stand-in refuses every request.";
    private readonly HttpListener _listener = new();

    public string Url { get; }

    public LicenseServer()
    {
        Url = $"http://127.0.0.1:{FreePort()}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Serve();
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
            var r = context.Response;
            r.StatusCode = context.Request is { HttpMethod: "POST", Url.AbsolutePath: "/v1/activate" or "/v1/trial" }
                ? (int)HttpStatusCode.Conflict
                : (int)HttpStatusCode.NotFound;
            r.ContentType = "application/json";
            await r.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(new { error = Refusal }));
            r.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
