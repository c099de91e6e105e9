using Owin;

namespace SignalRChat
{
    public class Startup
    {
        /// <summary>
        /// OWIN calls this at startup; MapSignalR exposes all hubs under the default /signalr path.
        /// </summary>
        public void Configuration(IAppBuilder app)
        {
            // Any connection or hub wire up and configuration should go here
            app.MapSignalR();
        }
    }
}
