using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using TrackIt.Application.Web.SelfService.Controllers;
using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common;
using Xunit;

namespace TrackIt.Application.Web.SelfService.Tests
{
    public class ApplicationControllerTests
    {
        private readonly TestSite _site = new TestSite();
        /// <summary>
        /// Added in the field initializer, so every test, including those that never sign in,
        /// starts with this one user row and knows its id.
        /// </summary>
        private readonly int _userId = TestUsers.Add("jdoe");

        [Fact]
        public void MainWithoutAValidSessionRedirectsToLogInWithTheSessionMessage()
        {
            var controller = _site.Request<ApplicationController>();

            // With no sign-in, Main must redirect and leave the reason in TempData for the log-in
            // page.
            var result = (RedirectToRouteResult)controller.Main(null);

            Assert.Equal("Account", result.RouteValues["controller"]);
            Assert.Equal("Your session has ended. Please log in again.", controller.TempData["ErrorMessage"]);
        }

        [Fact]
        public void MainHandsTheEnvironmentToThePage()
        {
            _site.SignIn("jdoe");
            // A request for change, together with a decision naming this user as reviewer, is what
            // must make HasViewableRequestsForChange true.
            int requestForChangeId = Database.Insert("requests_for_change", new { work_order_id = 1 });
            Database.Insert("decisions", new { request_for_change_id = requestForChangeId, reviewer_id = _userId });
            // The label script is deleted so that the last assertion shows Main writes it again.
            File.Delete("Content/scripts/UIMetadata/UIMetadata.en-US.js");

            var result = (ViewResult)_site.Request<ApplicationController>().Main("HelpDesk");
            var environment = JToken.FromObject(result.ViewData["Environment"]);

            Assert.Equal(_userId, (int)environment["Id"]);
            Assert.Equal("Jane Doe", (string)environment["FullName"]);
            Assert.Empty(environment["LicensedItems"]);
            Assert.True((bool)environment["ConfigurationOptions"]["AllowAttachments"]);
            Assert.Equal("Summary", (string)environment["ConfigurationOptions"]["NewWorkOrderFields"][0]);
            // The expected culture values are a dollar sign and a month/day/year short date
            // pattern.
            Assert.Equal("$", (string)environment["SystemCultureInfo"]["CurrencySymbol"]);
            Assert.Equal("n/j/Y", (string)environment["UserCultureInfo"]["ShortDateFormat"]);
            Assert.True((bool)environment["HasViewableRequestsForChange"]);
            Assert.Equal("HelpDesk", (string)environment["StartPath"]);
            Assert.True(File.Exists("Content/scripts/UIMetadata/UIMetadata.en-US.js"));
        }

        [Fact]
        public void GetSupportWebSiteUrlAnswersTheAddressOfThePostedError()
        {
            // The script path is relative to the test binaries, four folders up and then into
            // stubs.
            string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SupportWebsite.py");
            using (Process supportWebsite = Process.Start(new ProcessStartInfo("python3", "\"" + stub + "\" 8092") { UseShellExecute = false }))
            {
                try
                {
                    // Polls every 100 ms, at most 100 times (about ten seconds), until the helper
                    // accepts connections; if it never does, the test goes on and fails on the
                    // answer.
                    for (int wait = 0; wait < 100 && !IsListening(8092); wait++)
                    {
                        Thread.Sleep(100);
                    }
                    var answer = _site.InvokeJson<ApplicationController>("GetSupportWebSiteURL", new { errorId = "E-7", exceptionType = "System.Exception", message = "Disk full", stackTrace = "at Save()" });

                    // The helper numbers posted errors from 1, so the first post gets /errors/1,
                    // and fetching that address must show the posted message.
                    Assert.Equal("http://127.0.0.1:8092/errors/1", (string)answer["data"]["URL"]);
                    Assert.Contains("Disk full", new WebClient().DownloadString((string)answer["data"]["URL"]));
                }
                finally
                {
                    // Killing the helper in finally stops it even when an assertion throws, so the
                    // port is free for the next run.
                    supportWebsite.Kill();
                }
            }
        }

        [Fact]
        public void GetUserInformationLabelsTheUsersFields()
        {
            _site.SignIn("jdoe");

            var fields = _site.InvokeJson<ApplicationController>("GetUserInformation")["data"]["Fields"];

            // Fields are checked by position: 0 is the name, 2 the phone, 10 the login id, and 13
            // a flag shown as "No".
            Assert.Equal("Name:", (string)fields[0]["Label"]);
            Assert.Equal("Jane Doe", (string)fields[0]["Value"]);
            Assert.Equal("555-0100", (string)fields[2]["Value"]);
            Assert.Equal("jdoe", (string)fields[10]["Value"]);
            Assert.Equal("No", (string)fields[13]["Value"]);
        }

        [Fact]
        public void ChangePasswordRefusesWrongRequests()
        {
            _site.SignIn("jdoe");

            // Each refusal comes back as a message in data, not as an error. mustChangePassword
            // true does not skip the old-password check here, because the account itself is not
            // flagged.
            Assert.Equal("The old password is not correct.", ChangePassword("wrong", "new", "new", true));
            Assert.Equal("The new passwords do not match.", ChangePassword("secret", "new", "other", false));
            Assert.Equal("The new password must differ from the old password.", ChangePassword("secret", "secret", "secret", false));
            // A lock on the user row held by someone else blocks the change, and the message names
            // the holder.
            Database.Execute("UPDATE users SET locked_by = 'technician'");
            Assert.Equal("Your account is being changed by technician. Please try again later.", ChangePassword("secret", "new", "new", false));
            Database.Execute("UPDATE users SET locked_by = NULL, cannot_change_password = true");
            // cannot_change_password turns the refusal into an action error with its own code
            // instead of a message.
            Assert.Equal("Web.SelfService.007", (string)_site.InvokeJson<ApplicationController>("ChangePassword", new { oldPassword = "secret", newPassword = "new", confirmNewPassword = "new", mustChangePassword = false })["error"]["code"]);
            // After every refusal, the stored password still decrypts to the original "secret".
            Assert.Equal("secret", ComponentEncryption.DecryptData((string)Database.Scalar("SELECT password FROM users")));
        }

        [Fact]
        public void ChangePasswordStoresTheNewPasswordAndClearsMustChange()
        {
            // The account is flagged to change its password and locked by the user themself, so
            // neither the lock nor the wrong old password "forgotten" stops the change below.
            Database.Execute("UPDATE users SET must_change_password = true, locked_by = 'jdoe'");
            _site.SignIn("jdoe");

            // A null message means the change went through.
            Assert.Null(ChangePassword("forgotten", "new", "new", true));

            Assert.Equal("new", ComponentEncryption.DecryptData((string)Database.Scalar("SELECT password FROM users")));
            Assert.Equal(false, Database.Scalar("SELECT must_change_password FROM users"));
            // Success clears the lock as well as the must-change flag.
            Assert.Equal(DBNull.Value, Database.Scalar("SELECT locked_by FROM users"));
        }

        [Fact]
        public void GetAnnouncementsGivesTheUnexpiredOnesShortenedAndSanitised()
        {
            _site.SignIn("jdoe");
            // 320 x's followed by words; the expected list entry keeps the x's and " and the" and
            // then adds the ellipsis.
            string longMessage = new string('x', 320) + " and the rest of a long message";
            // The markup must keep <b> and drop the script element; created now, so it counts as
            // new.
            Database.Insert("announcements", new { created_by = "tech", created_date = DateTime.Now, message = "Printer <b>down</b><script>alert(1)</script>", expiration_date = DateTime.Today.AddDays(1) });
            Database.Insert("announcements", new { created_by = "tech", created_date = DateTime.Today.AddDays(-2), message = longMessage, expiration_date = DateTime.Today.AddDays(1) });
            // Expires today and is left out, so only expiration dates after today count.
            Database.Insert("announcements", new { created_by = "tech", created_date = DateTime.Today.AddDays(-2), message = "Expired", expiration_date = DateTime.Today });
            // is_self_service false hides it from both the list and GetAnnouncement.
            int technicianOnly = Database.Insert("announcements", new { created_by = "tech", message = "Technicians", expiration_date = DateTime.Today.AddDays(1), is_self_service = false });

            var announcements = _site.InvokeJson<ApplicationController>("GetAnnouncements")["data"];
            // Reset restarts identities, so id 2 is the long announcement, the second inserted;
            // the single fetch must return its full text.
            var single = _site.InvokeJson<ApplicationController>("GetAnnouncement", new { id = 2 })["data"];
            var missing = _site.InvokeJson<ApplicationController>("GetAnnouncement", new { id = technicianOnly });

            // Two remain, since the expired and the technician-only announcements are dropped.
            Assert.Equal(2, announcements.Count());
            Assert.Equal("Printer <b>down</b>", (string)announcements[0]["Message"]);
            // IsNew holds for the announcement created now and not for the one from two days ago.
            Assert.True((bool)announcements[0]["IsNew"]);
            Assert.False((bool)announcements[0]["isMessageTruncated"]);
            Assert.Equal(new string('x', 320) + " and the...", (string)announcements[1]["Message"]);
            Assert.True((bool)announcements[1]["isMessageTruncated"]);
            Assert.False((bool)announcements[1]["IsNew"]);
            Assert.Equal(longMessage, (string)single["Message"]);
            Assert.Equal("Web.SelfService.013", (string)missing["error"]["code"]);
        }

        [Fact]
        public void ActionsNeedingTheDatabaseRefuseWithoutAValidSession()
        {
            _site.SignIn("jdoe");
            _site.SignIn("jdoe");
            // Clearing the HTTP session takes the client session with it, so an action that needs
            // the database must answer with the session error code.
            _site.Session.Clear();

            var answer = _site.InvokeJson<ApplicationController>("GetAnnouncements");

            Assert.Equal("Web.Base.002", (string)answer["error"]["code"]);
        }

        [Fact]
        public void CopyrightAndSessionInformation()
        {
            _site.SignIn("jdoe");

            string copyright = ((ContentResult)TestSite.Invoke(_site.Request<ApplicationController>(), "GetCopyrightMessage")).Content;
            var information = _site.InvokeJson<ApplicationController>("GetSessionInfo")["data"];

            // The year is taken from the clock, so the expected text is built from DateTime.Now.
            Assert.Equal("Copyright \u00a9 " + DateTime.Now.Year + " Service Desk Publisher", copyright);
            Assert.Equal("jdoe", (string)information["UserName"]);
            // These values must match the connection of the test database.
            Assert.Equal("127.0.0.1", (string)information["DatabaseServerName"]);
            Assert.Equal("selfservice_test", (string)information["DatabaseName"]);
            Assert.Equal("1.0.0.0", (string)information["ServerVersion"]);
        }

        [Fact]
        public void ShortenCutsAtAWordBreakWithinTheTolerance()
        {
            // "short   " trims to "short" with no ellipsis. "one two three" with 11 and tolerance
            // 3 cuts at the space after "two" and gives 10 characters. "onetwothree four" has no
            // break near 10, so it cuts inside the word at 7 characters plus the three-character
            // ellipsis.
            Assert.Equal("short", StringUtility.Shorten("short   ", 5, 2, "..."));
            Assert.Equal("one two...", StringUtility.Shorten("one two three", 11, 3, "..."));
            Assert.Equal("onetwot...", StringUtility.Shorten("onetwothree four", 10, 2, "..."));
        }

        /// <summary>
        /// Returns true once a TCP connection to the loopback port succeeds; a refused connection
        /// throws SocketException and gives false.
        /// </summary>
        private static bool IsListening(int port)
        {
            try
            {
                new System.Net.Sockets.TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the four arguments to ChangePassword and returns data.Message, which is null when
        /// the change succeeds.
        /// </summary>
        private string ChangePassword(string oldPassword, string newPassword, string confirmNewPassword, bool mustChangePassword)
        {
            return (string)_site.InvokeJson<ApplicationController>("ChangePassword", new { oldPassword, newPassword, confirmNewPassword, mustChangePassword })["data"]["Message"];
        }
    }
}
