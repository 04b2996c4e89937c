using System.Collections.Generic;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A plain list of decisions; each request for change creates its own.
    /// </summary>
    public class DecisionCollection : List<Decision>
    {
    }
}
