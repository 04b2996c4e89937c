using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.Inventory
{
    public class Asset
    {
        public int Id { get; set; }

        /// <summary>
        /// The user that the asset is assigned to, or null.
        /// </summary>
        public User User { get; set; }

        public bool IsComputer { get; set; }

        public bool WasLocked { get; set; }
    }
}
