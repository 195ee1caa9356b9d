/*
 * Starts one in-process game server for the whole test run and wraps the client SDK so a test can
 * drive it frame by frame. TestServer's static constructor builds and starts the app, takes its
 * GameState and settings from the service container, and routes HttpClient traffic through a proxy
 * at the server's address. SdkClient fills every game-side role ClientAPI asks for (coroutine
 * starter, state synchronizer, batch processor) by passing itself in. It records what the SDK
 * hands back in public lists for tests to inspect. Tests call Pump to run frames until a condition
 * holds, and Dispose to end the app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using GameServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Sytebex.ClientSdk;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.BatchResponse;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Managers.GameConfig;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon;
using UnityEngine;

namespace Sytebex.Tests
{
    /// <summary>
    /// The stand-in backend, started once in the test process on a free port; the HTTP proxy
    /// points at it, so the SDK's own URLs reach it.
    /// </summary>
    public static class TestServer
    {
        /// <summary>
        /// Shared by every test in the process, so a setting changed here stays changed until a
        /// test restores it.
        /// </summary>
        public static readonly WebApplication App;
        public static readonly GameState State;
        public static readonly GameServerSettings Settings;

        /// <summary>
        /// The runtime runs this once, before the first use of any member, so calling the empty
        /// Start is enough to trigger it; if it throws, the type stays unusable for the rest of the
        /// run.
        /// </summary>
        static TestServer()
        {
            App = GameServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            App.Start();
            State = App.Services.GetRequiredService<GameState>();
            Settings = App.Services.GetRequiredService<GameServerSettings>();
            // Every HttpClient that uses the default proxy now sends its requests to this server,
            // whatever host the SDK's URLs name.
            HttpClient.DefaultProxy = new WebProxy(App.Urls.First());
            // Plain http matches the scheme given in --urls above; the server has no TLS.
            ServiceEndpoint.protocol = "http";
        }

        /// <summary>
        /// Starts the server, once, before the first request.
        /// </summary>
        public static void Start()
        {
        }
    }

    /// <summary>
    /// The game's side, as a game joins the SDK: builds ClientAPI as the example does and records
    /// what the SDK hands back.
    /// </summary>
    public class SdkClient : MonoBehaviour, ICoroutineStarter, IGameStateSynchronizer, IBatchResponseProcesser, IDisposable
    {
        /// <summary>
        /// Carries the raw server string unchanged: DeserializeBatchResponse wraps it and
        /// ProcessBatchResponse unwraps it, so processedBatches holds exactly what arrived.
        /// </summary>
        public class BatchResponse : IBatchResponse
        {
            public string text;
        }

        public readonly ClientAPI api;
        public readonly EnvironmentData environment;
        public readonly ClientSaveData saveData;
        public readonly GameConfigVersionManager gameConfigs;
        /// <summary>
        /// One entry per SetProgression call, in order; Connected waits for the first one.
        /// </summary>
        public readonly List<string> progressions = new List<string>();
        public readonly List<string> processedBatches = new List<string>();
        /// <summary>
        /// One entry per onConnectCompleted; a null entry means the attempt succeeded.
        /// </summary>
        public readonly List<Error> connectResults = new List<Error>();
        public int progressionResets;

        public SdkClient(string gameVersion = "1.0.0", string environmentName = "dev")
        {
            // The server and proxy must exist before any SDK object below is created.
            TestServer.Start();
            environment = new EnvironmentData(environmentName, null);
            saveData = new ClientSaveData(environment);
            var endpoints = new ServiceEndpointData(environment);
            // WebSender gets this client as its coroutine owner, so requests run as this object's
            // coroutines and stop in Dispose.
            var playerEventSender = new PlayerEventSender(new WebSender(this), endpoints, saveData);
            // "gameconfig-1" is the built-in config version, given both to the version manager and
            // to ClientAPI.
            gameConfigs = new GameConfigVersionManager("gameconfig-1", environment.EnvironmentName);
            api = new ClientAPI(this, this, this, environment, endpoints, playerEventSender, saveData, "fb-app-id", gameVersion,
                "universe-1", "gameconfig-1", "tracking-key", gameConfigs);
            // Subscribed here so the result of the very first AppStart is recorded too.
            api.onConnectCompleted += error => connectResults.Add(error);
        }

        /// <summary>
        /// Returns false if the time runs out first; each frame runs the engine, then api.Update,
        /// then sleeps 5 ms.
        /// </summary>
        public bool Pump(Func<bool> until, double seconds = 10)
        {
            return TestDevice.RunFramesUntil(until, seconds, () => api.Update());
        }

        /// <summary>
        /// Returns this so it chains onto the constructor inside a using; a timeout throws, and the
        /// message includes the user manager's state.
        /// </summary>
        public SdkClient Connected()
        {
            api.AppStart();
            // Connecting ends with the first full sync.
            if (!Pump(() => api.IsConnected() && progressions.Count > 0))
            {
                throw new TimeoutException("not connected: " + api.Debug_GetUserManagerState());
            }
            return this;
        }

        public static GameEvent NewEvent(string type, string data, EventCallbackRaw callback = null, string universeVersion = "universe-1")
        {
            // Each event gets a fresh id and the current client time in milliseconds since 1970.
            return new GameEvent(data, IdGenerator.GenerateId(), type, TimeManager.CurrentClientTimeUtc().ToMillisSince1970(),
                universeVersion, "gameconfig-1", false, null, callback);
        }

        public Coroutine StartChildCoroutine(IEnumerator routine) { return StartCoroutine(routine); }
        public void SetProgression(string playerState) { progressions.Add(playerState); }
        public void ApplyEventData(string eventList) { }
        public void ResetProgression() { progressionResets++; }
        public void OnAnyServerGameResponse() { }
        /// <summary>
        /// The cast throws InvalidCastException for any response not made by
        /// DeserializeBatchResponse.
        /// </summary>
        public void ProcessBatchResponse(IBatchResponse batchResponse) { processedBatches.Add(((BatchResponse)batchResponse).text); }
        public bool WillUpdatePlayerState(IBatchResponse batchResponse) { return false; }
        public IBatchResponse DeserializeBatchResponse(string batchResponseString) { return new BatchResponse { text = batchResponseString }; }

        /// <summary>
        /// The app closes: its coroutines stop and the session is gone.
        /// </summary>
        public void Dispose()
        {
            StopAllCoroutines();
            // SessionId is set on the type, so it is shared; clearing it means the next client
            // starts without a session.
            SessionHandler.SessionId = null;
        }
    }
}
