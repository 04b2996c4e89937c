// Stand-in for the audit agent, which can't be had here: it records the audit request in the
// audit_requests table and answers its job number; no machine is audited.
using System;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.ServiceManagement
{
    public class ServiceManagement : IDisposable
    {
        private readonly SecurityCredentials _credentials;

        public ServiceManagement(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        public int RequestAuditMergeAssets(int[] assetIds, bool immediately)
        {
            using (DBSession session = DBSession.OpenNew(_credentials).Connect())
            {
                return (int)session.Execute(
                    "INSERT INTO audit_requests (asset_ids, immediately, requested_by) VALUES (@p0, @p1, @p2) RETURNING id",
                    assetIds, immediately, _credentials.PrincipalName);
            }
        }

        public void Dispose()
        {
        }
    }
}
