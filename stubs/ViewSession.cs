// Stand-in for Awesome.Iiko.ViewSession, which hosts the plug-in's WPF views inside the host and
// is served by no registry; WPF does not run here, so it only reports through Serilog.
using Serilog;

namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize()
        {
            Log.Information("View session started");
        }

        public static void Shutdown()
        {
            Log.Information("View session stopped");
        }
    }
}
