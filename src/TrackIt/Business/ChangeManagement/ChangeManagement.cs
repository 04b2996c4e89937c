using System;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// Requests for change and their reviewers' decisions.
    /// </summary>
    public class ChangeManagement : IDisposable
    {
        private readonly SecurityCredentials _credentials;

        public ChangeManagement(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        /// <summary>
        /// The active decisions that wait on the reviewer, of requests that are still open.
        /// </summary>
        public int GetViewableDecisionCountForReviewer(DBSession session, int reviewerId)
        {
            return (int)(long)session.ExecuteScalar(
                "SELECT count(*) FROM decisions d JOIN requests_for_change r ON r.id = d.request_for_change_id " +
                "WHERE d.reviewer_id = @p0 AND d.is_active AND d.status IN (0, 1) AND r.status = 0 AND NOT r.is_cancelled",
                reviewerId);
        }

        public void Dispose()
        {
        }
    }
}
