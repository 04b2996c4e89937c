// Namespaces that first-commit files import and whose types come with a later issue.
namespace TrackIt.Business.HelpDesk
{
}

namespace TrackIt.Core.BOM.HelpDesk
{
}

namespace TrackIt.Core.BOM.Notification
{
}
