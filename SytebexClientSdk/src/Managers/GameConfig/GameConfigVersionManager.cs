/*
 * Keeps game config files for each environment under the persistent data folder. A metadata file
 * records which downloaded version replaces the app's built-in one. Init creates the folder, loads
 * the metadata and deletes every file except the metadata and the latest version's file.
 * GetLatestVersion trusts the metadata only when it was written for the current built-in version;
 * metadata from another built-in version wipes the stored configs. SetGameConfigForVersion writes
 * a config and records it as the upgrade, so TryLoadLatestVersion reads that file afterwards.
 */
using System.IO;
using Sytebex.UnityCommon.File;
using Sytebex.UnityCommon.Logging;

namespace Sytebex.ClientSdk.Managers.GameConfig
{
    public class GameConfigVersionManager
    {
        string builtInVersion;
        string environmentName;
        /// <summary>
        /// Mirror of the meta file's contents; after Reset both fields are null, which reads as no
        /// upgrade recorded.
        /// </summary>
        private UpgradeVersion upgradeVersion;

        public GameConfigVersionManager(string builtInVersion, string environmentName)
        {
            Init(builtInVersion, environmentName);
        }

        /// <summary>
        /// Can run again to switch environment. The folder must exist before RemoveNonFreshVersions
        /// lists it, and the metadata must be loaded first, because the cleanup asks
        /// GetLatestVersion which file to keep.
        /// </summary>
        public void Init(string builtInVersion, string environmentName)
        {
            this.builtInVersion = builtInVersion;
            this.environmentName = environmentName;
            Directory.CreateDirectory(GetGameConfigsFilesPath());
            this.upgradeVersion = LoadMetaData();
            RemoveNonFreshVersions();
        }

        public void Reset()
        {
            RemoveAllGameConfigs();
            RemoveMetaData();
        }

        private string GetGameConfigsFilesPath()
        {
            // Gives persistent data path, then "gameconfigs", then the environment name, so each
            // environment keeps its own files and metadata.
            return Path.Combine(Path.Combine(PathHelper.GetPersistentDataPath(),"gameconfigs"), environmentName);
        }

        private string GetGameConfigMetaDataFilePath()
        {
            return Path.Combine(GetGameConfigsFilesPath(),"gameconfigmeta.data");
        }

        private string GetFilename(string gameConfigVersion)
        {
            // One file per version, named by the version string plus ".json".
            return Path.Combine(GetGameConfigsFilesPath(), gameConfigVersion + ".json");
        }

        public string BuiltInVersion
        {
            get
            {
                return builtInVersion;
            }
        }

        /// <summary>
        /// Example with built-in "1.0": metadata from "1.0" to "1.2" gives "1.2". From "1.0" with
        /// an empty target gives "1.0". From "0.9" (written under another built-in version) calls
        /// Reset and gives "1.0". From null gives "1.0" and removes nothing.
        /// </summary>
        public string GetLatestVersion()
        {
            if (upgradeVersion.upgradesFrom == builtInVersion)
            {
                if (!string.IsNullOrEmpty(upgradeVersion.upgradesTo))
                    return upgradeVersion.upgradesTo;
            }
            else if (upgradeVersion.upgradesFrom != null)
            {
                Reset();
            }
            return builtInVersion;
        }

        private void RemoveNonFreshVersions()
        {
            // Directory.GetFiles returns paths built on the folder path it is given, so the string
            // comparisons below match paths made by Path.Combine. The latest version is asked once
            // per file; a reset it triggers clears the metadata, so later iterations keep only the
            // built-in version's file name.
            string[] files = Directory.GetFiles(GetGameConfigsFilesPath());

            foreach (string file in files)
            {
                if (file != GetGameConfigMetaDataFilePath() && file != GetFilename(GetLatestVersion()))
                {
                    SPLogger.LogDebug("Removing: " + file);
                    System.IO.File.Delete(file);
                }
            }
        }

        private void RemoveAllGameConfigs()
        {
            string[] files = Directory.GetFiles(GetGameConfigsFilesPath());

            foreach (string file in files)
            {
                if (file != GetGameConfigMetaDataFilePath())
                {
                    SPLogger.LogDebug("Removing: " + file);
                    System.IO.File.Delete(file);
                }
            }
        }

        private void RemoveMetaData()
        {
            upgradeVersion.upgradesFrom = null;
            upgradeVersion.upgradesTo = null;
            SaveMetaData();
        }

        /// <summary>
        /// The config file is written before the metadata, so the metadata names a version only
        /// after its file was written. The previous upgrade's file stays on disk until the next
        /// Init.
        /// </summary>
        public void SetGameConfigForVersion(string gameConfigVersion, string gameConfig)
        {
            SaveGameConfig(gameConfigVersion, gameConfig);
            upgradeVersion.upgradesFrom = builtInVersion;
            upgradeVersion.upgradesTo = gameConfigVersion;
            SaveMetaData();
        }

        private void SaveGameConfig(string gameConfigVersion, string gameConfig)
        {
            SaveLoad.SaveString(GetFilename(gameConfigVersion), gameConfig);
        }

        private UpgradeVersion LoadMetaData()
        {
            return SaveLoad.LoadOrCreateJson<UpgradeVersion>(GetGameConfigMetaDataFilePath());
        }

        private void SaveMetaData()
        {
            SaveLoad.SaveJsonIgnoreDefaults(GetGameConfigMetaDataFilePath(), upgradeVersion);
        }

        public bool IsLatestBuiltInVersion()
        {
            return GetLatestVersion() == builtInVersion;
        }

        /// <summary>
        /// Reads the file for the latest version, passing the empty string to the loader as the
        /// fallback, which applies for example when the built-in version has no file saved here.
        /// </summary>
        public string TryLoadLatestVersion()
        {
            return SaveLoad.LoadOrGetDefaultString(GetFilename(GetLatestVersion()), "");
        }

        class UpgradeVersion
        {
            public string upgradesFrom;
            public string upgradesTo;
        }
    }
}
