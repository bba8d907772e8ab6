/*
 * Defines the drawing-validation rule type and its CSV column mapping. Each ClassMap property
 * gives the header name used for one rule attribute, such as layer, color or rotation. The
 * constructor passes the allowed object classes, multiline justifications and fit/smooth polyline
 * types on to the base map unchanged.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using TELNELIX.Configuration;
using static Autodesk.AutoCAD.Runtime.SystemObjects;

namespace TELNELIX.DrawingValidation.Configuration
{
    public class EntityValidationRule : EntityRule
    {
        /// <summary>
        /// createEmpty goes to EntityRule untouched; its effect is decided there.
        /// </summary>
        public EntityValidationRule(bool createEmpty) : base(createEmpty)
        {
        }

        public EntityValidationRule()
        {
        }

        /// <summary>
        /// These strings are the header names the rule file must use for each attribute. Renaming
        /// one changes which column feeds that attribute.
        /// </summary>
        public class ClassMap : EntityRule.ClassMap<EntityValidationRule>
        {
            public override string LayerColumnName => "layer";

            public override string ColorColumnName => "color";

            public override string LinetypeColumnName => "linetype";

            public override string BlockNameColumnName => "block_name";

            public override string TextStyleColumnName => "text_style";

            public override string MlineStyleColumnName => "mline_style";

            public override string MlineJustificationColumnName => "mline_justification";

            public override string FillPatternColumnName => "fill_pattern";

            public override string RotationColumnName => "rotation";

            public override string ClosedColumnName => "closed";

            public override string FitSmoothColumnName => "fit_smooth";


            /// <summary>
            /// The three allowed sets come from the caller; DrawingValidator builds them from the
            /// global filter settings.
            /// </summary>
            public ClassMap(ICollection<RXClass> allowedObjectClasses,
                ICollection<MlineJustification> allowedMlineJustifications,
                ICollection<Poly2dType> allowedFitSmooths)
                : base(allowedObjectClasses, allowedMlineJustifications, allowedFitSmooths)
            {
            }
        }
    }
}
