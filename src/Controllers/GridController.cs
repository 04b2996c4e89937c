/*
 * Self-service grid controller; asking it for an active grid view name always throws
 * NotSupportedException.
 */
using TrackIt.Application.Web.Base.Controllers;

namespace TrackIt.Application.Web.SelfService.Controllers
{
    public class GridController : GridControllerBase
    {
        protected override string GetActiveGridViewName(string gridKey)
        {
            throw new System.NotSupportedException();
        }
    }
}
