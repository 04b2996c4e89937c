// Part of the licence stand-in (see Licensing.cs): the names of the items a license may hold.
namespace TrackIt.Core.Licensing
{
    public sealed class LicenseItemName
    {
        public static readonly LicenseItemName ChangeManagement = new LicenseItemName("ChangeManagement");
        public static readonly LicenseItemName KnowledgeBaseEndUsers = new LicenseItemName("KnowledgeBaseEndUsers");
        public static readonly LicenseItemName KnowledgeBaseSubscription = new LicenseItemName("KnowledgeBaseSubscription");

        private LicenseItemName(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
