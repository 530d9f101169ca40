/*
 * Registers one route at startup, api/{controller}/{action}, so each URL names the controller and
 * the method.
 */
using System.Web;
using System.Web.Http;

namespace API
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
                config.Routes.MapHttpRoute("DashboardApi", "api/{controller}/{action}"));
        }
    }
}
