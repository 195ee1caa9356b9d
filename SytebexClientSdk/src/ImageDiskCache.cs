/*
 * Keeps image bytes in a cache folder on disk, one file per identifier, and empties that folder
 * once it is more than a day old. The constructor creates the folder and then reads a timestamp
 * file that holds UTC ticks; when 24 hours have passed, every other file in the folder is deleted
 * and the timestamp is rewritten. Reads and writes name each file by passing the identifier
 * through ToGuid.
 */
using System;
using System.IO;
using Sytebex.Core.Extensions;
using Sytebex.UnityCommon.File;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk {
    public class ImageDiskCache {
        private readonly string imageCacheFolderPath = Path.Combine(PathHelper.GetCacheDataPath(), "thorimagecache");
        private readonly string cacheUpdateAtTimeFilename = "updateTime.file";
        private readonly int cacheHours = 24;

        public ImageDiskCache() {
            Directory.CreateDirectory(imageCacheFolderPath);
            ClearCacheIfExpired();
        }

        private void ClearCacheIfExpired() {
            var timeUpdateFilePath = Path.Combine(imageCacheFolderPath, cacheUpdateAtTimeFilename);

            if (!File.Exists(timeUpdateFilePath))
                File.WriteAllText(timeUpdateFilePath, TimeManager.CurrentClientTimeUtc().Ticks.ToString());
            else {
                var updateTimeText = File.ReadAllText(timeUpdateFilePath);
                // The file holds only a tick count, so it is trimmed and parsed back into a
                // DateTime for comparison with the current client UTC time.
                var lastUpdateTime = new DateTime(Convert.ToInt64(updateTimeText.Trim()));

                // Expiry is strict: a stamp written at 10:00 on one day clears the cache only on a
                // check after 10:00 the next day.
                if (lastUpdateTime.AddHours(cacheHours) < TimeManager.CurrentClientTimeUtc()) {
                    foreach (var file in Directory.GetFiles(imageCacheFolderPath)) {
                        // The timestamp file is skipped so only cached images are removed.
                        if (file != timeUpdateFilePath) {
                            File.Delete(file);
                        }
                    }
                    File.WriteAllText(timeUpdateFilePath, TimeManager.CurrentClientTimeUtc().Ticks.ToString());
                }
            }
        }

        public byte[] GetImageFromCache(string fileIdentifier) {
            var cachedFilePath = Path.Combine(imageCacheFolderPath, fileIdentifier.ToGuid().ToString());

            if (File.Exists(cachedFilePath))
                return File.ReadAllBytes(cachedFilePath);

            // Null signals a cache miss, which callers treat as a cue to download.
            return null;
        }

        public void SaveImageToCache(string fileIdentifier, byte[] imageBytes) {
            File.WriteAllBytes(Path.Combine(imageCacheFolderPath, fileIdentifier.ToGuid().ToString()), imageBytes);
        }
    }
}
