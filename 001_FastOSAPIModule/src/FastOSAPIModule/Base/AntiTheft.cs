/*
 * Blocks hot-linking of chosen file types. A request whose lowercased path ends in an extension
 * listed in the AntiTheft_FileExts app setting gets a 404 with a fixed text. It passes if the
 * Referer is absent, has the request's own host, or has a host listed in AntiTheft_Domains. Every
 * other request passes through untouched.
 */
using System;
using System.Web;
using System.Configuration;

namespace FastOSAPIModule.Base
{
    public class AntiTheft
    {
        public static void CheckSafeFile(HttpContext context)
        {
            var absolutePath=context.Request.Url.AbsolutePath.ToLower();
            var host = context.Request.Url.Host.ToLower();
            var ext = System.IO.Path.GetExtension(absolutePath);
            if (string.IsNullOrEmpty(ext))
            {
                return;
            }

            var Checkext= ConfigurationManager.AppSettings.Get("AntiTheft_FileExts");
            if (string.IsNullOrEmpty(Checkext))
            {
                return;
            }

            var fileexts=Checkext.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
            // Extensions are compared exactly against the lowercased ext, so setting entries must
            // be lower case, keep the leading dot and have no spaces, e.g. ".jpg,.png".
            if (Array.IndexOf(fileexts, ext)==-1)
            {
                return;
            }

            var referrerUrl = context.Request.UrlReferrer;
            
            // A request without a Referer header is let through.
            if (referrerUrl == null)
            {
                return;
            }

            var refferhost = referrerUrl.Host.ToLower();
            if (host==refferhost)
            {
                return;
            }

            var domains = ConfigurationManager.AppSettings.Get("AntiTheft_Domains");
            if (string.IsNullOrEmpty(domains))
            {
                context.Response.Write("访问不合法");
                context.Response.StatusCode = 404;
                // Response.End stops the request here, so an empty domain setting rejects every
                // cross-host Referer and the split below is not reached.
                context.Response.End();
            }

            var domainlist = domains.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for(var i=0;i<domainlist.Length;i++)
            {
                domainlist[i] = domainlist[i].ToLower();
            
            }
            
            if (Array.IndexOf(domainlist, refferhost) > -1)
            {
                return;
            }

            context.Response.Write("访问不合法");
            context.Response.StatusCode = 404;
            context.Response.End();
        }
    }
}
