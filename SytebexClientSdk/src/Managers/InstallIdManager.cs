/*
 * Keeps one identifier per install. The first construction generates an ID and writes it to a file
 * named installid under the persistent data path. Later constructions read that file back, so the
 * value survives restarts.
 */
using System.IO;
using Sytebex.UnityCommon.File;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Managers
{
    public class InstallIdManager
    {
        private readonly string installId;
        
        public InstallIdManager()
        {
            installId = GetOrCreateInstallId();
        }

        public string InstallId
        {
            get{ return installId;}
        }

        private string GetOrCreateInstallId()
        {
            var filepath = Path.Combine(PathHelper.GetPersistentDataPath(), "installid");            
            if (System.IO.File.Exists(filepath))
            {
                // The file's contents are returned as read, with no trimming or validation.
                return System.IO.File.ReadAllText(filepath);
            }
            else
            {
                var generatedId = IdGenerator.GenerateId();
                System.IO.File.WriteAllText(filepath, generatedId);
                return generatedId;
            }
        }
    }
}
