/*
 * Wraps one AutoCAD entity as a DrawingEntity. It keeps the entity's ObjectId and RX class, its
 * style attributes (layer, color, linetype, block, text style, multiline style and justification,
 * fill pattern, rotation, closed and fit/smooth state) and the EntityRule it was matched to. The
 * constructor and UpdateFromEnt both go through InitFromEnt, and the constructor then decides
 * IsSupported from the caller's set of supported classes. To edit the drawing, a caller opens the
 * entity with OpenForWrite, applies the Set methods and then calls Close. The Set methods that
 * look up a name return false with an out error message when the linetype, block, text style,
 * multiline style or fill pattern does not exist. The static EqualityComparer and MatchingRotation
 * helpers let entities with matching attributes be treated as one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using TELNELIX.Configuration;
using TELNELIX.Configuration.TypeConversion;
using TELNELIX.Configuration.FilterExpressions;
using TELNELIX.DrawingConversion;
using TELNELIX.Utils;

namespace TELNELIX
{
    public partial class DrawingEntity
    {
        #region Static Properties / Fields

        /// <summary>
        /// Two entities are equal when their class, color, justification, closed and fit/smooth
        /// values are identical. Layer, linetype, block, text style, multiline style and fill
        /// pattern must match ignoring case, and rotations must agree through MatchingRotation. The
        /// hash function returns 1 for every entity, so hash-based grouping falls back entirely on
        /// this predicate; a real hash could not respect the rotation tolerance or the rule that a
        /// missing rotation matches anything.
        /// </summary>
        public static readonly GenericEqualityComparer<DrawingEntity> EqualityComparer =
            new GenericEqualityComparer<DrawingEntity>(
                (e1, e2) =>
                    e1.Class == e2.Class &&
                    String.Compare(e1.Layer, e2.Layer, StringComparison.OrdinalIgnoreCase) == 0 &&
                    e1.Color == e2.Color &&
                    String.Compare(e1.Linetype, e2.Linetype, StringComparison.OrdinalIgnoreCase) == 0 &&
                    String.Compare(e1.BlockName, e2.BlockName, StringComparison.OrdinalIgnoreCase) == 0 &&
                    String.Compare(e1.Textstyle, e2.Textstyle, StringComparison.OrdinalIgnoreCase) == 0 &&
                    String.Compare(e1.Mlinestyle, e2.Mlinestyle, StringComparison.OrdinalIgnoreCase) == 0 &&
                    e1.MlineJustification == e2.MlineJustification &&
                    String.Compare(e1.FillPattern, e2.FillPattern, StringComparison.OrdinalIgnoreCase) == 0 &&
                    MatchingRotation(e1.Rotation, e2.Rotation) &&
                    e1.Closed == e2.Closed &&
                    e1.FitSmooth == e2.FitSmooth,
                e => 1);

        #endregion

        #region Protected Members

        /// <summary>
        /// Cache for ClassString, filled on first read.
        /// </summary>
        private string _classString;
        /// <summary>
        /// Entity handle that the Set methods and Ent work on; Close disposes it and sets it back
        /// to null.
        /// </summary>
        private Entity _ent;

        #endregion

        #region Public Properties

        public ObjectId Id { get; private set; }

        public RXClass Class { get; private set; }

        /// <summary>
        /// Converts Class to a string through the RXClassConverter array converter the first time
        /// it is read, and returns the cached _classString afterwards.
        /// </summary>
        public string ClassString {
            get {
                if (_classString == null)
                    _classString = (string)RXClassConverter.ArrayConverterInstance.Convert(Class, typeof(string), null, null);
                return _classString;
            }
        }

        /// <summary>
        /// True when Class was in the supportedEnts collection passed to the constructor.
        /// </summary>
        public bool IsSupported { get; private set; }

        public string Layer { get; private set; }

        public Color Color { get; private set; }

        public string Linetype { get; private set; }

        public string BlockName { get; private set; }

        public string Textstyle { get; private set; }

        public string Mlinestyle { get; private set; }

        public MlineJustification? MlineJustification { get; private set; }

        public string FillPattern { get; private set; }

        // Kampas laipsniais
        public double? Rotation { get; private set; }

        public bool? Closed { get; private set; }

        /// <summary>
        /// Unlike the other attribute properties, this one has a public setter.
        /// </summary>
        public Poly2dType? FitSmooth { get; set; }

        /// <summary>
        /// Rule this entity was matched to; a null value means no rule matched.
        /// </summary>
        public EntityRule MatchingRule { get; set; }

        #endregion

        #region Public Properties (Readonly)

        /// <summary>
        /// Reports and grouping treat an entity as valid only when it has a MatchingRule.
        /// </summary>
        public bool IsValid { get { return MatchingRule != null; } }

        public Entity Ent { get { return _ent; } }
        
        #endregion

        #region Constructors

        public DrawingEntity(Entity ent, ICollection<RXClass> supportedEnts)
        {
            // InitFromEnt runs first because the supported check below reads Class.
            InitFromEnt(ent);
            IsSupported = supportedEnts.Contains(Class);
        }

        #endregion

        #region Other Methods

        public void UpdateFromEnt()
        {
            InitFromEnt(_ent);
        }

        /// <summary>
        /// A missing rotation on either side counts as a match. Otherwise the two angles must agree
        /// within 1e-06; for example, 45.0 and 45.0000005 match, while 45.0 and 45.001 do not.
        /// </summary>
        public static bool MatchingRotation(double? rotation0, double? rotation1)
        {
            if (!rotation0.HasValue || !rotation1.HasValue)
                return true;
            return MiscUtils.EqualToDouble(rotation0.Value, rotation1.Value, 1e-06);
        }

        /// <summary>
        /// Passes when there is no expression to test or no rotation to test it against. Otherwise
        /// the expression decides, evaluated on the degree value.
        /// </summary>
        public static bool MatchingRotation(ILogicalExpression<double> rotationEx, double? rotationVal)
        {
            if (rotationEx == null || rotationVal == null)
                return true;
            return rotationEx.Execute(rotationVal.Value);
        }

        #region Open/Close

        /// <summary>
        /// Id.GetObject uses the database's top transaction, so this must be called inside an
        /// active transaction. The Set methods below all dereference _ent, so they rely on it
        /// having been opened this way.
        /// </summary>
        public void OpenForWrite()
        {
            _ent = (Entity)Id.GetObject(OpenMode.ForWrite);
        }

        /// <summary>
        /// After the first call _ent is null, so a second call does nothing.
        /// </summary>
        public void Close()
        {
            if (_ent != null)
            {
                _ent.Dispose();
                _ent = null;
            }
        }

        #endregion

        #region Property Update/Set

        /// <summary>
        /// GetOrCreateDefaultLayer supplies the layer id, creating the layer when it is absent.
        /// LayerId is assigned only when it actually changes.
        /// </summary>
        public void SetLayer(string layerName)
        {
            ObjectId layerId = DrawingConverter.GetOrCreateDefaultLayer(_ent.Database, layerName);
            if (_ent.LayerId != layerId)
                _ent.LayerId = layerId;
        }

        public void SetColor(Color color)
        {
            _ent.Color = color;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the entity is an Mline.
        /// </summary>
        public void SetMlineJustification(MlineJustification justification)
        {
            var mline = (Mline)_ent;
            if (mline.Justification != justification)
                mline.Justification = justification;
        }

        /// <summary>
        /// The rotation argument is in degrees and is converted to radians by multiplying by
        /// MiscUtils.DegreesToRads. Block references and single-line text are handled explicitly;
        /// every other entity is cast to MText, which throws for any other type.
        /// </summary>
        public void SetRotation(double rotation)
        {
            if (_ent is BlockReference)
                ((BlockReference)_ent).Rotation = rotation * MiscUtils.DegreesToRads;
            else if (_ent is DBText)
                ((DBText)_ent).Rotation = rotation * MiscUtils.DegreesToRads;
            else
                ((MText)_ent).Rotation = rotation * MiscUtils.DegreesToRads;
        }
        
        public void SetFitSmooth(Poly2dType fitSmooth)
        {
            SetFitSmooth(_ent, fitSmooth);
        }

        /// <summary>
        /// Polyline2d accepts all four Poly2dType values. Any other entity is cast to Polyline3d,
        /// which throws for non-polylines, and the 2D type is mapped onto Poly3dType.
        /// </summary>
        public static void SetFitSmooth(Entity ent, Poly2dType fitSmooth)
        {
            if (ent is Polyline2d)
            {
                var poly = (Polyline2d)ent;
                switch (fitSmooth)
                {
                    case Poly2dType.SimplePoly: {
                        poly.Straighten();
                    } break;
                    case Poly2dType.FitCurvePoly: {
                        // Straightening before CurveFit means the fit starts from plain vertices
                        // rather than from an earlier spline fit.
                        poly.Straighten();
                        poly.CurveFit();
                    } break;
                    // Both spline kinds take their segment count from the database's Splinesegs
                    // setting.
                    case Poly2dType.QuadSplinePoly:
                    case Poly2dType.CubicSplinePoly: {
                        poly.SplineFit(fitSmooth, ent.Database.Splinesegs);
                    } break;
                }
            } else
            {
                var poly = (Polyline3d)ent;
                switch (fitSmooth)
                {
                    case Poly2dType.SimplePoly: {
                        poly.Straighten();
                    } break;
                    case Poly2dType.QuadSplinePoly: {
                        poly.SplineFit(Poly3dType.QuadSplinePoly, ent.Database.Splinesegs);
                    } break;
                    case Poly2dType.CubicSplinePoly: {
                        poly.SplineFit(Poly3dType.CubicSplinePoly, ent.Database.Splinesegs);
                    } break;
                    // Polyline3d has no curve-fit mode, so FitCurvePoly ends up here and throws.
                    default: {
                        throw new ArgumentException("Polyline3d does not support PolyType \"" + fitSmooth.ToString() + "\"", "fitSmooth");
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks the name up in the linetype table. A missing record leaves the entity unchanged,
        /// returns false and puts a message naming the linetype in error.
        /// </summary>
        public bool SetLinetype(string linetypeName, out string error)
        {
            error = null;
            ObjectId linetypeId = AcadUtils.GetSymbolTableRecord(_ent.Database.LinetypeTableId, linetypeName);
            if (linetypeId.IsNull) {
                error = "Linijos tipas \"" + linetypeName + "\" neegzistuoja";
                return false;
            }

            // LinetypeId is written only when it differs from the current one.
            if (_ent.LinetypeId != linetypeId)
                _ent.LinetypeId = linetypeId;
            return true;
        }

        public bool SetBlock(string blockName, out string error)
        {
            error = null;
            ObjectId blockId = AcadUtils.GetSymbolTableRecord(_ent.Database.BlockTableId, blockName);
            if (blockId.IsNull) {
                error = "Blokas \"" + blockName + "\" neegzistuoja";
                return false;
            }

            // Only reached once the block exists; the cast throws InvalidCastException unless the
            // entity is a BlockReference.
            var blockReference = (BlockReference)_ent;
            if (blockReference.BlockTableRecord != blockId)
                blockReference.BlockTableRecord = blockId;
            return true;
        }

        /// <summary>
        /// Resolves the name in the text style table and hands the id to the ObjectId overload; a
        /// missing style returns false with an error message.
        /// </summary>
        public bool SetTextStyle(string textStyleName, out string error)
        {
            error = null;
            ObjectId tsId = AcadUtils.GetSymbolTableRecord(_ent.Database.TextStyleTableId, textStyleName);
            if (tsId.IsNull) {
                error = "Teksto stilius \"" + textStyleName + "\" neegzistuoja";
                return false;
            }

            SetTextStyle(tsId);
            return true;
        }

        /// <summary>
        /// DBText is handled explicitly; any other entity is treated as MText, and the style is
        /// written only when it changes.
        /// </summary>
        public void SetTextStyle(ObjectId tsId)
        {
            if (_ent is DBText)
            {
                var dbText = (DBText)_ent;
                if (dbText.TextStyleId != tsId)
                    dbText.TextStyleId = tsId;
            } else
            {
                var mText = (MText)_ent;
                if (mText.TextStyleId != tsId)
                    mText.TextStyleId = tsId;
            }
        }

        /// <summary>
        /// Multiline styles live in a dictionary rather than a symbol table, so the lookup goes
        /// through GetDictionaryRecord.
        /// </summary>
        public bool SetMlineStyle(DrawingConverter converter, string mlineStyleName, out string error)
        {
            error = null;
            ObjectId mlineStyleId = AcadUtils.GetDictionaryRecord(_ent.Database.MLStyleDictionaryId, mlineStyleName);
            if (mlineStyleId.IsNull) {
                error = "Multilinijos stilius \"" + mlineStyleName + "\" neegzistuoja";
                return false;
            }

            var mline = (Mline)_ent;
            if (mline.Style != mlineStyleId) {
                _ent = converter.ReplaceMline(mline, mlineStyleId); // ML styles can't be changed for already created Mlines
                InitFromEnt(_ent); // Reinitialize entity properties with the new entity
                return true;
            }
            // Reached when the Mline already uses the requested style; nothing is changed and the
            // call still succeeds.
            return true;
        }

        /// <summary>
        /// Works on a Hatch, or on an MPolygon for any other entity. The optional scale is applied
        /// only when the pattern is available.
        /// </summary>
        public bool SetPattern(string patternName, out string error, double? scale = null)
        {
            error = null;
            bool patternSetOK = true;
            if (_ent is Hatch) {
                var hatch = (Hatch)_ent;
                // When the names already match ignoring case, no pattern is set, but the scale is
                // still applied.
                if (String.Compare(hatch.PatternName, patternName, StringComparison.OrdinalIgnoreCase) != 0) {
                    // The three pattern types are tried in the order user-defined, custom,
                    // predefined, and the first call that does not throw wins. If all three throw,
                    // patternSetOK becomes false.
                    try {
                        hatch.SetHatchPattern(HatchPatternType.UserDefined, patternName);
                    } catch {
                        try {
                            hatch.SetHatchPattern(HatchPatternType.CustomDefined, patternName);
                        } catch {
                            try {
                                hatch.SetHatchPattern(HatchPatternType.PreDefined, patternName);
                            } catch {
                                patternSetOK = false;
                            }
                        }
                    }
                }
                if (patternSetOK && scale.HasValue)
                    hatch.PatternScale = scale.Value;
            } else {
                // The same fallback chain as for Hatch, using the MPolygon pattern API.
                var mpoly = (MPolygon)_ent;
                if (String.Compare(mpoly.PatternName, patternName, StringComparison.OrdinalIgnoreCase) != 0) {
                    try {
                        mpoly.SetPattern(HatchPatternType.UserDefined, patternName);
                    } catch {
                        try {
                            mpoly.SetPattern(HatchPatternType.CustomDefined, patternName);
                        } catch {
                            try {
                                mpoly.SetPattern(HatchPatternType.PreDefined, patternName);
                            } catch {
                                patternSetOK = false;
                            }
                        }
                    }
                }
                if (patternSetOK && scale.HasValue)
                    mpoly.PatternScale = scale.Value;
            }
            // The error message is set only after every fallback failed. The return value mirrors
            // patternSetOK.
            if (!patternSetOK)
                error = "Užpildas \"" + patternName + "\" neegzistuoja";
            return patternSetOK;
        }
        
        #endregion

        #endregion
    }
}
