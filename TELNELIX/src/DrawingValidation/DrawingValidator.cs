/*
 * Checks drawing entities against rules loaded from a CSV file and acts on the result.
 * RunValidation loads the config and the entities, groups them, and gives each group the first
 * rule that matches its first member. It then stores the ids of invalid entities in
 * InvalidObjectIds. One command shows a report and can hand the invalid objects to the list
 * manager or select them. The other clones the valid objects into a new DWG, retries the save on
 * failure, and optionally erases the originals. LastCommandCancelled starts true in both commands
 * and is cleared only once the work has gone through. The static keyword fields remember answers
 * across instances.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using Microsoft.Win32;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using TELNELIX.Configuration;
using TELNELIX.Configuration.CSVConfiguration;
using TELNELIX.DrawingValidation.Configuration;
using TELNELIX.Utils;
using TELNELIX.UI;
using System;
using System.Windows.Input;
using System.Dynamic;

namespace TELNELIX.DrawingValidation
{
    public class DrawingValidator : ConfigurableEntityRulesProcessor<DrawingValidationConfig, EntityValidationRule, EntityValidationRule.ClassMap>
    {
        private static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Passed by ref to PromptYesNo, so the last answer to this prompt is kept across commands
        /// and validator instances.
        /// </summary>
        private static string _lastKWCallObjectListManager;
        private static string _lastKWMoveOrCopyValidObjects;

        /// <summary>
        /// Starts as an empty array, so Any() works before any run. RunValidation replaces it.
        /// </summary>
        public ObjectId[] InvalidObjectIds { get; set; } = new ObjectId[0];

        public DrawingValidator(Document doc) : base(doc)
        {
        }

        public DrawingValidator(Database db, Editor ed) : base(db, ed)
        {
        }

        protected override Logger GetLogger() => _logger;

        protected override void ResetResult()
        {
            // Assigns a fresh empty array instead of clearing, so arrays handed out earlier stay
            // intact.
            InvalidObjectIds = new ObjectId[0];
        }
        protected override void Configure()
        {
            // Must run before the class map is built, because the map reads _supportedEnts.
            SetSupportedEnts(_gcfg.DrawingValidatorObjectClassFilter);

            var erClassMap = new EntityValidationRule.ClassMap(_supportedEnts,
                _gcfg.DrawingValidatorMLJustificationFilter, _gcfg.DrawingValidatorSmoothFilter);

            // The reader and its validator share one class map, so both use the same allowed
            // classes, justifications and smoothing types.
            _configReader = new CSVConfigReader<DrawingValidationConfig, EntityValidationRule>(
                erClassMap)
            {
                DefaultConfigPath = _gcfg.DrawingValidatorDefaultConfig,
                Validator = new DrawingValidationConfigValidator(erClassMap, _ed),
            };
        }       

        public void PromptAndRunValidationAndDisplayReport()
        {
            LastCommandCancelled = true;

            using (var tr = _db.TransactionManager.StartTransaction())
            {
                List<DrawingEntity> allEnts = PromptAndRunValidation();
                // A null list ends the command with LastCommandCancelled still true.
                if (allEnts == null) return;

                LastCommandCancelled = false;

                var reportHTML = ReportGenerator.GenerateValidationSummaryReportHTML(allEnts);
                var wnd = new SummaryReportWindow("Kodavimo patikros rezultatai", reportHTML);

                AcadUtils.ShowModalWindowSafely(wnd);

                // The prompt appears only when something failed. Yes opens the list manager on the
                // invalid ids, no makes them the implied selection, and a null answer does
                // nothing.
                if (InvalidObjectIds.Any())
                {
                    var resultCallObjectListManager = AcadUtils.PromptYesNo(_doc.Editor,
                    "Ar iškviesti klaidingų objektų sąrašo valdymą?",
                    ref _lastKWCallObjectListManager);

                    if (resultCallObjectListManager == true)
                    {
                        EntityListManager.InitInstance(_doc, InvalidObjectIds, true);
                    }
                    else if (resultCallObjectListManager == false)
                    {
                        _doc.Editor.SetImpliedSelection(InvalidObjectIds);
                    }
                }
            }
        }

        public void PromptAndRunValidationAndExportValidObjectsAndDisplayReport()
        {
            LastCommandCancelled = true;

            ObjectId[] validObjIds;
            IEnumerable<DrawingEntity> supportedEnts;

            using (var t = _db.TransactionManager.StartTransaction())
            {
                List<DrawingEntity> allEnts = PromptAndRunValidation();
                if (allEnts == null) return;                

                // Valid ids are gathered first, so a drawing with no valid objects ends before any
                // path or keyword prompt.
                validObjIds = allEnts.Where(de => de.IsValid).Select(de => de.Id).ToArray();

                if (!validObjIds.Any())
                {
                    AcadUtils.WriteLine(_ed, "Brėžinyje nėra nei vieno tinkamo objekto.");
                    return;
                }                               

                // Lazy query; it is enumerated only when the report is built in the finally block.
                supportedEnts = allEnts.Where(de => de.IsSupported);

                var expPath = PromptExportPath();
                if (expPath == null) return;

                var ordMoveOrCopyValidObjects = AcadUtils.PromptKeyword(_ed, "Objektus perkelti ar kopijuoti?",
                    new string[] { "1 Perkelti", "2 Kopijuoti" }, ref _lastKWMoveOrCopyValidObjects);

                if (ordMoveOrCopyValidObjects == null) return;

                // The keyword ordinal is 1 for move and 2 for copy. Picking the second keyword
                // gives 2, so moveValidObjects is false and the sources stay in place.
                var moveValidObjects = ordMoveOrCopyValidObjects == 1;

                // The arguments build a default drawing that has no document, so it can be filled
                // and saved without opening a window.
                Database targetDb = new Database(true, true);
                // Records which source id became which clone; the move step reads it back.
                var idMap = new IdMapping();

                using (var t2 = targetDb.TransactionManager.StartTransaction())
                {
                    // Copies the valid entities into the new model space. Replace makes
                    // symbol-table records with the same name, such as layers, take the source
                    // definition.
                    targetDb.WblockCloneObjects(new ObjectIdCollection(validObjIds),
                        AcadUtils.GetBlockTableRecordId(targetDb, BlockTableRecord.ModelSpace),
                        idMap, DuplicateRecordCloning.Replace, false);

                    // Recomputes Extmin and Extmax so the zoom below fits the cloned entities.
                    targetDb.UpdateExt(true);

                    AcadUtils.ZoomTo(targetDb, new Extents3d(targetDb.Extmin, targetDb.Extmax), 1, 3);

                    t2.Commit();
                }

                // Loops until the save succeeds or the user cancels the new-path prompt.
                while (true)
                {
                    try
                    {
                        targetDb.SaveAs(expPath, true, AcadUtils.GetDwgSaveVersionFromAutocadOptions(), targetDb.SecurityParameters);
                        // Nulling targetDb marks the save as done; the catch uses this to tell a
                        // failed save from a failed reopen.
                        targetDb.Dispose(); targetDb = null;

                        // Kept so the finally block can make it active again after the exported
                        // file has been opened, zoomed and closed.
                        var activeDoc = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                        try
                        {
                            // false opens the file for writing, so the zoom extents applied here
                            // are stored by CloseAndSave.
                            var expDoc = ApplicationServices.Core.Application.DocumentManager.Open(expPath, false);
                                                      
                            ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = expDoc;
                            Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication.ZoomExtents();

                            expDoc.Editor.Regen();

                            expDoc.CloseAndSave(expPath);
                        }
                        finally
                        {
                            ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = activeDoc;
                        }

                        break;
                    }
                    catch (System.Exception ex)
                    {
                        // A file-sharing violation adds a hint that the file may be open
                        // elsewhere.
                        AcadUtils.PrintErrorAndLogException(_doc,
                            $"Klaida išsaugant failą \"{expPath}\"" + (ex is Autodesk.AutoCAD.Runtime.Exception acadEx && acadEx.ErrorStatus == ErrorStatus.FileSharingViolation
                            ? ", patikrinkite ar jis nėra atidarytas" : string.Empty),
                            _logger, ex);

                        // A null database means the file is already saved and only reopening it
                        // failed, so the export goes on.
                        if (targetDb == null) break;

                        // After a failed save the user picks another path. Cancelling disposes the
                        // unsaved database and leaves LastCommandCancelled true.
                        expPath = PromptExportPath();
                        if (expPath == null)
                        {
                            targetDb.Dispose();
                            _logger.Info(AcadUtils.FormatCommandCancelledMsg(_doc));
                            return;
                        }
                    }
                }

                // Reached only after a successful save, even when reopening the file failed.
                LastCommandCancelled = false;                

                try
                {                    
                    // Only a move changes the source drawing. In copy mode the outer transaction
                    // ends without a commit and nothing is altered.
                    if (moveValidObjects)
                    {
                        foreach (var objId in validObjIds)
                        {
                            var map = idMap.Lookup(objId);

                            // Skips ids that were not cloned, so an original is erased only when a
                            // copy exists.
                            if (map.IsCloned)
                            {
                                // The arguments skip erased objects and force the open on locked
                                // layers, so entities on locked layers can still be erased.
                                var sourceEnt = (Entity)map.Key.GetObject(OpenMode.ForWrite, false, true);
                                sourceEnt.Erase();
                            }
                        }

                        t.Commit();
                    }
                }
                finally
                {
                    // Runs in finally, so the export report appears even if erasing throws. The
                    // list is built once so the summary and the detailed report use the same
                    // entities.
                    var supportedEntsList = supportedEnts.ToList();

                    var wnd = new SummaryReportWindow("Eksportavimo rezultatai", ReportGenerator.GenerateExportSummaryReportHTML(supportedEntsList));

                    wnd.viewer.SaveDetailedReportAction = () =>
                    {
                        ReportGenerator.SaveDetailedExportReport(supportedEntsList);
                    };

                    AcadUtils.ShowModalWindowSafely(wnd);
                }
            }
        }

        private static string PromptExportPath()
        {
            var dlg = new SaveFileDialog
            {
                Title = "Išsaugoti naują brėžinį kaip",
                Filter = "DWG brėžiniai (*.dwg)|*.dwg",
                RestoreDirectory = true
            };

            // Returns null when the dialog is closed without choosing a file.
            if (dlg.ShowDialog() != true) return null;

            return dlg.FileName;
        }

        private List<DrawingEntity> PromptAndRunValidation() => RunValidation(cfgPath: null);

        public List<DrawingEntity> RunValidation(string cfgPath)
            => RunValidation(cfgPath, out var _);

        /// <summary>
        /// Only the first entity of each group is checked against the rules, and the rule found is
        /// assigned to every member. For example, a group of 50 entities costs one lookup. Groups
        /// with no match keep their current MatchingRule. A null list from loading gives null for
        /// both the result and the groups.
        /// </summary>
        public List<DrawingEntity> RunValidation(string cfgPath, out List<List<DrawingEntity>> allEntsGrouped)
        {
            List<DrawingEntity> allEnts = LoadConfigAndGetAllEnts("Kokį patikros taisyklių failą naudoti?", cfgPath);

            if (allEnts == null)
            {
                allEntsGrouped = null;
                return null;
            }

            allEntsGrouped = GroupEnts(allEnts);
            foreach (var grp in allEntsGrouped)
            {
                var representative = grp.First();
                var matchingRule = FindFirstMatchingRule(_cfg, representative);
                if (matchingRule != null)
                {
                    foreach (var ent in grp)
                    {
                        ent.MatchingRule = matchingRule;
                    }
                }
            }

            // Computed from IsValid after the rules are assigned.
            InvalidObjectIds = allEnts.Where(de => !de.IsValid).Select(de => de.Id).ToArray();

            return allEnts;
        }
    }
}
