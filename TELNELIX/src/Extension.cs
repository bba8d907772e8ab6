/*
 * Hooks the plugin into AutoCAD, which calls Initialize when it loads an IExtensionApplication.
 * Startup first sets up resolution of the bundled CsvHelper, NLog and System.ValueTuple assemblies
 * from the bin folder under ContentsDir. It then builds the log factory and subscribes two
 * handlers to DocumentToBeDestroyed. Any startup failure is shown in a message box and then
 * rethrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;

using TELNELIX.Utils;

namespace TELNELIX
{
    public abstract class ExtensionBase
    {      
        /// <summary>
        /// Created once; a second call to SetUpAssemblyResolution returns early because this is
        /// already set.
        /// </summary>
        private static AssemblyResolver _assemblyResolver;

        private static string Name { get; } = "TELNELIX";

        public static string DisplayName { get; } = Name;

        public static string AppDataDir { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Name);

        /// <summary>
        /// Parent of the folder holding this assembly; for example, an assembly at
        /// X\bin\TELNELIX.dll gives X.
        /// </summary>
        public static string ContentsDir { get; } = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.Parent.FullName;

        public static void SetUpAssemblyResolution()
        {
            if (_assemblyResolver != null)
                return;
            var relativeBinPath = Path.Combine(ContentsDir, "bin");
            _assemblyResolver = new AssemblyResolver(relativeBinPath, new List<string> { "CsvHelper", "NLog", "System.ValueTuple" });
        }
    }

    public class Extension : ExtensionBase, IExtensionApplication
    {
        public void Initialize()
        {
            try {
                // Runs before the log manager because NLog is one of the assemblies resolved from
                // the bin folder.
                SetUpAssemblyResolution();
                TelneLixLogManager.ForceInitInstance();
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += Commands.DocumentManager_DocumentToBeDestroyed;
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += EntityListManager.DocumentManager_DocumentToBeDestroyed;
            } catch (System.Exception ex) {
                MessageBox.Show(
                    String.Format("Klaida užkraunant priedą:{0}{0}{1}", Environment.NewLine, ex.ToString()),
                    ExtensionBase.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Rethrowing after the message box still reports the failure to AutoCAD.
                throw;
            }
        }

        public void Terminate()
        {
            
        }
    }
}
