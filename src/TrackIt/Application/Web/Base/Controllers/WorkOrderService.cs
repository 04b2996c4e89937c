/*
 * Turns a work order's fields into labeled text rows for printing. GetPrintRecordProperty looks
 * the field name up in the static FieldValues table, or sends Notes to the overridable
 * FormatNotes. It then formats the value with the culture of the controller's Localizer. Related
 * records that are missing yield null, which prints as empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.Base.Controllers
{
    public class WorkOrderService : TrackItControllerService
    {
        /// <summary>
        /// The fields that a work order shows, by the names that the site's configuration lists;
        /// Notes is shown through FormatNotes.
        /// </summary>
        private static readonly Dictionary<string, Func<WorkOrder, object>> FieldValues = new Dictionary<string, Func<WorkOrder, object>>
        {
            { "Summary", workOrder => workOrder.Summary },
            { "Status", workOrder => workOrder.Status.Name },
            { "Priority", workOrder => workOrder.Priority == null ? null : workOrder.Priority.Name },
            { "Type", workOrder => workOrder.Type == null ? null : workOrder.Type.Name },
            { "Category", workOrder => workOrder.Category == null ? null : workOrder.Category.Name },
            { "AssignedTechnician", workOrder => workOrder.AssignedTechnician == null ? null : workOrder.AssignedTechnician.Name },
            { "OpenDate", workOrder => workOrder.OpenDate },
            { "CompletionDate", workOrder => workOrder.EnteredCompletionDate }
        };

        public WorkOrderService(TrackItController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// The field's label and value, dates in the user's short or long date format.
        /// </summary>
        public PrintRecordProperty GetPrintRecordProperty(string fieldName, WorkOrder workOrder, bool useLongDateFormat)
        {
            // Any name other than Notes must be a key of FieldValues, or the lookup throws
            // KeyNotFoundException.
            object value = fieldName == "Notes" ? FormatNotes(workOrder.Notes) : FieldValues[fieldName](workOrder);
            // Only a boxed DateTime gets date formatting: "D" is the culture's long date, and "g"
            // is its short date with short time. A null value comes out of Convert.ToString as an
            // empty string.
            string text = value is DateTime ? ((DateTime)value).ToString(useLongDateFormat ? "D" : "g", Controller.Localizer.CultureInfo) : Convert.ToString(value, Controller.Localizer.CultureInfo);
            // The key keeps the raw field name. The label is that name passed through
            // StringUtility.ToWords, with a colon appended.
            return new PrintRecordProperty(fieldName, StringUtility.ToWords(fieldName) + ":", text);
        }

        protected virtual string FormatNotes(IEnumerable<WorkOrderNote> notes)
        {
            // Puts each note's text on its own line, in the order the collection yields them. An
            // empty collection gives an empty string.
            return string.Join(Environment.NewLine, notes.Select(note => note.Text));
        }
    }
}
