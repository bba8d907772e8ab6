using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using TELNELIX;
using TELNELIX.DrawingConversion;
using TELNELIX.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELNELIX.Tests
{
    /// <summary>
    /// A new drawing with an open transaction, filled the way the plug-in adds objects.
    /// </summary>
    internal sealed class TestDrawing : IDisposable
    {
        private readonly Transaction _transaction;

        public TestDrawing() : this(new Database(true, true)) { }

        public TestDrawing(Database db)
        {
            Db = db;
            _transaction = db.TransactionManager.StartTransaction();
        }

        public Database Db { get; }

        public T Add<T>(T ent, string layer = "0") where T : Entity
        {
            ent.AppendToBlockTableRecord(Db.GetBlockTableRecordId(BlockTableRecord.ModelSpace));
            ent.LayerId = DrawingConverter.GetOrCreateDefaultLayer(Db, layer);
            return ent;
        }

        public DrawingEntity Read(Entity ent) => new DrawingEntity(ent, AcadUtils.AllSupportedClasses);

        public void Dispose() => _transaction.Dispose();

        /// <summary>
        /// Opens a drawing written in the stand-in's text form as the active document, as the host
        /// opens one.
        /// </summary>
        public static Document Open(params string[] lines)
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            try
            {
                return Application.DocumentManager.Open(path, false);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// What the action writes to the command line (standard output).
        /// </summary>
        public static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }
    }
}
