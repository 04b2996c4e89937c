namespace TrackIt.Core.BOM.HelpDesk
{
    public class SolutionInfo
    {
        public int Id { get; set; }

        public string Summary { get; set; }

        public bool IsPrivate { get; set; }
    }
}
