/*
 * Checks the DrawingEntity wrapper that d.Read builds around an entity. Reading exposes a property
 * only where the entity's class carries it and gives null otherwise. Setters work only after
 * OpenForWrite and write through to the underlying entity. A setter given a name the drawing lacks
 * returns false with a message and leaves the entity as it was. Changing a multiline's style
 * erases the multiline and puts a rebuilt one in its place, which the wrapper then points at.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using TELNELIX.DrawingConversion;
using TELNELIX.Utils;
using Xunit;

namespace TELNELIX.Tests
{
    public class DrawingEntityTests
    {
        [Fact]
        public void ReadsThePropertiesItsObjectTypeHas()
        {
            using (var d = new TestDrawing())
            {
                // The second argument puts the text on layer T.
                var textEnt = d.Add(new DBText { Rotation = Math.PI / 2 }, "T");
                textEnt.Color = Color.FromColorIndex(ColorMethod.ByAci, 2);
                var text = d.Read(textEnt);
                Assert.Equal(AcadUtils.DBTextClass, text.Class);
                Assert.Equal("T", text.Layer);
                Assert.Equal(Color.FromColorIndex(ColorMethod.ByAci, 2), text.Color);
                Assert.Equal("Standard", text.Textstyle);
                // Rotation is stored in radians and read in degrees: π/2 comes back as 90,
                // compared to 9 decimal places.
                Assert.Equal(90, text.Rotation.Value, 9);
                // A text reads as having no linetype and no closed flag, while the block reference
                // below reads its linetype as ByLayer.
                Assert.Null(text.Linetype);
                Assert.Null(text.Closed);

                // The block record Door has to exist before GetBlockTableRecordId can find it for
                // the reference.
                AcadUtils.GetOrCreateSymbolTableRecord(d.Db.BlockTableId, "Door", out BlockTableRecord _);
                var block = d.Read(d.Add(new BlockReference { BlockTableRecord = d.Db.GetBlockTableRecordId("Door"), Rotation = Math.PI }));
                Assert.Equal("Door", block.BlockName);
                Assert.Equal(180, block.Rotation.Value, 9);
                Assert.Equal("ByLayer", block.Linetype);
                Assert.Null(block.Textstyle);

                var poly3d = d.Add(new Polyline3d { Closed = true });
                poly3d.SplineFit(Poly3dType.QuadSplinePoly, 8);
                var poly = d.Read(poly3d);
                // FitSmooth is reported as a Poly2dType even for a 3D polyline:
                // Poly3dType.QuadSplinePoly reads back as Poly2dType.QuadSplinePoly.
                Assert.Equal(Poly2dType.QuadSplinePoly, poly.FitSmooth);
                Assert.True(poly.Closed);
                Assert.Null(poly.Rotation);

                var mline = d.Read(d.Add(new Mline { Justification = MlineJustification.Top }));
                // No style was given, yet the multiline reads as Standard.
                Assert.Equal("Standard", mline.Mlinestyle);
                Assert.Equal(MlineJustification.Top, mline.MlineJustification);
                Assert.Null(mline.FillPattern);

                var hatch = d.Add(new Hatch());
                hatch.SetHatchPattern(HatchPatternType.PreDefined, "ANSI31");
                Assert.Equal("ANSI31", d.Read(hatch).FillPattern);
                // A hatch has no multiline justification, so that property reads as null.
                Assert.Null(d.Read(hatch).MlineJustification);
            }
        }

        [Fact]
        public void SettersRefuseNamesTheDrawingLacks()
        {
            using (var d = new TestDrawing())
            {
                var text = d.Read(d.Add(new DBText()));
                var block = d.Read(d.Add(new BlockReference()));
                var mline = d.Read(d.Add(new Mline()));
                var hatchEnt = d.Add(new Hatch());
                var hatch = d.Read(hatchEnt);
                // The setters below act only on wrappers opened for write.
                foreach (var de in new[] { text, block, mline, hatch })
                    de.OpenForWrite();

                Assert.False(text.SetLinetype("Dashed", out var error));
                Assert.Equal("Linijos tipas \"Dashed\" neegzistuoja", error);
                Assert.False(text.SetTextStyle("Arial", out error));
                Assert.Equal("Teksto stilius \"Arial\" neegzistuoja", error);
                Assert.False(block.SetBlock("Window", out error));
                Assert.Equal("Blokas \"Window\" neegzistuoja", error);
                // No converter is passed here.
                Assert.False(mline.SetMlineStyle(null, "Double", out error));
                Assert.Equal("Multilinijos stilius \"Double\" neegzistuoja", error);
                // A refused pattern changes neither the name nor the scale: the 2 is not applied,
                // and the hatch keeps SOLID and 1.
                Assert.False(hatch.SetPattern("NOSUCH", out error, 2));
                Assert.Equal("Užpildas \"NOSUCH\" neegzistuoja", error);
                Assert.Equal("SOLID", hatchEnt.PatternName);
                Assert.Equal(1, hatchEnt.PatternScale);

                // The lower-case name is accepted and stored as given, and scale 2 is now applied.
                Assert.True(hatch.SetPattern("brick", out error, 2));
                Assert.Null(error);
                Assert.Equal("brick", hatchEnt.PatternName);
                Assert.Equal(2, hatchEnt.PatternScale);
            }
        }

        [Fact]
        public void SettersChangeTheOpenedObject()
        {
            using (var d = new TestDrawing())
            {
                var textEnt = d.Add(new DBText());
                var text = d.Read(textEnt);
                var polyEnt = d.Add(new Polyline());
                var poly = d.Read(polyEnt);
                var poly2dEnt = d.Add(new Polyline2d());
                var poly2d = d.Read(poly2dEnt);
                var poly3d = d.Read(d.Add(new Polyline3d()));
                foreach (var de in new[] { text, poly, poly2d, poly3d })
                    de.OpenForWrite();

                // After SetLayer with this new name, the text's layer is Naujas, with colour 7 and
                // the Continuous linetype, as checked below.
                text.SetLayer("Naujas");
                // Degrees in, radians stored: 90 becomes π/2.
                text.SetRotation(90);
                // Text style names are also accepted without regard to case.
                Assert.True(text.SetTextStyle("standard", out _));
                poly.SetClosed(true);
                Assert.True(poly.SetLinetype("Continuous", out _));
                poly2d.SetFitSmooth(Poly2dType.FitCurvePoly);

                var layer = (LayerTableRecord)textEnt.LayerId.GetObject(OpenMode.ForRead);
                Assert.Equal("Naujas", layer.Name);
                Assert.Equal(Color.FromColorIndex(ColorMethod.ByAci, 7), layer.Color);
                Assert.Equal(d.Db.ContinuousLinetype, layer.LinetypeObjectId);
                Assert.Equal(Math.PI / 2, textEnt.Rotation, 9);
                Assert.True(polyEnt.Closed);
                Assert.Equal("Continuous", polyEnt.Linetype);
                Assert.Equal(Poly2dType.FitCurvePoly, poly2dEnt.PolyType);
                // Poly3dType has no fit-curve type, so asking a 3D polyline for FitCurvePoly
                // throws ArgumentException.
                Assert.Throws<ArgumentException>(() => poly3d.SetFitSmooth(Poly2dType.FitCurvePoly));
            }
        }

        [Fact]
        public void ChangingTheMultilineStyleReplacesTheMultiline()
        {
            // Style Double and layer M, colour 5, exist first. The multiline sits on M with its
            // own colour 3, bottom justification and three vertices.
            var doc = TestDrawing.Open(
                "MlineStyle; Name=Double",
                "LayerTableRecord; Name=M; Color=5",
                "Mline; Layer=M; Color=3; Justification=Bottom; Vertices=0,0,0 10,0,0 10,10,0");
            try
            {
                // Wraps the opened document's database instead of a new drawing.
                using (var d = new TestDrawing(doc.Database))
                {
                    var modelSpace = (BlockTableRecord)d.Db.GetBlockTableRecordId(BlockTableRecord.ModelSpace).GetObject(OpenMode.ForRead);
                    var enumerator = modelSpace.GetEnumerator();
                    // The multiline is the only entity in model space, so the first entry is it.
                    enumerator.MoveNext();
                    var original = (Mline)enumerator.Current.GetObject(OpenMode.ForRead);
                    var mline = d.Read(original);
                    mline.OpenForWrite();

                    // The style change rebuilds the multiline, so it is given a converter for the
                    // document.
                    Assert.True(mline.SetMlineStyle(new DrawingConverter(doc), "Double", out var error));

                    // The wrapper now holds the new multiline and reports its id, and the original
                    // is erased. Layer, entity colour 3 (rather than the layer's 5), justification
                    // and all three vertices carry over.
                    var replacement = (Mline)mline.Ent;
                    Assert.True(original.IsErased);
                    Assert.Equal(replacement.Id, mline.Id);
                    Assert.Equal("Double", mline.Mlinestyle);
                    Assert.Equal("M", replacement.Layer);
                    Assert.Equal(Color.FromColorIndex(ColorMethod.ByAci, 3), replacement.Color);
                    Assert.Equal(MlineJustification.Bottom, replacement.Justification);
                    Assert.Equal(original.VertexAt(2), replacement.VertexAt(2));
                    Assert.Equal(3, replacement.NumberOfVertices);
                }
            }
            finally
            {
                // The finally block discards the document even when an assertion fails.
                doc.CloseAndDiscard();
            }
        }
    }
}
