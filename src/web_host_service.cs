using Microsoft.AspNetCore.Hosting;
using System.ServiceProcess;

namespace DORROLOR
{
    /// <summary>
    /// Runs the web host as a Windows service: started and stopped by the service manager.
    /// </summary>
    public class web_host_service : ServiceBase
    {
        private readonly IWebHost host;

        public web_host_service(IWebHost host)
        {
            this.host = host;
        }

        protected override void OnStart(string[] args)
        {
            host.Start();
        }

        protected override void OnStop()
        {
            host.StopAsync().GetAwaiter().GetResult();
            host.Dispose();
        }
    }

    public static class web_host_service_extensions
    {
        public static void RunAsCustomService(this IWebHost host)
        {
            ServiceBase.Run(new web_host_service(host));
        }
    }
}
