/*
 * Validates each parsed conversion rule. The base class checks the source-side columns, and this
 * subclass adds checks for every target column and requires that a rule changes at least one
 * property. Messages go to the inherited Errors list.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using TELNELIX.Configuration.CSVConfiguration;
using TELNELIX.Utils;
using static TELNELIX.DrawingConversion.Configuration.EntityConversionRule;

namespace TELNELIX.DrawingConversion.Configuration
{
    internal class DrawingConversionConfigValidator : EntityRulesConfigValidator<DrawingConversionConfig, EntityConversionRule, ClassMap>
    {
        private readonly static NLog.Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        public DrawingConversionConfigValidator(ClassMap ruleClassMap, Editor editor) : base(ruleClassMap, editor, _logger)
        {
        }

        /// <summary>
        /// The checks are chained with non-short-circuit &amp;, so every check runs and all errors
        /// for the rule are collected, not just the first. Each support check gets a lambda saying
        /// whether its target column is filled in for this rule. The rotation and fit-smoothing
        /// checks receive the value itself.
        /// </summary>
        public override bool ValidateRecord(EntityConversionRule rule)
            => base.ValidateRecord(rule)
            & ValidateLayerName(rule, rule.ToLayer, _classMap.ToLayerColumnName, true)
            & ValidateLinetypeSupport(rule, _classMap.ToLinetypeColumnName, () => !string.IsNullOrEmpty(rule.ToLinetype))
            & ValidateBlockNameSupport(rule, _classMap.ToBlockNameColumnName, () => !string.IsNullOrEmpty(rule.ToBlockName))
            & ValidateTextStyleSupport(rule, _classMap.ToTextStyleColumnName, () => !string.IsNullOrEmpty(rule.ToTextStyle))
            & ValidateMlinePropertySupport(rule, _classMap.ToMlineStyleColumnName, () => !string.IsNullOrEmpty(rule.ToMlineStyle))
            & ValidateMlinePropertySupport(rule, _classMap.ToMlineJustificationColumnName, () => rule.ToMlineJustification.HasValue)
            & ValidateFillPatternSupport(rule, _classMap.ToFillPatternColumnName, () => !string.IsNullOrEmpty(rule.ToFillPattern))
            & ValidateRotation(rule, _classMap.ToRotationColumnName, rule.ToRotation)
            & ValidateClosedSupport(rule, _classMap.ToClosedColumnName, () => rule.ToClosed.HasValue)
            & ValidateFitSmooth(rule, _classMap.ToFitSmoothColumnName, rule.ToFitSmooth)
            & ValidateHasAnyDefinedModifications(rule);

        private bool ValidateHasAnyDefinedModifications(EntityConversionRule rule)
        {
            if (!rule.HasModifications)
            {
                // The Lithuanian message names the config file, source row and rule id, and says
                // that no property change is described.
                Errors.Add($"Failo \"{Config.FilePath}\" {rule.SourceRow} eilutėje esančioje taisyklėje nr. {rule.Id} neaprašytas nei vienas savybės keitimas.");
                return false;
            }
            return true;
        }
    }
}
