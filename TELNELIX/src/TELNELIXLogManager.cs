using System;
using System.IO;

using NLog;
using NLog.Config;
using NLog.Targets;

using TELNELIX.Utils;

using Autodesk.AutoCAD.ApplicationServices;

using ACad = Autodesk.AutoCAD.Runtime;

namespace TELNELIX
{
    class TelneLixLogManager
    {
        #region Public Properties

        public static LogFactory Instance { get { return _instance.Value; } }

        #endregion

        #region Protected Members

        /// <summary>
        /// Lazy defers reading NLog.config until the first logger is requested, and builds the
        /// factory only once.
        /// </summary>
        private static Lazy<LogFactory> _instance = new Lazy<LogFactory>(BuildLogFactory);

        #endregion

        #region Initializer

        /// <summary>
        /// Reading Instance forces the factory to be built, which also registers the shutdown
        /// handlers.
        /// </summary>
        public static void ForceInitInstance()
        {
            var _ = Instance;
        }

        #endregion

        #region Other Methods

        private static LogFactory BuildLogFactory()
        {
            var configFilePath = Path.Combine(ExtensionBase.ContentsDir, "NLog.config");
            var lf = new LogFactory();
            // The config is loaded from the add-in folder rather than from the host application's
            // default NLog search path.
            lf.Configuration = new XmlLoggingConfiguration(configFilePath, false, lf);
            SetupTerminationEvents();
            return lf;
        }

        /* If any exceptions originated from (unloaded) TELNELIX code are still hanging around in AutoCAD
         * memory, they will be shown as popup windows even when the AutoCAD application is closing.
         * This can be confusing for the users, so we set up some event handlers to turn off logging
         * when the AutoCAD window or this assembly are about to be closed/unloaded.
         */

        private static void SetupTerminationEvents()
        {
            AppDomain.CurrentDomain.ProcessExit += TurnOffLogging;
            AppDomain.CurrentDomain.DomainUnload += TurnOffLogging;
        }

        private static void TurnOffLogging(object sender, EventArgs args)
        {
            // Checking IsValueCreated keeps shutdown from building a factory only to disable it.
            if (!_instance.IsValueCreated)
                return;
            Instance.Configuration = null;
        }

        #endregion
    }
}
