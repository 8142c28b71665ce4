/*
 * Compile-time settings for the plugin: the license module id, the Sentry and log endpoints, and
 * the release and naming values.
 */
namespace Plugin
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        
        public const string SentryDsn = "https://00000000000000000000000000000000@sentry.vendor.example/15";
        public const string ElkUrl = "https://logs.vendor.example";
        
        /// <summary>
        /// These release values tag every Serilog event and also set the Sentry release and
        /// environment.
        /// </summary>
        public const string ReleaseVersion = "10.12.29";
        public const string ReleaseType = "dev";
        
        public const string ProjectName = "iiko-sailplay";
        public const string SourceName = "plugin";
        public const string PluginName = "Plugin.SailPlayPlugin";
    }
}
