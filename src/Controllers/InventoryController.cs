/*
 * Serves self-service inventory actions: a compressed PDF preview of an asset, the signed-in
 * user's primary asset id as JSON, and an audit request for a computer the user owns. The JSON
 * actions turn failures into JsonActionException with a per-action error code. The preview instead
 * returns an HTML error report as its content.
 */
using System;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Business.Inventory;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.DataAccess;
using TrackIt.Core.ServiceManagement;

namespace TrackIt.Application.Web.SelfService.Controllers
{
	public class InventoryController : SelfServiceController
	{
		[Compress]
		public ContentResult PreviewAsset(int id)
		{
			string content;

			try
			{
				var report = new ReportControllerService(this);
				content = report.CreateEmbeddedPdfReport(
					"IN_Inv.rpt",
					"WORKSTAT.WS_NUM",
					id);
			}
			catch (Exception exception)
			{
				// Failure still yields content, so the preview shows the error instead of the
				// request failing.
				content = BuildErrorHtmlReport(exception, SelfServiceWebErrorCode.PreviewAsset);
			}

			return Content(content);
		}

		[RequiresDBSession]
		public JsonResult GetPrimaryAssetId()
		{
			JsonResult result;

			try
			{
				using (var session = DatabaseSession.Connect())
				using (var inventoryManagement = InventoryFactory.GetInstance(ClientCredentials))
				{
					Asset primaryAsset;
					var success = inventoryManagement.TryGetPrimaryAsset(session, SessionHelper.User, out primaryAsset);

					// When no primary asset exists, ApplicationGlobals.DefaultId is returned
					// instead of an error.
					result =
						JsonSuccessResult(new { Id = success ? primaryAsset.Id : ApplicationGlobals.DefaultId });
				}
			}
			catch (Exception exception)
			{
				throw new JsonActionException(exception, SelfServiceWebErrorCode.GetPrimaryAssetId);
			}

			return result;
		}

		[RequiresDBSession]
		public JsonResult AuditComputer(int id)
		{
			/* NOTES
			 * 
			 *	This is here for safety since we hide the Run Audit button based on the same configuration setting in the view, 
			 *	but its possible the button might show as result of a cache scenario (1-2 minutes after the settings are changed).
			 */

			int jobId;
			JsonResult result;

			try
			{
				// -1 stays the reported JobId when the asset is not a computer, so the call
				// succeeds without queuing an audit.
				jobId = -1;

				// Checked before any database work, so a disallowed request never loads the asset.
				if (!GetLegacyConfiguration(false).ShowRunAudit)
				{
					throw new JsonActionException(SelfServiceWebErrorCode.OperationNotAllowed, "AuditComputer");
				}

				Asset asset;
				using (var session = DatabaseSession.Connect())
				using (var inventoryManagement = InventoryFactory.GetInstance(ClientCredentials))
				{
					asset = inventoryManagement.GetAsset(DatabaseSession, id, false);
				}

				// Assets with no user, or owned by someone else, get AssetNotFound rather than a
				// permission error.
				if (asset.User == null || asset.User.Id != SessionHelper.User.Id)
				{
					throw new JsonActionException(SelfServiceWebErrorCode.AssetNotFound, id);
				}

				if (asset.IsComputer)
				{
					using (var serviceManagement = ServiceManagementFactory.GetInstance(ClientCredentials))
					{
						jobId = serviceManagement.RequestAuditMergeAssets(new[] { id }, false);
					}
				}

				result = JsonSuccessResult(new { JobId = jobId });
			}
			catch (JsonActionException)
			{
				// Rethrown unchanged so the specific codes above are not wrapped as AuditComputer.
				throw;
			}
			catch (Exception exception)
			{
				throw new JsonActionException(exception, SelfServiceWebErrorCode.AuditComputer);
			}

			return result;
		}
	}
}
