/*
 * Maps a relative save name to an absolute path under PathHelper's persistent data folder; the
 * interface lets SaveLoad's resolver be replaced.
 */
using System.IO;

namespace Sytebex.UnityCommon.File
{
    public interface IFullFilenameResolver
    {
        string GetFullFilename(string filename);
    }

    public class UnityFullFilenameResolver : IFullFilenameResolver
    {
        public string GetFullFilename(string filename)
        {
            return Path.Combine(PathHelper.GetPersistentDataPath(), filename);
        }
    }
}
