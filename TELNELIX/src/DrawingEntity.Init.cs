using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using TELNELIX.Utils;

namespace TELNELIX
{
    public partial class DrawingEntity
    {
        /// <summary>
        /// Captures the id, class and properties of the object; a property that its type lacks (see
        /// the class sets in AcadUtils) stays null. Reading the multiline style needs an open
        /// transaction.
        /// </summary>
        private void InitFromEnt(Entity ent)
        {
            _ent = ent;
            Id = ent.Id;
            Class = RXObject.GetClass(ent.GetType());

            var blockReference = ent as BlockReference;
            var text = ent as DBText;
            var mtext = ent as MText;
            var mline = ent as Mline;
            var polyline2d = ent as Polyline2d;
            var polyline3d = ent as Polyline3d;

            Layer = ent.Layer;
            Color = ent.Color;
            Linetype = AcadUtils.NoLinetypeObjectClasses.Contains(Class) ? null : ent.Linetype;
            BlockName = AcadUtils.NameOf(blockReference);
            Textstyle = text?.TextStyleName ?? mtext?.TextStyleName;
            Mlinestyle = mline == null ? null : ((MlineStyle)mline.Style.GetObject(OpenMode.ForRead)).Name;
            MlineJustification = mline?.Justification;
            FillPattern = (ent as Hatch)?.PatternName ?? (ent as MPolygon)?.PatternName;
            Rotation = (blockReference?.Rotation ?? text?.Rotation ?? mtext?.Rotation) * MiscUtils.RadsToDegrees;
            Closed = (ent as Polyline)?.Closed ?? polyline2d?.Closed ?? polyline3d?.Closed ?? (ent as Spline)?.Closed;
            FitSmooth = polyline2d?.PolyType ?? (polyline3d == null ? (Poly2dType?)null : ToPoly2dType(polyline3d.PolyType));
        }

        private static Poly2dType ToPoly2dType(Poly3dType polyType) =>
            polyType == Poly3dType.QuadSplinePoly ? Poly2dType.QuadSplinePoly
            : polyType == Poly3dType.CubicSplinePoly ? Poly2dType.CubicSplinePoly
            : Poly2dType.SimplePoly;

        /// <summary>
        /// Assumes the opened object is a polyline of any kind or a spline (ClosedObjectClasses).
        /// </summary>
        public void SetClosed(bool closed)
        {
            if (_ent is Polyline polyline)
                polyline.Closed = closed;
            else if (_ent is Polyline2d polyline2d)
                polyline2d.Closed = closed;
            else if (_ent is Polyline3d polyline3d)
                polyline3d.Closed = closed;
            else
                ((Spline)_ent).Closed = closed;
        }
    }
}
