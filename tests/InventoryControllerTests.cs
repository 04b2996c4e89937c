/*
 * Tests the inventory actions: asset preview as an embedded PDF, the primary-asset lookup and
 * computer audit requests. Assets are WORKSTAT rows inserted with WS_NUM as key. The PDF is read
 * back from the path found in the returned page.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using TrackIt.Application.Web.SelfService.Controllers;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class InventoryControllerTests
    {
        private readonly TestSite _site = new TestSite();
        private readonly int _userId = TestUsers.Add("jdoe");

        [Fact]
        public void PreviewAssetEmbedsThePdfOfTheAsset()
        {
            int assetId = Database.Insert("WORKSTAT", new { name = "Laptop (7)", serial_number = "SN-4411" }, "WS_NUM");

            string page = ((ContentResult)TestSite.Invoke(_site.Request<InventoryController>(new { id = assetId }), "PreviewAsset")).Content;
            // No asset has the id after the inserted one, so this page must carry the error code.
            string error = ((ContentResult)TestSite.Invoke(_site.Request<InventoryController>(new { id = assetId + 1 }), "PreviewAsset")).Content;

            // Latin-1 reads each byte as one character, so the PDF header and literal strings can
            // be matched as text.
            string pdf = File.ReadAllText(Regex.Match(page, "src=\"/(Content/reports/\\w+\\.pdf)\"").Groups[1].Value, Encoding.GetEncoding("iso-8859-1"));
            Assert.StartsWith("%PDF-1.4", pdf);
            // Inside PDF literal strings, parentheses are backslash-escaped, hence \( and \).
            Assert.Contains("(name: Laptop \\(7\\))", pdf);
            Assert.Contains("(serial_number: SN-4411)", pdf);
            Assert.Contains("Web.SelfService.026", error);
        }

        [Fact]
        public void GetPrimaryAssetIdGivesThePrimaryAssetElseTheDefaultId()
        {
            _site.SignIn("jdoe");
            Database.Insert("WORKSTAT", new { name = "Spare", user_id = _userId }, "WS_NUM");

            // The user's only asset is not primary, so -1 is expected.
            var none = _site.InvokeJson<InventoryController>("GetPrimaryAssetId");
            int primaryId = Database.Insert("WORKSTAT", new { name = "Desk PC", user_id = _userId, is_primary = true }, "WS_NUM");
            var primary = _site.InvokeJson<InventoryController>("GetPrimaryAssetId");

            Assert.Equal(-1, (int)none["data"]["Id"]);
            Assert.Equal(primaryId, (int)primary["data"]["Id"]);
        }

        [Fact]
        public void AuditComputerRecordsARequestForTheUsersOwnComputer()
        {
            _site.SignIn("jdoe");
            int computerId = Database.Insert("WORKSTAT", new { name = "Desk PC", user_id = _userId, is_computer = true }, "WS_NUM");
            int monitorId = Database.Insert("WORKSTAT", new { name = "Monitor", user_id = _userId }, "WS_NUM");
            int othersId = Database.Insert("WORKSTAT", new { name = "Other PC", is_computer = true }, "WS_NUM");

            // Three cases: the user's own computer records a request, the user's own non-computer
            // gets JobId -1, and another user's computer is refused.
            var computer = _site.InvokeJson<InventoryController>("AuditComputer", new { id = computerId });
            var monitor = _site.InvokeJson<InventoryController>("AuditComputer", new { id = monitorId });
            var others = _site.InvokeJson<InventoryController>("AuditComputer", new { id = othersId });
            _site.ChangeDataFile("TrackItConfig.xml", "\"showRunAudit\" value=\"true\"", "\"showRunAudit\" value=\"false\"");
            var hidden = _site.InvokeJson<InventoryController>("AuditComputer", new { id = computerId });

            // The JobId answered must be the id of the audit_requests row whose asset_ids array
            // holds just the computer.
            Assert.Equal((int)Database.Scalar("SELECT id FROM audit_requests WHERE asset_ids = @p0", new Npgsql.NpgsqlParameter("p0", new[] { computerId })), (int)computer["data"]["JobId"]);
            Assert.Equal(-1, (int)monitor["data"]["JobId"]);
            Assert.Equal("Web.SelfService.027", (string)others["error"]["code"]);
            Assert.Equal("Web.SelfService.019", (string)hidden["error"]["code"]);
            // Only the own computer led to a row; the call made after showRunAudit was switched
            // off added none.
            Assert.Equal(1L, Database.Scalar("SELECT count(*) FROM audit_requests"));
        }
    }
}
