using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.EditorInput;
using NLog;
using TELNELIX.Configuration;
using TELNELIX.Configuration.CSVConfiguration;
using TELNELIX.Configuration.TextConfiguration;
using TELNELIX.Utils;
#if BRICSCAD
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.Colors;
#else
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
#endif

namespace TELNELIX
{
    public abstract class ConfigurableEntityRulesProcessor<TConfig, TRule, TRuleClassMap>
        where TConfig : EntityRulesConfig<TRule>, new()
        where TRule : EntityRule
    {
        protected ICollection<RXClass> _supportedEnts;
        protected TConfig _cfg;
        protected CSVConfigReader<TConfig, TRule> _configReader;
        protected Document _doc;
        protected Database _db;
        protected Editor _ed;
        private Logger _logger;
        protected GlobalConfig _gcfg;

        public TConfig Cfg => _cfg;

        public bool LastCommandCancelled { get; set; }

        protected abstract Logger GetLogger();

        protected abstract void ResetResult();

        protected abstract void Configure();

        public ConfigurableEntityRulesProcessor(
            Document doc)
        {
            _doc = doc;
            Init(doc.Database, doc.Editor);
        }

        public ConfigurableEntityRulesProcessor(
            Database db,
            Editor ed)
        {
            Init(db, ed);
        }

        private void Init(Database db, Editor ed)
        {
            _db = db;
            _ed = ed;
            _logger = GetLogger();
        }

        protected void SetSupportedEnts(RXClass[] supportedEnts)
        {
            _supportedEnts =
                (supportedEnts == null || !supportedEnts.Any()) ? AcadUtils.AllSupportedClasses
                : supportedEnts;
        }

        protected List<DrawingEntity> LoadConfigAndGetAllEnts(string promptMessage, string cfgPath)
        {
            var allObjIds = GetAllObjectIds();
            if (!allObjIds.Any())
            {
                ResetResult();
                return null;
            }

            _gcfg = TextConfigReader.Instance.ReadAndValidateDefaultConfig(new TextConfigValidator(_ed), _logger);
            if (_gcfg == null) return null;
            
            Configure();

            if (string.IsNullOrWhiteSpace(cfgPath))
            {
                _cfg = _configReader.PromptReadAndValidateConfig(promptMessage);
            }
            else
            {
                _cfg = _configReader.ReadAndValidateConfig(cfgPath);
            }
            if (_cfg == null)
            {
                if (_doc != null && !_configReader.UserCancelled)
                {
                    _logger.Info(_doc.FormatCommandCancelledMsg());
                }
                return null;
            }

            return allObjIds
                .Select(objId =>
                {
                    using (var e = (Entity)objId.GetObject(OpenMode.ForRead))
                    {
                        return new DrawingEntity(e, _supportedEnts);
                    }
                })
                .ToList();
        }

        public static List<List<DrawingEntity>> GroupEnts(List<DrawingEntity> allEnts) => allEnts
            .GroupBy(de => de, DrawingEntity.EqualityComparer)
            .Select(gr => gr.ToList())
            .ToList();

        private List<ObjectId> GetAllObjectIds()
        {
            var allObjIds = new List<ObjectId>();
            var modelSpaceId = _db.GetBlockTableRecordId(BlockTableRecord.ModelSpace);
            var retEnum = ((BlockTableRecord)modelSpaceId.GetObject(OpenMode.ForRead)).GetEnumerator();
            while (retEnum.MoveNext()) allObjIds.Add(retEnum.Current);

            if (!allObjIds.Any())
            {
                _ed.WriteLine("Brėžinyje nėra nei vieno objekto.");
            }

            return allObjIds;
        }

        public static TRule FindFirstMatchingRule(TConfig cfg, DrawingEntity de)
        {
            if (!cfg.AllDefinedObjectClasses.Contains(de.Class)) return default(TRule);
            return cfg.Rules.FirstOrDefault(rule => MatchesRule(de, rule));
        }

        protected TRule FindBestMatchRule(TConfig cfg, DrawingEntity de)
        {
            return FindFirstMatchingRule(cfg, de);
        }

        private static bool MatchesRule(DrawingEntity de, EntityRule rule)
            => MatchingObjectClass(rule, de.Class)
            && rule.Layer.IsMatch(de.Layer)
            && MatchingColor(rule, de.Color)
            && rule.Linetype.IsMatch(de.Linetype)
            && rule.BlockName.IsMatch(de.BlockName)
            && rule.TextStyle.IsMatch(de.Textstyle)
            && rule.MlineStyle.IsMatch(de.Mlinestyle)
            && MatchingMlineJustification(rule, de.MlineJustification)
            && rule.FillPattern.IsMatch(de.FillPattern)
            && MatchingRotation(rule, de.Rotation)
            && MatchingClosed(rule, de.Closed)
            && MatchingFitSmooth(rule, de.FitSmooth);

        public static bool MatchesRule(DrawingEntity de, EntityRule rule, out int numMatchingProperties)
        {
            var matches = true; numMatchingProperties = 0;

            TestMatch(() => MatchingObjectClass(rule, de.Class), ref matches, ref numMatchingProperties);
            TestMatch(() => rule.Layer.IsMatch(de.Layer), ref matches, ref numMatchingProperties);
            TestMatch(() => MatchingColor(rule, de.Color), ref matches, ref numMatchingProperties);
            TestMatch(() => rule.Linetype.IsMatch(de.Linetype), ref matches, ref numMatchingProperties);
            TestMatch(() => rule.BlockName.IsMatch(de.BlockName), ref matches, ref numMatchingProperties);
            TestMatch(() => rule.TextStyle.IsMatch(de.Textstyle), ref matches, ref numMatchingProperties);
            TestMatch(() => rule.MlineStyle.IsMatch(de.Mlinestyle), ref matches, ref numMatchingProperties);
            TestMatch(() => MatchingMlineJustification(rule, de.MlineJustification), ref matches, ref numMatchingProperties);
            TestMatch(() => rule.FillPattern.IsMatch(de.FillPattern), ref matches, ref numMatchingProperties);
            TestMatch(() => MatchingRotation(rule, de.Rotation), ref matches, ref numMatchingProperties);
            TestMatch(() => MatchingClosed(rule, de.Closed), ref matches, ref numMatchingProperties);
            TestMatch(() => MatchingFitSmooth(rule, de.FitSmooth), ref matches, ref numMatchingProperties);
            return matches;
        }

        #region Rule matching
        private static void TestMatch(Func<bool> test, ref bool matches, ref int numMatchingProperties)
        {
            if (test()) numMatchingProperties++; else matches = false;
        }

        public static bool MatchingObjectClass(EntityRule rule, RXClass objectClass) =>
            objectClass == rule.ObjectClass;

        private static bool MatchingColor(EntityRule rule, Color color)
        {
            if (rule.Color == null) return true;

            return rule.Color.Execute(color);
        }

        private static bool MatchingMlineJustification(EntityRule rule, MlineJustification? mlineJustification)
        {
            if (rule.MlineJustifications == null || !mlineJustification.HasValue) return true;

            return rule.MlineJustifications.Execute(mlineJustification.Value);
        }

        private static bool MatchingFitSmooth(EntityRule rule, Poly2dType? fitSmooth)
        {
            if (rule.FitSmooths == null || !fitSmooth.HasValue) return true;

            return rule.FitSmooths.Execute(fitSmooth.Value);
        }

        private static bool MatchingRotation(EntityRule rule, double? rotation) =>
            DrawingEntity.MatchingRotation(rule.Rotation, rotation);

        private static bool MatchingClosed(EntityRule rule, bool? closed)
        {
            if (!rule.Closed.HasValue || !closed.HasValue) return true;

            return rule.Closed.Value.Equals(closed.Value);
        }
        #endregion
    }
}
