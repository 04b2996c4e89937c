// Part of the licence stand-in (see Licensing.cs): a license that licenses no item.
namespace TrackIt.Core.Licensing
{
    public class License
    {
    }
}
