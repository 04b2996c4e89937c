/*
 * Windows makes SessionManagement match the domain account and skip the password check.
 */
namespace TrackIt.Core.Security
{
    public enum AuthenticationType
    {
        TrackIt,
        Windows
    }
}
