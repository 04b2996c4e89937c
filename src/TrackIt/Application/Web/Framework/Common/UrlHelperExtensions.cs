/*
 * Gives the content folder's name and its app-relative path, ~/Content/, to which callers append
 * subfolders such as scripts or reports.
 */
namespace TrackIt.Application.Web.Framework.Common
{
    public static class UrlHelperExtensions
    {
        private const string ContentFolderName = "Content";

        public static string GetContentFolderName()
        {
            return ContentFolderName;
        }

        public static string GetContentFolderVirtualPath()
        {
            return "~/" + ContentFolderName + "/";
        }
    }
}
