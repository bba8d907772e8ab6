/*
 * Loads chosen dependency assemblies from a fixed directory when the runtime cannot find them. The
 * constructor hooks the handler into the current AppDomain's AssemblyResolve event, so creating
 * one instance is enough. The handler answers only for names that start with a configured prefix
 * and that this assembly actually references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TELNELIX.Utils
{
    internal class AssemblyResolver
    {
        string _assemblyDirectory;
        List<string> _assemblyNames;

        public AssemblyResolver(string assemblyDirectory, List<string> assemblyNames)
        {
            _assemblyDirectory = assemblyDirectory;
            _assemblyNames = assemblyNames;

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolve);
        }

        public Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Returning null lets the runtime try other handlers or report the failure.
                if (!_assemblyNames.Any(an => args.Name.StartsWith(an))) return null;

                string assemblyName = args.Name;
                int pos = args.Name.IndexOf(",");
                if (pos > -1)
                {
                    assemblyName = args.Name.Substring(0, pos);
                }

                var thisAssembly = Assembly.GetExecutingAssembly();
                var referencedAssemblies = thisAssembly.GetReferencedAssemblies();

                if(referencedAssemblies.Any(reference => reference.FullName.Substring(0, reference.FullName.IndexOf(",")) == assemblyName))
                {
                    // The file is the simple name plus .dll in the configured directory.
                    return Assembly.LoadFrom(Path.Combine(_assemblyDirectory, assemblyName + ".dll"));
                }
                else
                {
                    return null;
                }
            }
            catch(Exception ex)
            {
                // The error is shown to the user, and the handler then returns null.
                MessageBox.Show(ex.ToString());
            }

            return null;
        }
    }
}
