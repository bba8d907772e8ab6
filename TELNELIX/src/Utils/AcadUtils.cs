using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using System.Windows;

namespace TELNELIX.Utils
{
    public static class AcadUtils
    {
        public static RXClass PointClass = RXObject.GetClass(typeof(DBPoint));
        public static RXClass BlockReferenceClass = RXObject.GetClass(typeof(BlockReference));
        public static RXClass DBTextClass = RXObject.GetClass(typeof(DBText));
        public static RXClass MTextClass = RXObject.GetClass(typeof(MText));
        public static RXClass LineClass = RXObject.GetClass(typeof(Line));
        public static RXClass PolylineClass = RXObject.GetClass(typeof(Polyline));
        public static RXClass Polyline2dClass = RXObject.GetClass(typeof(Polyline2d));
        public static RXClass Polyline3dClass = RXObject.GetClass(typeof(Polyline3d));
        public static RXClass SplineClass = RXObject.GetClass(typeof(Spline));
        public static RXClass ArcClass = RXObject.GetClass(typeof(Arc));
        public static RXClass CircleClass = RXObject.GetClass(typeof(Circle));
        public static RXClass EllipseClass = RXObject.GetClass(typeof(Ellipse));
        public static RXClass MlineClass = RXObject.GetClass(typeof(Mline));
        public static RXClass HatchClass = RXObject.GetClass(typeof(Hatch));
        public static RXClass MPolygonClass = RXObject.GetClass(typeof(MPolygon));
        public static RXClass RegionClass = RXObject.GetClass(typeof(Region));
        public static RXClass SolidClass = RXObject.GetClass(typeof(Solid));

        public static readonly OrderedSet<RXClass> AllSupportedClasses = new OrderedSet<RXClass>
        {
            PointClass,
            BlockReferenceClass,
            DBTextClass,
            MTextClass,
            LineClass,
            PolylineClass,
            Polyline2dClass,
            Polyline3dClass,
            SplineClass,
            ArcClass,
            CircleClass,
            EllipseClass,
            MlineClass,
            HatchClass,
            MPolygonClass,
            RegionClass,
            SolidClass,
        };

        public static readonly HashSet<RXClass> NoLinetypeObjectClasses = new HashSet<RXClass>
        {
            DBTextClass,
            MTextClass,
        };
        public static readonly HashSet<RXClass> TextStyleObjectClasses = new HashSet<RXClass>
        {
            DBTextClass,
            MTextClass,
        };
        public static readonly HashSet<RXClass> FillPatternObjectClasses = new HashSet<RXClass>
        {
            HatchClass,
            MPolygonClass,
        };
        public static readonly HashSet<RXClass> RotationObjectClasses = new HashSet<RXClass>
        {
            BlockReferenceClass,
            DBTextClass,
            MTextClass,
        };
        public static readonly HashSet<RXClass> ClosedObjectClasses = new HashSet<RXClass>
        {
            PolylineClass,
            Polyline2dClass,
            Polyline3dClass,
            SplineClass,
        };
        public static readonly HashSet<RXClass> FitSmoothObjectClasses = new HashSet<RXClass>
        {
            Polyline2dClass,
            Polyline3dClass,
        };

        /// <summary>
        /// Prašo vartotojo pasirinkimo.
        /// defaultKeyword parametre įrašo numatytąjį keyword ir grąžins sėkmės atveju.
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="message"></param>
        /// <param name="keywords"></param>
        /// <param name="defaultKeyword"></param>
        /// <returns>1-based pasirinkimo numeris</returns>
        public static int? PromptKeyword(
            this Editor ed,
            string message,
            IEnumerable<string> keywords,
            ref string defaultKeyword
        )
        {
            // Each keyword must begin with its 1-based number followed by a space, as in "2 Ne",
            // because the chosen number is parsed back from the returned keyword text. A keyword
            // without that leading number makes int.Parse throw.
            var opts = new PromptKeywordOptions(message);
            opts.AllowNone = false;
            opts.AppendKeywordsToMessage = true;
            foreach (var keyword in keywords)
            {
                opts.Keywords.Add(keyword);
            }
            // A null default picks the first keyword. An empty keyword list therefore throws here
            // rather than showing an empty prompt.
            if (defaultKeyword == null)
            {
                defaultKeyword = opts.Keywords[0].DisplayName;
            }
            opts.Keywords.Default = defaultKeyword;
            var result = ed.GetKeywords(opts);
            // Cancel, Escape and every other status give null. AllowNone is false, so an empty
            // Enter is not accepted as an answer.
            if (result.Status != PromptStatus.Keyword)
                return null;

            var indexOfSpace = result.StringResult.IndexOf(' ');
            // Only the text before the first space is parsed: "1 Taip" gives 1, and a keyword with
            // no space is parsed whole.
            var selectionNumber = int.Parse(indexOfSpace > -1
                ? result.StringResult.Substring(0, indexOfSpace)
                : result.StringResult);
            // The chosen keyword is written back so the next call offers it as the default. This
            // enumerates keywords a second time, so the sequence must yield the same items in the
            // same order each time.
            defaultKeyword = keywords.ElementAt(selectionNumber - 1);

            return selectionNumber;
        }

        /// <summary>
        /// Prašo vartotojo pasirinkimo.
        /// defaultChoice parametre įrašo numatytąjį atsakymą ir grąžins sėkmės atveju.
        /// </summary>
        /// <param name="ed"></param>
        /// <returns></returns>
        public static bool? PromptYesNo(this Editor ed, string message, ref string defaultChoice)
        {
            const string Taip = "1 Taip";
            const string Ne = "2 Ne";
            var keywords = new[] { Taip, Ne };

            // The returned number is 1 only for the first keyword, so true means the "1 Taip"
            // choice and false means "2 Ne".
            var result = PromptKeyword(ed, message, keywords, ref defaultChoice);
            if (!result.HasValue)
                return null;

            return result == 1;
        }

        public static void WriteLine(this Editor editor, string line)
        {
            // With an empty args array the line is written without string.Format, so braces in it
            // are printed as they are.
            WriteLine(editor, line, args: new object[] { });
        }

        public static void WriteLine(this Editor editor, string line, params object[] args)
        {
            // Format is applied only when arguments are given. A line containing "{" together with
            // arguments must escape it as "{{".
            editor.WriteMessage((args.Any() ? string.Format(line, args) : line) + Environment.NewLine);
        }

        public static void ZoomTo(
            this Editor ed,
            Extents3d extents,
            double minSize,
            double scale,
            out Extents3d previousZoom
        )
        {
            // The active view is first copied into the viewport table so the record read below is
            // current. The edited record is then pushed back to the screen.
            ed.UpdateTiledViewportsInDatabase();
            previousZoom = ZoomTo(ed.Document.Database, extents, minSize, scale);
            ed.UpdateTiledViewportsFromDatabase();
        }

        /// <summary>
        /// Needs an open transaction, because the viewport record is opened for write through
        /// GetObject. The return value is the view before the zoom, in WCS with Z set to 0, which a
        /// caller can use to zoom back.
        /// </summary>
        public static Extents3d ZoomTo(this Database db, Extents3d extents, double minSize, double scale)
        {
            var vpTableRecord = (ViewportTableRecord)db.CurrentViewportTableRecordId
                .GetObject(OpenMode.ForWrite, false, true);

            var xform = Wcs2Dcs(vpTableRecord);
            var viewExtents = new Extents3d(extents.MinPoint, extents.MaxPoint);
            // The extents are moved into display coordinates so that width and height are measured
            // on screen rather than in world axes.
            viewExtents.TransformBy(xform);
            viewExtents = ExpandExtents(viewExtents, minSize, scale);

            var width = Math.Abs(viewExtents.MaxPoint.X - viewExtents.MinPoint.X);
            var height = Math.Abs(viewExtents.MaxPoint.Y - viewExtents.MinPoint.Y);

            var vpCenter = new Point2d(
                viewExtents.MinPoint.X + (width / 2),
                viewExtents.MinPoint.Y + (height / 2)
            );

            var gr = vpTableRecord.Width / vpTableRecord.Height;

            // The box is widened along one side to match the viewport's aspect ratio. Example: a
            // viewport of 200x100 gives gr=2; extents of 10x10 give ratio 1 < 2, so the width
            // becomes 20 and the height stays 10. A zero height gives an infinite ratio, so
            // minSize should be above 0.
            var ratio = width / height;
            if (ratio > gr)
                height = width / gr;
            else if (ratio < gr)
                width = height * gr;

            // The previous view is taken before Width, Height and CenterPoint are overwritten
            // below. Moving this block after those assignments would return the new view instead.
            var flattenedBoundaryPointsToReturn = new Extents3d(
                new Point3d(
                    vpTableRecord.CenterPoint.X - (vpTableRecord.Width / 2.0),
                    vpTableRecord.CenterPoint.Y - (vpTableRecord.Height / 2.0),
                    0
                ),
                new Point3d(
                    vpTableRecord.CenterPoint.X + (vpTableRecord.Width / 2.0),
                    vpTableRecord.CenterPoint.Y + (vpTableRecord.Height / 2.0),
                    0
                )
            );
            // The previous view is mapped back from display to world coordinates with the inverse
            // of the same matrix.
            flattenedBoundaryPointsToReturn.TransformBy(xform.Inverse());

            vpTableRecord.Width = width;
            vpTableRecord.Height = height;
            vpTableRecord.CenterPoint = vpCenter;
            return flattenedBoundaryPointsToReturn;
        }

        public static void ZoomTo(this Editor ed, Extents3d extents, double minSize, double scale)
        {
            ZoomTo(ed, extents, minSize, scale, out var _);
        }

        /// <summary>
        /// Calculate a transformation matrix from WCS to DCS of the supplied ViewportTableRecord
        /// </summary>
        /// <param name="pVp">Instance of ViewportTableRecord</param>
        /// <returns>Transformation Matrix</returns>
        public static Matrix3d Wcs2Dcs(ViewportTableRecord pVp)
        {
            return Wcs2Dcs((DBObject)pVp);
        }

        /// <summary>
        /// Calculate a transformation matrix from WCS to DCS of the supplied Viewport or ViewportTableRecord
        /// </summary>
        /// <param name="pVp">Instance of Viewport or ViewportTableRecord</param>
        /// <returns>Transformation Matrix</returns>
        private static Matrix3d Wcs2Dcs(DBObject pVp)
        {
            Viewport pPort = pVp as Viewport;
            ViewportTableRecord pTableRecord = pVp as ViewportTableRecord;

            // These things are the same in both Viewport and ViewportTableRecord
            var viewDir = (pPort != null) ? pPort.ViewDirection : pTableRecord.ViewDirection;
            var ptTarget = (pPort != null) ? pPort.ViewTarget : pTableRecord.Target;
            // The twist is negated so that the rotation below undoes the view twist when going
            // from world to display coordinates.
            var dTwist = -((pPort != null) ? pPort.TwistAngle : pTableRecord.ViewTwist);
            var dHeight = (pPort != null) ? pPort.Height : pTableRecord.Height;
            var dWidth = (pPort != null) ? pPort.Width : pTableRecord.Width;
            var dlength = (pPort != null) ? pPort.LensLength : pTableRecord.LensLength;

            // First let's move the target of the DCS to be at the same place as the WCS -- accounting for the DCS target.
            var ptTargetWCS = ptTarget;
            var ptOriginWCS = Point3d.Origin;

            var e2 = viewDir.GetNormal();       // Target of the viewer is to viewDirection of the DCS
            Vector3d e1, e0;
            e0 = Vector3d.ZAxis.CrossProduct(viewDir);

            // The cross product with Z is zero only when the view direction is parallel to Z, so
            // that case needs fixed axes to avoid normalising a zero vector.
            if (!e0.IsZeroLength())             // The viewDir is not the Z axis
            {
                // The e2Xe1 plane is such that it contains the Z Axis.
                e0 = e0.GetNormal();
                e1 = e2.CrossProduct(e0);
            }
            else                                // The viewDir is along the Z axis
            {
                // Looking straight down the negative Z axis flips X so the axes stay right-handed.
                if (e2.Z < 0)
                {
                    // For the Camera straight Down
                    e0 = -Vector3d.XAxis;
                    e1 = Vector3d.YAxis;
                    e2 = -Vector3d.ZAxis;   // for flipping up-side-down for the bottom view
                }
                else
                {
                    // For the Camera straight Up
                    e0 = Vector3d.XAxis;
                    e1 = Vector3d.YAxis;
                    e2 = Vector3d.ZAxis;
                }
            }

            // First translate the center of the DCS to the origin of the WCS
            // Regardless of the perspective or not, this has to be done.
            double[] dcs2wcsTranslation =
                        {1, 0, 0, -ptOriginWCS.X,
                         0, 1, 0, -ptOriginWCS.Y,
                         0, 0, 1, -ptOriginWCS.Z,
                         0, 0, 0,            1 };
            Matrix3d m_coordSystem_DCS2WCSTranslation = new Matrix3d(dcs2wcsTranslation);

            m_coordSystem_DCS2WCSTranslation = Matrix3d.AlignCoordinateSystem(
                                                            Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                                            Point3d.Origin, e0, e1, e2) * m_coordSystem_DCS2WCSTranslation;

            // The previous matrix rotated the DCS to the WCS.
            // Now we are going to translate it to the target of the WCS
            var targetDisplacement = Matrix3d.Displacement(ptTargetWCS - Point3d.Origin);
            // Translation to the target comes after the rotation. The matrices are applied right
            // to left, so the order of these products matters.
            m_coordSystem_DCS2WCSTranslation = targetDisplacement * m_coordSystem_DCS2WCSTranslation;

            // And then we rotate it about the target-viewdir axis.
            var twistMatrix = Matrix3d.Rotation(dTwist, e2, ptTargetWCS);
            m_coordSystem_DCS2WCSTranslation = twistMatrix * m_coordSystem_DCS2WCSTranslation;

            // For perspective we first need to translate, scale it into place and then perform the perspective transformation.
            // The post multiply is necessary because we are working with AutoCAD vectors.
            double[] dcs2wcsScaling =
                        {1, 0, 0,  0,
                         0, 1, 0,  0,
                         0, 0, 1,  0,
                         0, 0, 0,  1 };

            // The perspective terms are filled in only when perspective is on. Otherwise the
            // scaling matrix stays the identity and the result is a pure rigid transform.
            if (pPort != null ? pPort.PerspectiveOn : pTableRecord.PerspectiveEnabled)
            {
                //Viewport has PerspectiveOn and Viewports Table Record has PerspectiveEnabled
                var ml = dHeight;
                var ol = dWidth / dHeight;

                var olh = 0.023809523809523808;
                var flensLength = ml * dlength /*mm*/ * Math.Sqrt(1.0 + ol * ol) * olh;

                var dLength = viewDir.Length;
                var dDistance = (dLength - flensLength);

                double dClipFront = dLength, dFocal = flensLength, dClipBack = dDistance;

                dcs2wcsScaling[2 * 4 + 2] = (dFocal - dClipBack) / dFocal;
                dcs2wcsScaling[2 * 4 + 3] = dClipBack * (dClipFront - dFocal) / dFocal;

                dcs2wcsScaling[3 * 4 + 2] = -1 / dFocal;
                dcs2wcsScaling[3 * 4 + 3] = dClipFront / dFocal;
            }
            // Tack them on - so that the result is a clean DCS->WCS transformation Matrix
            // The scaling matrix is tacked on AFTER the m_coordSystem_DCS2WCSTranslation matrix
            var scalingMatrix = new Matrix3d(dcs2wcsScaling);

            // Now - let's invert the matrix and return this puppy.

            return scalingMatrix * m_coordSystem_DCS2WCSTranslation.Inverse();
        }

        /// <summary>
        /// Expand the extents, so that it's guaranteed to be at least some arbitrary minimum.
        /// This takes care of the case with a single vertex, or when there's no selection at all.
        /// </summary>
        /// <param name="box"></param>
        /// <param name="minSize"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static Extents3d ExpandExtents(Extents3d box, double minSize, double scale)
        {
            // Example: minSize 10 and scale 1.2 with a box x 0..2, y 0..20. The width 2 grows by
            // 8, split evenly, to x -4..6. The height 20 is left alone. scl2 = 0.1 then gives x
            // -5..7 and y -2..22.
            Point3d ptMin = box.MinPoint;
            Point3d ptMax = box.MaxPoint;

            var dx = Math.Abs(ptMax.X - ptMin.X);
            var dy = Math.Abs(ptMax.Y - ptMin.Y);

            // The growth is split evenly on both sides so the box keeps its centre. A single point
            // becomes a minSize square around itself.
            if (dx < minSize)
            {
                // Zoom up to minsize wide, at least.
                var add = minSize - dx;
                ptMin = new Point3d(ptMin.X - (add / 2.0), ptMin.Y, ptMin.Z);
                ptMax = new Point3d(ptMax.X + (add / 2.0), ptMax.Y, ptMax.Z);
                dx = Math.Abs(ptMax.X - ptMin.X);
            }

            if (dy < minSize)
            {
                // Zoom up to minsize high, at least.
                var add = (minSize - dy);
                ptMin = new Point3d(ptMin.X, ptMin.Y - (add / 2.0), ptMin.Z);
                ptMax = new Point3d(ptMax.X, ptMax.Y + (add / 2.0), ptMax.Z);
                dy = Math.Abs(ptMax.Y - ptMin.Y);
            }

            // Increase the extents slightly for zooming around single objects.
            var scl2 = (scale - 1) / 2.0;
            ptMin = new Point3d(ptMin.X - (dx * scl2), ptMin.Y - (dy * scl2), 0);
            ptMax = new Point3d(ptMax.X + (dx * scl2), ptMax.Y + (dy * scl2), 0);

            return new Extents3d(ptMin, ptMax);
        }

        public static Extents3d? TryGetExtents(this Entity ent)
        {
            Extents3d? entExtents = null;
            // GeometricExtents throws for some entities, for example text with no visible
            // geometry.
            try
            {
                entExtents = new Extents3d(ent.GeometricExtents.MinPoint, ent.GeometricExtents.MaxPoint);
            }
            catch (Exception)
            {
                // Only text and multiline text fall back to a zero-size box at their insertion
                // point. Any other entity whose extents throw gives null.
                Point3d? pnt = null;
                if (ent is DBText txt)
                {
                    // Text that is not left-aligned is placed by AlignmentPoint, so Position alone
                    // would be the wrong anchor.
                    pnt = txt.IsDefaultAlignment ? txt.Position : txt.AlignmentPoint;
                }
                else if (ent is MText mtext)
                {
                    pnt = mtext.Location;
                }

                if (pnt.HasValue)
                {
                    entExtents = new Extents3d(pnt.Value, pnt.Value);
                }
            }

            return entExtents;
        }

        public static void SetSelectionSet(this Dictionary<Document, SelectionSet> sets, Document doc,
            SelectionSet ss)
        {
            // The previous selection set for the document is disposed before it is replaced.
            // Passing null only removes the entry.
            if (sets.ContainsKey(doc))
            {
                sets[doc].Dispose();
                sets.Remove(doc);
            }

            if (ss != null)
            {
                sets[doc] = ss;
            }
        }

        public static string FormatCommandCancelledMsg(this Document doc)
        {
            return $"Komanda {doc.CommandInProgress} nutraukta.";
        }

        public static void PrintErrorAndLogException(this Document document, string message, NLog.Logger logger,
            System.Exception ex)
        {
            PrintErrorAndLogException(document, message, logger, ex, false);
        }

        public static void LogUnhandledException(this Document document, NLog.Logger logger,
            System.Exception ex)
        {
            PrintErrorAndLogException(document, "Nenumatyta klaida", logger, ex, true);
        }

        public static void ShowErrorMessageBoxAndLogException(string message,
            NLog.Logger logger, System.Exception ex)
        {
            PrintErrorAndLogException(null, message, logger, ex, false);
        }

        static void PrintErrorAndLogException(this Document document, string message, NLog.Logger logger,
            System.Exception ex, bool commandCanceling)
        {
            // When commandCanceling is true, document must not be null, because the command name
            // is read from it.
            logger.Error(ex, "{0}.{1}", message, commandCanceling ? " " + FormatCommandCancelledMsg(document) : string.Empty);
            // The log path is rendered from the first file target at the current time, so a
            // time-based file name points at today's file. With no file target the quoted path is
            // empty.
            var text = $"{message}.{(commandCanceling ? " Komanda nutraukta." : string.Empty)} Daugiau informacijos rasite žurnalo faile \"{TelneLixLogManager.Instance.Configuration.AllTargets.OfType<NLog.Targets.FileTarget>().FirstOrDefault()?.FileName?.Render(new NLog.LogEventInfo() { TimeStamp = DateTime.Now })}\".";
            // With no document there is no command line, so the text is shown in a message box
            // instead.
            if (document != null)
            {
                document.Editor.WriteLine(text);
            }
            else
            {
                MessageBox.Show(text, ExtensionBase.DisplayName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Rasti sukurti reiksme i SymbolTableRecord, jei tokio objekto 
        /// nera tai ji sukurti.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="symbolTableId"></param>
        /// <param name="recordName"></param>
        /// <param name="created">Siuo parametru grazinam sukurta objekta </param>
        /// <returns></returns>
        public static ObjectId GetOrCreateSymbolTableRecord<T>(ObjectId symbolTableId, string recordName, out T created)
            where T : SymbolTableRecord
        {
            // created stays null when the record already exists, so a non-null value tells the
            // caller that the record was added in this call.
            created = null;
            var symbolTable = (SymbolTable)symbolTableId.GetObject(OpenMode.ForRead);
            if (symbolTable.Has(recordName))
            {
                return symbolTable[recordName];
            }
            else
            {
                // Requires an active top transaction, which takes ownership of the new record.
                // An error from setting the name is passed on, and the record is not added.
                var record = Activator.CreateInstance<T>();
                try
                {
                    record.Name = recordName;
                }
                catch (System.Exception)
                {
                    record.Dispose();
                    throw;
                }
                // The table was opened for read for the lookup, so it is upgraded to write only
                // when a record must be added.
                symbolTable.UpgradeOpen();
                symbolTable.Add(record);
                symbolTableId.Database.TransactionManager.TopTransaction.AddNewlyCreatedDBObject(record, true);
                created = record;
                return record.Id;
            }
        }

        /// <summary>
        /// Tiesiog grąžina symbol table recordo Object ID. Jei recordo nėra - grąžina ObjectId.Null.
        /// </summary>
        /// <param name="symbolTableId"></param>
        /// <param name="recordName"></param>
        /// <returns></returns>
        public static ObjectId GetSymbolTableRecord(ObjectId symbolTableId, string recordName)
        {
            var symbolTable = (SymbolTable)symbolTableId.GetObject(OpenMode.ForRead);
            if (symbolTable.Has(recordName))
            {
                return symbolTable[recordName];
            }
            else
            {
                return ObjectId.Null;
            }
        }

        public static ObjectId GetDictionaryRecord(ObjectId dictId, string recordName)
        {
            var dict = (DBDictionary)dictId.GetObject(OpenMode.ForRead);
            if (dict.Contains(recordName))
            {
                return dict.GetAt(recordName);
            }
            else
            {
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Grąžina bloko pavadinimą; dinaminiam blokui - jo apibrėžimo pavadinimą.
        /// </summary>
        /// <param name="blRef"></param>
        /// <returns></returns>
        public static string NameOf(BlockReference blRef)
        {
            string blName = null;
            if (blRef != null)
                try
                {
                    // A dynamic block reference may point to an anonymous block record, so its
                    // name is taken from the dynamic block definition. Null input or any failure
                    // gives null.
                    blName = blRef.IsDynamicBlock
                        ? ((BlockTableRecord)blRef.DynamicBlockTableRecord.GetObject(OpenMode.ForRead)).Name
                        : blRef.Name;
                }
                catch (System.Exception) { }
            return blName;
        }

        public static void ShowModalWindowSafely(this Window w)
        {
            try
            {
                // If showing the window throws, the window is closed before the exception is
                // rethrown.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(w);
            }
            catch
            {
                w.Close();
                throw;
            }
        }

        /// <summary>
        /// ObjectId.Null when the drawing has no block of that name.
        /// </summary>
        public static ObjectId GetBlockTableRecordId(this Database db, string blockName)
        {
            return GetSymbolTableRecord(db.BlockTableId, blockName);
        }

        /// <summary>
        /// AcSaveAsType values of the DWG formats that the host's options offer for saving.
        /// </summary>
        private static readonly Dictionary<int, DwgVersion> _dwgVersionsBySaveAsType = new Dictionary<int, DwgVersion>
        {
            { 12, DwgVersion.AC1015 },
            { 24, DwgVersion.AC1800 },
            { 36, DwgVersion.AC1021 },
            { 48, DwgVersion.AC1024 },
            { 60, DwgVersion.AC1027 },
            { 64, DwgVersion.AC1032 },
        };

        /// <summary>
        /// The DWG format chosen in the host's options (Open and Save, "Save as"); any other
        /// choice, such as DXF, gives the current format.
        /// </summary>
        public static DwgVersion GetDwgSaveVersionFromAutocadOptions()
        {
            var saveAsType = (int)Autodesk.AutoCAD.ApplicationServices.Application.Preferences.OpenSave.SaveAsType;
            return _dwgVersionsBySaveAsType.TryGetValue(saveAsType, out DwgVersion version)
                ? version : DwgVersion.Current;
        }

        public static void AppendToBlockTableRecord(this Entity entity, ObjectId btrId)
        {
            // Needs an open top transaction. The block record is opened for write inside that
            // transaction.
            AppendEntityAndAddToTransaction(btrId.GetObject(OpenMode.ForWrite) as BlockTableRecord, entity);
        }

        public static void AppendEntityAndAddToTransaction(this BlockTableRecord btr, Entity entity)
        {
            btr.AppendEntity(entity);
            btr.Database.TransactionManager.TopTransaction.AddNewlyCreatedDBObject(entity, true);
            // Layer, colour and other defaults are applied after the append so they come from the
            // owning database. Any of these properties set before the call are replaced, so set
            // them afterwards.
            entity.SetDatabaseDefaults();
        }
    }
}
