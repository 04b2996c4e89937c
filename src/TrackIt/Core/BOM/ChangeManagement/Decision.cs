/*
 * Records one reviewer's decision on a request for change, with its notes. Status drives both
 * derived properties, the display text and IsDecided. The notes list is created with the object
 * and cannot be replaced.
 */
using System.Collections.Generic;
using TrackIt.Core.BOM.Administration;
using TrackIt.Utility.Common;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A reviewer's decision on a request for change.
    /// </summary>
    public class Decision
    {
        public Decision()
        {
            Notes = new List<DecisionNote>();
        }

        public int Id { get; set; }

        public RequestForChange RequestForChange { get; set; }

        public User DecisionReviewer { get; set; }

        public string DecisionReviewerFullName
        {
            get { return DecisionReviewer.FullName; }
        }

        public DecisionStatusType Status { get; set; }

        public string LocalizedStatus
        {
            get { return StringUtility.ToWords(Status.ToString()); }
        }

        public bool IsActive { get; set; }

        public bool IsDecided
        {
            // Only Approved and Rejected count; Pending and InformationRequested do not.
            get { return Status == DecisionStatusType.Approved || Status == DecisionStatusType.Rejected; }
        }

        public List<DecisionNote> Notes { get; private set; }
    }
}
