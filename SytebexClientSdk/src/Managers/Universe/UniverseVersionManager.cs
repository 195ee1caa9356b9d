/*
 * Stores downloaded universe files per environment next to the universe built into the app, and
 * decides which one is current. A metadata file records the built-in version an upgrade was
 * downloaded for and the upgrade's version. The upgrade counts only while that built-in version
 * still matches, so an app build with a new built-in version falls back to its own universe. On
 * construction every file except the metadata and the current version's file is deleted, and
 * storing a new version rewrites the metadata.
 */
using System.IO;
using Sytebex.UnityCommon.File;
using Sytebex.UnityCommon.Logging;

namespace Sytebex.ClientSdk.Managers.Universe
{
    public class UniverseVersionManager
    {
        private readonly string builtInVersion;
        private readonly string environmentName;
        private readonly UniverseUpgradeVersions universeUpgradeVersions;

        private string universionFilesPath
        {
            get { return Path.Combine(Path.Combine(PathHelper.GetPersistentDataPath(), "universions"), environmentName); }
        }

        private string universionMetaDataFilePath
        {
            get { return Path.Combine(universionFilesPath, "universionMeta.data"); }
        }

        private string GetFilename(string universeVersion)
        {
            return Path.Combine(universionFilesPath, universeVersion);
        }

        public string BuiltInVersion
        {
            get { return builtInVersion; }
        }

        public string GetLatestVersion()
        {
            // Example: metadata from "1.0" to "1.2" with built-in "1.0" gives "1.2"; after an app
            // update whose built-in version is "1.1", the same metadata gives "1.1".
            if (universeUpgradeVersions.upgradesFrom == builtInVersion)
            {
                if (!string.IsNullOrEmpty(universeUpgradeVersions.upgradesTo))
                {
                    return universeUpgradeVersions.upgradesTo;
                }
            }
            return builtInVersion;
        }

        public UniverseVersionManager(string builtInVersion, string environmentName)
        {
            this.builtInVersion = builtInVersion;
            this.environmentName = environmentName;
            // The folder must exist before the metadata is read and the folder is listed; a folder
            // that already exists is left as it is.
            Directory.CreateDirectory(universionFilesPath);

            universeUpgradeVersions = SaveLoad.LoadOrCreateJson<UniverseUpgradeVersions>(universionMetaDataFilePath);
            // Runs after the metadata is loaded, so the file kept is the upgrade for the current
            // built-in version; if there is none, every downloaded universe file is removed.
            RemoveNonFreshVersions();
        }

        private void RemoveNonFreshVersions()
        {
            var filesInUniversionsFolder = Directory.GetFiles(universionFilesPath);
            foreach (var file in filesInUniversionsFolder)
            {
                if (file != universionMetaDataFilePath && file != GetFilename(GetLatestVersion()))
                {
                    SPLogger.LogDebug("Removing old universion file: " + file);
                    System.IO.File.Delete(file);
                }
            }
        }

        public void SetUniverseForVersion(string universeVersion, string universe)
        {
            // The universe file is written before the metadata points to it. Files for older
            // versions stay until the next construction removes them.
            SaveLoad.SaveString(GetFilename(universeVersion), universe);
            universeUpgradeVersions.upgradesFrom = builtInVersion;
            universeUpgradeVersions.upgradesTo = universeVersion;
            SaveLoad.SaveJson(universionMetaDataFilePath, universeUpgradeVersions);
        }

        public string GetLatestUniverse()
        {
            var latestVersion = GetLatestVersion();

            if (latestVersion == builtInVersion)
            {
                // An empty string is returned when the built-in universe is current, since there
                // is no file for it; a missing upgrade file also gives an empty string.
                return "";
            }

            return SaveLoad.LoadOrGetDefaultString(GetFilename(latestVersion), "");
        }
    }
}
