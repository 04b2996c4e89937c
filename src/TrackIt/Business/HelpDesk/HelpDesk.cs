/*
 * Loads, saves, locks and closes help desk work orders in the TASKS table, and reads solutions for
 * search and display. GetWorkOrder reads an order into an Assignment or Incident with its notes,
 * user-defined fields and attachment rows. BuildWorkOrder, CalculateBilling and the Close methods
 * change it in memory, and PersistWorkOrder writes it back, inserting only notes that have no id
 * yet. The lock is a locked_by column holding the principal name, taken by GetWorkOrder and
 * released by UnlockWorkOrder. Attachment files live in file storage in per-id folders, while
 * their details go to work_order_attachments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Search;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Work orders, in the TASKS table, with their notes, attachments and recorded activities.
    /// </summary>
    public class HelpDesk : IDisposable
    {
        /// <summary>
        /// Name of the file storage repository that holds solution attachments, each solution in
        /// the folder FileStoragePath gives for its id.
        /// </summary>
        public const string SolutionRepository = "SolutionRepository";

        /// <summary>
        /// Repository for work order attachments; AddWorkOrderAttachment files them in the folder
        /// for the order id.
        /// </summary>
        private const string IncidentRepository = "IncidentRepository";

        /// <summary>
        /// Fixed TASKS columns, in the order PersistWorkOrder lists its values. The two lists are
        /// bound by position, so adding a column means adding its value at the same place.
        /// </summary>
        private static readonly string[] Columns =
        {
            "is_assignment", "summary", "requestor_id", "requestor_phone", "asset_id", "priority", "type", "sub_type", "category", "status", "is_closed",
            "assigned_technician", "closed_by", "charge", "open_date", "completion_date", "last_modified_by", "last_modified_date"
        };

        /// <summary>
        /// This order sets where each type's udf columns follow the fixed ones. Writing columns,
        /// writing values and reading them back all use this same order.
        /// </summary>
        private static readonly UserDefinedFieldType[] UserDefinedFieldTypes =
        {
            UserDefinedFieldType.Date, UserDefinedFieldType.Text, UserDefinedFieldType.Lookup, UserDefinedFieldType.Numeric, UserDefinedFieldType.Int
        };

        /// <summary>
        /// The kinds of note, by the number that the work_order_notes table stores.
        /// </summary>
        private static readonly Type[] NoteTypes =
        {
            typeof(IssueDescriptionWorkOrderNote), typeof(TechnicianWorkOrderNote), typeof(ResolutionWorkOrderNote), typeof(EmailMessageWorkOrderNote)
        };

        /// <summary>
        /// Its PrincipalName is the lock holder, the attachment author and the activity recorder.
        /// The credentials are also handed to the Administration and FileStorage factories.
        /// </summary>
        private readonly SecurityCredentials _credentials;

        public HelpDesk(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        /// <summary>
        /// Assigns the technician; with applyDefaults the order is open from now.
        /// </summary>
        public WorkOrder BuildWorkOrder(WorkOrder workOrder, TechnicianInfo technician, bool applyDefaults)
        {
            // The same object is changed and returned, not a copy.
            workOrder.AssignedTechnician = technician;
            // Without applyDefaults the order's status and open date stay as they are.
            if (applyDefaults)
            {
                workOrder.Status = WorkOrderStatus.Open;
                workOrder.OpenDate = DateTime.Now;
            }
            return workOrder;
        }

        /// <summary>
        /// Copies the requestor's stored contact details onto the order.
        /// </summary>
        public void HandleWorkOrderRequestorChanged(DBSession session, WorkOrder workOrder)
        {
            // A new Administration is made and disposed for this one lookup.
            using (var administration = AdministrationFactory.GetInstance(_credentials))
            {
                // Only the phone number is copied. Requestor.User must already be set, since its
                // Id is read.
                workOrder.Requestor.Phone.Number = administration.GetUser(session, workOrder.Requestor.User.Id).Phone.Number;
            }
        }

        /// <summary>
        /// The order is charged the assigned technician's rate.
        /// </summary>
        public void CalculateBilling(DBSession session, WorkOrder workOrder)
        {
            // The charge is the technician's rate as stored, with no time factor. The unboxing
            // cast needs the rate to come back as a decimal, and an assigned technician is
            // required.
            workOrder.Charge = (decimal)session.Execute("SELECT rate FROM technicians WHERE id = @p0", workOrder.AssignedTechnician.Id);
        }

        /// <summary>
        /// Inserts or updates the order with its new notes, in the session's transaction; while an
        /// auto-log activity is begun, the activity is recorded for it. Attachments are recorded
        /// as they are added.
        /// </summary>
        public void PersistWorkOrder(DBSession session, WorkOrder workOrder)
        {
            // Column list: the fixed columns, then one column per user-defined field the order
            // carries, type by type. Example: one Date field and two Text fields add udf_date1,
            // udf_text1 and udf_text2.
            string[] columns = Columns.Concat(UserDefinedFieldTypes.SelectMany(type => workOrder.UserDefinedFields[type].Select((field, index) => GetColumn(type, index)))).ToArray();
            // Values follow Columns exactly, then the field values in the same type and index
            // order as the column names. GetName turns a missing lookup into null, and a missing
            // requestor user gives a null requestor_id.
            object[] values = new object[]
            {
                workOrder is Assignment, workOrder.Summary, workOrder.Requestor.User == null ? (object)null : workOrder.Requestor.User.Id, workOrder.Requestor.Phone.Number,
                workOrder.AssetId, GetName(workOrder.Priority), GetName(workOrder.Type), GetName(workOrder.SubType), GetName(workOrder.Category), workOrder.Status.Name, workOrder.Status.IsClosed,
                GetName(workOrder.AssignedTechnician), GetName(workOrder.ClosedBy), workOrder.Charge, workOrder.OpenDate, workOrder.EnteredCompletionDate, GetName(workOrder.LastModifiedBy), workOrder.LastModifiedDate
            }.Concat(UserDefinedFieldTypes.SelectMany(type => workOrder.UserDefinedFields[type].Select(field => field.Value))).ToArray();
            // Id 0 marks a new order: the insert binds value i to @pi. The id that RETURNING gives
            // back is stored on the order, so the notes below can refer to it.
            if (workOrder.Id == 0)
            {
                workOrder.Id = (int)session.ExecuteChange(
                    "INSERT INTO TASKS (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select((column, index) => "@p" + index)) + ") RETURNING WOID",
                    values);
            }
            else
            {
                // For an update @p0 is the WOID, so every value moves up one place: column i is
                // set from @p(i+1). locked_by is not touched.
                session.ExecuteChange(
                    "UPDATE TASKS SET " + string.Join(", ", columns.Select((column, index) => column + " = @p" + (index + 1))) + " WHERE WOID = @p0",
                    new object[] { workOrder.Id }.Concat(values).ToArray());
            }
            // A note can sit in up to three of these lists, so Distinct keeps one copy of each,
            // and only notes without an id are inserted. ToList fixes the set before the loop
            // starts giving out ids.
            foreach (WorkOrderNote note in workOrder.Notes.Concat(workOrder.IssueDescriptionNotes).Concat(workOrder.IssueDescriptionAndTechnicianNotes).Where(note => note.Id == 0).Distinct().ToList())
            {
                var message = note as EmailMessageWorkOrderNote;
                // kind is the position of the note's exact runtime type in NoteTypes, the same
                // number AddNote uses to rebuild it. The category is stored by its localized
                // description. Recipient type and the text-message flag are filled only for email
                // notes.
                note.Id = (int)session.ExecuteChange(
                    "INSERT INTO work_order_notes (work_order_id, kind, text, is_private, category, created_by, created_date, message_state, recipient_type, is_text_message) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9) RETURNING id",
                    workOrder.Id, Array.IndexOf(NoteTypes, note.GetType()), note.Text, note.IsPrivate, note.Category == null ? null : note.Category.LocalizedDescription,
                    note.CreatedBy, note.CreatedDate, (int)note.MessageNoteState, message == null ? (object)null : (int)message.RecipientType, message != null && message.IsTextMessage);
            }
            // The activity is written on every save while the session carries one. It comes after
            // the order so that a new order's id is known.
            if (session.AutoLogActivity != null)
            {
                session.ExecuteChange("INSERT INTO work_order_activities (work_order_id, activity, recorded_by) VALUES (@p0, @p1, @p2)", workOrder.Id, session.AutoLogActivity, _credentials.PrincipalName);
            }
        }

        public WorkOrder GetWorkOrder(DBSession session, int id)
        {
            // Reads the order without taking its lock, so WasLocked comes back false.
            return GetWorkOrder(session, id, false);
        }

        /// <summary>
        /// With lockWorkOrder, the order's lock is taken at once for this principal, unless another
        /// principal holds it; WasLocked tells which, and LockedBy names the holder.
        /// </summary>
        public WorkOrder GetWorkOrder(DBSession session, int id, bool lockWorkOrder)
        {
            if (lockWorkOrder)
            {
                // The lock is taken only when it is free or already this principal's. It runs
                // before the read so that locked_by below shows the outcome.
                session.Execute("UPDATE TASKS SET locked_by = @p1 WHERE WOID = @p0 AND (locked_by IS NULL OR locked_by = @p1)", id, _credentials.PrincipalName);
            }
            DataRow row = session.QueryRow("SELECT * FROM TASKS WHERE WOID = @p0", id, "Work order");
            // is_assignment picks the subclass; PersistWorkOrder writes this flag from the
            // object's type.
            WorkOrder workOrder = (bool)row["is_assignment"] ? (WorkOrder)new Assignment() : new Incident();
            workOrder.Id = id;
            workOrder.Summary = row["summary"] as string;
            // A stored requestor is loaded in full through Administration; with none,
            // Requestor.User stays as the new order has it.
            if (!row.IsNull("requestor_id"))
            {
                using (var administration = AdministrationFactory.GetInstance(_credentials))
                {
                    workOrder.Requestor.User = administration.GetUser(session, (int)row["requestor_id"]);
                }
            }
            workOrder.Requestor.Phone.Number = row["requestor_phone"] as string;
            workOrder.AssetId = row["asset_id"] as int?;
            workOrder.Priority = row.IsNull("priority") ? null : new PriorityInfo((string)row["priority"]);
            workOrder.Type = row.IsNull("type") ? null : new WorkOrderTypeInfo((string)row["type"]);
            workOrder.SubType = row.IsNull("sub_type") ? null : new WorkOrderTypeInfo((string)row["sub_type"]);
            workOrder.Category = row.IsNull("category") ? null : new WorkOrderTypeInfo((string)row["category"]);
            // status, is_closed, charge and open_date are cast directly, so a null in any of them
            // makes the read throw InvalidCastException.
            workOrder.Status = new WorkOrderStatus((string)row["status"], (bool)row["is_closed"]);
            workOrder.AssignedTechnician = row.IsNull("assigned_technician") ? null : new TechnicianInfo((string)row["assigned_technician"]);
            workOrder.ClosedBy = row.IsNull("closed_by") ? null : new TechnicianInfo((string)row["closed_by"]);
            workOrder.LastModifiedBy = row.IsNull("last_modified_by") ? null : new TechnicianInfo((string)row["last_modified_by"]);
            workOrder.Charge = (decimal)row["charge"];
            workOrder.OpenDate = (DateTime)row["open_date"];
            workOrder.EnteredCompletionDate = row["completion_date"] as DateTime?;
            workOrder.LastModifiedDate = row["last_modified_date"] as DateTime?;
            workOrder.LockedBy = row["locked_by"] as string;
            // WasLocked is true only when the lock was asked for and the holder is now this
            // principal. Example: locked_by already set to another principal leaves it false, with
            // LockedBy naming that principal.
            workOrder.WasLocked = lockWorkOrder && workOrder.LockedBy == _credentials.PrincipalName;
            foreach (UserDefinedFieldType type in UserDefinedFieldTypes)
            {
                // The number of fields read per type comes from the UserDefinedFields lists of the
                // freshly created order, not from the table. Column names come from GetColumn as
                // when saving, and DBNull becomes null.
                for (int index = 0; index < workOrder.UserDefinedFields[type].Count; index++)
                {
                    object value = row[GetColumn(type, index)];
                    workOrder.UserDefinedFields[type][index].Value = value == DBNull.Value ? null : value;
                }
            }
            // Notes come in id order, and AddNote also files them into the typed lists.
            foreach (DataRow noteRow in session.Query("SELECT * FROM work_order_notes WHERE work_order_id = @p0 ORDER BY id", id).Rows)
            {
                AddNote(workOrder, noteRow);
            }
            // Attachment details come from the work_order_attachments rows; the files in storage
            // are not read.
            foreach (DataRow attachmentRow in session.Query("SELECT * FROM work_order_attachments WHERE work_order_id = @p0 ORDER BY id", id).Rows)
            {
                workOrder.Attachments.Add(new WorkOrderAttachment
                {
                    Name = (string)attachmentRow["name"],
                    Size = (int)attachmentRow["size"],
                    CreatedBy = attachmentRow["created_by"] as string,
                    CreationDate = (DateTime)attachmentRow["creation_date"],
                    LastModifiedBy = attachmentRow["last_modified_by"] as string,
                    LastModifiedDate = (DateTime)attachmentRow["last_modified_date"]
                });
            }
            return workOrder;
        }

        public void UnlockWorkOrder(DBSession session, WorkOrder workOrder)
        {
            // Clears the lock only when this principal holds it; WasLocked is reset on the object
            // either way.
            session.Execute("UPDATE TASKS SET locked_by = NULL WHERE WOID = @p0 AND locked_by = @p1", workOrder.Id, _credentials.PrincipalName);
            workOrder.WasLocked = false;
        }

        public WorkOrderInfo GetWorkOrderInfo(DBSession session, int id)
        {
            // Only the summary is read.
            return new WorkOrderInfo { Summary = session.QueryRow("SELECT summary FROM TASKS WHERE WOID = @p0", id, "Work order")["summary"] as string };
        }

        public WorkOrderStatus GetClosedWorkOrderStatus(DBSession session)
        {
            // Returns the fixed Closed status; the session is not used.
            return WorkOrderStatus.Closed;
        }

        public void CloseIncident(DBSession session, Incident incident, WorkOrderStatus status, DateTime? completionDate, TechnicianInfo technician, WorkOrderNote resolutionNote)
        {
            Close(incident, status, completionDate, technician, resolutionNote);
        }

        public void CloseAssignment(DBSession session, Assignment assignment, WorkOrderStatus status, DateTime? completionDate, TechnicianInfo technician, WorkOrderNote resolutionNote, bool isPrivateResolution)
        {
            // The assignment's resolution privacy is set from the flag, while CloseIncident keeps
            // the note's own IsPrivate.
            resolutionNote.IsPrivate = isPrivateResolution;
            Close(assignment, status, completionDate, technician, resolutionNote);
        }

        /// <summary>
        /// Stores the file in file storage, in the order's folder, and records it in the order's
        /// attachment list.
        /// </summary>
        public void AddWorkOrderAttachment(DBSession session, int workOrderId, string name, FileContent content)
        {
            // The file is stored before its row is inserted, so a failing insert leaves the stored
            // file without a row.
            using (FileStorage fileStorage = FileStorageFactory.GetInstance(_credentials))
            {
                fileStorage.Store(IncidentRepository, FileStoragePath.GetFileStoragePath(workOrderId), name, content);
            }
            // size is the content's byte count, and @p3 fills both created_by and last_modified_by
            // with the principal name.
            session.ExecuteChange(
                "INSERT INTO work_order_attachments (work_order_id, name, size, created_by, last_modified_by) VALUES (@p0, @p1, @p2, @p3, @p3)",
                workOrderId, name, content.Data.Length, _credentials.PrincipalName);
        }

        /// <summary>
        /// A search, on a connection of its own, of the approved, public solutions whose summary or
        /// text holds the term.
        /// </summary>
        public SearchHandler SearchSolutions(DBSession session, string searchTerm)
        {
            // The query runs inside the delegate that SearchHandler is given. It uses a session
            // opened from the caller's credentials and disposed when the query returns. The term
            // is wrapped in % for a substring match and ILIKE ignores case; a % or _ in the term
            // acts as a wildcard.
            return new SearchHandler(() =>
            {
                using (DBSession searchSession = DBSession.OpenNew(session.Credentials).Connect())
                {
                    return searchSession.Query(
                        "SELECT SOLUTIONID, SUMMARY FROM SOLUTION WHERE is_approved AND NOT is_private AND (SUMMARY ILIKE @p0 OR solution_text ILIKE @p0) ORDER BY SOLUTIONID",
                        "%" + searchTerm + "%");
                }
            });
        }

        /// <summary>
        /// The solutions that the search found: a table of SOLUTIONID and SUMMARY.
        /// </summary>
        public DataSet GetEndUserSolutionSearchResults(DBSession session, SearchHandler search)
        {
            var results = new DataSet();
            // The search's Results table is placed in a new DataSet as its only table.
            results.Tables.Add(search.Results);
            return results;
        }

        public KnowledgeBaseSearchHandler SearchKnowledgeBase(string searchTerm, bool matchWholeTerm)
        {
            // Only wraps the term and the whole-term flag; KnowledgeBaseSearchHandler does the
            // search itself.
            return new KnowledgeBaseSearchHandler(searchTerm, matchWholeTerm);
        }

        public DataTable GetKnowledgeBaseSearchResults(KnowledgeBaseSearchHandler search)
        {
            return search.Results;
        }

        /// <summary>
        /// The solution's HTML.
        /// </summary>
        public string GetSolutionPreview(DBSession session, int id)
        {
            // solution_text is cast directly, so a null in it throws InvalidCastException.
            return (string)session.QueryRow("SELECT solution_text FROM SOLUTION WHERE SOLUTIONID = @p0", id, "Solution")["solution_text"];
        }

        public SolutionInfo GetSolutionInfo(DBSession session, int id)
        {
            return ReadSolution(session, id, new SolutionInfo());
        }

        /// <summary>
        /// The solution with the attachments that file storage holds for it.
        /// </summary>
        public Solution GetSolution(DBSession session, int id)
        {
            Solution solution = ReadSolution(session, id, new Solution());
            using (FileStorage fileStorage = FileStorageFactory.GetInstance(_credentials))
            {
                // Attachments are listed from the files in the solution's folder of
                // SolutionRepository, each with its name and length.
                solution.Attachments.AddRange(fileStorage.GetFiles(SolutionRepository, FileStoragePath.GetFileStoragePath(id)).Select(file => new SolutionAttachment { Name = file.Name, Size = file.Length }));
            }
            return solution;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// GetSolutionInfo and GetSolution share this through the generic parameter. Only
        /// is_private is read into the given object, which is then returned.
        /// </summary>
        private static T ReadSolution<T>(DBSession session, int id, T solution) where T : SolutionInfo
        {
            solution.IsPrivate = (bool)session.QueryRow("SELECT is_private FROM SOLUTION WHERE SOLUTIONID = @p0", id, "Solution")["is_private"];
            return solution;
        }

        /// <summary>
        /// The order is completed when it was entered as completed, else now.
        /// </summary>
        private static void Close(WorkOrder workOrder, WorkOrderStatus status, DateTime? completionDate, TechnicianInfo technician, WorkOrderNote resolutionNote)
        {
            workOrder.Status = status;
            // A null completionDate becomes the current local time.
            workOrder.EnteredCompletionDate = completionDate ?? DateTime.Now;
            workOrder.ClosedBy = technician;
            // Close changes only the object; nothing is written until PersistWorkOrder, which
            // inserts the resolution note while its Id is 0.
            workOrder.Notes.Add(resolutionNote);
        }

        private static void AddNote(WorkOrder workOrder, DataRow row)
        {
            // kind indexes NoteTypes, and the note is built through the constructor that takes the
            // creator's name.
            var note = (WorkOrderNote)Activator.CreateInstance(NoteTypes[(int)row["kind"]], (string)row["created_by"]);
            note.Id = (int)row["id"];
            note.Text = row["text"] as string;
            note.IsPrivate = (bool)row["is_private"];
            // Only LocalizedDescription is restored on the category, since that is all
            // PersistWorkOrder stores.
            note.Category = row.IsNull("category") ? null : new WorkOrderNoteCategory { LocalizedDescription = (string)row["category"] };
            note.CreatedDate = (DateTime)row["created_date"];
            note.MessageNoteState = (MessageNoteState)(int)row["message_state"];
            var message = note as EmailMessageWorkOrderNote;
            // Recipient type and text flag exist only for email notes, matching what
            // PersistWorkOrder writes.
            if (message != null)
            {
                message.RecipientType = (RecipientType)(int)row["recipient_type"];
                message.IsTextMessage = (bool)row["is_text_message"];
            }
            // Every note goes into Notes. An issue description note is also added to both typed
            // lists, and a technician note to the combined list, so one note can be in three
            // lists.
            workOrder.Notes.Add(note);
            if (note is IssueDescriptionWorkOrderNote)
            {
                workOrder.IssueDescriptionNotes.Add((IssueDescriptionWorkOrderNote)note);
            }
            if (note is IssueDescriptionWorkOrderNote || note is TechnicianWorkOrderNote)
            {
                workOrder.IssueDescriptionAndTechnicianNotes.Add(note);
            }
        }

        private static string GetColumn(UserDefinedFieldType type, int index)
        {
            // Column names count from 1: Text at index 0 gives udf_text1, and Numeric at index 2
            // gives udf_numeric3.
            return "udf_" + type.ToString().ToLowerInvariant() + (index + 1);
        }

        /// <summary>
        /// The GetName overloads give null for a missing value, so the column is written as null.
        /// </summary>
        private static string GetName(PriorityInfo priority)
        {
            return priority == null ? null : priority.Name;
        }

        private static string GetName(WorkOrderTypeInfo type)
        {
            return type == null ? null : type.Name;
        }

        private static string GetName(TechnicianInfo technician)
        {
            return technician == null ? null : technician.Name;
        }
    }
}
