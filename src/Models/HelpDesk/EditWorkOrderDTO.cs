/*
 * Record data for editing a work order, keeping its id, summary and closed flag. The parameterless
 * form gives id 0, a null summary and IsClosed false.
 */
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Security;

namespace TrackIt.Application.Web.SelfService.Models.HelpDesk
{
    public class EditWorkOrderDTO : PrintRecordData
    {
        public EditWorkOrderDTO()
            : base(0)
        {
        }

        public EditWorkOrderDTO(WorkOrder workOrder)
            : base(workOrder.Id)
        {
            this.Summary = workOrder.Summary;
            this.IsClosed = workOrder.IsClosed;
        }

        public string Summary { get; private set; }
        public bool IsClosed { get; private set; }
    }
}
