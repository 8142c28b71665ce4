// Stand-in for the host program that loads the plug-in; the host is not rebuilt here. Creating it
// makes it the host's log and operations, as the host does before it creates a plug-in. Its
// licence server is a stand-in too, and always refuses.
using System;
using System.Collections.Generic;
using System.Reflection;
using Resto.Front.Api.Attributes;

namespace Resto.Front.Api
{
    public sealed class FrontHost : ILog, IOperationService, IViewManager
    {
        /// <summary>
        /// The host log, each line with its level, in order.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public readonly List<PluginsMenuButton> Buttons = new List<PluginsMenuButton>();

        public FrontHost()
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
        }

        public Terminal Terminal { get; set; }
        public TerminalsGroup TerminalsGroup { get; set; }
        public Restaurant Restaurant { get; set; }

        /// <summary>
        /// Creates the plug-in only once the licence server grants its PluginLicenseModuleId.
        /// </summary>
        public IFrontPlugin Load(Type pluginType)
        {
            var moduleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;
            if (!LicenseServer.Grants(moduleId))
            {
                Error($"Licence for module {moduleId} refused; plug-in {pluginType.FullName} not loaded.");
                return null;
            }

            return (IFrontPlugin)Activator.CreateInstance(pluginType);
        }

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + "\n" + exception);

        private void Write(string level, string message)
        {
            Lines.Add(level + " " + message);
            Console.WriteLine(level + " " + message);
        }

        public Terminal GetHostTerminal() => Terminal;
        public TerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;
        public Restaurant GetHostRestaurant() => Restaurant;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback)
        {
            var button = new PluginsMenuButton { Host = this, Caption = caption, Callback = callback };
            Buttons.Add(button);
            return button;
        }

        public void ShowOkPopup(string title, string message) => Info($"Popup {title}: {message}");
    }

    /// <summary>
    /// Disposing a button's registration removes it from the plugins menu.
    /// </summary>
    public sealed class PluginsMenuButton : IDisposable
    {
        internal FrontHost Host;
        public string Caption;
        public Action<IViewManager> Callback;

        public void Dispose() => Host.Buttons.Remove(this);
    }

    internal static class LicenseServer
    {
        public static bool Grants(int moduleId) => false;
    }
}
