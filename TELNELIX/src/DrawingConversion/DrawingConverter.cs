/*
 * Runs the drawing conversion command. It reads a CSV rule file chosen by the user, groups the
 * drawing's entities, picks the best matching rule per group and applies that rule's targets to
 * every entity in the group. All edits happen in one transaction, committed only when no
 * conversion error was collected; otherwise the errors are printed and the changes are dropped.
 * After a commit it regenerates the view and shows an HTML summary that can save a detailed
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using TELNELIX.DrawingConversion.Configuration;
using TELNELIX.UI;
using TELNELIX.Utils;

namespace TELNELIX.DrawingConversion
{
    public class DrawingConverter : ConfigurableEntityRulesProcessor<DrawingConversionConfig, EntityConversionRule, EntityConversionRule.ClassMap>
    {
        private readonly static NLog.Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Skipped when copying onto a replacement Mline; Style and Normal are set explicitly
        /// beforehand and would otherwise be overwritten.
        /// </summary>
        private readonly static HashSet<string> _notCopiedMlineProperties = new HashSet<string>() { "Style", "Normal", "PlotStyleName", "PlotStyleNameId" };

        /// <summary>
        /// A set, so the same message raised by many entities is printed once.
        /// </summary>
        public HashSet<string> ConversionErrors { get; set; } = new HashSet<string>();

        public DrawingConverter(Document doc) : base(doc)
        {
        }

        protected override void Configure()
        {
            // Supported entity classes must be set first because the rule map is built from
            // _supportedEnts.
            SetSupportedEnts(_gcfg.DrawingConverterObjectClassFilter);

            var ruleClassMap = new EntityConversionRule.ClassMap(_supportedEnts, _gcfg.DrawingConverterMLJustificationFilter, _gcfg.DrawingConverterSmoothFilter);
            _configReader = new TELNELIX.Configuration.CSVConfiguration.CSVConfigReader<DrawingConversionConfig, EntityConversionRule>(ruleClassMap);
            _configReader.DefaultConfigPath = _gcfg.DrawingConverterDefaultConfig;
            // The validator shares the class map, so it checks the same column names the reader
            // parses.
            _configReader.Validator = new DrawingConversionConfigValidator(ruleClassMap, _ed);
        }

        protected override NLog.Logger GetLogger() => _logger;

        protected override void ResetResult()
        {
            // don't do anything
        }

        public void PromptAndRunConversionAndDisplayReport()
        {
            // Treated as cancelled until the commit; every early return leaves it true.
            LastCommandCancelled = true;
            using (var tr = _db.TransactionManager.StartTransaction())
            {
                List<DrawingEntity> ents = LoadConfigAndGetAllEnts("Kokį konvertavimo taisyklių failą naudoti?", null);
                // A null list ends the command, and the transaction is disposed without a commit.
                if (ents is null) return;

                // iterate over ent groups
                foreach (var group in GroupEnts(ents))
                {
                    // One rule is chosen per group from its first entity and applied to the whole
                    // group; groups with no matching rule stay unchanged.
                    var firstEnt = group.First();
                    var rule = FindBestMatchRule(_cfg, firstEnt);
                    if (rule is null) continue;
                    ConvertEnts(group, rule);
                }

                if (ConversionErrors.Any())
                {
                    foreach (var error in ConversionErrors)
                        AcadUtils.WriteLine(_ed, error);

                    // Returning before Commit lets the disposed transaction discard every change
                    // ConvertEnts made, so one failed entity leaves the whole drawing unchanged.
                    return;
                }

                LastCommandCancelled = false;

                // finish, regen document and display summary
                tr.Commit();
                _doc.Editor.Regen();

                // Only supported entities appear in the summary and the detailed report.
                var supportedEnts = ents.Where(de => de.IsSupported).ToList();
                var summaryWindow = new SummaryReportWindow("Konvertavimo rezultatai", ReportGenerator.GenerateConversionSummaryReportHTML(supportedEnts))
                {
                    viewer = { SaveDetailedReportAction = () => ReportGenerator.SaveDetailedConversionReport(supportedEnts) }
                };
                AcadUtils.ShowModalWindowSafely(summaryWindow);
            }
        }

        /// <summary>
        /// Applies each filled-in target of the rule to each entity and records the rule on the
        /// entity. Setters that can fail return false with a message, which is collected while the
        /// loop goes on. Class checks limit block, text style, Mline, fill, rotation, closure and
        /// smoothing changes to entity kinds that have them.
        /// </summary>
        private void ConvertEnts(List<DrawingEntity> ents, EntityConversionRule rule)
        {
            foreach (var ent in ents)
            {
                ent.MatchingRule = rule;
                // Each entity is opened for write and closed in finally, even when a setter
                // throws.
                ent.OpenForWrite();
                try
                {
                    // Targets are skipped when blank, including whitespace-only values.
                    if (!string.IsNullOrWhiteSpace(rule.ToLayer))
                        ent.SetLayer(rule.ToLayer);

                    if (rule.ToColor != null)
                        ent.SetColor(rule.ToColor);

                    if (!string.IsNullOrWhiteSpace(rule.ToLinetype) &&
                        !ent.SetLinetype(rule.ToLinetype, out string error))
                        ConversionErrors.Add(error);

                    if (ent.Id.ObjectClass == AcadUtils.BlockReferenceClass && !string.IsNullOrWhiteSpace(rule.ToBlockName) &&
                        !ent.SetBlock(rule.ToBlockName, out string blockError))
                        ConversionErrors.Add(blockError);

                    if (AcadUtils.TextStyleObjectClasses.Contains(ent.Id.ObjectClass) && !string.IsNullOrWhiteSpace(rule.ToTextStyle) &&
                        !ent.SetTextStyle(rule.ToTextStyle, out string textStyleError))
                        ConversionErrors.Add(textStyleError);

                    if (ent.Id.ObjectClass == AcadUtils.MlineClass && !string.IsNullOrWhiteSpace(rule.ToMlineStyle) &&
                        !ent.SetMlineStyle(this, rule.ToMlineStyle, out string mlineStyleError))
                        ConversionErrors.Add(mlineStyleError);

                    if (rule.ToMlineJustification.HasValue && ent.Id.ObjectClass == AcadUtils.MlineClass)
                        ent.SetMlineJustification(rule.ToMlineJustification.Value);

                    if (AcadUtils.FillPatternObjectClasses.Contains(ent.Id.ObjectClass) && !string.IsNullOrWhiteSpace(rule.ToFillPattern))
                        if (!ent.SetPattern(rule.ToFillPattern, out var patternError, null))
                            ConversionErrors.Add(patternError);

                    if (rule.ToRotation.HasValue && AcadUtils.RotationObjectClasses.Contains(ent.Id.ObjectClass))
                        ent.SetRotation(rule.ToRotation.Value);

                    if (rule.ToClosed.HasValue && AcadUtils.ClosedObjectClasses.Contains(ent.Id.ObjectClass))
                        ent.SetClosed(rule.ToClosed.Value);

                    if (rule.ToFitSmooth.HasValue && AcadUtils.FitSmoothObjectClasses.Contains(ent.Id.ObjectClass))
                        ent.SetFitSmooth(rule.ToFitSmooth.Value);
                }
                finally
                {
                    ent.Close();
                }
            }
        }

        /// <summary>
        /// Replaces <paramref name="ml"/> Mline with a new one with new <paramref name="newMlStyle"/> style copied from source Mline.
        /// </summary>
        public Mline ReplaceMline(Mline ml, ObjectId newMlStyle)
        {
            var newMl = new Mline();
            newMl.Style = newMlStyle;

            // Normal and every vertex are copied in order, so the new Mline follows the old one's
            // path under the new style.
            newMl.Normal = ml.Normal;
            for (int i = 0; i < ml.NumberOfVertices; i++)
                newMl.AppendSegment(ml.VertexAt(i));

            // Appended to the old Mline's owner, so it lands in the same space.
            AcadUtils.AppendToBlockTableRecord(newMl, ml.OwnerId);
            CopyPropertiesBetweenSameKind(ml, newMl, _notCopiedMlineProperties);

            // The original is erased, so the caller must have it open for write and use the
            // returned Mline from then on.
            ml.Erase();

            return newMl;
        }

        public static void CopyPropertiesBetweenSameKind(DBObject source, DBObject target, HashSet<string> except)
        {
            // Exact runtime types must match; a derived type and its base are rejected.
            if (source.GetType() != target.GetType())
                throw new ArgumentException("Not of the same kind!");

            var sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // Only public read-write instance properties whose names are not in except are copied.
            foreach (var prop in sourceProperties)
                if (prop.CanRead && prop.CanWrite && !except.Contains(prop.Name))
                {
                    try { prop.SetValue(target, prop.GetValue(source)); }
                    catch (TargetInvocationException e)
                    {
                        // A property whose accessor throws NotImplementedException is skipped
                        // silently; other failures are logged at debug level and the copy goes on.
                        if (!(e.InnerException is NotImplementedException))
                            _logger.Debug(e.InnerException);
                    }
                }
        }

        /// <summary>
        /// Gets or creates layer with desired properties and name.
        /// </summary>
        public static ObjectId GetOrCreateDefaultLayer(Database db, string layerName)
        {
            var id = AcadUtils.GetOrCreateSymbolTableRecord(db.LayerTableId, layerName, out LayerTableRecord layer);
            // Properties are set only when the helper returns a record through layer.
            if (layer != null)
            {
                // The layer is forced on, thawed, unlocked and plottable, with ACI color 7, the
                // Continuous linetype, the default lineweight and full opacity at alpha 255.
                layer.IsOff = false;
                layer.IsFrozen = false;
                layer.IsLocked = false;
                layer.IsPlottable = true;
                layer.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
                layer.LinetypeObjectId = db.ContinuousLinetype;
                layer.LineWeight = LineWeight.ByLineWeightDefault;
                layer.Transparency = new Transparency(255);
                // False keeps the layer from being frozen in newly created viewports.
                layer.ViewportVisibilityDefault = false;
            }

            return id;
        }

    }
}
