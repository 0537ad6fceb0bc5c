/*
 * Runs an already built web host under the Windows service control manager and logs each service
 * lifecycle step at debug level. RunAsCustomService wraps the host and then blocks in
 * ServiceBase.Run until the service stops. Each override logs first and then hands over to the
 * base WebHostService, which starts and stops the host.
 */
using System.ServiceProcess;
using EF6Model.Superplus;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelleVia.Configuration;

namespace WelleVia
{
    public static class WebHostServiceExtensions
    {
        public static void RunAsCustomService(this IWebHost host)
        {
            var webHostService = new CustomWebHostService(host);
            ServiceBase.Run(webHostService);
        }
    }

    internal class CustomWebHostService : WebHostService
    {
        private readonly ILogger logger;

        public CustomWebHostService(IWebHost host) : base(host)
        {
            // The logger is resolved from the host's container, so the host must already be built
            // when this constructor runs.
            this.logger = host.Services.GetRequiredService<ILogger<CustomWebHostService>>();
        }

        protected override void OnStarting(string[] args)
        {
            logger.LogDebug("OnStarting method called.");
            base.OnStarting(args);
        }

        protected override void OnStarted()
        {
            logger.LogDebug("OnStarted method called.");
            base.OnStarted();
        }

        protected override void OnStopping()
        {
            logger.LogDebug("OnStopping method called.");
            base.OnStopping();
        }
    }
}
