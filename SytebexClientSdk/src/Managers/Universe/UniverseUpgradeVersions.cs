/*
 * Saved metadata naming the built-in universe version a downloaded upgrade applies to, and the
 * upgrade's version.
 */
namespace Sytebex.ClientSdk.Managers.Universe
{
    public class UniverseUpgradeVersions
    {
        public string upgradesFrom = null;

        public string upgradesTo = null;
    }
}
