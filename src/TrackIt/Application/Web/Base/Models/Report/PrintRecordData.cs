/*
 * Collects a record's printable fields under the record's id, in the order they are added. All
 * three Add overloads end in the same list. The two-argument overload stores the field with a null
 * key.
 */
using System.Collections.Generic;

namespace TrackIt.Application.Web.Base.Models.Report
{
    /// <summary>
    /// A record for display: its id and its fields in order.
    /// </summary>
    public class PrintRecordData
    {
        public PrintRecordData(int id)
        {
            Id = id;
            Fields = new List<PrintRecordProperty>();
        }

        public int Id { get; private set; }

        public List<PrintRecordProperty> Fields { get; private set; }

        public void Add(string key, string label, string value)
        {
            Add(new PrintRecordProperty(key, label, value));
        }

        public void Add(PrintRecordProperty property)
        {
            Fields.Add(property);
        }

        public void Add(string label, string value)
        {
            Add(null, label, value);
        }
    }
}
