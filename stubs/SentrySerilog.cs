// Stand-in for Sentry.Serilog, which no registry serves: a Serilog sink that hands on to the
// Sentry package. Events at or above MinimumEventLevel are captured as Sentry events, those at or
// above MinimumBreadcrumbLevel become breadcrumbs; disposing the sink disposes the SDK, which flushes.
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }
        public LogEventLevel MinimumEventLevel { get; set; }
    }

    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration,
            Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            return loggerConfiguration.Sink(new SentrySink(options));
        }
    }

    public sealed class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions options;
        private readonly IDisposable sdk;

        public SentrySink(SentrySerilogOptions options)
        {
            this.options = options;
            sdk = SentrySdk.Init(options);
        }

        public void Emit(LogEvent logEvent)
        {
            // Serilog's levels run from Verbose (0) to Fatal (5); Sentry's, from Debug, sit one lower
            // for events and two lower for breadcrumbs.
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= options.MinimumEventLevel)
            {
                SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception)
                {
                    Message = message,
                    Level = (SentryLevel)Math.Max(0, (int)logEvent.Level - 1)
                });
            }
            else if (logEvent.Level >= options.MinimumBreadcrumbLevel)
            {
                SentrySdk.AddBreadcrumb(message, level: (BreadcrumbLevel)Math.Max(-1, (int)logEvent.Level - 2));
            }
        }

        public void Dispose()
        {
            sdk.Dispose();
        }
    }
}
