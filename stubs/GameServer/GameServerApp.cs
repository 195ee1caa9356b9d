// Stand-in for the game's backend servers: one ASP.NET Core process that answers the player,
// debug, game-event, log and channel services. It routes by path alone, so the SDK's own URLs reach
// it through an HTTP proxy setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GameServer
{
    public static class GameServerApp
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var settings = new GameServerSettings();
            builder.Configuration.GetSection("GameServer").Bind(settings);
            builder.Services.AddSingleton(settings);
            builder.Services.AddSingleton(new GameState());
            builder.Services.AddRequestDecompression();
            builder.Services.AddResponseCompression(options => options.Providers.Add<GzipCompressionProvider>());

            var app = builder.Build();
            app.UseRequestDecompression();
            app.UseResponseCompression();
            var state = app.Services.GetRequiredService<GameState>();

            app.MapPost("/player/player2/", (HttpRequest request) => PlayerEvent(request, settings, state, null, null));
            app.MapPost("/player/player2/userId/{userId}", (HttpRequest request, string userId) => PlayerEvent(request, settings, state, userId, null));
            app.MapPost("/player/player2/userId/{userId}/sessionId/{sessionId}", (HttpRequest request, string userId, string sessionId) => PlayerEvent(request, settings, state, userId, sessionId));
            app.MapGet("/player/config/game/{version}", (string version) => Document(settings.GameConfigVersions, "gameConfigVersion", version));
            app.MapGet("/debug/universe/version/{version}", (string version) => Document(settings.UniverseVersions, "universeVersion", version));
            app.MapGet("/debug/artificialDelay/delayInMs/{delay:int}", async (int delay) =>
            {
                await Task.Delay(delay);
                return Results.Text("{\"delayInMs\":" + delay + "}", "application/json");
            });
            app.MapPost("/game-event/game3/userId/{userId}/sessionId/{sessionId}", (HttpRequest request, string userId, string sessionId) => GameEvents(request, settings, state, userId, sessionId));
            app.MapPost("/log/storeClientLog/userId/{userId}", async (HttpRequest request, string userId) =>
            {
                Directory.CreateDirectory(settings.LogFolder);
                var text = await new StreamReader(request.Body).ReadToEndAsync();
                await File.WriteAllTextAsync(Path.Combine(settings.LogFolder, userId + "-" + DateTime.UtcNow.Ticks + ".log"), text);
                return Results.Text("{}", "application/json");
            });
            app.MapPost("/events/userId/{userId}/sessionId/{sessionId}", (string userId, string sessionId) => LongPoll(settings, state, userId, sessionId));
            return app;
        }

        private static IResult Json(int status, JsonNode body)
        {
            return Results.Text(body.ToJsonString(), "application/json", null, status);
        }

        private static IResult Error(int status, string errorCode, string message)
        {
            return Json(status, new JsonObject { ["errorCode"] = errorCode, ["message"] = message });
        }

        private static IResult Document(List<string> known, string name, string version)
        {
            if (!known.Contains(version))
            {
                return Error(404, "version_not_yet_on_server", name + " " + version + " is not on the server");
            }
            return Json(200, new JsonObject { [name] = version, ["content"] = "stand-in " + name + " " + version });
        }

        private static IResult Success(JsonNode data)
        {
            return Json(200, new JsonObject { ["eventResult"] = new JsonObject { ["eventResultType"] = "SUCCESS", ["eventResponseData"] = data } });
        }

        private static JsonObject FailureDto(string failureType, string message)
        {
            return new JsonObject
            {
                ["failureType"] = failureType,
                ["failureData"] = new JsonObject { ["type"] = failureType, ["message"] = message }
            };
        }

        private static IResult Failure(string failureType, string message)
        {
            return Json(200, new JsonObject { ["eventResult"] = new JsonObject { ["eventResultType"] = "FAILURE", ["failure"] = FailureDto(failureType, message) } });
        }

        private static IResult Connected(GameState state, User user)
        {
            var userData = new JsonObject { ["userId"] = user.userId, ["sessionId"] = state.NewSession(user) };
            return Success(new JsonObject { ["userData"] = userData });
        }

        private static string Text(JsonNode data, string name)
        {
            var value = data?[name];
            return value == null ? null : value.GetValue<string>();
        }

        private static async Task<IResult> PlayerEvent(HttpRequest request, GameServerSettings settings, GameState state, string userId, string sessionId)
        {
            var playerEvent = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())?["playerEvent"];
            var type = Text(playerEvent, "playerEventType");
            var data = playerEvent?["playerEventData"];
            var user = state.Find(userId);
            var secretMatches = user != null && user.clientSecret == Text(data, "clientSecret");
            switch (type)
            {
                case "APP_START":
                    return Success(new JsonObject
                    {
                        ["status"] = IsBelow(Text(data, "appVersion"), settings.MinimumAppVersion) ? "force_client_update" : "ok",
                        ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture),
                        ["latestUniverseVersion"] = settings.LatestUniverseVersion,
                        ["latestClientGameConfigVersion"] = settings.LatestClientGameConfigVersion,
                        ["uploadLogs"] = settings.UploadLogs
                    });
                case "REGISTER_USER" when userId == null:
                    return Connected(state, state.NewUser(Text(data, "clientSecret")));
                case "CONNECT":
                    if (user == null)
                    {
                        return Failure("no_such_user", "No user " + userId);
                    }
                    return secretMatches ? Connected(state, user) : Failure("invalid_credentials", "Wrong client secret");
                case "SP_REGISTER_USER":
                    var username = Text(data, "spUsername");
                    lock (state.sync)
                    {
                        if (string.IsNullOrEmpty(username) || state.FindBy(u => u.username == username) != null)
                        {
                            return Failure("username_taken", "Username " + username + " is taken");
                        }
                        if (!secretMatches)
                        {
                            return Failure("invalid_credentials", "Wrong client secret");
                        }
                        user.username = username;
                        user.password = Text(data, "password");
                    }
                    return Connected(state, user);
                case "SP_CONNECT":
                    var account = state.FindBy(u => u.username != null && u.username == Text(data, "spUsername") && u.password == Text(data, "password"));
                    return account != null ? Connected(state, account) : Failure("invalid_credentials", "Wrong username or password");
                case "FB_CONNECT":
                    var facebookId = Text(data, "fbUserId");
                    var linked = state.FindBy(u => facebookId != null && u.facebookId == facebookId);
                    if (linked != null)
                    {
                        return Connected(state, linked);
                    }
                    if (!secretMatches || string.IsNullOrEmpty(facebookId))
                    {
                        return Failure("invalid_credentials", "Wrong client secret or no Facebook id");
                    }
                    user.facebookId = facebookId;
                    return Connected(state, user);
                case "GET_PLAYER":
                    var player = state.SessionUser(userId, sessionId);
                    if (player == null)
                    {
                        return Failure("invalid_session", "No such session");
                    }
                    lock (state.sync)
                    {
                        var events = new JsonArray(player.events.Select(e => e.DeepClone()).ToArray());
                        return Success(new JsonObject { ["player"] = new JsonObject { ["userId"] = player.userId, ["events"] = events } });
                    }
                default:
                    return Failure("unknown_player_event", "Unknown player event " + type);
            }
        }

        private static bool IsBelow(string appVersion, string minimumVersion)
        {
            Version app, minimum;
            return Version.TryParse(appVersion, out app) && Version.TryParse(minimumVersion, out minimum) && app < minimum;
        }

        private static async Task<IResult> GameEvents(HttpRequest request, GameServerSettings settings, GameState state, string userId, string sessionId)
        {
            var user = state.SessionUser(userId, sessionId);
            if (user == null)
            {
                return Error(401, "invalid_session", "No such session");
            }
            var gameEvents = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())?["gameEvents"]?.AsArray() ?? new JsonArray();
            foreach (var gameEvent in gameEvents)
            {
                var universeVersion = Text(gameEvent, "universeVersion");
                if (!settings.UniverseVersions.Contains(universeVersion))
                {
                    return Error(409, "missing_universe_version", "Universe " + universeVersion + " is not on the server");
                }
            }
            var results = new JsonArray();
            lock (state.sync)
            {
                foreach (var gameEvent in gameEvents)
                {
                    var eventId = Text(gameEvent, "eventId");
                    if (string.IsNullOrEmpty(Text(gameEvent, "gameEventType")))
                    {
                        results.Add(new JsonObject { ["eventId"] = eventId, ["eventResultType"] = "FAILURE", ["failure"] = FailureDto("invalid_event", "The event has no type") });
                        continue;
                    }
                    user.events.Add(new JsonObject
                    {
                        ["eventId"] = eventId,
                        ["gameEventType"] = Text(gameEvent, "gameEventType"),
                        ["eventData"] = gameEvent["eventData"]?.DeepClone()
                    });
                    results.Add(new JsonObject { ["eventId"] = eventId, ["eventResultType"] = "SUCCESS", ["eventResponseData"] = gameEvent["eventData"]?.DeepClone() });
                }
            }
            return Json(200, new JsonObject { ["eventResults"] = results });
        }

        /// <summary>
        /// Holds the request until the user has events accepted since the last poll, or the hold
        /// time is up, and answers those events (maybe none).
        /// </summary>
        private static async Task<IResult> LongPoll(GameServerSettings settings, GameState state, string userId, string sessionId)
        {
            var user = state.SessionUser(userId, sessionId);
            if (user == null)
            {
                return Error(401, "invalid_session", "No such session");
            }
            var until = DateTime.UtcNow.AddMilliseconds(settings.LongPollHoldMs);
            while (true)
            {
                lock (state.sync)
                {
                    if (user.events.Count > user.polledEvents || DateTime.UtcNow >= until)
                    {
                        var events = new JsonArray(user.events.Skip(user.polledEvents).Select(e => e.DeepClone()).ToArray());
                        user.polledEvents = user.events.Count;
                        return Json(200, events);
                    }
                }
                await Task.Delay(50);
            }
        }
    }
}
