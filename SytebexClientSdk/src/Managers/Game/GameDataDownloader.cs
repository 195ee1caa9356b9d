/*
 * Fetches universe and game config JSON for a requested version from the game service and passes
 * the result to the matching version manager, which stores it as the latest version. Each kind of
 * download has its own in-flight flag, so at most one universe request and one game config request
 * run at a time, and later requests are dropped rather than queued. A request for an empty
 * version, or for one the managers already hold, returns without a network call. The flag is
 * cleared in the callback whatever the outcome, so a failed download can be retried by calling
 * again.
 */
using Sytebex.ClientSdk.Managers.GameConfig;
using Sytebex.ClientSdk.Managers.Universe;
using Sytebex.ClientSdk.Web;
using Sytebex.UnityCommon.Logging;

namespace Sytebex.ClientSdk.Managers.Game
{
    public class GameDataDownloader
    {
        private readonly GameServiceClient gameServiceClient;
        private readonly UniverseVersionManager universeVersionManager;
        private readonly GameConfigVersionManager gameConfigVersionManager;

        /// <summary>
        /// True from the request until its callback runs; while it is true, DownloadUniverse
        /// ignores every call, even one for a different version.
        /// </summary>
        private bool downloadingUniverse;
        private bool downloadingGameConfig;

        public GameDataDownloader(GameServiceClient gameServiceClient, UniverseVersionManager universeVersionManager, GameConfigVersionManager gameConfigVersionManager)
        {
            this.gameServiceClient = gameServiceClient;
            this.universeVersionManager = universeVersionManager;
            this.gameConfigVersionManager = gameConfigVersionManager;
        }

        public void DownloadUniverse(string universeVersion)
        {
            if (downloadingUniverse)
            {
                return;
            }
            
            if(string.IsNullOrEmpty(universeVersion))
            {
                return;
            }
            // A version equal to the built-in one or to the stored upgrade needs no fetch. For
            // example, with built-in "a" and stored upgrade "b", requests for "a" or "b" return
            // here and only a third version reaches the service.
            if (universeVersion == universeVersionManager.BuiltInVersion || universeVersion == universeVersionManager.GetLatestVersion())
            {
                SPLogger.LogDebug($"Skipping download of existing universe: {universeVersion}");
                return;
            }
            downloadingUniverse = true;
            gameServiceClient.GetUniverse(universeVersion, (universeJson, error) =>
            {
                downloadingUniverse = false;
                
                if (error == null)
                {
                    // Only a successful response is stored; on error nothing changes, and the flag
                    // reset above allows a later retry.
                    universeVersionManager.SetUniverseForVersion(universeVersion, universeJson);
                }
            });
        }

        public void DownloadGameConfig(string gameConfigVersion)
        {
            if (downloadingGameConfig)
            {
                return;
            }
            if(string.IsNullOrEmpty(gameConfigVersion))
            {
                return;
            }
            // If the latest version is not the built-in one but the built-in version is what was
            // asked for, the manager is reset and nothing is downloaded.
            if (!gameConfigVersionManager.IsLatestBuiltInVersion() && gameConfigVersion == gameConfigVersionManager.BuiltInVersion)
            {
                gameConfigVersionManager.Reset();
                return;
            }
            // A request for the version already marked latest needs no download.
            if (gameConfigVersionManager.GetLatestVersion() == gameConfigVersion)
            {
                return;
            }
            downloadingGameConfig = true;
            gameServiceClient.GetGameConfig(gameConfigVersion, (gameConfigJson, error) =>
            {
                downloadingGameConfig = false;
                if (error == null)
                {
                    gameConfigVersionManager.SetGameConfigForVersion(gameConfigVersion, gameConfigJson);
                }
            });
        }
    }
}
