/*
 * Saves and loads text and JSON files by a name relative to a base folder, and every read and
 * write goes through the two static fields fullFilenameResolver and saveBacking. A missing file
 * gives null or false and a debug log rather than an exception. The JSON helpers build on Load, so
 * they use the same path resolution and existence check. LoadOrCreateJson returns a new instance
 * when nothing usable is stored.
 */
using System.IO;
using Sytebex.UnityCommon.Json;
using Sytebex.UnityCommon.Logging;
using Newtonsoft.Json;

namespace Sytebex.UnityCommon.File
{
    public static class SaveLoad
    {
        // access these two properties to mock save access for tests
        public static IFullFilenameResolver fullFilenameResolver = new UnityFullFilenameResolver();
        public static ISaveBacking saveBacking = new FileBacking();

        public static void SaveString(string filename, string data)
        {
            string path = fullFilenameResolver.GetFullFilename(filename);
            saveBacking.SaveTo(path, data);
        }
        
        public static void SaveJsonIgnoreDefaults<T>(string filename, T data) where T : class, new()
        {
            // DefaultValueHandling.Ignore leaves out members equal to their type's default, such
            // as 0, false or null.
            SaveString(filename, Sytebex.UnityCommon.Json.Json.SerializeIgnoreDefaults(data));
        }

        public static void SaveJson<T>(string filename, T data) where T : class, new()
        {
            var json = Sytebex.UnityCommon.Json.Json.SerializeObject(data);
            SaveString(filename, json);
        }

        public static string Load(string filename)
        {
            string path = fullFilenameResolver.GetFullFilename(filename);
            // ExistsAt is checked first because GetFrom on FileBacking or InMemoryBacking throws
            // for a missing path.
            if(saveBacking.ExistsAt(path))
            {
                return saveBacking.GetFrom(path);
            }
            else
            {
                SPLogger.LogDebug($"File not found: {filename}");
                return null;
            }
        }

        public static bool Delete(string filename)
        {
            string path = fullFilenameResolver.GetFullFilename(filename);
            // The existence check asks saveBacking, but the deletion goes through System.IO.File
            // at the resolved path.
            if(saveBacking.ExistsAt(path))
            {
                System.IO.File.Delete(path);
                return true;
            }
            else
            {
                SPLogger.LogDebug($"File not found: {filename}");
                return false;
            }
        }

        static T LoadJson<T>(string filename) where T : class, new()
        {
            var fileContents = Load(filename);
            if(fileContents != null)
            {
                // filename is passed only as a hint for the error log; a malformed file is logged
                // and the exception is thrown again.
                return Sytebex.UnityCommon.Json.Json.DeserializeObject<T>(fileContents, filename);
            }

            return null;
        }

        public static void LoadJson<T>(string filename, ref T data) where T : class, new()
        {
            var fileContents = Load(filename);
            if(fileContents != null)
            {
                try
                {
                    // PopulateObject overwrites only the members present in the JSON and leaves
                    // the other members of data as they were; when there is no file, data is not
                    // touched.
                    JsonConvert.PopulateObject(fileContents, data);
                }
                catch(System.Exception exc)
                {
                    SPLogger.LogError("Failed to populate object from file: " + filename);
                    throw exc;
                }
            }
        }

        public static T LoadOrCreateJson<T>(string filename) where T : class, new()
        {
            bool didCreate;
            return DoLoadOrCreateJson<T>(filename, out didCreate);
        }

        public static T LoadOrCreateJson<T>(string filename, out bool didCreate) where T : class, new()
        {
            return DoLoadOrCreateJson<T>(filename, out didCreate);
        }

        static T DoLoadOrCreateJson<T>(string filename, out bool didCreate) where T : class, new()
        {
            T json = LoadJson<T>(filename);
            didCreate = false;
            // Null covers both a missing file and a file whose JSON is the literal null. Either
            // way a new T is returned with didCreate true, and nothing is written back to storage.
            if(json == null)
            {
                didCreate = true;
                return System.Activator.CreateInstance<T>();
            }
            else
            {
                return json;
            }
        }

        public static string LoadOrGetDefaultString(string filename, string defaultValue)
        {
            var fileContents = Load(filename);
            return fileContents != null ? fileContents : defaultValue;
        }
    }
}
