/*
 * Specialises MappedValuesConverter for 2D polyline fit types, mapping the names None, Curve fit,
 * Quadratic and Cubic case-insensitively. The derived Poly2dTypesConverter handles comma-separated
 * lists of these names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using Autodesk.AutoCAD.DatabaseServices;

namespace TELNELIX.Configuration.TypeConversion
{
    public class Poly2dTypeConverter: MappedValuesConverter<Poly2dType>
    {
        /// <summary>
        /// The keys differ from the enum member names: "None" reads as SimplePoly and "Curve fit"
        /// as FitCurvePoly.
        /// </summary>
        protected static readonly Dictionary<string, Poly2dType> _poly2dTypesMap = new Dictionary<string, Poly2dType>(StringComparer.OrdinalIgnoreCase)
        {
            { "None", Poly2dType.SimplePoly }, { "Curve fit", Poly2dType.FitCurvePoly }, { "Quadratic", Poly2dType.QuadSplinePoly }, { "Cubic", Poly2dType.CubicSplinePoly }
        };
        private static readonly Dictionary<Poly2dType, string> _inversePoly2dTypesMap = _poly2dTypesMap.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

        protected Poly2dTypeConverter() : base(_poly2dTypesMap, _inversePoly2dTypesMap, true) { }

        public Poly2dTypeConverter(ICollection<Poly2dType> allowedValues, bool nullAllowed) : base(_poly2dTypesMap, allowedValues, nullAllowed) { }

        /// <summary>
        /// Declared after both maps because static initializers run in textual order; this default
        /// instance allows nulls and uses all four names.
        /// </summary>
        public static Poly2dTypeConverter Instance = new Poly2dTypeConverter();
    }

    internal class Poly2dTypesConverter : Poly2dTypeConverter
    {
        /// <summary>
        /// A separate object from Poly2dTypeConverter.Instance, it reads "None, Cubic" as a
        /// two-item array.
        /// </summary>
        public static Poly2dTypesConverter Instance = new Poly2dTypesConverter();

        private Poly2dTypesConverter() { ArrayConverter = true; }

        public Poly2dTypesConverter(ICollection<Poly2dType> allowedValues) : base(allowedValues, true) { ArrayConverter = true; }
    }
}
