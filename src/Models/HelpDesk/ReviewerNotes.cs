/*
 * Builds a list with one DecisionNotes per decision of a change request that has at least one
 * note, in decision order; otherwise the list stays empty.
 */
using System.Collections.Generic;
using TrackIt.Core.BOM.ChangeManagement;

namespace TrackIt.Application.Web.SelfService.Models.HelpDesk
{
    public class ReviewerNotes : List<DecisionNotes>
    {
        public ReviewerNotes(RequestForChange requestForChange)
        {
            foreach (var decision in requestForChange.Decisions)
            {
                if (decision.Notes != null && decision.Notes.Count > 0)
                {
                    Add(new DecisionNotes(decision));
                }
            }
        }
    }
}
