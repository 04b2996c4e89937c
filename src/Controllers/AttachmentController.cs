/*
 * Sends a signed-in self-service user a file attached to a solution. It loads the solution in the
 * session that RequiresDBSession opens, refuses a private one, and reads the bytes from that
 * solution's folder in file storage.
 */
using System;
using System.Web;
using System.Web.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Security;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;

namespace TrackIt.Application.Web.SelfService.Controllers
{
    public class AttachmentController : SelfServiceController
    {
        /// <summary>
        /// The attached file of a solution that is not private, found by the solution's id and the
        /// file's name; the GUID is not used.
        /// </summary>
        [RequiresDBSession]
        public FileResult Open(AttachmentType attachmentType, int entityId, Guid entityGuid, string fileName)
        {
            // Connect opens the connection only on the first connect, and leaving the block ends
            // this connect.
            using (DatabaseSession.Connect())
            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
            using (FileStorage fileStorage = FileStorageFactory.GetInstance(ClientCredentials))
            {
                Solution solution = helpDesk.GetSolution(DatabaseSession, entityId);
                // A private solution gives the same not-found error as a missing id, so the two
                // look alike to the caller.
                if (solution.IsPrivate)
                {
                    throw new ObjectNotFoundException("Solution", entityId);
                }
                // Read keeps only the last segment of fileName, so any folder parts in the name
                // are dropped.
                byte[] content = fileStorage.Read(HelpDesk.SolutionRepository, FileStoragePath.GetFileStoragePath(entityId), fileName).Data;
                return File(content, MimeMapping.GetMimeMapping(fileName), fileName);
            }
        }
    }
}
