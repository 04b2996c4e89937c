namespace TrackIt.Application.Web.Framework.Common
{
    public static class ApplicationGlobals
    {
        /// <summary>
        /// The id that stands for no record.
        /// </summary>
        public const int DefaultId = -1;
    }
}
