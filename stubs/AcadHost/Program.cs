// Stand-in for AutoCAD, the host program, doing AutoCAD's part for a plug-in and no more:
//
//   mono AcadHost.exe <plug-in .dll> <drawing>
//
// loads the plug-in, creates and initializes its IExtensionApplication classes, opens the drawing
// (the AutoCAD stand-in's text form) as the active document, then reads lines from standard input
// until its end, as the command line:
//   NAME          runs the command NAME ([CommandMethod]);
//   (NAME)        calls the LISP function NAME ([LispFunction]) with no argument,
//   (NAME ss)     or with the pickfirst selection as its one argument, and prints what it returns;
//   SELECT 1 3    makes the pickfirst selection of the drawing's objects by their numbers (their
//   SELECT ALL    order in the drawing, from 1), or of all of them;
//   CLOSE         closes the drawing.
// The editor's prompts read their answers from the same standard input. An exception that a
// command lets out is printed, and the host goes on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace AcadHost
{
    internal static class Program
    {
        private const int SelectionSetCode = 5007;
        private const int NilCode = 5019;

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: mono AcadHost.exe <plug-in .dll> <drawing>");
                return 2;
            }

            var types = LoadableTypes(Assembly.LoadFrom(Path.GetFullPath(args[0])));
            var extensions = types
                .Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t))
                .ToList();
            extensions.ForEach(e => e.Initialize());

            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            var functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                try
                {
                    var command = method.GetCustomAttribute<CommandMethodAttribute>();
                    if (command != null)
                        commands[command.GlobalName] = method;
                    var function = method.GetCustomAttribute<LispFunctionAttribute>();
                    if (function != null)
                        functions[function.GlobalName] = method;
                }
                catch (System.Exception)
                {
                    // A method whose signature names a class this machine lacks.
                }
            }

            Application.DocumentManager.Open(Path.GetFullPath(args[1]), false);

            while (true)
            {
                Console.Write("Command: ");
                var line = Console.ReadLine();
                if (line == null)
                    break;
                if (Console.IsInputRedirected)
                    Console.WriteLine(line);
                line = line.Trim();
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (line.Length == 0)
                    continue;
                if (doc == null)
                {
                    Console.WriteLine("No drawing is open.");
                    continue;
                }
                try
                {
                    Run(doc, line, commands, functions);
                }
                catch (TargetInvocationException ex)
                {
                    Console.WriteLine(ex.InnerException);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            extensions.ForEach(e => e.Terminate());
            return 0;
        }

        /// <summary>
        /// A plug-in's classes that load here: some name classes this machine lacks (WPF's).
        /// </summary>
        private static List<Type> LoadableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t =>
            {
                try
                {
                    return typeof(object).IsAssignableFrom(t);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }).ToList();
        }

        private static void Run(Document doc, string line, Dictionary<string, MethodInfo> commands, Dictionary<string, MethodInfo> functions)
        {
            var words = line.Trim('(', ')').Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (line.StartsWith("(") && line.EndsWith(")") && functions.TryGetValue(words[0], out var function))
            {
                ResultBuffer args = null;
                if (words.Length > 1)
                {
                    var pickfirst = doc.Editor.SelectImplied();
                    args = new ResultBuffer(pickfirst.Status == PromptStatus.OK
                        ? new TypedValue(SelectionSetCode, pickfirst.Value)
                        : new TypedValue(NilCode, null));
                }
                Console.WriteLine(Print(doc, function.Invoke(null, new object[] { args })));
            }
            else if (words[0].Equals("SELECT", StringComparison.OrdinalIgnoreCase))
            {
                var objects = doc.Database.ModelSpace.Entities;
                doc.Editor.SetImpliedSelection(words.Skip(1)
                    .SelectMany(w => w.Equals("ALL", StringComparison.OrdinalIgnoreCase)
                        ? (IEnumerable<Entity>)objects
                        : new[] { objects[int.Parse(w) - 1] })
                    .Select(e => e.Id).ToArray());
            }
            else if (line.Equals("CLOSE", StringComparison.OrdinalIgnoreCase))
            {
                doc.CloseAndDiscard();
            }
            else if (commands.TryGetValue(line, out var command))
            {
                // As in AutoCAD, a command that does not use the pickfirst selection starts with
                // none.
                if (!command.GetCustomAttribute<CommandMethodAttribute>().Flags.HasFlag(CommandFlags.UsePickSet))
                    doc.Editor.SetImpliedSelection(new ObjectId[0]);
                doc.CommandInProgress = line.ToUpperInvariant();
                try
                {
                    command.Invoke(null, null);
                }
                finally
                {
                    doc.CommandInProgress = string.Empty;
                }
            }
            else
            {
                Console.WriteLine($"Unknown command \"{line}\".");
            }
        }

        private static string Print(Document doc, object value)
        {
            if (value == null)
                return "nil";
            if (value is SelectionSet ss)
            {
                var objects = doc.Database.ModelSpace.Entities;
                return "<Selection set: " + string.Join(" ", ss.GetObjectIds().Select(id => objects.FindIndex(e => e.Id == id) + 1)) + ">";
            }
            return value.ToString();
        }
    }
}
