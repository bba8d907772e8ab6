/*
 * Describes one CSV-defined rule for matching drawing entities by object class and by several
 * name, style and geometry criteria. Name-like criteria are wildcard patterns; the others are
 * logical expressions or an optional flag, and each is parsed by its own type converter. The
 * nested class map binds each property to a column whose name a subclass supplies, and keeps the
 * id mapping inherited from RecordAtRow.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using CsvHelper;

using TELNELIX.Configuration.TypeConversion;

using TELNELIX.Configuration.FilterExpressions;

namespace TELNELIX.Configuration
{
    public abstract class EntityRule : RecordAtRow
    {
        public EntityRule(bool createEmpty)
        {
            // With createEmpty false every property stays null; with true the wildcard properties
            // get match-anything patterns, while the expression properties and Closed stay null.
            if (!createEmpty)
                return;

            Layer = new WildcardPattern();
            Linetype = new WildcardPattern();
            BlockName = new WildcardPattern();
            TextStyle = new WildcardPattern();
            MlineStyle = new WildcardPattern();
            FillPattern = new WildcardPattern();
        }

        public EntityRule()
        {
        }

        public RXClass ObjectClass { get; set; }

        public WildcardPattern Layer { get; set; }

        public ILogicalExpression<Color> Color { get; set; }

        public WildcardPattern Linetype { get; set; }

        public WildcardPattern BlockName { get; set; }

        public WildcardPattern TextStyle { get; set; }

        public WildcardPattern MlineStyle { get; set; }

        public ILogicalExpression<MlineJustification> MlineJustifications { get; set; }

        public WildcardPattern FillPattern { get; set; }

        public ILogicalExpression<double> Rotation { get; set; }

        public bool? Closed { get; set; }

        public ILogicalExpression<Poly2dType> FitSmooths { get; set; }

        /// <summary>
        /// The column names come from abstract properties read inside this constructor. It runs
        /// before any subclass constructor body, so overrides must not depend on fields that the
        /// subclass sets there.
        /// </summary>
        public abstract class ClassMap<T> : RecordAtRow<int>.ClassMap<T> where T : EntityRule
        {
            public string ObjectClassColumnName => "object_type";

            public abstract string LayerColumnName { get;  }

            public abstract string ColorColumnName { get; }

            public abstract string LinetypeColumnName { get; }

            public abstract string BlockNameColumnName { get; }

            public abstract string TextStyleColumnName { get; }

            public abstract string MlineStyleColumnName { get; }

            public abstract string MlineJustificationColumnName { get; }

            public abstract string FillPatternColumnName { get; }

            public abstract string RotationColumnName { get; }

            public abstract string ClosedColumnName { get; }

            public abstract string FitSmoothColumnName { get; }

            /// <summary>
            /// The allowed collections are handed to the converters of the object-class,
            /// justification and fit/smooth columns.
            /// </summary>
            public ClassMap(ICollection<RXClass> allowedObjectClasses, ICollection<MlineJustification> allowedMlineJustifications, ICollection<Poly2dType> allowedFitSmooths)
            {            

                // The object-class column name is fixed; every other column name comes from the
                // subclass.
                Map(m => m.ObjectClass).Name(ObjectClassColumnName).TypeConverter(new RXClassConverter(allowedObjectClasses));

                Map(m => m.Layer).Name(LayerColumnName).TypeConverter<WildcardPatternConverter>();

                Map(m => m.Color).Name(ColorColumnName).TypeConverter<ColorExpressionConverter>();

                Map(m => m.Linetype).Name(LinetypeColumnName).TypeConverter<WildcardPatternConverter>();

                Map(m => m.BlockName).Name(BlockNameColumnName).TypeConverter<WildcardPatternConverter>();

                Map(m => m.TextStyle).Name(TextStyleColumnName).TypeConverter<WildcardPatternConverter>();

                Map(m => m.MlineStyle).Name(MlineStyleColumnName).TypeConverter<WildcardPatternConverter>();

                Map(m => m.MlineJustifications).Name(MlineJustificationColumnName).TypeConverter(new MlineJustificationExpressionConverter(allowedMlineJustifications));

                Map(m => m.FillPattern).Name(FillPatternColumnName).TypeConverter<WildcardPatternConverter>();

                Map(m => m.Rotation).Name(RotationColumnName).TypeConverter<DoubleExpressionConverter>();

                Map(m => m.Closed).Name(ClosedColumnName).TypeConverter<BooleanConverterAllowingNull>();

                Map(m => m.FitSmooths).Name(FitSmoothColumnName).TypeConverter(new Poly2dTypeExpressionConverter(allowedFitSmooths));
            }
        }
    }    
}
