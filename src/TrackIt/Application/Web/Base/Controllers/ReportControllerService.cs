using System;
using System.IO;
using System.Web;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Utility.Reporting;

namespace TrackIt.Application.Web.Base.Controllers
{
    public class ReportControllerService : TrackItControllerService
    {
        public ReportControllerService(TrackItController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Renders the report of the record whose column (TABLE.COLUMN) holds the id, stores the
        /// PDF in the content folder, where the site serves it, and returns the HTML page that
        /// embeds it.
        /// </summary>
        public string CreateEmbeddedPdfReport(string reportName, string selectionColumn, int id)
        {
            byte[] pdf = ReportRenderer.RenderPdf(reportName, selectionColumn, id);
            string virtualPath = UrlHelperExtensions.GetContentFolderVirtualPath() + "reports/" + Guid.NewGuid().ToString("N") + ".pdf";
            string path = Controller.Server.MapPath(virtualPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, pdf);
            return string.Format(
                "<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>{0}</title></head><body style=\"margin:0\"><embed src=\"{1}\" type=\"application/pdf\" style=\"width:100%;height:100vh\" /></body></html>",
                HttpUtility.HtmlEncode(reportName),
                Controller.Url.Content(virtualPath));
        }
    }
}
