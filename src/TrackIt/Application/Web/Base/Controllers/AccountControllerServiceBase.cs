/*
 * Gives account controllers forms sign-in, Windows credential checks and the page's localized
 * label script. Both credential methods call WindowsDomain.LogOn, which yields the account's sid
 * as a string, or null when the logon fails. PrepareUIMetadata writes the script and puts the
 * culture and the script's version into ViewData.
 */
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Core.Security;

namespace TrackIt.Application.Web.Base.Controllers
{
    public class AccountControllerServiceBase : TrackItControllerService
    {
        public AccountControllerServiceBase(TrackItController controller)
            : base(controller)
        {
            // The wrapper has no fields, so each service instance can have its own.
            FormsAuth = new FormsAuthenticationService();
        }

        public FormsAuthenticationService FormsAuth { get; private set; }

        /// <summary>
        /// Writes the label script for the user's culture and hands its culture and version to the
        /// view.
        /// </summary>
        public void PrepareUIMetadata(string fileName, string fieldIdsFileName)
        {
            // The culture name chooses the labels and also names the script, fileName.culture.js,
            // in Content/scripts/UIMetadata/.
            string cultureName = Controller.Localizer.CultureInfo.Name;
            Controller.ViewData["Culture"] = cultureName;
            // The generator derives the version from the script's content, so it changes only when
            // the written labels change.
            Controller.ViewData["MetadataVersion"] = MetadataManager.GenerateJavaScript(
                cultureName,
                Controller.Server.MapPath(UrlHelperExtensions.GetContentFolderVirtualPath() + "scripts/UIMetadata/"),
                fileName,
                fieldIdsFileName);
        }

        public bool AreWindowsPassThroughCredentialsValid(string domainName, string userName, string password)
        {
            // Only whether a sid came back matters here.
            // TryGetSidFromPassThroughWindowsAuthCredentials returns the same result and also
            // hands back the sid.
            return WindowsDomain.LogOn(domainName, userName, password) != null;
        }

        public bool TryGetSidFromPassThroughWindowsAuthCredentials(string domainName, string userName, string password, out string sid)
        {
            sid = WindowsDomain.LogOn(domainName, userName, password);
            return sid != null;
        }
    }
}
