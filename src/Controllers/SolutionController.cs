/*
 * Serves two solution pages as HTML content: a preview and a printable report. GetSolutionPreview
 * loads the solution through GetSolution, which hides private and missing solutions behind
 * SolutionNotFound. It then asks the help desk for preview HTML and, when solution attachments are
 * allowed, appends a style block and a list of download links. PrintSolution checks the same
 * visibility through GetSolutionInfo before building an embedded PDF report. Both actions turn
 * exceptions into error HTML, so failures reach the caller as page content rather than as a failed
 * request.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.SelfService.Models.Solutions;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Security;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.SelfService.Controllers
{
    public class SolutionController : SelfServiceController
    {
        [Compress]
        [RequiresDBSession]
        public ContentResult GetSolutionPreview(int id)
        {
            var previewDataHtml = string.Empty;
            try
            {
                // dbSession itself is never referenced; the help desk calls go through
                // DatabaseSession. GetSolution opens a second HelpDesk instance of its own inside
                // this block.
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                {
                    // Called first so that a private or missing solution throws SolutionNotFound
                    // before any preview HTML is built. Its Attachments list also feeds the links
                    // below.
                    var solution = GetSolution(id);
                    previewDataHtml = helpDesk.GetSolutionPreview(base.DatabaseSession, id);

                    // Add attachments
                    if (GetLegacyConfiguration(false).AllowSolutionAttachments)
                    {
                        var stylingHtml =
                            "<style type=\"text/css\">" +
                            "     .solution-attachments " +
                            "     { " +
                            "         font-family: Verdana, Arial, Helvetica, sans-serif; " +
                            "         padding-left: 4px; " +
                            "         padding-right: 12px; " +
                            "         font-size: 10px; " +
                            "     } " +
                            "     .solution-attachments-header " +
                            "     { " +
                            "         padding-left: 4px; " +
                            "         padding-top: 10px; " +
                            "         padding-bottom: 4px; " +
                            "         text-decoration: underline; " +
                            "         font-weight: bold; " +
                            "         border-top: medium double GrayText; " +
                            "         margin-top: 10px; " +
                            "     } " +
                            "     a.solution-attachment:link, a.solution-attachment:visited " +
                            "     { " +
                            "         padding-left: 12px; " +
                            "         color: Blue; " +
                            "         text-decoration: none; " +
                            "     } " +
                            "</style>";
                        previewDataHtml += stylingHtml;

                        if (solution.Attachments.Count > 0)
                        {
                            var attachmentsHtml = new StringBuilder();
                            attachmentsHtml.AppendLine("<div class='solution-attachments'>");
                            attachmentsHtml.AppendFormat("<div class='solution-attachments-header'>{0}</div>",
                                this.FormatFieldLabel(7973));
                            attachmentsHtml.AppendLine();

                            foreach (var attachment in solution.Attachments)
                            {
                                // Attachments of size zero or less get no link. If every
                                // attachment is empty, the header and the empty div still appear,
                                // because the Count check above counts them.
                                if (attachment.Size <= 0)
                                    continue;
                                
                                // Query for Attachment/Open: the numeric SolutionAttachment type,
                                // the solution id, an empty Guid and the file name. For example,
                                // solution 42 with log.txt gives entityId=42 and fileName=log.txt.
                                var queryData = new NameValueCollection();
                                queryData["attachmentType"] = ((int)AttachmentType.SolutionAttachment).ToString();
                                queryData["entityId"] = id.ToString();
                                queryData["entityGuid"] = Guid.Empty.ToString();
                                queryData["fileName"] = attachment.Name;
                                var attachmentUrl = BuildUrl("Attachment/Open", queryData);
                                // Both the URL and the name are HTML-encoded, so & in the query
                                // string becomes &amp; and a name with < or quotes cannot break
                                // the markup.
                                attachmentsHtml.AppendFormat("<a class='solution-attachment' href='{0}'>{1} ({2})</a><br>",
                                    HttpUtility.HtmlEncode(attachmentUrl), HttpUtility.HtmlEncode(attachment.Name), StringUtility.FormatFileSize(attachment.Size));
                            }

                            attachmentsHtml.AppendLine("</div><br>");
                            previewDataHtml += attachmentsHtml.ToString();
                        }
                    }
                }
            }
            catch (JsonActionException exception)
            {
                // A JsonActionException already carries its code, such as SolutionNotFound from
                // GetSolution, so it is reported unchanged.
                previewDataHtml = BuildErrorHtmlReport(exception);
            }
            catch (Exception error)
            {
                // Any other failure is wrapped under GetSolutionPreview with the solution id.
                previewDataHtml = BuildErrorHtmlReport(new JsonActionException(error, SelfServiceWebErrorCode.GetSolutionPreview, id));
            }

            return Content(previewDataHtml);
        }

        [RequiresDBSession]
        [Compress]
        public ContentResult PrintSolution(int id)
        {
            string content;

            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.ClientCredentials))
                {
                    // Only SolutionInfo is fetched, to check that the solution exists and is not
                    // private. The report is built after the session and help desk are disposed.
                    SolutionInfo info;
                    try
                    {
                        info = helpDesk.GetSolutionInfo(base.DatabaseSession, id);
                    }
                    catch (ObjectNotFoundException)
                    {
                        throw new JsonActionException(SelfServiceWebErrorCode.SolutionNotFound, id);
                    }

                    if (info.IsPrivate)
                    {
                        // A private solution gets exactly the same error as a missing one, so the
                        // response does not reveal that it exists.
                        throw new JsonActionException(SelfServiceWebErrorCode.SolutionNotFound, id);
                    }
                }

                var reportService = new ReportControllerService(this);
                // The report is selected by SOLUTION.SOLUTIONID equal to id.
                content = reportService.CreateEmbeddedPdfReport("SOL_solution.rpt", "SOLUTION.SOLUTIONID", id);
            }
            catch (Exception e)
            {
                // Unlike GetSolutionPreview, every exception here, SolutionNotFound included, is
                // reported under the PrintSolution code with the id.
                content = this.BuildErrorHtmlReport(e, SelfServiceWebErrorCode.PrintSolution, id);
            }

            return this.Content(content);
        }

        /// <summary>
        /// Returns a solution the end user may see. Both ObjectNotFoundException and a private
        /// solution become SolutionNotFound carrying the id. It uses its own HelpDesk instance and
        /// the controller's DatabaseSession.
        /// </summary>
        private Solution GetSolution(int solutionId)
        {
            using (var helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
            {
                Solution solution;
                try
                {
                    solution = helpDesk.GetSolution(DatabaseSession, solutionId);
                }
                catch (ObjectNotFoundException)
                {
                    throw new JsonActionException(SelfServiceWebErrorCode.SolutionNotFound, solutionId);
                }

                if (solution.IsPrivate)
                {
                    throw new JsonActionException(SelfServiceWebErrorCode.SolutionNotFound, solutionId);
                }

                return solution;
            }
        }
    }
}
