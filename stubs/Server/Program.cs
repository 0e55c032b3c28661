// Stand-in for the AppPos backend: entry point of `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080`.
using AppPos.Server;

var app = BackendServer.Create(args);
app.Lifetime.ApplicationStarted.Register(() =>
{
    var agent = app.State().Agents.FirstOrDefault();
    Console.WriteLine($"AppPos backend stand-in listening on {app.Address()}");
    if (agent != null) Console.WriteLine($"Seeded agent: {agent.Numero_Personnel} / access code {agent.Code_Access}");
});
app.Run();
