/*
 * One user-defined field slot; its value is untyped and starts null.
 */
namespace TrackIt.Core.BOM
{
    public class UserDefinedField
    {
        public object Value { get; set; }
    }
}
