/*
 * Kinds of attachment; only solution attachments are listed.
 */
namespace TrackIt.Core.BOM.Security
{
    public enum AttachmentType
    {
        SolutionAttachment
    }
}
