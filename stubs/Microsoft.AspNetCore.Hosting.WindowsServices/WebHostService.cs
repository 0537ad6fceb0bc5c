// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices (not served for ASP.NET Core 2.3
// here): a ServiceBase that starts the web host when the service starts and stops it when the
// service stops. Under Mono it runs in mono-service.
using System.ServiceProcess;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public class WebHostService : ServiceBase
    {
        private readonly IWebHost host;
        private bool stopRequestedByService;

        public WebHostService(IWebHost host)
        {
            this.host = host;
        }

        protected sealed override void OnStart(string[] args)
        {
            OnStarting(args);
            // A host that stops by itself also stops the service.
            host.Services.GetRequiredService<IApplicationLifetime>().ApplicationStopped.Register(() =>
            {
                if (!stopRequestedByService)
                {
                    Stop();
                }
            });
            host.Start();
            OnStarted();
        }

        protected sealed override void OnStop()
        {
            stopRequestedByService = true;
            OnStopping();
            try
            {
                host.StopAsync().GetAwaiter().GetResult();
            }
            finally
            {
                host.Dispose();
                OnStopped();
            }
        }

        protected virtual void OnStarting(string[] args) { }

        protected virtual void OnStarted() { }

        protected virtual void OnStopping() { }

        protected virtual void OnStopped() { }
    }
}
