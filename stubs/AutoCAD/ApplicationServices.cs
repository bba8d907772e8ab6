// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices): one collection of
// open documents behind both Application classes.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>
        /// The host's automation object, called late-bound: ZoomExtents zooms the active
        /// document's view to its drawing's extents.
        /// </summary>
        public static dynamic AcadApplication { get; } = Late(new Dictionary<string, object>
        {
            { "ZoomExtents", (Action)ZoomExtents },
        });

        /// <summary>
        /// The host's options, called late-bound: OpenSave.SaveAsType is the format drawings are
        /// saved in (64, the newest).
        /// </summary>
        public static dynamic Preferences { get; } = Late(new Dictionary<string, object>
        {
            { "OpenSave", Late(new Dictionary<string, object> { { "SaveAsType", 64 } }) },
        });

        private static object Late(Dictionary<string, object> members)
        {
            IDictionary<string, object> obj = new ExpandoObject();
            foreach (var member in members)
                obj[member.Key] = member.Value;
            return obj;
        }

        private static void ZoomExtents()
        {
            var db = DocumentManager.MdiActiveDocument.Database;
            db.UpdateExt(true);
            if (db.Extmin.X <= db.Extmax.X)
                ((ViewportTableRecord)db.CurrentViewportTableRecordId.Object).Show(new Extents3d(db.Extmin, db.Extmax));
        }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public sealed class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public sealed class DocumentCollection
    {
        private readonly List<Document> _documents = new List<Document>();

        internal DocumentCollection() { }

        public Document MdiActiveDocument { get; set; }

        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        /// <summary>
        /// Opens a drawing in the stand-in's text form and makes it the active document.
        /// </summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            var doc = new Document(DrawingFile.Load(fileName));
            _documents.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            _documents.Remove(doc);
            if (MdiActiveDocument == doc)
                MdiActiveDocument = _documents.LastOrDefault();
        }
    }

    public sealed class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public TransactionManager TransactionManager => Database.TransactionManager;

        /// <summary>
        /// The name of the command that is running; the host sets it.
        /// </summary>
        public string CommandInProgress { get; internal set; } = string.Empty;

        public void CloseAndSave(string fileName)
        {
            Database.SaveAs(fileName, false, DwgVersion.Current, Database.SecurityParameters);
            Application.DocumentManager.Close(this);
        }

        public void CloseAndDiscard() => Application.DocumentManager.Close(this);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static bool? ShowModalWindow(System.Windows.Window formToShow) => formToShow.ShowDialog();
    }
}
