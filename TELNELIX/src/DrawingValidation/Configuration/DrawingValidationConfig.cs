/*
 * Ties the generic entity-rules configuration and its validator to EntityValidationRule for
 * drawing validation. The validator takes a rule class map and an editor and hands them to the
 * base validator together with this class's own logger.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using NLog;
using TELNELIX.Configuration;
using TELNELIX.Configuration.CSVConfiguration;
using TELNELIX.Utils;

namespace TELNELIX.DrawingValidation.Configuration
{
    public class DrawingValidationConfig : EntityRulesConfig<EntityValidationRule>
    {
    }

    public class DrawingValidationConfigValidator
        : EntityRulesConfigValidator<DrawingValidationConfig, EntityValidationRule, EntityValidationRule.ClassMap>
    {
        private static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The logger is static, so every instance of this validator writes through the same class
        /// logger.
        /// </summary>
        public DrawingValidationConfigValidator(
            EntityValidationRule.ClassMap ruleClassMap, Editor editor) : base(ruleClassMap, editor, _logger)
        {
        }
    }
}
