// Stand-in for the game's backend servers.
// dotnet run --project stubs/GameServer --urls http://127.0.0.1:5080
GameServer.GameServerApp.Build(args).Run();
