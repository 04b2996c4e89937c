/*
 * Formats work order notes as HTML for self-service users. FormatNotes drops private notes, orders
 * the rest newest first and joins them with <br>. FormatNote gives each note a header of date,
 * author and an optional category in parentheses, followed by its encoded text. Message notes get
 * a category that says how the service desk made contact; other notes use their category's
 * description.
 */
using System.Collections.Generic;
using System.Linq;

using System.Web;

using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;

namespace TrackIt.Application.Web.Base.Controllers
{
    public class SelfServiceWorkOrderService : WorkOrderService
    {
        public SelfServiceWorkOrderService(TrackItController controller)
            : base(controller)
        {
        }

        protected override string FormatNotes(IEnumerable<WorkOrderNote> notes)
        {
            // Private notes are filtered out before sorting. When no notes remain, the result is
            // an empty string.
            var formatedNotes = notes
                                    .Where(note => !note.IsPrivate)
                                    .OrderByDescending(note => note.CreatedDate)
                                    .Select(note => FormatNote(note));

            return string.Join("<br>", formatedNotes.ToArray());
        }

        private string FormatNote(WorkOrderNote note)
        {
            var localizer = this.Controller.Localizer;

            var category = string.Empty;
            var emailMessageNote = note as EmailMessageWorkOrderNote;

            if (emailMessageNote != null)
            {
                // A failed message is labelled as failed even when it was a text message, because
                // this branch requires a state other than Failed.
                if (emailMessageNote.IsTextMessage && note.MessageNoteState != MessageNoteState.Failed)
                {
                    category = localizer.GetLabelLocalized(8586); // The Service Desk sent a Text Message.
                }
                else if (note.MessageNoteState == MessageNoteState.Failed)
                {
                    category = localizer.GetLabelLocalized(8590); // The Service Desk failed to send a message.
                }
                else
                {
                    // A recipient type other than Email, Fax or Phone leaves the category empty,
                    // so the header gets no parenthesised part.
                    switch (emailMessageNote.RecipientType)
                    {
                        case RecipientType.Email:
                            category = localizer.GetLabelLocalized(8587); // The Service Desk sent an Email Message.
                            break;

                        case RecipientType.Fax:
                            category = localizer.GetLabelLocalized(8588); // The Service Desk sent a Fax Message.
                            break;

                        case RecipientType.Phone:
                            category = localizer.GetLabelLocalized(8589); // The Service Desk made a Phone call.
                            break;
                    }
                }
            }
            else if (note.Category != null && !string.IsNullOrEmpty(note.Category.LocalizedDescription))
            {
                // Encoded because it is inserted into header HTML; the localized message labels
                // above are inserted as they are.
                category = HttpUtility.HtmlEncode(note.Category.LocalizedDescription);
            }

            var header = string.Format(localizer.GetLabelLocalized(7980)
                                , note.CreatedDate.ToString("g")
                                , HttpUtility.HtmlEncode(note.CreatedBy)
                                , string.IsNullOrEmpty(category) ? string.Empty : string.Format(localizer.GetLabelLocalized(7981), category) // ({0})
                                );
            // Encoding comes before the newline swap, so the inserted <br> tags survive. Only
            // Environment.NewLine is replaced.
            var body = note.Text != null ? HttpUtility.HtmlEncode(note.Text).Replace(System.Environment.NewLine, "<br>") : string.Empty;

            return string.Format("<div class='note-header'>{0}</div>{1}", header, body);
        }
    }
}
