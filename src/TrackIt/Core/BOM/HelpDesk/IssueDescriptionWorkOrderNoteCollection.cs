/*
 * Typed list holding a work order's issue description notes.
 */
using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    public class IssueDescriptionWorkOrderNoteCollection : List<IssueDescriptionWorkOrderNote>
    {
    }
}
