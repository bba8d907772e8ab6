/*
 * Describes one conversion rule: the inherited source-side criteria select entities, and the To*
 * properties give the new layer, color, linetype, block, styles, fill, rotation, closure and
 * smoothing. The nested ClassMap binds the from_ and to_ CSV columns to these members, with
 * converters limited to allowed values. HasModifications and ModificationDescription are computed
 * from the To* values on first read and cached, so those values must be set before either is read;
 * later changes are not reflected.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using TELNELIX.Configuration;
using TELNELIX.Configuration.CSVConfiguration;
using TELNELIX.Configuration.TypeConversion;

namespace TELNELIX.DrawingConversion.Configuration
{
    public class EntityConversionRule : EntityRule
    {
        /// <summary>
        /// Null until HasModifications is first read, then holds the cached answer.
        /// </summary>
        private bool? _hasModifications = null;
        /// <summary>
        /// Built once by ModificationDescription; stays null for a rule with no modifications.
        /// </summary>
        private string _modificationDescription;
        public string ToLayer { get; set; }

        public Color ToColor { get; set; }

        public string ToLinetype { get; set; }

        public string ToBlockName { get; set; }

        public string ToTextStyle { get; set; }

        public string ToMlineStyle { get; set; }

        public MlineJustification? ToMlineJustification { get; set; }

        public string ToFillPattern { get; set; }

        public double? ToRotation { get; set; }

        public bool? ToClosed { get; set; }

        public Poly2dType? ToFitSmooth { get; set; }

        public string ModificationDescription
        {
            get
            {
                // Only rules with a modification get a description; otherwise null is returned.
                if (_modificationDescription is null && HasModifications)
                {
                    var modifications = new List<string>();
                    // Each filled-in target adds its Lithuanian property name, in this fixed
                    // order.
                    if (!string.IsNullOrEmpty(ToLayer)) modifications.Add("sluoksnis");
                    if (ToColor != null) modifications.Add("spalva");
                    if (!string.IsNullOrEmpty(ToLinetype)) modifications.Add("linijos tipas");
                    if (!string.IsNullOrEmpty(ToBlockName)) modifications.Add("blokas");
                    if (!string.IsNullOrEmpty(ToTextStyle)) modifications.Add("teksto stilius");
                    if (!string.IsNullOrEmpty(ToMlineStyle)) modifications.Add("multilinijos stilius");
                    if (ToMlineJustification.HasValue) modifications.Add("multilinijos lygiavimas");
                    if (ToClosed.HasValue) modifications.Add("uždarymas");
                    if (!string.IsNullOrEmpty(ToFillPattern)) modifications.Add("užpildymas");
                    if (ToRotation.HasValue) modifications.Add("pasukimas");
                    if (ToFitSmooth.HasValue) modifications.Add("išlyginimas");

                    // The list cannot be empty here because its eleven conditions are the same as
                    // those of HasModifications. The participle agrees with the first noun:
                    // "spalva" takes the feminine "Pakeista" and anything else takes "Pakeistas".
                    // For example, color and rotation give "Pakeista spalva, pasukimas", and layer
                    // and color give "Pakeistas sluoksnis, spalva".
                    _modificationDescription = $"{(modifications.First() == "spalva" ? "Pakeista" : "Pakeistas")} {string.Join(", ", modifications)}";
                }

                return _modificationDescription;
            }
        }

        public bool HasModifications
        {
            get
            {
                if (!_hasModifications.HasValue)
                {
                    // True when at least one target is set; a null or empty string means no
                    // change, but a whitespace-only string counts as one.
                    _hasModifications = !string.IsNullOrEmpty(ToLayer)
                    || ToColor != null
                    || !string.IsNullOrEmpty(ToLinetype)
                    || !string.IsNullOrEmpty(ToBlockName)
                    || !string.IsNullOrEmpty(ToTextStyle)
                    || !string.IsNullOrEmpty(ToMlineStyle)
                    || ToMlineJustification.HasValue
                    || ToClosed.HasValue
                    || !string.IsNullOrEmpty(ToFillPattern)
                    || ToRotation.HasValue
                    || ToFitSmooth.HasValue;
                }
                
                return _hasModifications.Value;
            }
        }

        /// <summary>
        /// Maps CSV columns: the from_ names override the base map's source column names, and the
        /// constructor adds the to_ columns for the targets.
        /// </summary>
        public class ClassMap : ClassMap<EntityConversionRule>
        {
            public override string LayerColumnName => "from_layer";
            public override string ColorColumnName => "from_color";
            public override string LinetypeColumnName => "from_linetype";
            public override string BlockNameColumnName => "from_block_name";
            public override string TextStyleColumnName => "from_text_style";
            public override string MlineStyleColumnName => "from_mline_style";
            public override string MlineJustificationColumnName => "from_mline_justification";
            public override string FillPatternColumnName => "from_fill_pattern";
            public override string RotationColumnName => "from_rotation";
            public override string ClosedColumnName => "from_closed";
            public override string FitSmoothColumnName => "from_fit_smooth";

            public string ToLayerColumnName => "to_layer";
            public string ToColorColumnName => "to_color";
            public string ToLinetypeColumnName => "to_linetype";
            public string ToBlockNameColumnName => "to_block";
            public string ToTextStyleColumnName => "to_text_style";
            public string ToMlineStyleColumnName => "to_mline_style";
            public string ToMlineJustificationColumnName => "to_mline_justification";
            public string ToFillPatternColumnName => "to_fill_pattern";
            public string ToRotationColumnName => "to_rotation";
            public string ToClosedColumnName => "to_closed";
            public string ToFitSmoothColumnName => "to_fit_smooth";


            /// <summary>
            /// The allowed sets go to the base for the source columns and are reused by the target
            /// justification and fit-smooth converters, so both sides accept the same values.
            /// </summary>
            public ClassMap(ICollection<RXClass> allowedObjectClasses,
                ICollection<MlineJustification> allowedMlineJustifications,
                ICollection<Poly2dType> allowedFitSmooths) : base(allowedObjectClasses, allowedMlineJustifications, allowedFitSmooths)
            {
                Map(m => m.ToLayer).Name(ToLayerColumnName);
                // Color cells are parsed by ColorConverter rather than the default conversion.
                Map(m => m.ToColor).Name(ToColorColumnName)
                    .TypeConverter<ColorConverter>();
                Map(m => m.ToLinetype).Name(ToLinetypeColumnName);
                Map(m => m.ToBlockName).Name(ToBlockNameColumnName);
                Map(m => m.ToTextStyle).Name(ToTextStyleColumnName);
                Map(m => m.ToMlineStyle).Name(ToMlineStyleColumnName);
                Map(m => m.ToMlineJustification).Name(ToMlineJustificationColumnName)
                    .TypeConverter(new MlineJustificationConverter(allowedMlineJustifications, true));
                Map(m => m.ToFillPattern).Name(ToFillPatternColumnName);
                Map(m => m.ToRotation).Name(ToRotationColumnName)
                    .TypeConverter<DoubleConverterAllowingNull>();
                // Each call clears its default list of boolean texts, so only "yes" reads as true
                // and only "no" as false.
                Map(m => m.ToClosed).Name(ToClosedColumnName)
                    .TypeConverterOption.BooleanValues(true, true, "yes")
                    .TypeConverterOption.BooleanValues(false, true, "no");
                Map(m => m.ToFitSmooth).Name(ToFitSmoothColumnName)
                    .TypeConverter(new Poly2dTypeConverter(allowedFitSmooths, true));
            }
        }
    }
}
