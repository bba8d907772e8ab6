/*
 * Converts between configuration names and AutoCAD runtime classes through a fixed name map
 * matched without regard to case. The private constructor uses the whole map for the shared array
 * instance, while the public one limits accepted values to the given collection. When the base
 * conversion fails, a class is written as its DXF name with only the first letter capitalized.
 */
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

using static TELNELIX.Utils.AcadUtils;

namespace TELNELIX.Configuration.TypeConversion
{
  public class RXClassConverter : MappedValuesConverter<RXClass>
  {
    private static readonly Dictionary<string, RXClass> _classMap = new Dictionary<string, RXClass>(StringComparer.OrdinalIgnoreCase)
    {
      { "Point", PointClass },
      { "Block", BlockReferenceClass },
      { "Text", DBTextClass },
      { "MText", MTextClass },
      { "Line", LineClass },
      { "Polyline", PolylineClass },
      { "2DPolyline", Polyline2dClass },
      { "3DPolyline", Polyline3dClass },
      { "Spline", SplineClass },
      { "Arc", ArcClass },
      { "Circle", CircleClass },
      { "Ellipse", EllipseClass },
      { "MLine", MlineClass },
      { "Hatch", HatchClass },
      { "MPolygon", MPolygonClass },
      { "Region", RegionClass },
      { "Solid", SolidClass }
    };

    /// <summary>
    /// ToDictionary throws on a repeated key, so each class may appear only once in the name map.
    /// </summary>
    private static readonly Dictionary<RXClass, string> _inverseClassMap = _classMap.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

    private RXClassConverter() : base(_classMap, _inverseClassMap, true) { }
    public RXClassConverter(ICollection<RXClass> allowedValues) : base(_classMap, allowedValues, false) { }

    protected override bool Convert(object value, Type targetType, out object result)
    {
      if (base.Convert(value, targetType, out result)) { return true; }
      if (value is RXClass && targetType == typeof(string))
      {
        var s = ((RXClass)value).DxfName;
        if (!string.IsNullOrWhiteSpace(s))
        {
          // For example, a DXF name "LWPOLYLINE" becomes "Lwpolyline".
          s = s.First().ToString().ToUpper() + s.Substring(1).ToLower();
        }
        result = s;
        return true;
      }
      return false;
    }

    /// <summary>
    /// This shared array instance is used for both object class filters in the global
    /// configuration.
    /// </summary>
    public static readonly RXClassConverter ArrayConverterInstance = new RXClassConverter() { ArrayConverter = true };
  }
}
