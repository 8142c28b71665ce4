/*
 * Logs the plug-in's start with its project name, version and release type, then registers a
 * plugins-menu button whose click shows the version and release type in an OK popup; Stop only
 * logs.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace Plugin.SailPlay
{
    public static class Main
    {
        /// <summary>
        /// The plugins-menu button's registration goes onto subscriptions, which EntryPoint disposes.
        /// </summary>
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType,
            string releaseVersion)
        {
            Log.Information("Main started: {ProjectName} {ReleaseVersion} {ReleaseType}",
                projectName,
                releaseVersion,
                releaseType);
            // Operations is set only by PluginContext.Initialize, which must run first; when the
            // host has no operations this throws NullReferenceException.
            subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(projectName,
                viewManager => viewManager.ShowOkPopup(projectName,
                    $"version:{releaseVersion}, env:{releaseType}")));
        }

        public static void Stop()
        {
            Log.Information("Main stopped");
        }
    }
}
