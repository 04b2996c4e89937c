/*
 * Wraps a summary text; TrackItException builds one from its message.
 */
namespace TrackIt.Framework.ErrorHandling
{
    public class ErrorMessage
    {
        public ErrorMessage(string summary)
        {
            Summary = summary;
        }

        public string Summary { get; private set; }
    }
}
