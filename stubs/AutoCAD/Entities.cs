// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): the entity classes that
// the plug-in reads and changes. An entity's geometry is its list of points (Vertices), and its
// extents are those of its points.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum MlineJustification
    {
        Top,
        Zero,
        Bottom,
    }

    public enum Poly2dType
    {
        SimplePoly,
        FitCurvePoly,
        QuadSplinePoly,
        CubicSplinePoly,
    }

    public enum Poly3dType
    {
        SimplePoly,
        QuadSplinePoly,
        CubicSplinePoly,
    }

    public enum HatchPatternType
    {
        UserDefined,
        PreDefined,
        CustomDefined,
    }

    public abstract class Entity : DBObject
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        public ObjectId LayerId { get; set; }

        public string Layer
        {
            get => NameOf(LayerId);
            set => LayerId = ResidentDatabase.Lookup(ResidentDatabase.LayerTableId, value);
        }

        public ObjectId LinetypeId { get; set; }

        public string Linetype
        {
            get => NameOf(LinetypeId);
            set => LinetypeId = ResidentDatabase.Lookup(ResidentDatabase.LinetypeTableId, value);
        }

        internal Database ResidentDatabase => Database ?? throw new Exception(ErrorStatus.NoDatabase);

        internal List<Point3d> Vertices { get; set; } = new List<Point3d>();

        internal virtual IEnumerable<Point3d> Points => Vertices;

        public Extents3d GeometricExtents => Extents3d.Of(Points) ?? throw new Exception(ErrorStatus.InvalidExtents);

        /// <summary>
        /// Layer 0, colour and linetype ByLayer.
        /// </summary>
        public virtual void SetDatabaseDefaults()
        {
            Layer = "0";
            Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            Linetype = "ByLayer";
        }

        internal static string NameOf(ObjectId id) => (id.Object as INamed)?.Name;
    }

    [DxfName("POINT")]
    public sealed class DBPoint : Entity
    {
    }

    [DxfName("INSERT")]
    public sealed class BlockReference : Entity
    {
        private ObjectId _dynamicBlockTableRecord;

        public ObjectId BlockTableRecord { get; set; }

        public string Name => NameOf(BlockTableRecord);

        public bool IsDynamicBlock { get; internal set; }

        /// <summary>
        /// The block the reference was made from; for a plain block, the block it shows.
        /// </summary>
        public ObjectId DynamicBlockTableRecord
        {
            get => _dynamicBlockTableRecord.IsNull ? BlockTableRecord : _dynamicBlockTableRecord;
            internal set => _dynamicBlockTableRecord = value;
        }

        public double Rotation { get; set; }
    }

    [DxfName("TEXT")]
    public sealed class DBText : Entity
    {
        public Point3d Position { get; set; }

        public Point3d AlignmentPoint { get; set; }

        public bool IsDefaultAlignment { get; internal set; } = true;

        public double Rotation { get; set; }

        public ObjectId TextStyleId { get; set; }

        public string TextStyleName => NameOf(TextStyleId);

        /// <summary>
        /// The extents of a text are built here from the single point Position, or AlignmentPoint
        /// when IsDefaultAlignment is false; in AutoCAD, GeometricExtents encloses the drawn
        /// characters.
        /// </summary>
        internal override IEnumerable<Point3d> Points => new[] { IsDefaultAlignment ? Position : AlignmentPoint };

        public override void SetDatabaseDefaults()
        {
            base.SetDatabaseDefaults();
            TextStyleId = Database.Lookup(Database.TextStyleTableId, "Standard");
        }
    }

    [DxfName("MTEXT")]
    public sealed class MText : Entity
    {
        public Point3d Location { get; set; }

        public double Rotation { get; set; }

        public ObjectId TextStyleId { get; set; }

        public string TextStyleName => NameOf(TextStyleId);

        /// <summary>
        /// Likewise, an MText's extents come here from Location alone, while AutoCAD's enclose the
        /// text.
        /// </summary>
        internal override IEnumerable<Point3d> Points => new[] { Location };

        public override void SetDatabaseDefaults()
        {
            base.SetDatabaseDefaults();
            TextStyleId = Database.Lookup(Database.TextStyleTableId, "Standard");
        }
    }

    [DxfName("LINE")]
    public sealed class Line : Entity
    {
    }

    [DxfName("LWPOLYLINE")]
    public sealed class Polyline : Entity
    {
        public bool Closed { get; set; }
    }

    [DxfName("POLYLINE")]
    public sealed class Polyline2d : Entity
    {
        public bool Closed { get; set; }

        public Poly2dType PolyType { get; internal set; }

        /// <summary>
        /// In this stub these methods only set PolyType, and segments is ignored; in AutoCAD,
        /// CurveFit and SplineFit add fit vertices and Straighten removes them.
        /// </summary>
        public void Straighten() => PolyType = Poly2dType.SimplePoly;

        public void CurveFit() => PolyType = Poly2dType.FitCurvePoly;

        public void SplineFit(Poly2dType value, int segments) => PolyType = value;
    }

    [DxfName("POLYLINE")]
    public sealed class Polyline3d : Entity
    {
        public bool Closed { get; set; }

        public Poly3dType PolyType { get; internal set; }

        public void Straighten() => PolyType = Poly3dType.SimplePoly;

        /// <summary>
        /// As with Polyline2d, only PolyType changes here, and segments is ignored.
        /// </summary>
        public void SplineFit(Poly3dType value, int segments) => PolyType = value;
    }

    [DxfName("SPLINE")]
    public sealed class Spline : Entity
    {
        public bool Closed { get; set; }
    }

    [DxfName("ARC")]
    public sealed class Arc : Entity
    {
    }

    [DxfName("CIRCLE")]
    public sealed class Circle : Entity
    {
    }

    [DxfName("ELLIPSE")]
    public sealed class Ellipse : Entity
    {
    }

    [DxfName("REGION")]
    public sealed class Region : Entity
    {
    }

    [DxfName("SOLID")]
    public sealed class Solid : Entity
    {
    }

    [DxfName("MLINE")]
    public sealed class Mline : Entity
    {
        public MlineJustification Justification { get; set; }

        public ObjectId Style { get; set; }

        public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public int NumberOfVertices => Vertices.Count;

        public Point3d VertexAt(int index) => Vertices[index];

        public void AppendSegment(Point3d newVertex) => Vertices.Add(newVertex);

        /// <summary>
        /// A multiline without a style gets the Standard one.
        /// </summary>
        public override void SetDatabaseDefaults()
        {
            base.SetDatabaseDefaults();
            if (Style.IsNull)
                Style = Database.Lookup(Database.MLStyleDictionaryId, "Standard");
        }
    }

    [DxfName("HATCH")]
    public sealed class Hatch : Entity
    {
        public string PatternName { get; internal set; } = "SOLID";

        public double PatternScale { get; set; } = 1;

        public void SetHatchPattern(HatchPatternType patternType, string patternName) =>
            PatternName = Patterns.Check(patternType, patternName);
    }

    [DxfName("MPOLYGON")]
    public sealed class MPolygon : Entity
    {
        public string PatternName { get; internal set; } = "SOLID";

        public double PatternScale { get; set; } = 1;

        public void SetPattern(HatchPatternType patternType, string patternName) =>
            PatternName = Patterns.Check(patternType, patternName);
    }

    /// <summary>
    /// The fill patterns the stand-in knows: user-defined "_USER", the predefined ones below (the
    /// host's own pattern file), and custom ones from a NAME.pat file on the support path.
    /// </summary>
    internal static class Patterns
    {
        /// <summary>
        /// Only these names count as predefined here, so other patterns in AutoCAD's acad.pat, such
        /// as ANSI34, throw here although AutoCAD accepts them.
        /// </summary>
        private static readonly HashSet<string> _predefined = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SOLID", "ANGLE", "ANSI31", "ANSI32", "ANSI33", "ANSI37", "BRICK", "CROSS", "DOTS", "EARTH", "GRASS", "HONEY", "LINE", "NET", "SQUARE",
        };

        internal static string Check(HatchPatternType patternType, string patternName)
        {
            switch (patternType)
            {
                case HatchPatternType.UserDefined:
                    if (string.Equals(patternName, "_USER", StringComparison.OrdinalIgnoreCase)) return patternName;
                    break;
                case HatchPatternType.PreDefined:
                    if (_predefined.Contains(patternName)) return patternName;
                    break;
                default:
                    HostApplicationServices.Current.FindFile(patternName + ".pat", null, FindFileHint.Default);
                    return patternName;
            }
            throw new Exception(ErrorStatus.InvalidInput, patternName);
        }
    }

    public sealed class Viewport : Entity
    {
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;

        public Point3d ViewTarget { get; set; }

        public double TwistAngle { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        public double LensLength { get; set; } = 50;

        public bool PerspectiveOn { get; set; }
    }
}
