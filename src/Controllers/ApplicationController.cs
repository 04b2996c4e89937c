using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Microsoft.Security.Application;
using TrackIt.Application.Web.Base.Configuration;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.SelfService.Configuration;
using TrackIt.Business.Administration;
using TrackIt.Business.ChangeManagement;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Application.Web.Base.Controllers;

#pragma warning disable 1591

namespace TrackIt.Application.Web.SelfService.Controllers
{
    /// <summary>
    /// Controller for the self-service shell page and the JSON endpoints it uses; user, credentials
    /// and session state come from the SelfServiceController base through ClientSession,
    /// ClientCredentials, SessionHelper and DatabaseSession.
    /// </summary>
    public class ApplicationController : SelfServiceController
    {
        /// <summary>
        /// Renders the shell view for a valid client session; otherwise it stores a localized error
        /// in TempData, which survives one redirect, and sends the browser to Account/LogIn.
        /// </summary>
        public ActionResult Main(string startPath)
        {
            if (ClientSession != null && ClientSession.IsValid())
            {
                // Pass necessary data to the view.
                ViewBag.Culture = Localizer.CultureInfo.Name;
                // StartPath must be set before GetEnvironment runs, because GetEnvironment reads
                // ViewBag.StartPath back into the environment object.
                ViewBag.StartPath = startPath;

                // Generate metadata JavaScript file.
                ViewBag.MetadataVersion = MetadataManager.GenerateJavaScript(Localizer.CultureInfo.Name,
                                                                             Server.MapPath(UrlHelperExtensions.GetContentFolderVirtualPath() + "scripts/UIMetadata/"),
                                                                             "UIMetadata",
                                                                             "UIFieldIdsInUse.txt");

                // Setup the environment.
                ViewBag.Environment = GetEnvironment();

                // The view receives Culture, StartPath, MetadataVersion and Environment through
                // the ViewBag, not through a model.
                return View();
            }
            else
            {
                // TempData is used instead of ViewBag because the message has to outlive the
                // redirect and be shown by the LogIn action.
                TempData["ErrorMessage"] = Localizer.GetLabelLocalized(7982);
                return RedirectToAction("LogIn", "Account");
            }
        }

        /// <summary>
        /// Turning off MVC request validation lets the message and stack trace arguments contain
        /// characters such as angle brackets; without it they would be rejected before the action
        /// runs.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult GetSupportWebSiteURL(string errorId, string exceptionType, string message, string stackTrace)
        {
            try
            {
                // The URL comes from the base controller's helper, which receives the error
                // details unchanged.
                var url = PostErrorInformationToSupportWebsite(errorId, exceptionType, message, stackTrace);
                
                // The client reads the link from the URL property of the success payload.
                return JsonSuccessResult(new { URL = url });
            }
            catch (Exception exception)
            {
                // Any failure is rethrown as a JsonActionException tagged with this action's error
                // code, so the client gets a structured error rather than an HTML error page.
                throw new JsonActionException(exception, SelfServiceWebErrorCode.GetSupportWebSiteURL);
            }
        }

        /// <summary>
        /// Builds a PrintRecordData for the current user, one entry per profile field, each with a
        /// client key, a localized label and a display value.
        /// </summary>
        public JsonResult GetUserInformation()
        {
            try
            {
                var user = SessionHelper.User;
                // A Default language preference is treated as English before the culture lookup. A
                // user with Default therefore gets English's culture name, while any explicit
                // preference is converted as stored.
                var languagePreference = (user.LanguagePreference == LanguagePreference.Default) ? LanguagePreference.English : user.LanguagePreference;
                var cultureName = LanguagePreferenceHelper.ConvertToCultureName(languagePreference);
                // The lookup can find no entry for the culture name, so languageDetail may be
                // null; the user-language field below then falls back to an empty string.
                var languageDetail = TrackIt.Core.Localization.Localization.ConfigurationManager.SystemLanguageConfiguration.SupportedLanguages.GetDetailByCultureName(cultureName);

                var printRecordData = new PrintRecordData(user.Id);
                printRecordData.Add("user-name", FormatFieldLabel(942), user.FullName);
                printRecordData.Add("user-title", FormatFieldLabel(943), user.Title);
                // Phone, Fax, Email and SelfService are read without null checks, so the user
                // object must carry them. Only Location, Department and DepartmentNumber get the
                // empty-string fallback.
                printRecordData.Add("phone-number", FormatFieldLabel(944), user.Phone.Number);
                printRecordData.Add("fax-number", FormatFieldLabel(945), user.Fax.Number);
                printRecordData.Add("email-address", FormatFieldLabel(946), user.Email.Address);
                printRecordData.Add("user-location", FormatFieldLabel(953), user.Location == null ? string.Empty : user.Location.Name);
                printRecordData.Add("user-department", FormatFieldLabel(951), user.Department == null ? string.Empty : user.Department.Name);
                printRecordData.Add("user-department-number", FormatFieldLabel(952), user.DepartmentNumber == null ? string.Empty : user.DepartmentNumber.Number);
                // Indexes 0 and 1 of the string user-defined fields are read directly. The user
                // must have at least two string-typed custom fields, and their values are cast to
                // string.
                printRecordData.Add("custom-string1", FormatFieldLabel(948), (string)user.UserDefinedFields[UserDefinedFieldType.String][0].Value);
                printRecordData.Add("custom-string2", FormatFieldLabel(949), (string)user.UserDefinedFields[UserDefinedFieldType.String][1].Value);
                printRecordData.Add("self-service-login", FormatFieldLabel(965), user.SelfService.AuthorizationInfo.Internal.UserName);
                printRecordData.Add("user-language", FormatFieldLabel(954), languageDetail == null ? string.Empty : languageDetail.LocalizedName);
                printRecordData.Add("employee-id", FormatFieldLabel(947), user.EmployeeId);
                // Shows one of two localized labels depending on whether the user's self-service
                // authorization type is Windows.
                printRecordData.Add("windows-auth",
                                    FormatFieldLabel(7983),
                                    user.SelfService.AuthorizationType == AuthorizationType.Windows
                                        ? Localizer.GetLabelLocalized(7984) 
                                        : Localizer.GetLabelLocalized(7985));
                printRecordData.Add("windows-account-name", FormatFieldLabel(970), user.SelfService.AuthorizationInfo.Windows.DomainUser);
                
                // The whole record is returned as the success payload; the keys given above are
                // the names the client uses.
                return JsonSuccessResult(printRecordData);
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, SelfServiceWebErrorCode.GetUserInformation);
            }
        }

        /// <summary>
        /// Changes the current user's self-service password and returns a Message that is null on
        /// success or a localized explanation when the change was refused.
        /// </summary>
        [RequiresDBSession]
        [ValidateInput(false)]
        public JsonResult ChangePassword(string oldPassword, string newPassword, string confirmNewPassword, bool mustChangePassword)
        {
            // Stays null unless a validation step or the lock attempt fails; the client treats a
            // null Message as success.
            string message = null;

            try
            {
                // Connect opens the controller's DatabaseSession for this block; the
                // administration calls inside pass DatabaseSession itself, not the local variable.
                using (var dbsession = DatabaseSession.Connect())
                using (var admin = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    // The user is reloaded from the database rather than taken from SessionHelper,
                    // so the flags and stored password checked below are current.
                    var user = admin.GetUser(DatabaseSession, SessionHelper.User.Id);
                    // The stored password is decrypted so it can be compared with the plain values
                    // sent by the client.
                    var currentPassword = ComponentEncryption.DecryptData(user.SelfService.AuthorizationInfo.Internal.Password);

                    if (user.SelfService.CannotChangePassword)
                    {
                        // This throw sits inside the try, so the catch below wraps it again in a
                        // JsonActionException with the ChangePassword error code.
                        throw new JsonActionException(SelfServiceWebErrorCode.OperationNotAllowed, "ChangePassword");
                    }

                    // The old password check is skipped only when both the client flag and the
                    // stored MustChangePassword flag are true. For example, mustChangePassword
                    // true with a stored flag of false still requires the old password to match.
                    if (!(mustChangePassword && user.SelfService.MustChangePassword) && currentPassword != oldPassword)
                    {
                        message = Localizer.GetLabelLocalized(7986);
                    }
                    else if (newPassword != confirmNewPassword)
                    {
                        // Checked only after the old password passed, so a wrong old password is
                        // reported first even if the confirmation also differs.
                        message = Localizer.GetLabelLocalized(7987);
                    }
                    else if (currentPassword == newPassword)
                    {
                        // Rejects a new password equal to the current one, so a successful change
                        // always produces a different stored value.
                        message = Localizer.GetLabelLocalized(7988);
                    }
                    else
                    {
                        // The user is locked under the principal's name before it is edited; the
                        // returned object replaces the loaded one and tells whether the lock was
                        // obtained.
                        user = admin.LockUserById(DatabaseSession, user.Id, ClientSession.PrincipalName);

                        if (user.WasLocked)
                        {
                            // The new password is encrypted before it is stored, and the
                            // must-change flag is cleared at the same time, so the next login does
                            // not force another change.
                            user.SelfService.AuthorizationInfo.Internal.Password = ComponentEncryption.EncryptData(newPassword);
                            user.SelfService.MustChangePassword = false;
                            admin.PersistUser(DatabaseSession, user);
                            // PersistUser stages the change; SaveChanges on the session writes it.
                            DatabaseSession.SaveChanges();
                        }
                        else
                        {
                            // When the lock was not obtained, nothing is saved and the message
                            // names the current holder through user.LockedBy.
                            message = string.Format(Localizer.GetLabelLocalized(7989), user.LockedBy);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches every exception, including the JsonActionException thrown above for
                // CannotChangePassword, and wraps it with this action's error code.
                throw new JsonActionException(exception, SelfServiceWebErrorCode.ChangePassword);
            }

            // Reached only when no exception occurred; the Message is null after a saved change.
            return JsonSuccessResult(new { Message = message });
        }

        /// <summary>
        /// Returns the announcements that have not yet expired, each with a possibly shortened and
        /// sanitized message and a flag telling whether it was shortened.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetAnnouncements()
        {
            try
            {
                using (var dbsession = DatabaseSession.Connect())
                using (var admin = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    // All announcements are loaded and filtered in memory, not in the query.
                    var announcements = admin.GetAllSelfServiceAnnouncements(DatabaseSession);

                    // ExpirationDate > DateTime.Today drops announcements that expire today or
                    // earlier. IsNew is true only for items created after midnight today: created
                    // today at 09:00 is new, created yesterday at 23:59 is not.
                    return JsonSuccessResult(announcements.Where(a => a.ExpirationDate > DateTime.Today).Select(a =>
                    {
                        // Truncate the message if necessary.
                        string modifiedMessage;
                        // Shortens long messages so the list stays compact; GetAnnouncement
                        // returns the full text for a single item.
                        bool isMessageTruncated = TryTruncateAnnouncementMessage(a, out modifiedMessage);

                        // Return a client-side model.
                        return new
                        {
                            a.Id,
                            a.CreatedDate,
                            a.CreatedBy,
                            isMessageTruncated,
                            Message = AntiXss.GetSafeHtmlFragment(modifiedMessage),
                            IsNew = (a.CreatedDate > DateTime.Today)
                        };
                    }));
                }
            }
            catch (Exception exception)
            {
                // Wraps any failure with the GetAnnouncements error code.
                throw new JsonActionException(exception, SelfServiceWebErrorCode.GetAnnouncements);
            }
        }

        /// <summary>
        /// Returns one announcement by id with its full message, passed through the AntiXss HTML
        /// fragment sanitizer like the list entries.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetAnnouncement(int id)
        {
            try
            {
                using (var dbsession = DatabaseSession.Connect())
                using (var admin = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    // The result is used without a null check, so an id that returns no
                    // announcement surfaces through the catch as a JsonActionException.
                    var announcement = admin.GetAnnouncement(DatabaseSession, id);

                    // Same shape as a list entry except for the missing isMessageTruncated flag,
                    // because the message is never shortened here.
                    return JsonSuccessResult(new
                    {
                        announcement.Id,
                        announcement.CreatedDate,
                        announcement.CreatedBy,
                        Message = AntiXss.GetSafeHtmlFragment(announcement.Message),
                        IsNew = (announcement.CreatedDate > DateTime.Today)
                    });
                }
            }
            catch (Exception exception)
            {
                // Wraps any failure with the GetAnnouncement error code.
                throw new JsonActionException(exception, SelfServiceWebErrorCode.GetAnnouncement);
            }
        }

        [Compress]
        public string GetCopyrightMessage()
        {
            // Only this action is not wrapped in a JsonActionException handler; any error
            // propagates as thrown.
            return base.GetCopyrightMessageInternal();
        }

        // Helper function.
        private bool TryTruncateAnnouncementMessage(Announcement announcement, out string modifiedMessage)
        {
            // Defaults to not truncated, which is the result for an empty or null message.
            bool isMessageTruncated = false;

            // Null or empty messages become an empty string, so callers never receive a null
            // message to sanitize.
            if (string.IsNullOrEmpty(announcement.Message))
            {
                modifiedMessage = string.Empty;
            }
            else
            {
                // Shorten is called with 333, 10 and an ellipsis; the result is judged only by its
                // length against the original below.
                modifiedMessage = Utility.Common.StringUtility.Shorten(announcement.Message, 333, 10, "...");
                // Trailing whitespace is ignored when comparing. If the original is "Hello   " (8
                // characters) and the shortened text is "Hello" (5), the trimmed length is also 5,
                // so it counts as not truncated.
                isMessageTruncated = (modifiedMessage.Length < announcement.Message.TrimEnd().Length);

                // Revert to the original message if it wasn't really truncated.
                if (!isMessageTruncated)
                {
                    // Restoring the original keeps any trailing text or spacing that Shorten would
                    // have changed without removing content.
                    modifiedMessage = announcement.Message;
                }
            }

            // True only when the shortened text is strictly shorter than the original without its
            // trailing whitespace.
            return isMessageTruncated;
        }

        /// <summary>
        /// Returns data for the about box: names, versions, server variables and the configured
        /// database server and database.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetSessionInfo()
        {
            try
            {
                // LOCAL_ADDR and REMOTE_ADDR are IIS server variables holding the server and
                // client IP addresses of this request.
                return JsonSuccessResult(new
                {
                    UserName = ClientCredentials.PrincipalName,
                    ProductVersion = ClientVersion.ToString(),
                    ServerSoftware = Request.ServerVariables["SERVER_SOFTWARE"],
                    HttpProtocol = Request.ServerVariables["SERVER_PROTOCOL"],
                    ConnectedServerMachine = Request.ServerVariables["LOCAL_ADDR"],
                    ClientMachineAddress = Request.ServerVariables["REMOTE_ADDR"],
                    ServerVersion = TrackItController.ProductVersion.ToString(),
                    DatabaseServerName = DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.Server,
                    DatabaseName = DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.Database,
                    PublisherName = Localizer.GetLocalizedMetadata(7301).Label
                });
            }
            catch (Exception exception)
            {
                // Uses the GetAboutBoxInfo error code, not one named after this action.
                throw new JsonActionException(exception, SelfServiceWebErrorCode.GetAboutBoxInfo);
            }
        }

        /// <summary>
        /// Builds the anonymous environment object that Main places in ViewBag.Environment for the
        /// client script.
        /// </summary>
        private object GetEnvironment()
        {
            // Only these three license items are checked; only the ones the license reports as
            // licensed are sent, by name.
            var licensedItems =
                new List<LicenseItemName>
                    {
                        LicenseItemName.ChangeManagement,
                        LicenseItemName.KnowledgeBaseEndUsers,
                        LicenseItemName.KnowledgeBaseSubscription
                    };

            // The licensing instance is disposed when the block ends, and everything that needs
            // the license is computed inside it.
            using (var licensing = LicensingFactory.GetInstance(ClientCredentials))
            {
                var license = licensing.GetLicense();
                var user = SessionHelper.User;
                var id = SessionHelper.User.Id;
                var fullName = ClientCredentials.FullName;
                // A null internal user name becomes an empty string, so the client always receives
                // a string.
                var userName = (SessionHelper.User.SelfService.AuthorizationInfo.Internal.UserName ?? "");
                // Where and Select are lazy, so IsItemLicensed runs when the result is enumerated,
                // not here.
                var licensedItemNames = licensedItems.Where(item => license.IsItemLicensed(item)).Select(item => item.Name);
                // GetConfigurationOptions may open its own licensing instance to read the company
                // name when the configured one is blank.
                var configurationOptions = GetConfigurationOptions();
                var isLicensedForSelfService = user.SelfService.IsLicensed;
                var mustChangePassword = user.SelfService.MustChangePassword;
                var cannotChangePassword = user.SelfService.CannotChangePassword;
                var systemCultureInfo = GetSystemCultureInfo();
                var userCultureInfo = GetUserCultureInfo();
                var contentFolder = UrlHelperExtensions.GetContentFolderName();
                // TimeZone.CurrentTimeZone is the server's time zone, not the user's.
                var timeZone = TimeZone.CurrentTimeZone.StandardName;
                // Opens a separate database session and counts the requests for change the user
                // can review.
                var hasViewableRequestsForChange = UserHasViewableRequestsForChange();
                // ViewBag.StartPath is only set by Main, so this method depends on Main assigning
                // it first.
                var startPath = ViewBag.StartPath;

                return new
                {
                    Id = id,
                    FullName = fullName,
                    UserName = userName,
                    LicensedItems = licensedItemNames,
                    ConfigurationOptions = configurationOptions,
                    IsLicensedForSelfService = isLicensedForSelfService,
                    MustChangePassword = mustChangePassword,
                    CannotChangePassword = cannotChangePassword,
                    SystemCultureInfo = systemCultureInfo,
                    UserCultureInfo = userCultureInfo,
                    ContentFolder = contentFolder,
                    TimeZone = timeZone,
                    HasViewableRequestsForChange = hasViewableRequestsForChange,
                    StartPath = startPath
                };
            }
        }

        /// <summary>
        /// Packs the system culture's currency settings into a client model, with the positive and
        /// negative patterns already turned into format strings.
        /// </summary>
        private object GetSystemCultureInfo()
        {
            var systemCultureInfo = GetSystemCulture();
            var numberFormat = systemCultureInfo.NumberFormat;

            return new
            {
                CurrencySymbol = numberFormat.CurrencySymbol,
                CurrencyDecimalDigits = numberFormat.CurrencyDecimalDigits,
                CurrencyDecimalSeparator = numberFormat.CurrencyDecimalSeparator,
                CurrencyGroupSeparator = numberFormat.CurrencyGroupSeparator,
                CurrencyPositivePattern = GetPositiveCurrencyPatternString(systemCultureInfo),
                CurrencyNegativePattern = GetNegativeCurrencyPatternString(systemCultureInfo),
                CurrencyGroupSize = (numberFormat.CurrencyGroupSizes.Length > 0) ? numberFormat.CurrencyGroupSizes[0] : 0
            };
        }

        /// <summary>
        /// Maps the specified culture's positive currency pattern to a format string
        /// where 0 is used as a placeholder for {0}, and $ is used as a placeholder for
        /// the currency symbol (all standard curreny patterns can be represented this way).
        /// </summary>
        private static string GetPositiveCurrencyPatternString(CultureInfo cultureInfo)
        {
            // Each case uses "$" as a placeholder that is replaced by the culture's currency
            // symbol at the end.
            var pattern = string.Empty;

            // The .NET CurrencyPositivePattern values 0 to 3 each map to one layout; any other
            // value falls back to the layout of case 0.
            switch (cultureInfo.NumberFormat.CurrencyPositivePattern)
            {
                case 0:
                    pattern = "${0}";
                    break;

                case 1:
                    pattern = "{0}$";
                    break;

                case 2:
                    pattern = "$ {0}";
                    break;

                case 3:
                    pattern = "{0} $";
                    break;

                default:    // Defaulting to KnownCulture.USD.
                    pattern = "${0}";
                    break;
            }

            // Fills in the real symbol. For pattern 2 with the symbol "€", "$ {0}" becomes "€
            // {0}".
            return pattern.Replace("$", cultureInfo.NumberFormat.CurrencySymbol);
        }

        /// <summary>
        /// Maps the specified culture's negative currency pattern to a format string
        /// where 0 is used as a placeholder for {0}, and $ is used as a placeholder for
        /// the currency symbol (all standard curreny patterns can be represented this way).
        /// </summary>
        private static string GetNegativeCurrencyPatternString(CultureInfo cultureInfo)
        {
            // As in the positive version, "$" stands for the currency symbol until the final
            // Replace.
            var pattern = string.Empty;

            // The .NET CurrencyNegativePattern values 0 to 15 each map to one layout; other values
            // fall back to the parenthesized layout of case 0.
            switch (cultureInfo.NumberFormat.CurrencyNegativePattern)
            {
                case 0:
                    pattern = "(${0})";
                    break;

                case 1:
                    pattern = "-${0}";
                    break;

                case 2:
                    pattern = "$-{0}";
                    break;

                case 3:
                    pattern = "${0}-";
                    break;

                case 4:
                    pattern = "({0}$)";
                    break;

                case 5:
                    pattern = "-{0}$";
                    break;

                case 6:
                    pattern = "{0}-$";
                    break;

                case 7:
                    pattern = "{0}$-";
                    break;

                case 8:
                    pattern = "-{0} $";
                    break;

                case 9:
                    pattern = "-$ {0}";
                    break;

                case 10:
                    pattern = "{0} $-";
                    break;

                case 11:
                    pattern = "$ {0}-";
                    break;

                case 12:
                    pattern = "$ -{0}";
                    break;

                case 13:
                    pattern = "{0}- $";
                    break;

                case 14:
                    pattern = "($ {0})";
                    break;

                case 15:
                    pattern = "({0} $)";
                    break;

                default:    // Defaulting to KnownCulture.USD.
                    pattern = "(${0})";
                    break;
            }

            // For pattern 8 with symbol "kr", "-{0} $" becomes "-{0} kr".
            return pattern.Replace("$", cultureInfo.NumberFormat.CurrencySymbol);
        }

        /// <summary>
        /// Gives the client the user culture's decimal separator and its four standard date and
        /// time patterns, converted to PHP-style format strings.
        /// </summary>
        private object GetUserCultureInfo()
        {
            var userCultureInfo = GetUserCulture();

            return new
            {
                DecimalSeparator = userCultureInfo.NumberFormat.NumberDecimalSeparator,
                ShortDateFormat = ConvertNetToPHP(userCultureInfo.DateTimeFormat.ShortDatePattern),
                LongDateFormat = ConvertNetToPHP(userCultureInfo.DateTimeFormat.LongDatePattern),
                ShortTimeFormat = ConvertNetToPHP(userCultureInfo.DateTimeFormat.ShortTimePattern),
                LongTimeFormat = ConvertNetToPHP(userCultureInfo.DateTimeFormat.LongTimePattern)
            };
        }

        /// <summary>
        /// Converts a .NET custom date and time pattern to the PHP date() format letters. For
        /// example, "dd/MM/yyyy" becomes "d/m/Y" and "h:mm tt" becomes "g:i A". A null or empty
        /// input gives an empty string.
        /// </summary>
        private static string ConvertNetToPHP(string netFormat)
        {
            var phpFormat = string.Empty;

            if (!string.IsNullOrEmpty(netFormat))
            {
                var buffer = new StringBuilder();
                var matchValue = string.Empty;
                var quote = false;
                // Each match is a run of 1 to 4 identical date or time letters or any single other
                // character. Longer runs are split, so "ddddd" is read as "dddd" then "d".
                var regex = new Regex(@"(d{1,4}|M{1,4}|y{1,4}|h{1,2}|H{1,2}|m{1,2}|s{1,2}|t{1,2})|.");

                for (var match = regex.Match(netFormat); match.Success; match = match.NextMatch())
                {
                    // Start with the whole match value (every character is a potential match).
                    matchValue = match.Value;

                    // Inside a quoted section, each matched character is written escaped. For
                    // example, "d 'de' MMMM" becomes "j \d\e F".
                    if (quote)
                    {
                        // Close quote means start fresh next regex match.
                        if (matchValue == "'")
                        {
                            // The closing quote itself is not copied to the output.
                            quote = false;
                        }
                        else
                        {
                            // PHP requires the literal characters to be escaped with the backslash.
                            foreach (var c in matchValue)
                            {
                                buffer.Append("\\");
                                buffer.Append(c);
                            }
                        }
                    }
                    else
                    {
                        // NOTE: There is no 1 or 2 character implementation for milliseconds or time zone designator.
                        switch (matchValue)
                        {
                            #region .NET -&gt; PHP Format Conversions

                            #region Day

                            // The cases match whole runs, so "d" and "dd" map to different PHP
                            // letters.
                            case "d": buffer.Append("j"); break; // No leading zero.
                            case "dd": buffer.Append("d"); break; // Leading zero.
                            case "ddd": buffer.Append("D"); break; // Abbreviated day name.
                            case "dddd": buffer.Append("l"); break; // Full day name.

                            #endregion

                            #region Month

                            case "M": buffer.Append("n"); break; // No leading zero.
                            case "MM": buffer.Append("m"); break; // Leading zero.
                            case "MMM": buffer.Append("M"); break; // Abbreviated month name.
                            case "MMMM": buffer.Append("F"); break; // Full month name.

                            #endregion

                            #region Year

                            // One- and two-letter year runs both give the two-digit PHP year;
                            // three and four letters give the four-digit year.
                            case "y":
                            case "yy": buffer.Append("y"); break;  // Two-digit year.
                            case "yyy":
                            case "yyyy": buffer.Append("Y"); break;  // Four-digit year.

                            #endregion

                            #region Hour (12)

                            case "h": buffer.Append("g"); break; // No leading zero.
                            case "hh": buffer.Append("h"); break; // Leading zero.

                            #endregion

                            #region Hour (24)

                            case "H": buffer.Append("G"); break; // No leading zero.
                            case "HH": buffer.Append("H"); break; // Leading zero.

                            #endregion

                            #region Minute

                            // PHP has no minute format without a leading zero, so "m" and "mm"
                            // both map to "i".
                            case "m":
                            case "mm": buffer.Append("i"); break;

                            #endregion

                            #region Second

                            case "s":
                            case "ss": buffer.Append("s"); break;

                            #endregion

                            #region Day Designator

                            // Both designator lengths map to the uppercase AM/PM letter.
                            case "t":
                            case "tt": buffer.Append("A"); break;

                            #endregion

                            #region Escape Character

                            // A single quote opens a literal section and is not copied to the
                            // output.
                            case "'":
                                // Start quote.
                                quote = true;

                                break;

                            #endregion

                            #region Other

                            // No mapping; simply append the input.
                            default: buffer.Append(matchValue); break;

                            #endregion

                            #endregion
                        }
                    }
                }

                // Reached only for non-empty input; otherwise the empty string set above is
                // returned.
                phpFormat = buffer.ToString();
            }

            return phpFormat;
        }

        // These are split into local variables because SelfServiceConfiguration has
        // opted to go with the permissive approach of interpreting improper settings
        // as default settings, whereas the tracking is more forceful with exceptions.
        private object GetConfigurationOptions()
        {
            // Both calls pass true; the legacy object supplies the attachment, completion and
            // audit flags, and the other supplies fields, modules, links, logo and company name.
            var selfServiceConfiguration = GetLegacyConfiguration(true);
            var configuration = GetConfiguration(true);

            // A configured company name takes priority over the license's.
            var companyName = configuration.CompanyName;

            if (String.IsNullOrWhiteSpace(companyName))
            {
                // A null, empty or whitespace-only configured name is replaced by the company name
                // on the license.
                using (var licensing = LicensingFactory.GetInstance(ClientCredentials))
                {
                    companyName = licensing.GetLicense().CompanyName;
                }
            }

            return new
            {
                AllowAttachments = selfServiceConfiguration.AllowAttachments,
                AllowSolutionAttachments = selfServiceConfiguration.AllowSolutionAttachments,
                CompleteEnabled = selfServiceConfiguration.CompleteEnabled,
                ShowRunAudit = selfServiceConfiguration.ShowRunAudit,
                NewWorkOrderFields = configuration.NewWorkOrderFields,
                Modules = configuration.Modules,
                CustomLinks = configuration.CustomLinks,
                LogoUrl = configuration.LogoUrl,
                CompanyName = companyName,
                OnlineHelpUrl = GetOnlineHelpUrl(false)
            };
        }

        /// <summary>
        /// Returns true when the current user has at least one viewable decision to review as a
        /// change-management reviewer.
        /// </summary>
        private bool UserHasViewableRequestsForChange()
        {
            // A fresh session is opened with the client credentials instead of using the
            // controller's DatabaseSession.
            var session = DBSession.OpenNew(ClientCredentials);

            try
            {
                using (session = session.Connect())
                using (var changeManagement = ChangeManagementFactory.GetInstance(ClientCredentials))
                {
                    // Any positive count gives true; a count of zero gives false.
                    return changeManagement.GetViewableDecisionCountForReviewer(session, SessionHelper.User.Id) > 0;
                }
            }
            finally
            {
                // Close runs in the finally block, so it also runs when the count query throws.
                if (session != null)
                {
                    session.Close();
                }
            }
        }
    }
}
