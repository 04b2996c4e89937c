/*
 * Tests of the self-service solution pages: paged searches through GridController, previews with
 * attachment links, and printing. The tests cover approved and private solutions and the
 * configuration switch for attachments. Each test starts with one approved public solution that
 * has HTML text and one approved private solution with no text, while signed in as jdoe.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using TrackIt.Application.Web.SelfService.Controllers;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class SolutionTests
    {
        private readonly TestSite _site = new TestSite();
        /// <summary>
        /// The solution text holds markup so the tests can check that the preview returns it
        /// unchanged.
        /// </summary>
        private readonly int _solutionId = Database.Insert("SOLUTION", new { SUMMARY = "Printer offline", solution_text = "<p>Restart the <b>printer</b>.</p>", is_approved = true }, "SOLUTIONID");
        private readonly int _privateId = Database.Insert("SOLUTION", new { SUMMARY = "Printer admin", is_approved = true, is_private = true }, "SOLUTIONID");

        public SolutionTests()
        {
            TestUsers.Add("jdoe");
            _site.SignIn("jdoe");
        }

        [Fact]
        public void SolutionSearchPagesTheApprovedPublicMatchesFromTheSessionCache()
        {
            // Only the solution text mentions the printer, so this row checks that the search
            // looks at the text as well as the summary.
            Database.Insert("SOLUTION", new { SUMMARY = "Paper jam", solution_text = "Open the printer tray.", is_approved = true }, "SOLUTIONID");
            Database.Insert("SOLUTION", new { SUMMARY = "Printer draft", is_approved = false }, "SOLUTIONID");

            // With "PRINTER" and one row per page, the matches are "Printer offline" and "Paper
            // jam". "Printer admin" is private and "Printer draft" is unapproved, so the total is
            // 2, which also shows the match ignores case.
            var first = Search("PRINTER", 0);
            // The toner row is added after the first search, yet page two still reports a total of
            // 2. That shows the same term is served from the session cache, while the new term
            // "toner" runs afresh.
            Database.Insert("SOLUTION", new { SUMMARY = "Printer toner", is_approved = true }, "SOLUTIONID");
            var second = Search("PRINTER", 1);
            var newTerm = Search("toner", 0);

            Assert.Equal(2, (int)first["total"]);
            Assert.Equal("Printer offline", (string)first["rows"].Single()["Summary"]);
            Assert.Equal(2, (int)second["total"]);
            Assert.Equal("Paper jam", (string)second["rows"].Single()["Summary"]);
            Assert.Equal("Printer toner", (string)newTerm["rows"].Single()["Summary"]);
        }

        [Fact]
        public void GetSolutionPreviewListsTheAttachmentsWhoseLinksDownloadThem()
        {
            // Attachments live under Files/SolutionRepository/<solution id>. TestSite deletes the
            // Files folder for every test.
            Directory.CreateDirectory("Files/SolutionRepository/" + _solutionId);
            // The name contains a space and an ampersand, so it must be HTML-encoded in the page
            // and URL-encoded in the link. "Step 1" is 6 bytes.
            File.WriteAllText("Files/SolutionRepository/" + _solutionId + "/steps & tips.txt", "Step 1");

            string preview = Preview(_solutionId);
            string privatePreview = Preview(_privateId);
            // This edit starts from the shipped file, so only this one setting changes.
            _site.ChangeDataFile("TrackItConfig.xml", "\"allowSolutionAttachments\" value=\"true\"", "\"allowSolutionAttachments\" value=\"false\"");
            string withoutAttachments = Preview(_solutionId);
            string privateWithoutAttachments = Preview(_privateId);

            // The href is HTML-decoded first so that the query string splits on real ampersands,
            // and its parts are then passed to AttachmentController.Open as a browser would.
            string link = HttpUtility.HtmlDecode(Regex.Match(preview, "href='([^']*)'").Groups[1].Value);
            var query = HttpUtility.ParseQueryString(link.Substring(link.IndexOf('?')));
            var file = (FileContentResult)TestSite.Invoke(_site.Request<AttachmentController>(new { attachmentType = query["attachmentType"], entityId = query["entityId"], entityGuid = query["entityGuid"], fileName = query["fileName"] }), "Open");
            Assert.StartsWith("<p>Restart the <b>printer</b>.</p><style", preview);
            Assert.Contains(">steps &amp; tips.txt (6 bytes)</a>", preview);
            Assert.StartsWith("/Attachment/Open?", link);
            Assert.Equal("Step 1", System.Text.Encoding.UTF8.GetString(file.FileContents));
            // A private solution is refused with code 032 whether or not attachments are enabled.
            Assert.Contains("Web.SelfService.032", privatePreview);
            // With attachments turned off, the preview is just the solution text, with no style
            // block or links.
            Assert.Equal("<p>Restart the <b>printer</b>.</p>", withoutAttachments);
            Assert.Contains("Web.SelfService.032", privateWithoutAttachments);
        }

        [Fact]
        public void PrintSolutionEmbedsAPublicSolutionOnly()
        {
            Assert.Contains("<embed src=\"/Content/reports/", Print(_solutionId));
            Assert.Contains("Web.SelfService.020", Print(_privateId));
            // An id with no solution gets the same 020 refusal as a private one.
            Assert.Contains("Web.SelfService.020", Print(_privateId + 1));
        }

        private Newtonsoft.Json.Linq.JToken Search(string term, int start)
        {
            // GetData takes the service and method names as strings, and limit = 1 makes every row
            // its own page.
            return _site.InvokeJson<GridController>("GetData", new { service = "Solution", method = "GetSolutions", args = term, start, limit = 1 })["data"];
        }

        private string Preview(int id)
        {
            return ((ContentResult)TestSite.Invoke(_site.Request<SolutionController>(new { id }), "GetSolutionPreview")).Content;
        }

        private string Print(int id)
        {
            return ((ContentResult)TestSite.Invoke(_site.Request<SolutionController>(new { id }), "PrintSolution")).Content;
        }
    }
}
