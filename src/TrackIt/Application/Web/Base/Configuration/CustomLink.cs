/*
 * Holds a link's address and display text, both fixed once the constructor sets them.
 */
namespace TrackIt.Application.Web.Base.Configuration
{
    public class CustomLink
    {
        public CustomLink(string url, string text)
        {
            Url = url;
            Text = text;
        }

        public string Url { get; private set; }

        public string Text { get; private set; }
    }
}
