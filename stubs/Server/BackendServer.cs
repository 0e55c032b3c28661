// Stand-in for the AppPos backend: builds the ASP.NET Core minimal API with every REST route the
// app calls, the TV route (api/v1/canalapi/Information) and the SignalR 2 hub, over a fresh
// BackendState seeded from seed.json. Answers the app reads through GZipStream are raw gzip
// bytes with no Content-Encoding header; error bodies are never gzip.
using System.IO.Compression;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppPos.Server;

public static class BackendServer
{
    /// <summary>
    /// Builds the server (not started). Arguments as for any ASP.NET Core app (--urls, default
    /// http://127.0.0.1:5080), plus --Seed=path (default: seed.json beside the assembly),
    /// --Settle:DelayMs=n (-1 = manual) and --Settle:Success=false.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        if (string.IsNullOrEmpty(builder.Configuration["Logging:LogLevel:Default"])) builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(5));

        var seed = builder.Configuration["Seed"];
        if (string.IsNullOrEmpty(seed))
        {
            seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (!File.Exists(seed)) seed = Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location) ?? "", "seed.json");
        }
        var state = new BackendState(seed);
        if (int.TryParse(builder.Configuration["Settle:DelayMs"], out var ms)) state.SettleDelay = ms < 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(ms);
        if (bool.TryParse(builder.Configuration["Settle:Success"], out var ok)) state.SettleSuccess = ok;
        builder.Services.AddSingleton(state);

        var app = builder.Build();
        app.Lifetime.ApplicationStopping.Register(state.Hub.AbortAll);
        MapRoutes(app, state);
        state.Hub.Map(app);
        return app;
    }

    /// <summary>The state of a server built by Create.</summary>
    public static BackendState State(this WebApplication app) => app.Services.GetRequiredService<BackendState>();

    /// <summary>The address the started server listens on, with a trailing slash (e.g. http://127.0.0.1:41234/).</summary>
    public static string Address(this WebApplication app)
    {
        var a = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault()
                ?? app.Urls.First();
        return a.EndsWith("/") ? a : a + "/";
    }

    public static byte[] Gzip(string text)
    {
        using var ms = new MemoryStream();
        using (var gz = new GZipStream(ms, CompressionLevel.Fastest, leaveOpen: true))
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            gz.Write(bytes, 0, bytes.Length);
        }
        return ms.ToArray();
    }

    private static IResult Json(object o, int status = 200) =>
        Results.Content(JsonConvert.SerializeObject(o), "application/json; charset=utf-8", Encoding.UTF8, status);

    private static IResult Gz(object o) => Results.Bytes(Gzip(JsonConvert.SerializeObject(o)), "application/octet-stream");

    private static IResult Ok() => Json(new Retour { Statut = 1, Message = "Opération effectuée avec succès." });

    private static async Task<JObject> Body(HttpRequest r)
    {
        using var reader = new StreamReader(r.Body, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text)) return new JObject();
        try { return JToken.Parse(text) as JObject ?? throw new ApiError(400, "Requête invalide."); }
        catch (JsonException) { throw new ApiError(400, "Requête invalide."); }
    }

    /// <summary>Runs a handler; ApiError → its status and body, anything else → 500 {Statut, Message}.</summary>
    private static Func<HttpContext, Task<IResult>> H(Func<HttpContext, Task<IResult>> handler) => async ctx =>
    {
        try { return await handler(ctx); }
        catch (ApiError e) { return e.AsString ? Json(e.Message, e.Status) : Json(new Retour { Statut = 0, Message = e.Message }, e.Status); }
        catch (Exception e) { return Json(new Retour { Statut = 0, Message = "Erreur interne : " + e.Message }, 500); }
    };

    private static void MapRoutes(WebApplication app, BackendState s)
    {
        // The agent identified by the Authorization header, or 401.
        Agent Agent(HttpContext ctx, bool asString = false) =>
            s.Authenticate(ctx.Request.Headers.Authorization.ToString()) ?? throw new ApiError(401, "Accès interdit.", asString);

        // An agent route: body parsed, agent authenticated.
        void Post(string route, Func<Agent, JObject, object> f) =>
            app.MapPost(route, H(async ctx => { var b = await Body(ctx.Request); return (IResult)f(Agent(ctx), b); }));

        app.MapGet("/api/Login/0", () => Json(true));
        app.MapPost("/api/LoginV1/LoginEvtetix", H(async ctx => Gz(s.Login(await Body(ctx.Request)))));
        app.MapPost("/api/Data/GlobalDataEvtetix", H(async ctx => { await Body(ctx.Request); return Gz(s.GlobalDataAnswer()); }));

        app.MapPost("/api/Client/NouveauV1", H(async ctx => Json(s.Register(await Body(ctx.Request)))));
        Post("/api/Client/ModifierInfos", (a, b) => { s.ModifierInfos(a, b); return Ok(); });
        Post("/api/Client/ChangeCodeAcces", (a, b) => { s.ChangeCode(a, b); return Ok(); });
        Post("/api/Client/Supprimer", (a, b) => { s.Suspendre(a, b); return Json(new Retour { Statut = 1, Message = "Votre compte a été suspendu." }); });
        Post("/api/Client/SupprimerLocalisation", (a, b) => { s.SupprimerLocalisation(a, b); return Ok(); });
        Post("/api/GeoLocalisation/PostGeoLocalisation", (a, b) => { s.AjouterPosition(a, b); return Ok(); });

        Post("/api/AppEvtetixSaveData/AchatPos", (a, b) => Gz(s.Achat(a, b, 3)));
        Post("/api/AppEvtetixSaveData/AchatStk", (a, b) => Gz(s.Achat(a, b, 1)));
        Post("/api/AppEvtetixSaveData/Depot", (a, b) => Json(s.DepotOuRetrait(a, b, depot: true)));
        Post("/api/AppEvtetixSaveData/Retrait", (a, b) => Json(s.DepotOuRetrait(a, b, depot: false)));
        Post("/api/AppEvtetixSaveData/GetCommission", (a, b) => Gz(s.RecupererCommission(a, b)));
        Post("/api/AppEvtetixSaveData/AbonnementCanalClientPos", (a, b) => Gz(s.AbonnementTv(a, b)));

        Post("/api/Rapport/GetEtatEvtetix", (a, b) => Gz(s.EtatEvtetix(a, b)));
        Post("/api/RapportEvtetix/GetHistorique", (a, b) => Gz(s.Historique(a, b)));
        Post("/api/Achat_Stk/GetVenteByNumero", (a, b) => Gz(s.VentesParNumero(a, b)));

        app.MapGet("/api/Notification", H(ctx => Task.FromResult(Json(s.NotificationsOf(Agent(ctx, asString: true))))));
        app.MapPost("/api/Notification", H(async ctx =>
        {
            var b = await Body(ctx.Request);
            int id = (int?)b["ID_Client"] ?? 0;
            if (id != 0 && s.AgentById(id) == null) throw new ApiError(400, "Agent inconnu.");
            var n = s.PostNotification(id, (string)b["Titre"], (string)(b["Description"] ?? b["Message"]));
            return Json(new Retour { Statut = 1, Message = $"Notification envoyée à {n} agent(s)." });
        }));

        app.MapGet("/api/Recrutement/{id}", H(ctx =>
        {
            var a = Agent(ctx, asString: true);
            if (!int.TryParse((string)ctx.Request.RouteValues["id"], out var id) || id != a.ID_Client) throw new ApiError(400, "Accès refusé à ce recrutement.", true);
            return Task.FromResult(Gz(s.Recrutement(a)));
        }));

        app.MapPost("/api/v1/canalapi/Information", H(async ctx => Json(s.InformationTv(await Body(ctx.Request)))));
    }
}
