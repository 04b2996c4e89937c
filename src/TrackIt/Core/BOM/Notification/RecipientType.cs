/*
 * Kinds of recipient an email message note can have: email, fax or phone.
 */
namespace TrackIt.Core.BOM.Notification
{
    public enum RecipientType
    {
        Email,
        Fax,
        Phone
    }
}
