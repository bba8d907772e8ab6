/*
 * Specialises MappedValuesConverter for multiline justification, mapping the names Zero, Bottom
 * and Top case-insensitively. The derived MlineJustificationsConverter reads and writes
 * comma-separated lists of these names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;

namespace TELNELIX.Configuration.TypeConversion
{
    class MlineJustificationConverter : MappedValuesConverter<MlineJustification>
    {
        protected static readonly Dictionary<string, MlineJustification> _justificationsMap = new Dictionary<string, MlineJustification>(StringComparer.OrdinalIgnoreCase)
        {
            { "Zero", MlineJustification.Zero }, { "Bottom", MlineJustification.Bottom }, { "Top", MlineJustification.Top }
        };
        /// <summary>
        /// Built from the map above; static initializers run in textual order, so this field must
        /// stay below that map.
        /// </summary>
        private static readonly Dictionary<MlineJustification, string> _inverseJustificationsMap = _justificationsMap.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

        /// <summary>
        /// Uses the full map and its inverse with nulls allowed, and only subclasses can call it.
        /// </summary>
        protected MlineJustificationConverter() : base(_justificationsMap, _inverseJustificationsMap, true) { }
        public MlineJustificationConverter(ICollection<MlineJustification> allowedValues, bool nullAllowed) : base(_justificationsMap, allowedValues, nullAllowed) { }
    }

    internal class MlineJustificationsConverter : MlineJustificationConverter
    {
        /// <summary>
        /// Shared list converter over all three names, so an empty field reads as an empty array.
        /// </summary>
        public static MlineJustificationsConverter Instance = new MlineJustificationsConverter();

        private MlineJustificationsConverter() { ArrayConverter = true; }

        public MlineJustificationsConverter(ICollection<MlineJustification> allowedValues) : base(allowedValues, true) { ArrayConverter = true; }
    }
}
