using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using CsvHelper.Configuration;
using NLog;
using TELNELIX.Configuration.FilterExpressions;
using TELNELIX.Utils;

namespace TELNELIX.Configuration.CSVConfiguration
{
    /// <summary>
    /// Checks the rules of an object rule file: unique rule numbers, valid wildcard patterns,
    /// filters and changes given only for object types that have the property, and rotations in
    /// [0, 360). Column names in the messages come from the rule class map.
    /// </summary>
    public abstract class EntityRulesConfigValidator<TConfig, TRule, TClassMap> : CSVConfigValidator<TConfig, TRule>
        where TConfig : EntityRulesConfig<TRule>
        where TRule : EntityRule
        where TClassMap : EntityRule.ClassMap<TRule>
    {
        protected TClassMap _classMap;

        public EntityRulesConfigValidator(TClassMap classMap, Editor editor, Logger logger)
            : base(editor, logger)
        {
            _classMap = classMap;
        }

        public override void ValidateConfig()
        {
            ValidateUniqueRecordIds(Config.Rules);
        }

        /// <summary>
        /// Every row must give its rule number and object type; an empty cell is reported through
        /// the FieldValidationException handling of ConfigureCSVReaderReporting.
        /// </summary>
        public override void ConfigureCSVReaderValidation(IReaderConfiguration csvReaderConfig)
        {
            var map = csvReaderConfig.Maps.Find<TRule>();
            map.Map(r => r.Id, true).Validate(field => !string.IsNullOrWhiteSpace(field));
            map.Map(r => r.ObjectClass, true).Validate(field => !string.IsNullOrWhiteSpace(field));
        }

        /// <summary>
        /// The single &amp; runs every check, so one pass reports every error of the rule. Each
        /// wildcard pattern is compiled here, once, as IsMatch needs.
        /// </summary>
        public override bool ValidateRecord(TRule rule)
            => ValidateLayerPattern(rule, rule.Layer, _classMap.LayerColumnName)
            & ValidateWildcardPattern(rule, rule.Linetype, _classMap.LinetypeColumnName)
            & ValidateWildcardPattern(rule, rule.BlockName, _classMap.BlockNameColumnName)
            & ValidateWildcardPattern(rule, rule.TextStyle, _classMap.TextStyleColumnName)
            & ValidateWildcardPattern(rule, rule.MlineStyle, _classMap.MlineStyleColumnName)
            & ValidateWildcardPattern(rule, rule.FillPattern, _classMap.FillPatternColumnName)
            & ValidateLinetypeSupport(rule, _classMap.LinetypeColumnName, () => !rule.Linetype.MatchesAnything)
            & ValidateBlockNameSupport(rule, _classMap.BlockNameColumnName, () => !rule.BlockName.MatchesAnything)
            & ValidateTextStyleSupport(rule, _classMap.TextStyleColumnName, () => !rule.TextStyle.MatchesAnything)
            & ValidateMlinePropertySupport(rule, _classMap.MlineStyleColumnName, () => !rule.MlineStyle.MatchesAnything)
            & ValidateMlinePropertySupport(rule, _classMap.MlineJustificationColumnName, () => rule.MlineJustifications != null)
            & ValidateFillPatternSupport(rule, _classMap.FillPatternColumnName, () => !rule.FillPattern.MatchesAnything)
            & ValidateRotation(rule, _classMap.RotationColumnName, rule.Rotation)
            & ValidateClosedSupport(rule, _classMap.ClosedColumnName, () => rule.Closed.HasValue)
            & ValidateFitSmooth(rule, _classMap.FitSmoothColumnName, rule.FitSmooths);

        protected bool ValidateLinetypeSupport(TRule rule, string columnName, Func<bool> validateOnlyWhenTrue)
            => ValidatePropertySupport(rule, columnName, validateOnlyWhenTrue, c => !AcadUtils.NoLinetypeObjectClasses.Contains(c));

        protected bool ValidateBlockNameSupport(TRule rule, string columnName, Func<bool> validateOnlyWhenTrue)
            => ValidatePropertySupport(rule, columnName, validateOnlyWhenTrue, c => c == AcadUtils.BlockReferenceClass);

        protected bool ValidateTextStyleSupport(TRule rule, string columnName, Func<bool> validateOnlyWhenTrue)
            => ValidatePropertySupport(rule, columnName, validateOnlyWhenTrue, AcadUtils.TextStyleObjectClasses.Contains);

        protected bool ValidateMlinePropertySupport(TRule rule, string columnName, Func<bool> validateOnlyWhenTrue)
            => ValidatePropertySupport(rule, columnName, validateOnlyWhenTrue, c => c == AcadUtils.MlineClass);

        protected bool ValidateFillPatternSupport(TRule rule, string columnName, Func<bool> validateOnlyWhenTrue)
            => ValidatePropertySupport(rule, columnName, validateOnlyWhenTrue, AcadUtils.FillPatternObjectClasses.Contains);

        protected bool ValidateClosedSupport(TRule rule, string columnName, Func<bool> validateOnlyWhenTrue)
            => ValidatePropertySupport(rule, columnName, validateOnlyWhenTrue, AcadUtils.ClosedObjectClasses.Contains);

        /// <summary>
        /// A rotation to set: only for objects that have one, and within [0, 360).
        /// </summary>
        protected bool ValidateRotation(TRule rule, string columnName, double? rotation)
            => ValidatePropertySupport(rule, columnName, () => rotation.HasValue, AcadUtils.RotationObjectClasses.Contains)
            && ValidateRotation(rule, rotation, columnName, () => rotation.HasValue);

        /// <summary>
        /// A rotation filter: only for objects that have one, and every operand within [0, 360).
        /// </summary>
        protected bool ValidateRotation(TRule rule, string columnName, ILogicalExpression<double> rotation)
            => ValidatePropertySupport(rule, columnName, () => rotation != null, AcadUtils.RotationObjectClasses.Contains)
            && (rotation == null || rotation.AllOperands.Count(op => !ValidateRotation(rule, op, columnName, () => true)) == 0);

        /// <summary>
        /// A fit/smooth type to set: only for 2D and 3D polylines, and "Curve fit" not for 3D ones,
        /// which cannot take it (DrawingEntity.SetFitSmooth).
        /// </summary>
        protected bool ValidateFitSmooth(TRule rule, string columnName, Poly2dType? fitSmooth)
        {
            if (!ValidatePropertySupport(rule, columnName, () => fitSmooth.HasValue, AcadUtils.FitSmoothObjectClasses.Contains))
                return false;

            if (fitSmooth == Poly2dType.FitCurvePoly && rule.ObjectClass == AcadUtils.Polyline3dClass)
            {
                Errors.Add(FormatRecordFieldError(Config, rule, columnName,
                    "nurodytas išlyginimas \"Curve fit\" netaikomas 3D polilinijoms."));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A fit/smooth filter: only for 2D and 3D polylines.
        /// </summary>
        protected bool ValidateFitSmooth(TRule rule, string columnName, ILogicalExpression<Poly2dType> fitSmooths)
            => ValidatePropertySupport(rule, columnName, () => fitSmooths != null, AcadUtils.FitSmoothObjectClasses.Contains);

        private bool ValidatePropertySupport(TRule rule, string columnName, Func<bool> validateOnlyWhenTrue,
            Func<RXClass, bool> objectClassHasProperty)
        {
            if (!validateOnlyWhenTrue() || objectClassHasProperty(rule.ObjectClass))
                return true;

            Errors.Add(FormatRecordFieldError(Config, rule, columnName,
                $"nurodyta savybė netaikoma stulpelyje \"{_classMap.ObjectClassColumnName}\" nurodyto tipo objektams."));
            return false;
        }
    }
}
