/*
 * Tests drive the plug-in's EntryPoint against a FrontHost that records every host log line, menu
 * button and popup. They cover startup order and Sentry reporting, host tags on Sentry events, a
 * failed start, the menu popup, shutdown, and the IikoSink level mapping. Each test gets a fresh
 * host, whose constructor rebinds the static host log and operations. Most checks find recorded
 * Lines by prefix or position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Plugin.Extensions;
using Resto.Front.Api;
using Sentry;
using Serilog;
using Xunit;
using static Plugin.Consts;

// Serilog's Log, SentrySdk and PluginContext are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    // Each test starts behind the licence check, as the host does once the module is licensed.
    public class PluginTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with empty Lines and Buttons;
        /// these terminal, group and restaurant values are the Sentry tags the theory expects.
        /// </summary>
        private readonly FrontHost host = new FrontHost
        {
            Terminal = new Terminal { Id = Guid.NewGuid(), Name = "Till" },
            TerminalsGroup = new TerminalsGroup { Id = Guid.NewGuid(), Name = "Hall" },
            Restaurant = new Restaurant { Name = "Cafe", DepartmentCode = "D1", CompanyName = "Co" }
        };

        /// <summary>
        /// Gives -1 when no line matches, which every InRange check below rejects.
        /// </summary>
        private int IndexOf(string text) => host.Lines.FindIndex(line => line.StartsWith(text));

        [Fact]
        public void StartLogsInOrderAddsButtonAndSendsWarningToSentry()
        {
            using (new EntryPoint())
            {
                var main = IndexOf($"INFO Main started: \"{ProjectName}\"");
                // The view session must log before Main starts; if Main's line is missing, the
                // range becomes 0..-2 and the check fails.
                Assert.InRange(IndexOf("INFO View session started"), 0, main - 1);
                Assert.True(main < IndexOf(
                    $"WARN Start project:\"{ProjectName}\", version:\"{ReleaseVersion}\", env:\"{ReleaseType}\""));
                Assert.Equal(ProjectName, Assert.Single(host.Buttons).Caption);
                Assert.True(SentrySdk.IsEnabled);
                // A non-empty LastEventId shows that the start warning was captured as a Sentry
                // event.
                Assert.NotEqual(SentryId.Empty, SentrySdk.LastEventId);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WarningEventCarriesHostTagsAndEarlierInformationAsBreadcrumb(bool withTerminalsGroup)
        {
            // With false the group is null, so the expected id and name are null and those tags
            // must be absent, since GetValueOrDefault gives null for missing keys.
            host.TerminalsGroup = withTerminalsGroup ? host.TerminalsGroup : null;
            var events = new List<SentryEvent>();
            using (new EntryPoint())
            {
                // Returning null from the processor drops the event, so nothing is sent, but each
                // event is recorded first.
                SentrySdk.ConfigureScope(scope => scope.AddEventProcessor(e =>
                {
                    events.Add(e);
                    return null;
                }));
                Log.Information("Before");
                Log.Warning("Warning");
            }

            // A startup exception would show here as an ERROR line, as in the failure test below.
            Assert.DoesNotContain(host.Lines, line => line.StartsWith("ERROR"));
            var warning = Assert.Single(events);
            Assert.Equal("Warning", warning.Message.Message);
            // Information is below the event level but still travels with the later event as a
            // breadcrumb.
            Assert.Contains(warning.Breadcrumbs, crumb => crumb.Message == "Before");
            // DepartmentId is never set, so its tag is the text of Guid.Empty.
            Assert.Equal(new[]
                {
                    host.Terminal.Id.ToString(), "Till", host.TerminalsGroup?.Id.ToString(), host.TerminalsGroup?.Name,
                    "Cafe", "D1", "Co", Guid.Empty.ToString()
                },
                new[]
                {
                    "TerminalId", "TerminalName", "TerminalsGroupId", "TerminalsGroupName", "RestaurantName",
                    "DepartmentCode", "CompanyName", "DepartmentId"
                }.Select(warning.Tags.GetValueOrDefault));
        }

        [Fact]
        public void StartupFailureIsLoggedAndStopStillCompletes()
        {
            // With no operations, registering Main's button throws inside the constructor; the
            // exception must be logged, not thrown.
            Resto.Front.Api.PluginContext.Operations = null;
            var plugin = new EntryPoint();
            Assert.InRange(IndexOf($"ERROR {new NullReferenceException().Message}"), 0, int.MaxValue);
            plugin.Dispose();
            // Dispose must still reach its final log line after a failed start.
            Assert.Equal("INFO Plugin stopped.", host.Lines.Last());
        }

        [Fact]
        public void PluginsMenuButtonShowsVersionPopup()
        {
            using (new EntryPoint())
            {
                // The host is passed as the view manager, so the popup becomes an INFO line.
                host.Buttons.Single().Callback(host);
                Assert.Equal($"INFO Popup {ProjectName}: version:{ReleaseVersion}, env:{ReleaseType}", host.Lines.Last());
            }
        }

        [Fact]
        public void DisposeStopsMainRemovesButtonAndClosesSentry()
        {
            new EntryPoint().Dispose();
            // Shutdown runs Main's stop, then the view session's, then the plug-in's own line, and
            // nothing is logged after it.
            Assert.Equal(new[] { "INFO Main stopped", "INFO View session stopped", "INFO Plugin stopped." },
                host.Lines.Skip(IndexOf("INFO Main stopped")));
            Assert.Empty(host.Buttons);
            // Disposing the plug-in also disposes the Sentry sink, which closes the SDK.
            Assert.False(SentrySdk.IsEnabled);
        }

        [Fact]
        public void IikoSinkMapsLevelsAndRendersWithCulture()
        {
            var exception = new InvalidOperationException("Failed");
            // de-DE uses a decimal comma, so 1.5 renders as 1,5.
            using (var logger = new LoggerConfiguration().WriteTo.IikoSink(new CultureInfo("de-DE")).CreateLogger())
            {
                logger.Error(exception, "Error {Amount}", 1.5);
                logger.Error("Error");
                logger.Information("Information");
                logger.Warning("Warning");
                logger.Fatal("Fatal");
            }

            // An exception is appended after a newline, and Fatal, which has no host level of its
            // own, maps to WARN.
            Assert.Equal(new[] { $"ERROR Error 1,5\n{exception}", "ERROR Error", "INFO Information", "WARN Warning", "WARN Fatal" },
                host.Lines);
        }
    }
}
