/*
 * Runs the plug-in's commands the way the host runs them. A static Lazy initializes the plug-in
 * once. Each test then gets a fresh drawing with three model-space entities, whose ids are
 * captured in enumeration order. Tests drive the commands through the pickfirst selection, capture
 * printed text with TestDrawing.Output, and read the selection back through Pickfirst. A list
 * built by TORNENOR_SARASAS persists between commands, so TORNENOR_PAZYMETI and the navigation
 * commands act on it later. Dispose closes the drawing without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using TELNELIX.UI;
using TELNELIX.Utils;
using Xunit;

namespace TELNELIX.Tests
{
    /// <summary>
    /// The commands as the host runs them: the plug-in loaded once, a drawing opened as the active
    /// document.
    /// </summary>
    public class CommandsTests : IDisposable
    {
        /// <summary>
        /// Output is matched with Assert.Contains, so these exact messages may appear among other
        /// printed lines.
        /// </summary>
        private const string NoList = "Sąrašas neegzistuoja.";
        private const string ListStarted = "Sąrašo valdymas pradėtas.";

        /// <summary>
        /// Static and lazy because xUnit builds a new CommandsTests for every test, while
        /// Initialize must run once per process; in the default thread-safe mode an exception from
        /// Initialize is cached and rethrown to every later test.
        /// </summary>
        private static readonly Lazy<bool> _loaded = new Lazy<bool>(() =>
        {
            new Extension().Initialize();
            return true;
        });

        private readonly Document _doc;
        private readonly ObjectId[] _ids;

        public CommandsTests()
        {
            Assert.True(_loaded.Value);
            // Each string describes one entity to create; _ids follows model-space enumeration
            // order, and the tests pick entities by index.
            _doc = TestDrawing.Open("Line; Vertices=0,0,0 10,0,0", "Circle; Vertices=5,5,0 6,6,0", "DBText; Position=1,1,0");
            // Only GetObject needs the transaction; it is disposed without Commit because nothing
            // is written.
            using (_doc.TransactionManager.StartTransaction())
            {
                var ids = new List<ObjectId>();
                var modelSpace = ((BlockTableRecord)_doc.Database.GetBlockTableRecordId(BlockTableRecord.ModelSpace).GetObject(OpenMode.ForRead)).GetEnumerator();
                while (modelSpace.MoveNext())
                    ids.Add(modelSpace.Current);
                _ids = ids.ToArray();
            }
        }

        public void Dispose()
        {
            _doc.CloseAndDiscard();
        }

        private ObjectId[] Pickfirst()
        {
            // Any status other than OK, such as an empty pickfirst, gives an empty array, so
            // results compare directly with expected id lists.
            var result = _doc.Editor.SelectImplied();
            return result.Status == PromptStatus.OK ? result.Value.GetObjectIds() : new ObjectId[0];
        }

        [Fact]
        public void ClosingADocumentDropsItsList()
        {
            _doc.Editor.SetImpliedSelection(_ids);
            Assert.Contains(ListStarted, TestDrawing.Output(Commands.TORNENOR_SARASAS));

            // Making the closed document active again lets the next command run against it; its
            // NoList reply shows that closing discarded the list.
            _doc.CloseAndDiscard();
            Application.DocumentManager.MdiActiveDocument = _doc;

            Assert.Contains(NoList, TestDrawing.Output(Commands.TORNENOR_PAZYMETI));
        }

        [Fact]
        public void TheListIsMadeFromThePickfirstSelectionAndSelectedWhole()
        {
            _doc.Editor.SetImpliedSelection(new[] { _ids[0], _ids[2] });
            Assert.Contains(ListStarted, TestDrawing.Output(Commands.TORNENOR_SARASAS));
            // With pickfirst cleared, whatever Pickfirst returns next came from TORNENOR_PAZYMETI,
            // which must select exactly the listed ids, in order.
            _doc.Editor.SetImpliedSelection(new ObjectId[0]);

            TestDrawing.Output(Commands.TORNENOR_PAZYMETI);
            Assert.Equal(new[] { _ids[0], _ids[2] }, Pickfirst());

            // SARASAS with nothing selected refuses to run and also leaves no list, since the list
            // from ids 0 and 2 is gone by the next PAZYMETI.
            _doc.Editor.SetImpliedSelection(new ObjectId[0]);
            Assert.Contains("Prieš kviesdami komandą, privalote pažymėti objektus. Komanda nutraukta.", TestDrawing.Output(Commands.TORNENOR_SARASAS));
            Assert.Contains(NoList, TestDrawing.Output(Commands.TORNENOR_PAZYMETI));
        }

        [Fact]
        public void TheLispFunctionTakesASelectionSet()
        {
            // 5007 is the LISP result type of a selection set, so the buffer carries the set as a
            // LISP call would.
            var ss = SelectionSet.FromObjectIds(new[] { _ids[1] });
            Assert.Contains(ListStarted, TestDrawing.Output(() => Commands.TORNENOR_SARASAS_func(new ResultBuffer(new TypedValue(5007, ss)))));
            TestDrawing.Output(Commands.TORNENOR_PAZYMETI);
            Assert.Equal(new[] { _ids[1] }, Pickfirst());

            // A null argument list prints the usage line instead of throwing.
            Assert.Contains("Naudojimas: (TORNENOR_SARASAS selection_set)", TestDrawing.Output(() => Commands.TORNENOR_SARASAS_func(null)));
        }

        [Fact]
        public void SelectingAListWhoseObjectsAreAllErasedSaysSo()
        {
            _doc.Editor.SetImpliedSelection(new[] { _ids[1] });
            TestDrawing.Output(Commands.TORNENOR_SARASAS);
            using (var t = _doc.TransactionManager.StartTransaction())
            {
                // Erasing the only listed object leaves the list with no live entries.
                _ids[1].GetObject(OpenMode.ForWrite).Erase();
                t.Commit();
            }

            Assert.Contains("Nei vieno iš sąraše esančių objektų brėžinyje nebėra.", TestDrawing.Output(Commands.TORNENOR_PAZYMETI));
        }

        [Fact]
        public void ListCommandsWithoutAListSaySo()
        {
            var output = TestDrawing.Output(() =>
            {
                Commands.TORNENOR_PIRMAS();
                Commands.TORNENOR_KITAS();
                Commands.TORNENOR_ANKSTESNIS();
                Commands.TORNENOR_ARTINTI();
            });

            // Each of the four commands must print NoList exactly once; Trim strips a trailing \r
            // so CRLF output still matches.
            Assert.Equal(4, output.Split('\n').Count(line => line.Trim() == NoList));
        }

        [Fact]
        public void InvalidObjectsAreNilBeforeAnyCheck()
        {
            // With a null argument the LISP function returns null, which LISP receives as nil.
            Assert.Null(Commands.TORNENOR_BLOGI_func(null));
        }

        [Fact]
        public void AboutOpensTheAboutBox()
        {
            string shown = null;
            // The test expects the about box to block the command, so a WinForms timer polls every
            // 100 ms, records the title and label texts, and closes the box so TORNENOR_APIE can
            // return. The ticks only fire if a message loop runs inside the command, as a modal
            // dialog provides.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var box = System.Windows.Forms.Application.OpenForms.OfType<AboutBox>().FirstOrDefault();
                if (box == null)
                    return;
                shown = box.Text + ": " + string.Join(" ", box.Controls.OfType<System.Windows.Forms.Label>().Select(l => l.Text));
                timer.Stop();
                box.Close();
            };
            timer.Start();

            Commands.TORNENOR_APIE();

            Assert.Matches(@"^TELNELIX: TELNELIX\s+Versija \d+\.\d+\.\d+\.\d+$", shown);
        }
    }
}
