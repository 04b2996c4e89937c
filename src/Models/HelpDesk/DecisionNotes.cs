/*
 * Turns a change-management decision into printable record data: its id goes to the base, the
 * reviewer's name is kept, and each note is added with a heading built from localized label 7972.
 */
using System.Web;

using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.Localization;

namespace TrackIt.Application.Web.SelfService.Models.HelpDesk
{
    public class DecisionNotes : PrintRecordData
    {
        public string ReviewerFullName { get; private set; }

        public DecisionNotes(Decision decision)
            : base(decision.Id)
        {
            this.ReviewerFullName = decision.DecisionReviewerFullName;
            // Uses the default localizer, looked up once and reused for every note.
            var labelFormat = Localization.GetDefaultLocalizer().GetLabelLocalized(7972);
            foreach (var note in decision.Notes)
            {
                this.Add(
                    string.Format(labelFormat, note.LocalizedCategory, note.CreatedDate.ToString("g"), note.CreatedBy),
                    note.Text
                );
            }
        }
    }
}
