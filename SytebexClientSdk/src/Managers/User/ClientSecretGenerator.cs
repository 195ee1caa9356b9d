/*
 * Produces a client secret by calling IdGenerator.GenerateId, the same call InstallIdManager uses.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Managers.User
{
    public static class ClientSecretGenerator
    {
        public static string GenerateClientSecret()
        {
            return IdGenerator.GenerateId();
        }
    }
}
