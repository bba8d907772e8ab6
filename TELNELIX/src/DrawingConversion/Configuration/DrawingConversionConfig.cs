/*
 * Holds the loaded conversion rules as an entity-rule configuration of EntityConversionRule,
 * adding nothing.
 */
using TELNELIX.Configuration;

namespace TELNELIX.DrawingConversion.Configuration
{
    public class DrawingConversionConfig : EntityRulesConfig<EntityConversionRule>
    {
    }
}
