// Namespaces that first-commit files import and whose types come with a later issue.
namespace TrackIt.Core.BOM.Security
{
}
