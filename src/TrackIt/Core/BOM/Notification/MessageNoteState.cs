/*
 * Whether sending a message note failed; None is the zero value a new note holds.
 */
namespace TrackIt.Core.BOM.Notification
{
    public enum MessageNoteState
    {
        None,
        Failed
    }
}
