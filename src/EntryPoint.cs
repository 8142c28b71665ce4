/*
 * Implements the iiko front plugin contract. The constructor configures Serilog with Sentry and
 * iiko log sinks, initializes the SailPlay plugin context and the view session, then passes the
 * subscription stack to Main.Run. Dispose reverses this: it stops Main, disposes the collected
 * subscriptions, shuts the view session down and flushes Serilog. Failures in either phase go to
 * the host log and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Plugin.SailPlay;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry;
using Sentry.Serilog;
using Serilog;
using Serilog.Events;
using static Plugin.Consts;
using PluginContext = Resto.Front.Api.PluginContext;

namespace Plugin
{
    [PluginLicenseModuleId(PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Passed to Main.Run to collect disposables; Dispose pops each one, so they are released
        /// last-in, first-out.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;

        public EntryPoint()
        {
            subscriptions = new Stack<IDisposable>();
            // Errors here go to the host log, because Serilog may not be configured yet, and are
            // swallowed, so the plugin object is still created.
            try
            {
                InitializeComponents();
                ViewSession.Initialize();
                Main.Run(subscriptions, ProjectName, ReleaseType, ReleaseVersion);
                // Logged at Warning so that it meets the Sentry minimum event level and is sent as
                // an event, not only kept as a breadcrumb.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    ProjectName,
                    ReleaseVersion,
                    ReleaseType);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            // Unqualified PluginContext in this file is the iiko API alias, so the SailPlay
            // context has to be named in full.
            Plugin.SailPlay.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
            // Every event is enriched with the project, source and release values, then written to
            // both Sentry and the iiko log.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", ProjectName, false)
                .Enrich.WithProperty("SourceName", SourceName, false)
                .Enrich.WithProperty("ReleaseVersion", ReleaseVersion, false)
                .Enrich.WithProperty("ReleaseType", ReleaseType, false)
                .WriteTo.Sentry(options =>
                    {
                        options.Dsn = SentryDsn;
                        options.SendDefaultPii = true;
                        options.StackTraceMode = StackTraceMode.Enhanced;
                        options.MaxBreadcrumbs = 200;
                        options.Environment = ReleaseType;
                        options.Release = ReleaseVersion;
                        // Information and above become breadcrumbs, with up to 200 kept; only
                        // Warning and above are sent to Sentry as events.
                        options.MinimumBreadcrumbLevel = LogEventLevel.Information;
                        options.MinimumEventLevel = LogEventLevel.Warning;
                        AddIikoTags(options);
                    })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(SentrySerilogOptions options)
        {
            // If a host object is null, the null-conditional chain stores a null tag value instead
            // of throwing.
            var terminal = PluginContext.Operations.GetHostTerminal();
            options.DefaultTags.Add("TerminalId", terminal?.Id.ToString());
            options.DefaultTags.Add("TerminalName", terminal?.Name);

            var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            options.DefaultTags.Add("TerminalsGroupId", terminalsGroup?.Id.ToString());
            options.DefaultTags.Add("TerminalsGroupName", terminalsGroup?.Name);

            var restaurant = PluginContext.Operations.GetHostRestaurant();
            options.DefaultTags.Add("RestaurantName", restaurant?.Name);
            options.DefaultTags.Add("DepartmentCode", restaurant?.DepartmentCode);
            options.DefaultTags.Add("CompanyName", restaurant?.CompanyName);
            options.DefaultTags.Add("DepartmentId", restaurant?.DepartmentId.ToString());
        }

        public void Dispose()
        {
            // Each teardown step has its own try block, so a failure in one does not skip the
            // rest; InvalidComObjectException is silently ignored.
            try
            {
                Main.Stop();
            }
            catch (InvalidComObjectException)
            {
                //ignore
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            while (subscriptions.Any())
            {
                try
                {
                    subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException)
                {
                    //ignore
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.Message, ex);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
            
            // Disposes the Serilog logger and flushes pending events once all other teardown has
            // run.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
