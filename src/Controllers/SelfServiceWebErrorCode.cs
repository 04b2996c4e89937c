/*
 * Defines the closed set of self-service error codes, each a static instance that pairs a code
 * string with a default message given by DefaultErrorMessage. Controllers hand these instances to
 * JsonActionException or BuildErrorHtmlReport, often with an extra argument; messages with a {0}
 * slot match that argument, as when SolutionController passes the solution id with
 * SolutionNotFound. The private constructor keeps any other class from creating codes, so the
 * static fields below are the whole set.
 */
using TrackIt.Framework.ErrorHandling;

// NOTE (Error code format defined in BZ #21562):
//
//      Using the Track-It! Component/Element or Track-It! Component, the error code will be based on the following syntax:
//          <Track-It! Product>.<Component or Element>.<NNN> , where <NNN> is the auto numbered error. See following abbreviations.
//
//      TrackIt.Application.Web <-> Web
//        Example for password change:
//        Web.SelfService.007 "Failed to change password."
//        Web.SelfService.008 "Failed to add Work Order attachment."
//        Web.SelfService.009 "Attachment {0} already exists"

namespace TrackIt.Application.Web.SelfService.Controllers
{
    /// <summary>
    /// Error codes that can be thrown by the Track-It! Self Service.
    /// </summary>
    public sealed class SelfServiceWebErrorCode : ErrorCode
    {
        /// <summary>
        /// Private, so the only instances are the static readonly fields below; each one passes its
        /// fixed code string to the ErrorCode base.
        /// </summary>
        private SelfServiceWebErrorCode(string code)
            : base(code)
        {
        }

        // 001 - 099: General
        [DefaultErrorMessage("Unable to get support web site url.")]
        public static readonly SelfServiceWebErrorCode GetSupportWebSiteURL = new SelfServiceWebErrorCode("Web.SelfService.001");

        /// <summary>
        /// Code strings are unique and run without gaps from 001 to 033 in declaration order. A new
        /// entry should take the next number rather than reuse one, since the string is what
        /// identifies the error.
        /// </summary>
        [DefaultErrorMessage("Failed to create new Work Order.")]
        public static readonly SelfServiceWebErrorCode NewWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.002");

        [DefaultErrorMessage("Failed to submit new Work Order.")]
        public static readonly SelfServiceWebErrorCode SubmitWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.003");

        /// <summary>
        /// {0} takes the attachment name. SolutionController does not raise this for solution
        /// attachments; it skips zero-size ones when it lists links.
        /// </summary>
        [DefaultErrorMessage("Cannot save empty attachment {0}.")]
        public static readonly SelfServiceWebErrorCode EmptyAttachment = new SelfServiceWebErrorCode("Web.SelfService.004");

        [DefaultErrorMessage("Cannot get user information.")]
        public static readonly SelfServiceWebErrorCode GetUserInformation = new SelfServiceWebErrorCode("Web.SelfService.005");

        [DefaultErrorMessage("Cannot get work order {0}.")]
        public static readonly SelfServiceWebErrorCode GetWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.006");

        [DefaultErrorMessage("Failed to change password.")]
        public static readonly SelfServiceWebErrorCode ChangePassword = new SelfServiceWebErrorCode("Web.SelfService.007");

        [DefaultErrorMessage("Failed to add Work Order attachment.")]
        public static readonly SelfServiceWebErrorCode AddWorkOrderAttachment = new SelfServiceWebErrorCode("Web.SelfService.008");

        /// <summary>
        /// {0} takes the name of the attachment that is already present.
        /// </summary>
        [DefaultErrorMessage("Attachment {0} already exists.")]
        public static readonly SelfServiceWebErrorCode DuplicateAttachment = new SelfServiceWebErrorCode("Web.SelfService.009");

        /// <summary>
        /// {0} is filled with whoever currently holds the lock on the work order.
        /// </summary>
        [DefaultErrorMessage("Work Order could not be locked. Locked by {0}.")]
        public static readonly SelfServiceWebErrorCode LockWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.010");

        [DefaultErrorMessage("Failed to auto create new self service user.")]
        public static readonly SelfServiceWebErrorCode AutoCreate = new SelfServiceWebErrorCode("Web.SelfService.011");

        [DefaultErrorMessage("Failed to retrieve announcements.")]
        public static readonly SelfServiceWebErrorCode GetAnnouncements = new SelfServiceWebErrorCode("Web.SelfService.012");

        [DefaultErrorMessage("Cannot get announcement.")]
        public static readonly SelfServiceWebErrorCode GetAnnouncement = new SelfServiceWebErrorCode("Web.SelfService.013");

        [DefaultErrorMessage("Failed to close Work Order.")]
        public static readonly SelfServiceWebErrorCode CloseWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.014");

        [DefaultErrorMessage("Failed to add Work Order note.")]
        public static readonly SelfServiceWebErrorCode AddWorkOrderNote = new SelfServiceWebErrorCode("Web.SelfService.015");

        [DefaultErrorMessage("Failed to print Work Order.")]
        public static readonly SelfServiceWebErrorCode PrintWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.016");

        /// <summary>
        /// One message covers both a missing record and one the user may not open, so the user
        /// cannot tell which applies. Asset 027 and Solution 032 use the same wording, and
        /// SolutionController raises 032 for a private solution as well as for a missing one.
        /// </summary>
        [DefaultErrorMessage("Work Order {0} does not exist or you do not have the rights to access this Work Order.")]
        public static readonly SelfServiceWebErrorCode WorkOrderNotFound = new SelfServiceWebErrorCode("Web.SelfService.017");

        [DefaultErrorMessage("The operation cannot be performed. Work Order {0} has been closed.")]
        public static readonly SelfServiceWebErrorCode WorkOrderClosed = new SelfServiceWebErrorCode("Web.SelfService.018");

        [DefaultErrorMessage("This operation is not allowed ({0}).")]
        public static readonly SelfServiceWebErrorCode OperationNotAllowed = new SelfServiceWebErrorCode("Web.SelfService.019");

        /// <summary>
        /// SolutionController.PrintSolution passes this code with the solution id to
        /// BuildErrorHtmlReport for every exception it catches, including its own SolutionNotFound.
        /// </summary>
        [DefaultErrorMessage("Failed to print Solution.")]
        public static readonly SelfServiceWebErrorCode PrintSolution = new SelfServiceWebErrorCode("Web.SelfService.020");

        /// <summary>
        /// {0} names the Request for Change. Codes 022 to 024 cover failures of the follow-up
        /// actions on one: asking for more information, approving and rejecting.
        /// </summary>
        [DefaultErrorMessage("Cannot get Request for Change {0}.")]
        public static readonly SelfServiceWebErrorCode GetRequestForChange = new SelfServiceWebErrorCode("Web.SelfService.021");

        [DefaultErrorMessage("An error occurred while requesting additional information about this Request for Change.")]
        public static readonly SelfServiceWebErrorCode RequestMoreInformation = new SelfServiceWebErrorCode("Web.SelfService.022");

        [DefaultErrorMessage("An error occurred while submitting your vote to approve this Request for Change.")]
        public static readonly SelfServiceWebErrorCode ApproveRequestForChange = new SelfServiceWebErrorCode("Web.SelfService.023");

        [DefaultErrorMessage("An error occurred while submitting your vote to reject this Request for Change.")]
        public static readonly SelfServiceWebErrorCode RejectRequestForChange = new SelfServiceWebErrorCode("Web.SelfService.024");

        [DefaultErrorMessage("Failed to determine user's primary Asset.")]
        public static readonly SelfServiceWebErrorCode GetPrimaryAssetId = new SelfServiceWebErrorCode("Web.SelfService.025");

        [DefaultErrorMessage("Failed to get Asset preview.")]
        public static readonly SelfServiceWebErrorCode PreviewAsset = new SelfServiceWebErrorCode("Web.SelfService.026");

        [DefaultErrorMessage("Asset {0} does not exist or you do not have the rights to access this Asset.")]
        public static readonly SelfServiceWebErrorCode AssetNotFound = new SelfServiceWebErrorCode("Web.SelfService.027");

        [DefaultErrorMessage("Failed to audit computer.")]
        public static readonly SelfServiceWebErrorCode AuditComputer = new SelfServiceWebErrorCode("Web.SelfService.028");

        [DefaultErrorMessage("Failed to get information about Track-It! Self Service.")]
        public static readonly SelfServiceWebErrorCode GetAboutBoxInfo = new SelfServiceWebErrorCode("Web.SelfService.029");

        /// <summary>
        /// These concern the work order tied to a Request for Change, kept apart from the plain
        /// work order codes 006 and 016.
        /// </summary>
        [DefaultErrorMessage("Cannot get Work Order for Request for Change.")]
        public static readonly SelfServiceWebErrorCode GetRequestForChangeWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.030");

        [DefaultErrorMessage("Failed to print Work Order {0} for Request for Change.")]
        public static readonly SelfServiceWebErrorCode PrintRequestForChangeWorkOrder = new SelfServiceWebErrorCode("Web.SelfService.031");

        [DefaultErrorMessage("Solution {0} does not exist or you do not have the rights to access this Solution.")]
        public static readonly SelfServiceWebErrorCode SolutionNotFound = new SelfServiceWebErrorCode("Web.SelfService.032");

        /// <summary>
        /// SolutionController.GetSolutionPreview uses this only for exceptions that are not already
        /// JsonActionException. Those keep their own code, such as SolutionNotFound.
        /// </summary>
        [DefaultErrorMessage("Failed to generate preview for Solution {0}.")]
        public static readonly SelfServiceWebErrorCode GetSolutionPreview = new SelfServiceWebErrorCode("Web.SelfService.033");
    }
}
