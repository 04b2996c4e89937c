using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// The fixed slots of user-defined fields, listed by field type.
    /// </summary>
    public class UserDefinedFieldCollection : Dictionary<UserDefinedFieldType, List<UserDefinedField>>
    {
        public void AddSlots(UserDefinedFieldType type, int count)
        {
            this[type] = Enumerable.Range(0, count).Select(index => new UserDefinedField()).ToList();
        }
    }
}
