/*
 * A plain list of technicians that adds nothing to List.
 */
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Administration
{
    public class TechnicianInfoCollection : List<TechnicianInfo>
    {
    }
}
