/*
 * Carries the fields of a new help desk work order between a form and a WorkOrder. The
 * parameterless constructor leaves every property null. The WorkOrder constructor copies the
 * summary, callback number, asset and the names of priority, type, subtype and category, turning
 * missing text into empty strings. It then reads user-defined fields by type and fixed slot
 * position into the Udf properties. The four date properties keep the raw value in backing fields
 * and convert it to local time on each read.
 */
using System;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.HelpDesk;

namespace TrackIt.Application.Web.SelfService.Models.HelpDesk
{
    public class NewWorkOrderDTO
    {
        /// <summary>
        /// Backing fields for UdfDate1 to UdfDate4; they hold the value exactly as set, with no
        /// time-zone conversion.
        /// </summary>
        private DateTime? _udfDate1;

        private DateTime? _udfDate2;

        private DateTime? _udfDate3;

        private DateTime? _udfDate4;

        public NewWorkOrderDTO()
        {
            
        }

        /// <summary>
        /// Expects Requestor and its Phone to be non-null, and each user-defined field collection
        /// to reach the highest slot read below: four Date, one Numeric, one Int, six Text and
        /// eight Lookup.
        /// </summary>
        public NewWorkOrderDTO(WorkOrder workOrder)
        {
            Summary = workOrder.Summary ?? string.Empty;
            CallBackNumber = workOrder.Requestor.Phone.Number ?? string.Empty;
            AssetId = workOrder.AssetId;
            // Priority, type, subtype and category are stored by name, falling back to an empty
            // string when the reference is null.
            Priority = workOrder.Priority != null ? workOrder.Priority.Name : string.Empty;
            Type = workOrder.Type != null ? workOrder.Type.Name : string.Empty;
            Subtype = workOrder.SubType != null ? workOrder.SubType.Name : string.Empty;
            Category = workOrder.Category != null ? workOrder.Category.Name : string.Empty;
            // Each slot's Value is cast with as, so a value of another type or a null value
            // becomes null instead of throwing.
            UdfDate1 =
               workOrder.UserDefinedFields[UserDefinedFieldType.Date][0].Value as DateTime?;
            UdfDate2 =
              workOrder.UserDefinedFields[UserDefinedFieldType.Date][1].Value as DateTime?;
            UdfDate3 =
              workOrder.UserDefinedFields[UserDefinedFieldType.Date][2].Value as DateTime?;
            UdfDate4 =
              workOrder.UserDefinedFields[UserDefinedFieldType.Date][3].Value as DateTime?;
            UdfNumeric = workOrder.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value as double?;
            UdfInt = workOrder.UserDefinedFields[UserDefinedFieldType.Int][0].Value as int?;
            UdfText1 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][0].Value as string;
            UdfText2 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][1].Value as string;
            UdfText3 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][2].Value as string;
            UdfText4 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][3].Value as string;
            UdfText5 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][4].Value as string;
            UdfText6 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][5].Value as string;
            UdfLookup1 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][0].Value as string;
            UdfLookup2 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][1].Value as string;
            UdfLookup3 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][2].Value as string;
            UdfLookup4 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][3].Value as string;
            UdfLookup5 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][4].Value as string;
            UdfLookup6 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][5].Value as string;
            UdfLookup7 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][6].Value as string;
            UdfLookup8 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][7].Value as string;
        }

        public string Summary { get; set; }

        public string CallBackNumber { get; set; }

        public int? AssetId { get; set; }

        public string Priority { get; set; }

        public string Type { get; set; }

        public string Subtype { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Not filled by either constructor, so it stays null until set.
        /// </summary>
        public string Notes { get; set; }

        public DateTime? UdfDate1
        {
            // Returns null when unset and otherwise converts on every read. A value of kind Utc or
            // Unspecified is treated as UTC, so a stored 12:00 reads as 14:00 in a UTC+2 zone. A
            // Local value is returned unchanged, so a value that was read and then written back
            // does not shift again.
            get { return _udfDate1.HasValue ? _udfDate1.Value.ToLocalTime() : _udfDate1; }
            set { _udfDate1 = value; }
        }

        public DateTime? UdfDate2
        {
            get { return _udfDate2.HasValue ? _udfDate2.Value.ToLocalTime() : _udfDate2; }
            set { _udfDate2 = value; }
        }

        public DateTime? UdfDate3
        {
            get { return _udfDate3.HasValue ? _udfDate3.Value.ToLocalTime() : _udfDate3; }
            set { _udfDate3 = value; }
        }

        public DateTime? UdfDate4
        {
            get { return _udfDate4.HasValue ? _udfDate4.Value.ToLocalTime() : _udfDate4; }
            set { _udfDate4 = value; }
        }

        public double? UdfNumeric { get; set; }

        public int? UdfInt { get; set; }

        public string UdfText1 { get; set; }

        public string UdfText2 { get; set; }

        public string UdfText3 { get; set; }

        public string UdfText4 { get; set; }

        public string UdfText5 { get; set; }

        public string UdfText6 { get; set; }

        public string UdfLookup1 { get; set; }

        public string UdfLookup2 { get; set; }

        public string UdfLookup3 { get; set; }

        public string UdfLookup4 { get; set; }

        public string UdfLookup5 { get; set; }

        public string UdfLookup6 { get; set; }

        public string UdfLookup7 { get; set; }

        public string UdfLookup8 { get; set; }
    }
}
