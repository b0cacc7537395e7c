using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AceServe.Droid.Engine;

/// <summary>
/// The JSON-RPC listener that the engine reaches at AP_HOST/AP_PORT: a request a line, answered by
/// a reply line with the same id. The app serves no method, so each request gets an error reply
/// naming its method.
/// </summary>
class Rpc
{
    internal const int Port = 6970;
    private static TcpListener? _listener;

    internal static Task EnsureStartedAsync()
    {
        if (_listener == null)
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            _ = AcceptAsync(_listener);
        }
        return Task.CompletedTask;
    }

    internal static Task EnsureFinishedAsync()
    {
        _listener?.Stop();
        _listener = null;
        return Task.CompletedTask;
    }

    private static async Task AcceptAsync(TcpListener listener)
    {
        try
        {
            while (true)
                _ = ServeAsync(await listener.AcceptTcpClientAsync());
        }
        catch (SocketException)
        {
            // The listener was stopped.
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private static async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            using var reader = new StreamReader(stream);
            using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            while (await reader.ReadLineAsync() is { } line)
            {
                JsonObject error;
                JsonNode? id = null;
                try
                {
                    var request = JsonNode.Parse(line);
                    id = request?["id"]?.DeepClone();
                    error = new JsonObject { ["code"] = -32601, ["message"] = $"Method not found: {request?["method"]}" };
                }
                catch (JsonException e)
                {
                    error = new JsonObject { ["code"] = -32700, ["message"] = "Parse error: " + e.Message };
                }
                await writer.WriteLineAsync(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = error }.ToJsonString());
            }
        }
    }
}
