/*
 * Reads assets from the WORKSTAT table with their user: either a user's primary asset, or one
 * asset by id with its lock optionally taken for the current principal. Both reads go through
 * ReadAssets, which builds each Asset and sets WasLocked from the stored lock holder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// Assets, in the WORKSTAT table.
    /// </summary>
    public class Inventory : IDisposable
    {
        private readonly SecurityCredentials _credentials;

        public Inventory(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        /// <summary>
        /// The asset of the user that is marked primary.
        /// </summary>
        public bool TryGetPrimaryAsset(DBSession session, User user, out Asset asset)
        {
            // If several of the user's assets are marked primary, the first row returned is used,
            // and no ORDER BY fixes which one. A user without one gives false and a null asset.
            asset = ReadAssets(session, "w.user_id = @p0 AND w.is_primary", user.Id).FirstOrDefault();
            return asset != null;
        }

        /// <summary>
        /// With lockAsset, the asset's lock is taken for this principal unless another holds it;
        /// WasLocked tells which.
        /// </summary>
        public Asset GetAsset(DBSession session, int id, bool lockAsset)
        {
            if (lockAsset)
            {
                // The lock is taken only when it is free or already this principal's. It runs
                // before the read so that WasLocked reflects it.
                session.Execute("UPDATE WORKSTAT SET locked_by = @p1 WHERE WS_NUM = @p0 AND (locked_by IS NULL OR locked_by = @p1)", id, _credentials.PrincipalName);
            }
            Asset asset = ReadAssets(session, "w.WS_NUM = @p0", id).FirstOrDefault();
            if (asset == null)
            {
                throw new ObjectNotFoundException("Asset", id);
            }
            return asset;
        }

        public void Dispose()
        {
        }

        private IEnumerable<Asset> ReadAssets(DBSession session, string condition, object value)
        {
            // WasLocked is true whenever this principal holds the lock, even when GetAsset was
            // called without lockAsset.
            return session.Query("SELECT w.WS_NUM, w.is_computer, w.locked_by, u.id, u.full_name FROM WORKSTAT w LEFT JOIN users u ON u.id = w.user_id WHERE " + condition, value)
                .AsEnumerable()
                .Select(row => new Asset
                {
                    Id = (int)row["ws_num"],
                    IsComputer = (bool)row["is_computer"],
                    User = row.IsNull("id") ? null : new User { Id = (int)row["id"], FullName = (string)row["full_name"] },
                    WasLocked = row["locked_by"] as string == _credentials.PrincipalName
                });
        }
    }
}
