// The example: a console "game" that drives the SDK against the stand-ins. Start the stand-in
// backend first and point HTTP_PROXY at it (see README).
using System;
using System.Collections;
using System.Threading;
using Sytebex.ClientSdk;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.BatchResponse;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Managers.GameConfig;
using Sytebex.ClientSdk.Web;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon;
using UnityEngine;

/// <summary>
/// Fills every game-side role the SDK is given: it starts coroutines, receives synced state and
/// reads batch responses. Most of these callbacks only print a line or do nothing.
/// </summary>
class Game : MonoBehaviour, ICoroutineStarter, IGameStateSynchronizer, IBatchResponseProcesser
{
    public Coroutine StartChildCoroutine(IEnumerator routine) { return StartCoroutine(routine); }
    public void SetProgression(string playerState) { Console.WriteLine("GAME: synced player state " + playerState); }
    public void ApplyEventData(string eventList) { }
    public void ResetProgression() { Console.WriteLine("GAME: progression reset"); }
    public void OnAnyServerGameResponse() { }
    public void ProcessBatchResponse(IBatchResponse batchResponse) { Console.WriteLine("GAME: batch processed"); }
    /// <summary>
    /// Every batch response counts as not touching player state. Whatever the batch string holds,
    /// it becomes the same empty BatchResponse below.
    /// </summary>
    public bool WillUpdatePlayerState(IBatchResponse batchResponse) { return false; }
    public IBatchResponse DeserializeBatchResponse(string batchResponseString) { return new BatchResponse(); }
    class BatchResponse : IBatchResponse { }

    static void Main()
    {
        var game = new Game();
        // A fresh install on every run.
        AndroidDevice.folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sytebex-example-" + IdGenerator.GenerateId());
        ServiceEndpoint.protocol = "http";
        var environment = new EnvironmentData("dev", null);
        var saveData = new ClientSaveData(environment);
        var endpoints = new ServiceEndpointData(environment);
        // The same saveData and endpoints instances go to both the event sender and the ClientAPI,
        // so the two share them.
        var playerEventSender = new PlayerEventSender(new WebSender(game), endpoints, saveData);
        // The universe and game config version strings here match the ones each game event below
        // carries.
        var api = new ClientAPI(game, game, game, environment, endpoints, playerEventSender, saveData, "fb-app-id", "1.0.0",
            "universe-1", "gameconfig-1", "tracking-key", new GameConfigVersionManager("gameconfig-1", environment.EnvironmentName));
        // The handler is attached before AppStart so it is already in place for the connect
        // result. A null error adds nothing to the printed line.
        api.onConnectCompleted += error => Console.WriteLine("GAME: connected as " + api.GetLoginUser().userId + (error == null ? "" : " error " + error.GetErrorMessage()));
        api.AppStart();
        // Runs frames until IsConnected is true, or gives up without error after 30 seconds.
        Run(api, () => api.IsConnected());

        // Counts answered events; the wait below ends once both events have answered.
        var answered = 0;
        for (var i = 1; i <= 2; i++)
        {
            // Declared inside the loop, so each callback captures its own id and not the last one.
            var eventId = IdGenerator.GenerateId();
            // Event i carries i*10 coins, for example {"coins":20} on the second pass. Its time is
            // the client clock in Unix milliseconds.
            api.SendGameEvent(new GameEvent("{\"coins\":" + (i * 10) + "}", eventId, "COLLECT_COINS", TimeManager.CurrentClientTimeUtc().ToMillisSince1970(),
                "universe-1", "gameconfig-1", false, null, (data, error) =>
                {
                    Console.WriteLine("GAME: event " + eventId + " accepted with " + data + (error == null ? "" : " error " + error.GetErrorMessage()));
                    answered++;
                }), true);
        }
        Run(api, () => answered == 2);
        api.SyncGameStateFromServer();
        // With minSeconds 2, frames keep running for at least two seconds even when sync is
        // already Ok and the queue already empty. The 30-second cap still applies.
        Run(api, () => api.GetSyncStatus() == SyncStatus.Ok && api.GetGameEventQueueSize() == 0, 2);
    }

    /// <summary>
    /// The frame loop: one engine frame, then ClientAPI.Update(), until done or the time is up.
    /// </summary>
    static void Run(ClientAPI api, Func<bool> done, double minSeconds = 0)
    {
        var start = DateTime.UtcNow;
        // Loops while the condition is false or minSeconds has not yet passed, but never past 30
        // seconds. For example, if done turns true at 0.5 s with minSeconds 2, the loop still runs
        // to 2 s.
        while ((!done() || (DateTime.UtcNow - start).TotalSeconds < minSeconds) && (DateTime.UtcNow - start).TotalSeconds < 30)
        {
            Engine.RunFrame();
            api.Update();
            // The 10 ms pause between passes allows at most about 100 frames a second.
            Thread.Sleep(10);
        }
    }
}
