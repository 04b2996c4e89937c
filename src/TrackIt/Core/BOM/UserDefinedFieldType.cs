/*
 * Value types of user-defined fields, used as the keys of a UserDefinedFieldCollection.
 */
namespace TrackIt.Core.BOM
{
    public enum UserDefinedFieldType
    {
        String,
        Date,
        Text,
        Lookup,
        Numeric,
        Int
    }
}
