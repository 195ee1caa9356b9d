/*
 * Stores text by path, either on disk or in a dictionary, behind one interface so SaveLoad can
 * swap the store without changing its callers.
 */
using System.IO;

namespace Sytebex.UnityCommon.File
{
    public interface ISaveBacking
    {
        void SaveTo(string path, string content);
        string GetFrom(string path);
        bool ExistsAt(string path);
    }

    public class FileBacking : ISaveBacking
    {
        public void SaveTo(string path, string content)
        {
            // GetDirectoryName removes the file name, so missing parent folders are created before
            // WriteAllText runs; WriteAllText overwrites any existing file at the path.
            string directory = Path.GetDirectoryName(path);
            if(!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            System.IO.File.WriteAllText(path, content);
        }

        public string GetFrom(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        public bool ExistsAt(string path)
        {
            return System.IO.File.Exists(path);
        }
    }

    public class InMemoryBacking : ISaveBacking
    {
        /// <summary>
        /// Keys are exact path strings, so saving again to the same path replaces the earlier
        /// content, and GetFrom on an unknown key throws KeyNotFoundException.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<string, string> storage = new System.Collections.Generic.Dictionary<string, string>();
        public void SaveTo(string path, string content)
        {
            storage[path] = content;
        }

        public string GetFrom(string path)
        {
            return storage[path];
        }

        public bool ExistsAt(string path)
        {
            return storage.ContainsKey(path);
        }
    }
}
