// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.EditorInput): the command line is
// standard output and standard input; the pickfirst selection is kept per editor.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel,
        None,
        Error,
        Keyword,
    }

    public sealed class Keyword
    {
        internal Keyword(string name)
        {
            DisplayName = name;
        }

        public string DisplayName { get; }
    }

    public sealed class KeywordCollection
    {
        internal List<Keyword> Items { get; } = new List<Keyword>();

        public void Add(string globalName) => Items.Add(new Keyword(globalName));

        public Keyword this[int index] => Items[index];

        public string Default { get; set; }
    }

    public sealed class PromptKeywordOptions
    {
        public PromptKeywordOptions(string messageAndKeywords)
        {
            Message = messageAndKeywords;
        }

        internal string Message { get; }

        public bool AllowNone { get; set; }

        public bool AppendKeywordsToMessage { get; set; }

        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public sealed class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }

        public string StringResult { get; }
    }

    public sealed class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        public SelectionSet Value { get; }
    }

    public sealed class SelectionSet : IDisposable
    {
        private readonly ObjectId[] _ids;

        private SelectionSet(ObjectId[] ids)
        {
            _ids = ids;
        }

        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids.ToArray());

        public ObjectId[] GetObjectIds() => _ids.ToArray();

        public void Dispose() { }
    }

    public sealed class Editor
    {
        private ObjectId[] _impliedSelection = new ObjectId[0];

        internal Editor(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public void WriteMessage(string message, params object[] parameter) =>
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));

        /// <summary>
        /// Prints the prompt and reads the answer from standard input: a keyword (or the start of
        /// one), or an empty line for the default; the end of input cancels. Anything else asks
        /// again.
        /// </summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            var keywords = options.Keywords;
            var prompt = options.Message;
            if (options.AppendKeywordsToMessage)
                prompt += " [" + string.Join("/", keywords.Items.Select(k => k.DisplayName)) + "]";
            if (keywords.Default != null)
                prompt += " <" + keywords.Default + ">";
            while (true)
            {
                Console.Write(prompt + ": ");
                var answer = Console.In.ReadLine();
                if (answer == null)
                {
                    Console.WriteLine("*Cancel*");
                    return new PromptResult(PromptStatus.Cancel, null);
                }
                if (Console.IsInputRedirected)
                    Console.WriteLine(answer);
                answer = answer.Trim();
                if (answer.Length == 0 && keywords.Default != null)
                    return new PromptResult(PromptStatus.Keyword, keywords.Default);
                if (answer.Length == 0 && options.AllowNone)
                    return new PromptResult(PromptStatus.None, null);
                var match = keywords.Items.FirstOrDefault(k => string.Equals(k.DisplayName, answer, StringComparison.OrdinalIgnoreCase))
                    ?? keywords.Items.FirstOrDefault(k => answer.Length > 0 && k.DisplayName.StartsWith(answer, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    return new PromptResult(PromptStatus.Keyword, match.DisplayName);
                Console.WriteLine("Invalid option keyword.");
            }
        }

        public PromptSelectionResult SelectImplied() => _impliedSelection.Any()
            ? new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(_impliedSelection))
            : new PromptSelectionResult(PromptStatus.Error, null);

        /// <summary>
        /// Erased objects are not selected.
        /// </summary>
        public void SetImpliedSelection(ObjectId[] selectedObjects) =>
            _impliedSelection = selectedObjects.Where(id => !id.IsNull && !id.IsErased).ToArray();

        /// <summary>
        /// The stand-in knows one command sequence: "_.ZOOM", "_object", the object ids, "" zooms
        /// the current view to the objects.
        /// </summary>
        public void Command(params object[] parameter)
        {
            if (parameter.Length > 2
                && string.Equals(parameter[0] as string, "_.ZOOM", StringComparison.OrdinalIgnoreCase)
                && string.Equals(parameter[1] as string, "_object", StringComparison.OrdinalIgnoreCase))
            {
                var db = Document.Database;
                var extents = Database.ExtentsOf(parameter.OfType<ObjectId>().Select(id => (Entity)id.Object));
                if (extents.HasValue)
                    ((ViewportTableRecord)db.CurrentViewportTableRecordId.Object).Show(extents.Value);
                return;
            }
            throw new Exception(ErrorStatus.InvalidInput, "Unknown command: " + string.Join(" ", parameter));
        }

        /// <summary>
        /// Nothing is drawn, so there is nothing to regenerate.
        /// </summary>
        public void Regen() { }

        /// <summary>
        /// The view lives in the viewport table record only, so there is nothing to copy.
        /// </summary>
        public void UpdateTiledViewportsInDatabase() { }

        /// <summary>
        /// Empty in this stub, unlike AutoCAD, where this call refreshes the on-screen tiled
        /// viewports from the viewport table records.
        /// </summary>
        public void UpdateTiledViewportsFromDatabase() { }
    }
}
