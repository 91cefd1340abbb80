/*
 * HTTP module. At the start of each request it starts the traffic timer, runs the hot-link check
 * and wraps the response filter in a byte counter. At the end it adds the counted bytes to the
 * shared total, except for requests that carry a Range header.
 */
using System;
using System.Web;
using FastOSAPIModule.Base;

namespace FastOSAPIModule
{
    public class Main : IHttpModule
    {

        /// <summary>
        /// Set in BeginRequest and read in EndRequest. ASP.NET gives each HttpApplication its own
        /// module instance and runs one request on it at a time.
        /// </summary>
        private Filter _filter = null;

        private void Application_BeginRequest(Object sender, EventArgs e)
        {
            FlowCounter.Load();
            HttpApplication app=(HttpApplication)sender;
            HttpContext context = app.Context;
            AntiTheft.CheckSafeFile(context);
            _filter = new Filter(context.Response.Filter);
            context.Response.Filter = _filter;
        }
        private void Application_EndRequest(Object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            HttpContext context = app.Context;

            var range=context.Request.Params["HTTP_RANGE"];
            // Range (partial) responses are dropped from the count.
            if (!string.IsNullOrEmpty(range))
            {
                _filter = null;
                return;
            }
            if (_filter == null)
            {
                return;
            }
            System.Threading.Interlocked.Add(ref FlowCounter.Flow, _filter.Flow);

            _filter.Close();
            _filter.Dispose();
            _filter = null;
        }

        public void Dispose()
        {

        }

        public void Init(HttpApplication application)
        {
            application.BeginRequest += new EventHandler(Application_BeginRequest);
            application.EndRequest += new EventHandler(Application_EndRequest);
        }
    }
}
