/*
 * Tests the help desk work-order actions with "jdoe" signed in and a second user, "other", whose
 * orders jdoe must not reach. Rows go straight into the tables with Database.Insert, with TASKS
 * rows added through AddWorkOrder. Results are read back from TASKS, notes, attachments and
 * activities, and from attachment files under Files/IncidentRepository. Files are staged on the
 * TestSite with PostFile before an action runs. Settings are switched off by editing data files
 * with ChangeDataFile, after which the same action must answer with a refusal code.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using TrackIt.Application.Web.SelfService.Controllers;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class HelpDeskControllerTests
    {
        private readonly TestSite _site = new TestSite();
        private readonly int _userId = TestUsers.Add("jdoe");
        /// <summary>
        /// The second user owns the orders jdoe must be refused.
        /// </summary>
        private readonly int _otherUserId = TestUsers.Add("other", fullName: "Other User");

        public HelpDeskControllerTests()
        {
            // Runs after the field initializers, so both users exist before jdoe signs in.
            _site.SignIn("jdoe");
        }

        [Fact]
        public void NewWorkOrderGivesTheFormsDefaults()
        {
            var withoutAsset = _site.InvokeJson<HelpDeskController>("NewWorkOrder")["data"]["data"];
            // WS_NUM is the key column, so Insert returns the asset number; is_primary makes it
            // the form's default asset.
            int assetId = Database.Insert("WORKSTAT", new { name = "Desk PC", user_id = _userId, is_primary = true }, "WS_NUM");
            var withAsset = _site.InvokeJson<HelpDeskController>("NewWorkOrder")["data"]["data"];

            // The call-back number defaults to the user's phone, and with no primary asset AssetId
            // is JSON null.
            Assert.Equal("555-0100", (string)withoutAsset["CallBackNumber"]);
            Assert.Equal(JTokenType.Null, withoutAsset["AssetId"].Type);
            Assert.Equal(string.Empty, (string)withoutAsset["Summary"]);
            Assert.Equal(assetId, (int)withAsset["AssetId"]);
        }

        [Fact]
        public void SubmitWorkOrderStoresTheOrderWithTheDefaultTechnicianAndItsFiles()
        {
            // Once the label names Pat Tech as default technician, the stored charge of 40.00
            // comes from this rate.
            Database.Insert("technicians", new { name = "Pat Tech", rate = 40m });
            _site.ChangeDataFile("Labels.en-US.txt", "1251\tDefault technician\t", "1251\tDefault technician\tPat Tech");
            _site.PostFile("file1", "log.txt", "log lines");
            _site.PostFile("file2", "screen.png", "png");

            // Form values go in as request data; UdfText2 and UdfInt must land in udf_text2 and
            // udf_int1.
            var result = (ViewResult)TestSite.Invoke(_site.Request<HelpDeskController>(new { Summary = "Printer jams", CallBackNumber = "", Priority = "High", Notes = "Tray 2", UdfText2 = "Floor 3", UdfInt = 7 }), "SubmitWorkOrder");

            int id = (int)TestSite.Json(result)["data"]["workOrderId"];
            // coalesce keeps a slot for the empty call-back number in the joined string, since
            // concat_ws skips NULLs.
            Assert.Equal("Printer jams|High|Pat Tech|40.00||Floor 3|7|" + _userId, Database.Scalar("SELECT concat_ws('|', summary, priority, assigned_technician, charge, coalesce(requestor_phone, ''), udf_text2, udf_int1, requestor_id) FROM TASKS WHERE WOID = @p0", new Npgsql.NpgsqlParameter("p0", id)));
            Assert.Equal("Tray 2", Database.Scalar("SELECT text FROM work_order_notes WHERE kind = 0"));
            // Ordering by name makes the list "log.txt,screen.png" whatever the insert order.
            Assert.Equal("log.txt,screen.png", Database.Scalar("SELECT string_agg(name || '', ',' ORDER BY name) FROM work_order_attachments"));
            Assert.Equal("log lines", File.ReadAllText("Files/IncidentRepository/" + id + "/log.txt"));
            Assert.Equal(2, Database.Scalar("SELECT activity FROM work_order_activities"));
        }

        [Fact]
        public void SubmitWorkOrderWithAnEmptyOrRepeatedFileLeavesNothingBehind()
        {
            _site.PostFile("file1", "a.txt", "content");
            // The same file name twice in one submission must reject the whole order.
            _site.PostFile("file2", "a.txt", "again");
            var repeated = TestSite.Json(TestSite.Invoke(_site.Request<HelpDeskController>(new { Summary = "One" }), "SubmitWorkOrder"));
            _site.PostFile("file2", "b.txt", "");
            var empty = TestSite.Json(TestSite.Invoke(_site.Request<HelpDeskController>(new { Summary = "Two" }), "SubmitWorkOrder"));

            Assert.Equal("Attachment a.txt already exists.", (string)repeated["error"]["message"]);
            Assert.Equal("Cannot save empty attachment b.txt.", (string)empty["error"]["message"]);
            // Neither refusal may leave a TASKS row or a folder on disk, so an order is saved only
            // when all its attachments are valid.
            Assert.Equal(0L, Database.Scalar("SELECT count(*) FROM TASKS"));
            Assert.Empty(Directory.GetFileSystemEntries("Files/IncidentRepository"));
        }

        [Fact]
        public void GetWorkOrderShowsTheUsersOwnOrderWithPublicNotesNewestFirst()
        {
            int id = AddWorkOrder(_userId);
            // Created two hours ago, so newest-first ordering puts it last.
            Database.Insert("work_order_notes", new { work_order_id = id, kind = 0, text = "First <b>", created_by = "jdoe", created_date = DateTime.Now.AddHours(-2) });
            // is_private keeps this note out of the shown notes.
            Database.Insert("work_order_notes", new { work_order_id = id, kind = 1, text = "Private", is_private = true, created_by = "tech", created_date = DateTime.Now.AddHours(-1) });
            // The header's parenthesised text is expected to come from this note's kind and
            // recipient type.
            Database.Insert("work_order_notes", new { work_order_id = id, kind = 3, text = "Called", recipient_type = 2, created_by = "tech", created_date = DateTime.Now });

            var order = _site.InvokeJson<HelpDeskController>("GetWorkOrder", new { id })["data"];
            var stranger = _site.InvokeJson<HelpDeskController>("GetWorkOrder", new { id = AddWorkOrder(_otherUserId) });

            Assert.Equal("Printer jams", (string)order["Summary"]);
            Assert.Equal(new[] { "Summary", "Status", "Priority", "Type", "AssignedTechnician", "OpenDate", "CompletionDate", "Notes" }, order["Fields"].Select(field => (string)field["Key"]));
            Assert.Equal("Assigned Technician:", (string)order["Fields"][4]["Label"]);
            string notes = (string)order["Fields"][7]["Value"];
            // Notes are one HTML string: a header div per note, newest first, joined with <br>,
            // with note text HTML-encoded so "<b>" shows as "&lt;b&gt;".
            Assert.Matches("^<div class='note-header'>.* by tech \\(The Service Desk made a phone call.\\)</div>Called<br><div class='note-header'>.* by jdoe </div>First &lt;b&gt;$", notes);
            // Another user's order gives an error code instead of data.
            Assert.Equal("Web.SelfService.017", (string)stranger["error"]["code"]);
        }

        [Fact]
        public void AddWorkOrderAttachmentStoresTheFileUnlessRefused()
        {
            int id = AddWorkOrder(_userId);
            int closed = AddWorkOrder(_userId, status: "Closed", is_closed: true);
            int locked = AddWorkOrder(_userId, locked_by: "tech");
            _site.PostFile("file", "notes.txt", "text");

            // Stores notes.txt; the next call then sends a new name together with the same name
            // again.
            var stored = Attach(id);
            _site.PostFile("file", "more.txt", "text");
            _site.PostFile("file2", "notes.txt", "text");
            var repeated = Attach(id);
            var onClosed = Attach(closed);
            var onLocked = Attach(locked);
            _site.ChangeDataFile("TrackItConfig.xml", "\"allowAttachments\" value=\"true\"", "\"allowAttachments\" value=\"false\"");
            var switchedOff = Attach(id);

            Assert.True((bool)stored["success"]);
            Assert.Equal("notes.txt", Database.Scalar("SELECT name FROM work_order_attachments WHERE work_order_id = @p0", new Npgsql.NpgsqlParameter("p0", id)));
            // After the stored attachment, the order is left unlocked.
            Assert.Equal(DBNull.Value, Database.Scalar("SELECT locked_by FROM TASKS WHERE WOID = @p0", new Npgsql.NpgsqlParameter("p0", id)));
            Assert.Equal("Web.SelfService.009", (string)repeated["error"]["code"]);
            Assert.Equal("Web.SelfService.018", (string)onClosed["error"]["code"]);
            // A lock held by someone else is reported by name.
            Assert.Equal("Work Order could not be locked. Locked by tech.", (string)onLocked["error"]["message"]);
            Assert.Equal("Web.SelfService.019", (string)switchedOff["error"]["code"]);
            // Only notes.txt is stored: more.txt, sent next to the repeated name, was not kept,
            // and the later refused calls added nothing.
            Assert.Equal(1L, Database.Scalar("SELECT count(*) FROM work_order_attachments"));
        }

        [Fact]
        public void CloseWorkOrderClosesWithTheResolutionUnlessRefused()
        {
            int id = AddWorkOrder(_userId);

            // An empty resolution is refused before anything changes.
            var empty = _site.InvokeJson<HelpDeskController>("CloseWorkOrder", new { id, resolution = "" });
            var closed = _site.InvokeJson<HelpDeskController>("CloseWorkOrder", new { id, resolution = "Fixed it myself" });
            _site.ChangeDataFile("TrackItConfig.xml", "\"completeEnabled\" value=\"true\"", "\"completeEnabled\" value=\"false\"");
            // A fresh order is used because the first one is already closed.
            var switchedOff = _site.InvokeJson<HelpDeskController>("CloseWorkOrder", new { id = AddWorkOrder(_userId), resolution = "Done" });

            Assert.Equal("Web.SelfService.014", (string)empty["error"]["code"]);
            Assert.True((bool)closed["success"]);
            // Only the closed order has a completion date; 't' is how concat_ws renders a
            // PostgreSQL true.
            Assert.Equal("Closed|t|jdoe|jdoe", Database.Scalar("SELECT concat_ws('|', status, is_closed, closed_by, last_modified_by) FROM TASKS WHERE completion_date IS NOT NULL"));
            // The resolution is stored as a public note.
            Assert.Equal("Fixed it myself", Database.Scalar("SELECT text FROM work_order_notes WHERE kind = 2 AND NOT is_private"));
            Assert.Equal("Web.SelfService.019", (string)switchedOff["error"]["code"]);
        }

        [Fact]
        public void AddWorkOrderNoteAddsANonEmptyNote()
        {
            int id = AddWorkOrder(_userId);

            var empty = _site.InvokeJson<HelpDeskController>("AddWorkOrderNote", new { id, note = "" });
            var added = _site.InvokeJson<HelpDeskController>("AddWorkOrderNote", new { id, note = "Still broken" });

            Assert.Equal("Web.SelfService.015", (string)empty["error"]["code"]);
            Assert.True((bool)added["success"]);
            // Only the non-empty note is stored, with the signed-in user as author.
            Assert.Equal("Still broken|jdoe", Database.Scalar("SELECT concat_ws('|', text, created_by) FROM work_order_notes WHERE kind = 0"));
        }

        [Fact]
        public void PrintWorkOrderEmbedsTheUsersOwnOrder()
        {
            // The user's own order gives a page that embeds a report under /Content/reports/,
            // while another user's order gives content carrying the error code.
            string own = ((ContentResult)TestSite.Invoke(_site.Request<HelpDeskController>(new { id = AddWorkOrder(_userId) }), "PrintWorkOrder")).Content;
            string stranger = ((ContentResult)TestSite.Invoke(_site.Request<HelpDeskController>(new { id = AddWorkOrder(_otherUserId) }), "PrintWorkOrder")).Content;

            Assert.Contains("<embed src=\"/Content/reports/", own);
            Assert.Contains("Web.SelfService.016", stranger);
        }

        private JToken Attach(int id)
        {
            // Runs the attachment action for the order and parses its JSON answer.
            return TestSite.Json(TestSite.Invoke(_site.Request<HelpDeskController>(new { id }), "AddWorkOrderAttachment"));
        }

        /// <summary>
        /// Parameter names match TASKS columns, because Insert uses property names as columns; WOID
        /// is the key returned.
        /// </summary>
        private static int AddWorkOrder(int requestorId, string status = "Open", bool is_closed = false, string locked_by = null)
        {
            return Database.Insert("TASKS", new { summary = "Printer jams", requestor_id = requestorId, status, is_closed, locked_by }, "WOID");
        }
    }
}
