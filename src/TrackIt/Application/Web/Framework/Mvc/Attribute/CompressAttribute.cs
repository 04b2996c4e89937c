/*
 * Before the action runs, wraps the response stream in a gzip compressor when the request's
 * Accept-Encoding mentions gzip. It also sets the Content-Encoding header, so the client
 * decompresses the body.
 */
using System.IO.Compression;
using System.Web;
using System.Web.Mvc;

namespace TrackIt.Application.Web.Framework.Mvc.Attribute
{
    /// <summary>
    /// Compresses the answer with gzip when the request accepts it.
    /// </summary>
    public class CompressAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            string acceptEncoding = filterContext.HttpContext.Request.Headers["Accept-Encoding"];
            // The test is a case-insensitive substring check, so a header such as "deflate, GZip"
            // matches too.
            if (acceptEncoding != null && acceptEncoding.ToLowerInvariant().Contains("gzip"))
            {
                HttpResponseBase response = filterContext.HttpContext.Response;
                // The compressor wraps the current filter, so filters set earlier still process
                // the output.
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
                response.AppendHeader("Content-Encoding", "gzip");
            }
        }
    }
}
