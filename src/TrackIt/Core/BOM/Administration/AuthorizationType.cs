/*
 * The two kinds of authorization a user's self-service settings can choose: TrackIt's own or
 * Windows.
 */
namespace TrackIt.Core.BOM.Administration
{
    public enum AuthorizationType
    {
        TrackIt,
        Windows
    }
}
