// Stand-in for the AppPos backend: the SignalR 2 hub "EvtetixPosHub", spoken over long polling
// (negotiate / connect / start / poll / reconnect / send / ping / abort) as the
// Microsoft.AspNet.SignalR.Client 2.x client expects. Other transports are refused so the
// client falls back to long polling. Server → client calls: MiseAJourDonnee(byte[]) and
// NotifierClient(string).
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppPos.Server;

/// <summary>
/// Negotiate registers a Connection under a fresh token, and connect, start, poll, send and abort
/// look it up by the connectionToken query value. Send gives each hub call a rising message id,
/// queues it on the agent's open connections and completes their Signal so that a waiting poll
/// returns. A poll first drops queued messages at or below the messageId it was given, then returns
/// the rest with the last id as the new cursor. Connections with no pending poll that were last
/// seen more than two minutes ago are removed on the next negotiate or send.
/// </summary>
public class EvtetixPosHub
{
    public const string HubName = "EvtetixPosHub";
    /// <summary>How long a poll is held when nothing arrives.</summary>
    public static TimeSpan PollTimeout { get; set; } = TimeSpan.FromSeconds(30);

    private sealed class Connection
    {
        public string Token, Id;
        public int ID_Client;
        public bool Connected, Aborted;
        public long LastMessageId;
        public DateTime LastSeen = DateTime.UtcNow;
        public readonly List<(long Id, JObject Message)> Queue = new();
        public CancellationTokenSource Poll;
        public TaskCompletionSource Signal = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public void Wake() { var s = Signal; Signal = new(TaskCreationOptions.RunContinuationsAsynchronously); s.TrySetResult(); }
    }

    private readonly ConcurrentDictionary<string, Connection> _connections = new();

    /// <summary>Number of open (connected, not aborted) hub connections of an agent.</summary>
    public int ConnectionCount(int idClient) =>
        _connections.Values.Count(c => c.ID_Client == idClient && c.Connected && !c.Aborted);

    public void SendMiseAJourDonnee(int idClient, object pushData) =>
        Send(idClient, "MiseAJourDonnee", BackendServer.Gzip(JsonConvert.SerializeObject(pushData)));

    public void SendNotifierClient(int idClient, string message) => Send(idClient, "NotifierClient", message);

    /// <summary>Queues a hub call for every open connection of the agent and wakes their polls.</summary>
    public void Send(int idClient, string method, object argument)
    {
        Purge();
        foreach (var c in _connections.Values.Where(c => c.ID_Client == idClient && c.Connected && !c.Aborted))
            lock (c)
            {
                var msg = new JObject { ["H"] = HubName, ["M"] = method, ["A"] = new JArray(JToken.FromObject(argument)) };
                c.Queue.Add((++c.LastMessageId, msg));
                c.Wake();
            }
    }

    /// <summary>Ends every pending poll (server shutdown).</summary>
    public void AbortAll()
    {
        foreach (var c in _connections.Values) lock (c) { c.Aborted = true; c.Poll?.Cancel(); c.Wake(); }
        _connections.Clear();
    }

    private void Purge()
    {
        var limit = DateTime.UtcNow - TimeSpan.FromMinutes(2);
        foreach (var c in _connections.Values.Where(c => c.Poll == null && c.LastSeen < limit).ToList())
            _connections.TryRemove(c.Token, out _);
    }

    private static IResult Json(object o, int status = 200) =>
        Results.Content(o is string s ? s : JsonConvert.SerializeObject(o), "application/json; charset=utf-8", null, status);

    private static int ClientOf(HttpRequest r) => int.TryParse(r.Query["ID_Client"], out var id) ? id : 0;

    public void Map(IEndpointRouteBuilder app)
    {
        foreach (var prefix in new[] { "/signalr/signalr", "/signalr" })
        {
            app.MapMethods(prefix + "/negotiate", new[] { "GET", "POST" }, (HttpRequest r) => Negotiate(r, prefix));
            app.MapMethods(prefix + "/connect", new[] { "GET", "POST" }, Connect);
            app.MapMethods(prefix + "/reconnect", new[] { "GET", "POST" }, (Func<HttpContext, Task<IResult>>)PollAsync);
            app.MapMethods(prefix + "/start", new[] { "GET", "POST" }, Start);
            app.MapMethods(prefix + "/poll", new[] { "GET", "POST" }, (Func<HttpContext, Task<IResult>>)PollAsync);
            app.MapMethods(prefix + "/send", new[] { "POST" }, SendAsync);
            app.MapMethods(prefix + "/ping", new[] { "GET", "POST" }, () => Json(new { Response = "pong" }));
            app.MapMethods(prefix + "/abort", new[] { "GET", "POST" }, Abort);
        }
    }

    private IResult Negotiate(HttpRequest r, string prefix)
    {
        Purge();
        var id = Guid.NewGuid().ToString();
        var c = new Connection { Token = id + ":" + Guid.NewGuid().ToString("N"), Id = id, ID_Client = ClientOf(r) };
        _connections[c.Token] = c;
        string protocol = r.Query["clientProtocol"];
        return Json(new
        {
            Url = prefix,
            ConnectionToken = c.Token,
            ConnectionId = c.Id,
            KeepAliveTimeout = 20.0,
            DisconnectTimeout = 30.0,
            ConnectionTimeout = 110.0,
            TryWebSockets = false,
            ProtocolVersion = string.IsNullOrEmpty(protocol) ? "1.5" : protocol,
            TransportConnectTimeout = 5.0,
            LongPollDelay = 0.0
        });
    }

    private Connection Find(HttpRequest r) =>
        _connections.TryGetValue(r.Query["connectionToken"].ToString(), out var c) && !c.Aborted ? c : null;

    private IResult Connect(HttpRequest r)
    {
        if (r.Query["transport"] != "longPolling") return Results.Text("Only longPolling is available.", statusCode: 400);
        var c = Find(r);
        if (c == null) return Results.Text("Unknown connection token.", statusCode: 400);
        lock (c)
        {
            c.Connected = true;
            c.LastSeen = DateTime.UtcNow;
            if (c.ID_Client == 0) c.ID_Client = ClientOf(r);
            return Json(new { C = c.LastMessageId.ToString(), S = 1, M = new JArray() });
        }
    }

    private IResult Start(HttpRequest r) =>
        Find(r) == null ? Results.Text("Unknown connection token.", statusCode: 400) : Json(new { Response = "started" });

    /// <summary>Holds the poll until a message arrives, PollTimeout passes, the connection is aborted or a newer poll replaces it.</summary>
    private async Task<IResult> PollAsync(HttpContext ctx)
    {
        var c = Find(ctx.Request);
        if (c == null) return Results.Text("Unknown connection token.", statusCode: 400);
        long.TryParse(ctx.Request.Query["messageId"], out var ack);
        CancellationTokenSource mine;
        lock (c)
        {
            c.Connected = true;
            c.Poll?.Cancel();
            mine = c.Poll = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted);
            c.Wake();
        }
        var deadline = DateTime.UtcNow + PollTimeout;
        try
        {
            while (true)
            {
                Task signal;
                lock (c)
                {
                    c.LastSeen = DateTime.UtcNow;
                    c.Queue.RemoveAll(m => m.Id <= ack);
                    if (c.Queue.Count > 0 || c.Aborted || mine.IsCancellationRequested || DateTime.UtcNow >= deadline)
                    {
                        var messages = new JArray(c.Queue.Select(m => m.Message));
                        var cursor = c.Queue.Count > 0 ? c.Queue[^1].Id : Math.Max(ack, 0);
                        return Json(new { C = cursor.ToString(), M = messages });
                    }
                    signal = c.Signal.Task;
                }
                var remaining = deadline - DateTime.UtcNow;
                if (remaining > TimeSpan.Zero) await Task.WhenAny(signal, Task.Delay(remaining, mine.Token)).ContinueWith(_ => { });
            }
        }
        finally
        {
            lock (c) { if (c.Poll == mine) c.Poll = null; c.LastSeen = DateTime.UtcNow; }
            mine.Dispose();
        }
    }

    /// <summary>
    /// Client-to-server hub invocations are not dispatched to any hub method here: only the
    /// invocation id "I" is echoed back, with no result or error. A SignalR 2 server instead runs
    /// the named hub method and returns its result in "R".
    /// </summary>
    private async Task<IResult> SendAsync(HttpRequest r)
    {
        if (Find(r) == null) return Results.Text("Unknown connection token.", statusCode: 400);
        using var reader = new StreamReader(r.Body);
        var body = await reader.ReadToEndAsync();
        var data = body.StartsWith("data=") ? Uri.UnescapeDataString(body[5..].Replace('+', ' ')) : body;
        string invocation = "0";
        try { invocation = (string)JObject.Parse(data)["I"] ?? "0"; } catch { }
        return Json(new { I = invocation });
    }

    private IResult Abort(HttpRequest r)
    {
        if (_connections.TryRemove(r.Query["connectionToken"].ToString(), out var c))
            lock (c) { c.Aborted = true; c.Connected = false; c.Poll?.Cancel(); c.Wake(); }
        return Results.Text("", "text/plain");
    }
}
