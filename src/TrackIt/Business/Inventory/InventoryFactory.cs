/*
 * Each call builds a new Inventory from the caller's credentials; no instance is cached or reused.
 */
using TrackIt.Core.Credential;

namespace TrackIt.Business.Inventory
{
    public static class InventoryFactory
    {
        public static Inventory GetInstance(SecurityCredentials credentials)
        {
            return new Inventory(credentials);
        }
    }
}
