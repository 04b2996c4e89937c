/*
 * Serves a self-service portal's work-order actions for the signed-in user: creating a work order,
 * reading or printing one, adding files or notes, closing it, and handling change-request
 * decisions. Each action connects `DatabaseSession` and uses a short-lived `HelpDesk` or
 * `ChangeManagement` service from its factory with `ClientCredentials`. Existing work orders are
 * loaded through the `GetWorkOrder` helper, which checks that the session user is the requestor
 * and can lock the record and reject closed ones. Any work order locked that way must end in
 * `PersistWorkOrder` or an explicit unlock. Failures become `JsonActionException` with a
 * `SelfServiceWebErrorCode`, and the upload actions return a view carrying the JSON payload in
 * `ViewData`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Web.Mvc;
using System.Data;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.Security;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Application.Web.SelfService.Configuration;
using TrackIt.Application.Web.SelfService.Models.HelpDesk;
using TrackIt.Business.Administration;
using TrackIt.Business.HelpDesk;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.Inventory;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Credential;

namespace TrackIt.Application.Web.SelfService.Controllers
{
    /// <summary>
    /// Work orders belonging to another requestor, or to a change request the user does not review,
    /// raise the same `WorkOrderNotFound` error as ids that do not exist, so those records look
    /// absent rather than forbidden.
    /// </summary>
    public class HelpDeskController : SelfServiceController
    {
        #region "New Work Order Form"
		
		/// <summary>
		/// Returns a blank new-work-order model built from an empty `Incident` with no technician,
		/// prefilled with the user's phone as the call-back number and the user's primary asset id
		/// when one exists. Any failure is wrapped with the `NewWorkOrder` code and rethrown rather
		/// than returned as an error result.
		/// </summary>
		[RequiresDBSession]
        [Compress]
        public JsonResult NewWorkOrder()
        {
            try
            {
                // The `HelpDesk` service is disposed at the end of this block; each action, and
                // each helper, gets its own instance.
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                {
                    var order = helpDesk.BuildWorkOrder(new Incident(), null, true);
                    var dto = new NewWorkOrderDTO(order);
					
					// This is only a default; `SubmitWorkOrder` takes the call-back number the
					// form posts back.
					dto.CallBackNumber = this.SessionHelper.User.Phone.Number;

					using (Inventory inventoryService = InventoryFactory.GetInstance(this.ClientCredentials))
					{
						// The primary-asset lookup runs while the database session is connected,
						// and the connection scope ends with this using block.
						using (DBSession session = this.DatabaseSession.Connect())
						{
							Asset asset = null;
							if (inventoryService.TryGetPrimaryAsset(this.DatabaseSession, this.SessionHelper.User, out asset))
							{
								dto.AssetId = asset.Id;
							}
							else
							{
								// An explicit null tells the client that no asset should be
								// preselected when the user has no primary asset.
								dto.AssetId = null;
							}
						}
					}

                    return JsonSuccessResult(new { data = dto });
                }
            }
            catch (Exception ex)
            {
                // Errors are thrown, not returned, so the caller's JSON error handling builds the
                // response.
                throw new JsonActionException(ex, SelfServiceWebErrorCode.NewWorkOrder);
            }
        }
		#endregion

        #region "Add Portal Work Orders"

        /// <summary>
        /// Creates an `Incident` for the session user from the posted form in one database
        /// transaction and returns its new id. The incident is built, filled, persisted, and its
        /// uploaded files stored before the commit. Any failure rolls the transaction back, and a
        /// failure while storing files also deletes the files already stored for the new id.
        /// `ValidateInput(false)` lets markup-like text reach the summary, notes and user-defined
        /// text fields without request validation rejecting it.
        /// </summary>
        [ValidateInput(false)]
        [RequiresDBSession]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult SubmitWorkOrder(
            string Summary, string CallBackNumber, int? AssetId, string Priority, string Type, string Subtype, string Category, string Notes,
            DateTime? UdfDate1, DateTime? UdfDate2, DateTime? UdfDate3, DateTime? UdfDate4,
            string UdfText1, string UdfText2, string UdfText3, string UdfText4, string UdfText5, string UdfText6,
            string UdfLookup1, string UdfLookup2, string UdfLookup3, string UdfLookup4, string UdfLookup5, string UdfLookup6, string UdfLookup7, string UdfLookup8,
            double? UdfNumeric, int? UdfInt)
        {
            // Every failure is turned into an error result assigned here, because the response
            // format is chosen only after the work finishes.
            JsonResult result;

            try
            {
                using (DBSession session = this.DatabaseSession.Connect())
                {
                    try
                    {
                        // Activity logging is opened before the transaction and closed in the
                        // `finally` block, so it ends whether the commit succeeds or the rollback
                        // runs.
                        this.DatabaseSession.BeginAutoLogActivity(2);
                        this.DatabaseSession.BeginTransaction();

                        Incident incident;
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                        {
                            // `GetDefaultTechnician` can return null, in which case the work order
                            // is built with no technician passed in.
                            TechnicianInfo technician = GetDefaultTechnician(this.DatabaseSession);
                            incident = (Incident)helpDesk.BuildWorkOrder(new Incident(), technician, true);
                        }
                        // Blank form fields become null, so an empty summary or text field is
                        // stored as no value rather than an empty string.
                        incident.Summary = StringUtility.EmptyStringToNull(Summary);
                        incident.AssetId = AssetId;
                        // Priority, type, subtype and category are built from the posted name only
                        // when one was sent; otherwise the field is cleared to null.
                        incident.Priority = String.IsNullOrEmpty(Priority) ? null : new PriorityInfo(Priority);
                        incident.Type = String.IsNullOrEmpty(Type) ? null : new WorkOrderTypeInfo(Type);
                        incident.SubType = String.IsNullOrEmpty(Subtype) ? null : new WorkOrderTypeInfo(Subtype);
                        incident.Category = String.IsNullOrEmpty(Category) ? null : new WorkOrderTypeInfo(Category);
                        // The issue-description note is added only when `Notes` has text, and it
                        // is attributed to the credentials' principal name.
                        if (ValueUtility.IsNotEmptyOrNullString(Notes))
                        {
                            IssueDescriptionWorkOrderNoteCollection notes = incident.IssueDescriptionNotes;
                            IssueDescriptionWorkOrderNote note = new IssueDescriptionWorkOrderNote(this.ClientCredentials.PrincipalName);
                            note.Text = Notes;
                            notes.Add(note);
                        }
                        
                        // The fixed slot indexes require the incident's user-defined field groups
                        // to hold at least four date, six text, eight lookup, one numeric and one
                        // integer entry; a shorter group fails here and the transaction is rolled
                        // back.
                        incident.UserDefinedFields[UserDefinedFieldType.Date][0].Value = UdfDate1;
                        incident.UserDefinedFields[UserDefinedFieldType.Date][1].Value = UdfDate2;
                        incident.UserDefinedFields[UserDefinedFieldType.Date][2].Value = UdfDate3;
                        incident.UserDefinedFields[UserDefinedFieldType.Date][3].Value = UdfDate4;
                        incident.UserDefinedFields[UserDefinedFieldType.Text][0].Value = StringUtility.EmptyStringToNull(UdfText1);
                        incident.UserDefinedFields[UserDefinedFieldType.Text][1].Value = StringUtility.EmptyStringToNull(UdfText2);
                        incident.UserDefinedFields[UserDefinedFieldType.Text][2].Value = StringUtility.EmptyStringToNull(UdfText3);
                        incident.UserDefinedFields[UserDefinedFieldType.Text][3].Value = StringUtility.EmptyStringToNull(UdfText4);
                        incident.UserDefinedFields[UserDefinedFieldType.Text][4].Value = StringUtility.EmptyStringToNull(UdfText5);
                        incident.UserDefinedFields[UserDefinedFieldType.Text][5].Value = StringUtility.EmptyStringToNull(UdfText6);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][0].Value = StringUtility.EmptyStringToNull(UdfLookup1);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][1].Value = StringUtility.EmptyStringToNull(UdfLookup2);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][2].Value = StringUtility.EmptyStringToNull(UdfLookup3);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][3].Value = StringUtility.EmptyStringToNull(UdfLookup4);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][4].Value = StringUtility.EmptyStringToNull(UdfLookup5);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][5].Value = StringUtility.EmptyStringToNull(UdfLookup6);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][6].Value = StringUtility.EmptyStringToNull(UdfLookup7);
                        incident.UserDefinedFields[UserDefinedFieldType.Lookup][7].Value = StringUtility.EmptyStringToNull(UdfLookup8);
                        incident.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value = UdfNumeric;
                        incident.UserDefinedFields[UserDefinedFieldType.Int][0].Value = UdfInt;

                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                        {
                            // The requestor is set before `HandleWorkOrderRequestorChanged` runs,
                            // and the call-back number is written afterwards, so the posted number
                            // replaces whatever that handler set on the requestor.
                            incident.Requestor.User = this.SessionHelper.User;

                            helpDesk.HandleWorkOrderRequestorChanged(this.DatabaseSession, incident);
                            incident.Requestor.Phone.Number = StringUtility.EmptyStringToNull(CallBackNumber);

                            // Billing is calculated only when the built incident ended up with an
                            // assigned technician.
                            if (incident.AssignedTechnician != null)
                            {
                                helpDesk.CalculateBilling(this.DatabaseSession, incident);
                            }

                            // The work order is persisted before attachments are stored because
                            // `AddAttachments` files each upload under `incident.Id`, which the
                            // new record supplies.
                            helpDesk.PersistWorkOrder(this.DatabaseSession, incident);

                            try
                            {
                                // If storing an attachment fails, files already stored for this id
                                // are deleted before the original exception propagates. A cleanup
                                // failure is only logged, so it cannot hide the original error,
                                // and the outer handler then rolls back.
                                AddAttachments(incident);
                            }
                            catch
                            {
                                try
                                {
                                    DeleteAttachments(new IdCollection(new int[] { incident.Id }));
                                }
                                catch (Exception cleanupException)
                                {
                                    Log.Error(cleanupException, "Error occurred deleting attachments for created work order");
                                }
                                throw;
                            }
                        }

                        // The commit comes only after every attachment has been stored, so a work
                        // order is never committed with part of its uploads.
                        this.DatabaseSession.CommitTransaction();

                        result = JsonSuccessResult(new { workOrderId = incident.Id });
                    }
                    catch
                    {
                        // Every failure, including `JsonActionException`, rolls back here and is
                        // rethrown to the outer handlers that build the error result.
                        this.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        this.DatabaseSession.EndAutoLogActivity();
                    }
                }
            }
            catch (JsonActionException jaex)
            {
                // A `JsonActionException` keeps its own error code; any other exception is wrapped
                // with the `SubmitWorkOrder` code.
                result = JsonErrorResult(jaex);
            }
            catch (Exception ex)
            {
                result = JsonErrorResult(new JsonActionException(ex, SelfServiceWebErrorCode.SubmitWorkOrder));
            }

            // With any posted file entries, the payload goes to a view through
            // `ViewData["response"]`; otherwise the JSON result is returned directly. Entries that
            // `AddAttachments` skips for having no file name still count here, so such a post also
            // gets the view response.
            if (this.Request.Files.Count > 0)
            {
                ViewData["response"] = result.Data;
                return View();
            }
            else
            {
                return result;
            }
        }
        #endregion

        #region "Edit Portal Work Orders"

        /// <summary>
        /// Returns a work order the session user requested, read without locking or a closed check.
        /// The fields exported are the configured `ViewWorkOrderFields`, added in configuration
        /// order through `GetPrintRecordProperty`.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public JsonResult GetWorkOrder(int id)
        {
            try
            {
                // The field service is created before connecting but used only after the work
                // order has been loaded and its requestor checked.
                SelfServiceWorkOrderService workOrderService = new SelfServiceWorkOrderService(this);

                using (DBSession session = this.DatabaseSession.Connect())
                {
                    WorkOrder workOrder = GetWorkOrder(id, false, false);
                    EditWorkOrderDTO result = new EditWorkOrderDTO(workOrder);

                    StringList fieldsToExport = GetConfiguration(false).ViewWorkOrderFields;
                    foreach (string fieldName in fieldsToExport)
                    {
                        result.Add(workOrderService.GetPrintRecordProperty(fieldName, workOrder, false));
                    }

                    return JsonSuccessResult(result);
                }
            }
            catch (JsonActionException)
            {
                // Errors already carrying a self-service code, such as not-found from the helper,
                // pass through unchanged; any other exception is wrapped with the `GetWorkOrder`
                // code and the id.
                throw;
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.GetWorkOrder, id);
            }
        }

        #endregion

        #region "Edit Request For Change Work Orders"

        /// <summary>
        /// Same export as `GetWorkOrder`, except that access comes from the session user being a
        /// reviewer on the work order's request for change, and the field list is
        /// `RequestForChangeWorkOrderFields`.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public JsonResult GetRequestForChangeWorkOrder(int id)
        {
            try
            {
                SelfServiceWorkOrderService workOrderService = new SelfServiceWorkOrderService(this);

                using (DBSession session = this.DatabaseSession.Connect())
                {
                    // This load takes no lock and applies no closed-status check, so reviewers can
                    // read work orders in any state.
                    WorkOrder workOrder = GetWorkOrderForRequestForChange(id);
                    EditWorkOrderDTO result = new EditWorkOrderDTO(workOrder);

                    StringList fieldsToExport = GetConfiguration(false).RequestForChangeWorkOrderFields;
                    foreach (string fieldName in fieldsToExport)
                    {
                        result.Add(workOrderService.GetPrintRecordProperty(fieldName, workOrder, false));
                    }

                    return JsonSuccessResult(result);
                }
            }
            catch (JsonActionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.GetRequestForChangeWorkOrder);
            }
        }

        #endregion

        #region "Work Order Attachments"
        /// <summary>
        /// Stores the files posted with the request as attachments of one of the user's open work
        /// orders, always answering with a view that carries the JSON payload in
        /// `ViewData["response"]`. The work order is loaded locked and rejected if closed. On
        /// success `PersistWorkOrder` saves the change and releases the lock; on an attachment
        /// failure the lock is released explicitly.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [RequiresDBSession]
        public ViewResult AddWorkOrderAttachment(int id)
        {
            object resultData;
            try
            {
                // The setting is checked before any database work here and again for each named
                // file inside `AddAttachments`.
                if (!this.GetLegacyConfiguration(false).AllowAttachments)
                {
                    throw new JsonActionException(SelfServiceWebErrorCode.OperationNotAllowed, "AddWorkOrderAttachment");
                }

                using (DBSession session = this.DatabaseSession.Connect())
                {
                    // A lock held by someone else, a closed work order, or another user's work
                    // order raises `JsonActionException`, which the first catch below turns into
                    // an error payload unchanged.
                    WorkOrder workOrder = GetWorkOrder(id, true, true);
                    try
                    {
                        AddAttachments(workOrder);
                    }
                    catch
                    {
                        // The rows of files stored before the failure are undone first, so that
                        // the release of the lock is not undone with them.
                        this.RollbackTransaction();
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                        {
                            helpDesk.UnlockWorkOrder(this.DatabaseSession, workOrder);
                        }
                        // After rollback and unlock the exception goes on to the outer handlers,
                        // which convert it into the error payload instead of rethrowing.
                        throw;
                    }
                    // The attachment records added in memory by `AddAttachments` are saved with
                    // the work order here, and its lock is released.
                    PersistWorkOrder(workOrder);

                    resultData = JsonSuccessResult(new { workOrderId = id }).Data;
                }
            }
            catch (JsonActionException jaex)
            {
                resultData = JsonErrorResult(jaex).Data;
            }
            catch (Exception ex)
            {
                resultData = JsonErrorResult(new JsonActionException(ex, SelfServiceWebErrorCode.AddWorkOrderAttachment)).Data;
            }

            ViewData["response"] = resultData;
            return View();
        }
        #endregion

        #region "Close Work Order"

        /// <summary>
        /// Closes one of the user's open work orders with a required resolution note, when the
        /// configuration enables completion. Both checks run before connecting, so a disabled
        /// setting or blank resolution touches no data. The work order is loaded locked, closed
        /// with the closed status and a technician named after the principal, then persisted and
        /// unlocked.
        /// </summary>
        [RequiresDBSession]
        [ValidateInput(false)]
        public JsonResult CloseWorkOrder(int id, string resolution)
        {
            try
            {
                if (!this.GetLegacyConfiguration(false).CompleteEnabled)
                {
                    throw new JsonActionException(SelfServiceWebErrorCode.OperationNotAllowed, "CloseWorkOrder");
                }
                ValueUtility.AssertNotEmptyOrNullString("Resolution", resolution);

                using (DBSession session = this.DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                {
                    WorkOrder workOrder = GetWorkOrder(id, true, true);

                    ResolutionWorkOrderNote note = new ResolutionWorkOrderNote(this.ClientSession.PrincipalName);
                    note.Text = resolution;

                    // The status to close with comes from the help desk service rather than from
                    // the request.
                    WorkOrderStatus statusClosed = helpDesk.GetClosedWorkOrderStatus(this.DatabaseSession); 

                    TechnicianInfo technician = new TechnicianInfo(this.ClientSession.PrincipalName);

                    // An `Incident` closes through `CloseIncident`; every other work order is
                    // handled as an `Assignment`, with `false` as the extra argument. Both calls
                    // pass the work order's own `EnteredCompletionDate`.
                    if (workOrder is Incident)
                    {
                        helpDesk.CloseIncident(this.DatabaseSession, (Incident)workOrder, statusClosed, workOrder.EnteredCompletionDate, technician, note);
                    }
                    else
                    {
                        helpDesk.CloseAssignment(this.DatabaseSession, (Assignment)workOrder, statusClosed, workOrder.EnteredCompletionDate, technician, note, false);
                    }

                    // Persisting saves the closure and releases the lock taken by `GetWorkOrder`.
                    PersistWorkOrder(workOrder);
                }

                return JsonSuccessResult();
            }
            catch (JsonActionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.CloseWorkOrder);
            }
        }
        #endregion

        #region "Work Order Notes"
        /// <summary>
        /// Adds a required issue-description note, attributed to the principal, to one of the
        /// user's open work orders. The work order is locked for the change, then saved and
        /// unlocked through `PersistWorkOrder`.
        /// </summary>
        [ValidateInput(false)]
        [RequiresDBSession]
        public JsonResult AddWorkOrderNote(int id, string note)
        {
            JsonResult result;

            try
            {
                ValueUtility.AssertNotEmptyOrNullString("Note", note);

                using (DBSession session = this.DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                {
                    WorkOrder workOrder = GetWorkOrder(id, true, true);

                    // The note goes into the combined issue-description and technician note
                    // collection, unlike `SubmitWorkOrder`, which adds to the issue-description
                    // notes only.
                    WorkOrderNoteCollection notes = workOrder.IssueDescriptionAndTechnicianNotes;
                    IssueDescriptionWorkOrderNote issueNote = new IssueDescriptionWorkOrderNote(this.ClientSession.PrincipalName);
                    issueNote.Text = note;
                    notes.Add(issueNote);

                    PersistWorkOrder(workOrder);

                    result = JsonSuccessResult();
                }
            }
            catch (JsonActionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.AddWorkOrderNote);
            }
            // `result` is assigned only on success; every failure path throws first.
            return result;
        }
        #endregion

        #region "Print"

        /// <summary>
        /// Renders the work-order report as embedded PDF content after checking that the session
        /// user is the requestor. The check loads the work order unlocked, inside its own
        /// connection scope, and a failure stops the report from being built. Any exception,
        /// including not-found, becomes an HTML error report instead of a JSON error.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public ContentResult PrintWorkOrder(int id)
        {
            String result;

            try
            {
                using (DBSession session = this.DatabaseSession.Connect())
                {
                    GetWorkOrder(id, false, false);
                }

                ReportControllerService reportService = new ReportControllerService(this);
                // The report is chosen by file name and run with a field name and the work order
                // id, so it covers only this work order.
                result = reportService.CreateEmbeddedPdfReport("SS_wo.rpt", "TASKS.WOID", id);
            }
            catch (Exception ex)
            {
                result = this.BuildErrorHtmlReport(ex, SelfServiceWebErrorCode.PrintWorkOrder, id);
            }

            return this.Content(result);
        }

        /// <summary>
        /// Same as `PrintWorkOrder`, but access depends on the user reviewing the request for
        /// change, and a different report file is used.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public ContentResult PrintRequestForChangeWorkOrder(int id)
        {
            String result;

            try
            {
                using (DBSession session = this.DatabaseSession.Connect())
                {
                    GetWorkOrderForRequestForChange(id);
                }

                ReportControllerService reportService = new ReportControllerService(this);
                result = reportService.CreateEmbeddedPdfReport("SS_RFC_wo.rpt", "TASKS.WOID", id);
            }
            catch (Exception ex)
            {
                result = this.BuildErrorHtmlReport(ex, SelfServiceWebErrorCode.PrintRequestForChangeWorkOrder, id);
            }
            return this.Content(result);
        }
        #endregion

        #region "Process Requests for Change"

        /// <summary>
        /// Returns the session user's pending decision on a request for change together with the
        /// linked work order's summary. A missing request, or no decision for this user, is
        /// reported as success with `requestClosed = true` rather than as an error, so the client
        /// can treat it as finished.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetRequestForChangeDecision(int requestForChangeId)
        {
            try
            {
                using (DBSession session = this.DatabaseSession.Connect())
                {
                    TrackIt.Core.BOM.Administration.User user = this.SessionHelper.User;
                    RequestForChange rfc;
                    try
                    {
                        using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(this.ClientCredentials))
                        {
                            // `RequestForChangeNotFoundException` from this lookup is caught below
                            // and mapped to the closed response. Other failures are wrapped with
                            // the `GetRequestForChange` code.
                            rfc = changeManagement.GetRequestForChange(this.DatabaseSession, requestForChangeId);
                        }

                        WorkOrderInfo workOrderInfo;
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                        {
                            workOrderInfo = helpDesk.GetWorkOrderInfo(this.DatabaseSession, rfc.WorkOrderId);
                        }

                        // `SingleOrDefault` gives null for no match and the decision for one
                        // match. Two or more decisions for the same reviewer throw
                        // `InvalidOperationException`, which is wrapped as an error.
                        Decision decision = rfc.Decisions.SingleOrDefault(d => d.DecisionReviewer.Id == user.Id);
                        if (decision == null)
                        {
                            return JsonSuccessResult(new { requestClosed = true });
                        }
                        
                        return JsonSuccessResult(new RequestForChangeDecisionDTO(decision, workOrderInfo.Summary));
                    }
                    catch (RequestForChangeNotFoundException)
                    {
                        return JsonSuccessResult(new { requestClosed = true });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.GetRequestForChange, requestForChangeId);
            }
        }

        /// <summary>
        /// Records the reviewer's request for more information on a decision, passing the user id
        /// and principal, then saves. The note text is passed as received, so an empty string is
        /// not turned into null here as it is for approve and reject.
        /// </summary>
        [ValidateInput(false)]
        [RequiresDBSession]
        public JsonResult RequestMoreInformation(int decisionId, string noteText)
        {
            try
            {
                using (DBSession session = this.DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(this.ClientCredentials))
                    {
                        changeManagement.RequestInformation(this.DatabaseSession, decisionId, this.SessionHelper.User.Id, this.ClientSession.PrincipalName, noteText);
                        // The change-management call is followed by an explicit save; without it
                        // the request would not be written.
                        this.DatabaseSession.SaveChanges();
                    }
                    return JsonSuccessResult();
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.RequestMoreInformation);
            }
        }

        /// <summary>
        /// Approves the decision as the session user and saves; an empty or null note is passed as
        /// null, so no empty note text is recorded.
        /// </summary>
        [ValidateInput(false)]
        [RequiresDBSession]
        public JsonResult ApproveRequestForChange(int decisionId, string noteText)
        {
            try
            {
                using (DBSession session = this.DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(this.ClientCredentials))
                    {
                        changeManagement.ApproveRequestForChange(this.DatabaseSession, decisionId, this.SessionHelper.User.Id, this.ClientSession.PrincipalName, ValueUtility.IsEmptyOrNullString(noteText) ? null : noteText);
                        this.DatabaseSession.SaveChanges();
                    }
                    return JsonSuccessResult();
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.ApproveRequestForChange);
            }
        }

        /// <summary>
        /// Rejects the decision as the session user and saves, with the same empty-note-to-null
        /// rule as approval.
        /// </summary>
        [ValidateInput(false)]
        [RequiresDBSession]
        public JsonResult RejectRequestForChange(int decisionId, string noteText)
        {
            try
            {
                using (DBSession session = this.DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(this.ClientCredentials))
                    {
                        changeManagement.RejectRequestForChange(this.DatabaseSession, decisionId, this.SessionHelper.User.Id, this.ClientSession.PrincipalName, ValueUtility.IsEmptyOrNullString(noteText) ? null : noteText);
                        this.DatabaseSession.SaveChanges();
                    }
                    return JsonSuccessResult();
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SelfServiceWebErrorCode.RejectRequestForChange);
            }
        }
        #endregion

        #region "Utility Functions"
        /// <summary>
        /// Finds the technician to preassign on new work orders. When the localizer has a default
        /// value for metadata 1251, technicians are looked up by that value as a name and the first
        /// match is taken. The result is null when there is no default or no technician matches.
        /// </summary>
        private TechnicianInfo GetDefaultTechnician(DBSession session)
        {
            TechnicianInfo technician = null;

            LocalizedMetadata metadata;
            if (this.Localizer.HasDefaultValue(1251, out metadata))
            {
                using (Administration administration = AdministrationFactory.GetInstance(this.ClientCredentials))
                {
                    // Several technicians can share the name; only the first one returned is used.
                    TechnicianInfoCollection technicians = administration.FindTechnicianInfosByName(session, metadata.Metadata.DefaultValue);
                    technician = technicians.FirstOrDefault();
                }
            }

            return technician;
        }

#region "Work Order Attachment Helpers"
        /// <summary>
        /// Stores every posted file that has a name as an attachment of `workOrder`, keyed by
        /// `workOrder.Id`, and mirrors each one as an in-memory attachment record. Files are
        /// handled in posted order. The first failure is logged with the file's name and size and
        /// rethrown, which stops the loop and leaves files stored before it for the caller to clean
        /// up.
        /// </summary>
        private void AddAttachments(WorkOrder workOrder)
        {
            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
            {
                foreach(String fileKey in this.Request.Files)
                {
                    HttpPostedFileBase httpFile = this.Request.Files[fileKey];

                    // File inputs posted without a file carry an empty name and are skipped, not
                    // treated as errors.
                    if (String.IsNullOrEmpty(httpFile.FileName)) continue;

                    try
                    {
                        if (!this.GetLegacyConfiguration(false).AllowAttachments)
                        {
                            throw new JsonActionException(SelfServiceWebErrorCode.OperationNotAllowed, "AddAttachments");
                        }
                        // A named file with zero bytes is rejected with `EmptyAttachment` rather
                        // than stored empty.
                        if (httpFile.ContentLength == 0)
                        {
                            throw new JsonActionException(SelfServiceWebErrorCode.EmptyAttachment, httpFile.FileName);
                        }
                        // Only the file-name part of the client path is kept, so a posted
                        // "C:\docs\a.txt" is stored as "a.txt".
                        String attachmentName = Path.GetFileName(httpFile.FileName);
                        // The name check uses case-sensitive `==` against existing attachments and
                        // against files added earlier in this loop. For example, two uploads both
                        // named "a.txt" from different folders fail on the second, while "A.txt"
                        // and "a.txt" both pass.
                        if (workOrder.Attachments.Count(a => a.Name == attachmentName) > 0)
                        {
                            throw new JsonActionException(SelfServiceWebErrorCode.DuplicateAttachment, attachmentName);
                        }

                        // The content is stored through the help desk service before the
                        // attachment record is added, so a failed store leaves no record for that
                        // file.
                        FileContent fileContent = new FileContent(ReadFromStream(httpFile.InputStream));
                        helpDesk.AddWorkOrderAttachment(this.DatabaseSession, workOrder.Id, attachmentName, fileContent);

                        WorkOrderAttachment attachment = new WorkOrderAttachment();
                        // One timestamp is used for both creation and last-modified, so the two
                        // are equal on a new attachment.
                        DateTime currentTime = DateTime.Now;
                        attachment.CreatedBy = this.ClientSession.PrincipalName;
                        attachment.CreationDate = currentTime;
                        attachment.LastModifiedBy = this.ClientSession.PrincipalName;
                        attachment.LastModifiedDate = currentTime;
                        attachment.Name = attachmentName;
                        // `Size` is the posted length in bytes, the same value already checked to
                        // be non-zero.
                        attachment.Size = httpFile.ContentLength;
                        workOrder.Attachments.Add(attachment);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to store work order attachment (fileName = {0}, fileSize = {1}).", httpFile.FileName, httpFile.ContentLength);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the stored attachment files of the given work orders from the
        /// `"IncidentRepository"` storage area. Paths are derived from the ids alone, so files are
        /// removed whether or not their attachment records exist.
        /// </summary>
        private static void DeleteAttachments(IdCollection workOrderIds)
        {
            ICollection<String> paths = FileStoragePath.GetFileStoragePaths(workOrderIds);
            using (FileStorage fileStorage = FileStorageFactory.GetInstance(null))
            {
                fileStorage.Delete("IncidentRepository", paths);
            }
        }
#endregion

        /// <summary>
        /// Loads a work order and enforces the portal's access rules in a fixed order: existence,
        /// then requestor, then (when `checkStatus` is set) not closed, then lock. A closed or
        /// foreign work order therefore reports that error even when it is locked by someone else.
        /// When `lockWorkOrder` is set and the lock was obtained, the caller owns it and must end
        /// with `PersistWorkOrder` or `UnlockWorkOrder`.
        /// </summary>
        private WorkOrder GetWorkOrder(int workOrderId, bool lockWorkOrder, bool checkStatus)
        {
            WorkOrder workOrder;

            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
            {
                try
                {
                    workOrder = helpDesk.GetWorkOrder(this.DatabaseSession, workOrderId, lockWorkOrder);
                }
                catch (ObjectNotFoundException)
                {
                    // A missing record and a foreign one both raise `WorkOrderNotFound` with the
                    // id, so callers cannot tell them apart.
                    throw new JsonActionException(SelfServiceWebErrorCode.WorkOrderNotFound, workOrderId);
                }

                try
                {
                    // A work order with no linked requestor user is treated like another user's
                    // work order.
                    if (workOrder.Requestor.User == null || workOrder.Requestor.User.Id != this.SessionHelper.User.Id)
                    {
                        throw new JsonActionException(SelfServiceWebErrorCode.WorkOrderNotFound, workOrderId);
                    }

                    if (checkStatus)
                    {
                        if (workOrder.IsClosed)
                        {
                            throw new JsonActionException(SelfServiceWebErrorCode.WorkOrderClosed, workOrderId);
                        }
                    }
                }
                catch
                {
                    // A rejected work order is unlocked only if this call obtained the lock. An
                    // unlock failure is logged and does not replace the rejection being rethrown.
                    if (lockWorkOrder && workOrder.WasLocked)
                    {
                        try
                        {
                            helpDesk.UnlockWorkOrder(this.DatabaseSession, workOrder);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Failed to unlock work order {0}.", workOrder.Id);
                        }
                    }
                    throw;
                }
                // When a lock was requested but not obtained, for example because another
                // technician holds it, `LockWorkOrder` is raised with `LockedBy` so the client can
                // name the holder.
                if(lockWorkOrder && !workOrder.WasLocked)
                {
                    throw new JsonActionException(SelfServiceWebErrorCode.LockWorkOrder, workOrder.LockedBy);
                }

                return workOrder;
            }
        }

        /// <summary>
        /// Loads a work order without locking and returns it only when the session user is a
        /// reviewer on its request for change. If the user is not a reviewer, `WorkOrderNotFound`
        /// is raised. An `ObjectNotFoundException` from either lookup is mapped to the same error.
        /// </summary>
        private WorkOrder GetWorkOrderForRequestForChange(int workOrderId)
        {
            try
            {
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                {
                    WorkOrder workOrder = helpDesk.GetWorkOrder(this.DatabaseSession, workOrderId);
                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(this.ClientCredentials))
                    {
                        RequestForChange rfc = changeManagement.GetRequestForChange(this.DatabaseSession, workOrder);
                        // `Any` accepts one or more matching decisions, unlike
                        // `GetRequestForChangeDecision`, which requires at most one.
                        if (rfc.Decisions.Any(d => d.DecisionReviewer.Id == this.SessionHelper.User.Id))
                        {
                            return workOrder;
                        }
                        throw new JsonActionException(SelfServiceWebErrorCode.WorkOrderNotFound, workOrderId);
                    }
                }
            }
            catch (ObjectNotFoundException)
            {
                throw new JsonActionException(SelfServiceWebErrorCode.WorkOrderNotFound, workOrderId);
            }
        }

        /// <summary>
        /// Stamps the principal and the current time as last modifier, persists the work order,
        /// saves, and then releases the lock if this request holds it. Unlocking comes after the
        /// save, so the lock is held until the changes are stored. A work order loaded without a
        /// lock is saved and left unlocked.
        /// </summary>
        private void PersistWorkOrder(WorkOrder workOrder)
        {
            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
            {
                workOrder.LastModifiedBy = new TechnicianInfo(this.ClientSession.PrincipalName);
                workOrder.LastModifiedDate = DateTime.Now;

                helpDesk.PersistWorkOrder(this.DatabaseSession, workOrder);

                this.DatabaseSession.SaveChanges();

                if (workOrder.WasLocked)
                {
                    helpDesk.UnlockWorkOrder(this.DatabaseSession, workOrder);
                }
            }
        }
        #endregion
    }
}
