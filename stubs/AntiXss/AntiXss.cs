// Stand-in for the AntiXSS library, which is not served here: the one member called, handed on to
// HtmlSanitizer.
using Ganss.Xss;

namespace Microsoft.Security.Application
{
    public static class AntiXss
    {
        public static string GetSafeHtmlFragment(string input)
        {
            return new HtmlSanitizer().Sanitize(input);
        }
    }
}
