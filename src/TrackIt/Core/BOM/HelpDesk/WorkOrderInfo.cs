namespace TrackIt.Core.BOM.HelpDesk
{
    public class WorkOrderInfo
    {
        public int Id { get; set; }

        public string Summary { get; set; }
    }
}
