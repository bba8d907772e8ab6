using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using NLog;
using TELNELIX.DrawingConversion;
using TELNELIX.DrawingValidation;
using TELNELIX.UI;
using TELNELIX.Utils;
#if BRICSCAD
using Teigha.DatabaseServices;
using Teigha.Runtime;
using ResultBuffer = Teigha.DatabaseServices.TypedValueList;
using TELNELIX.Configuration;
#else
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
#endif

namespace TELNELIX
{
    public abstract class CommandsBase
    {
        protected const string TORNENOR_TIKRINTI_CMD_NAME = "TORNENOR_TIKRINTI";
        protected const string TORNENOR_SARASAS_CMD_NAME = "TORNENOR_SARASAS";
        protected const string TORNENOR_PIRMAS_CMD_NAME = "TORNENOR_PIRMAS";
        protected const string TORNENOR_ARTINTI_CMD_NAME = "TORNENOR_ARTINTI";
        protected const string TORNENOR_ANKSTESNIS_CMD_NAME = "TORNENOR_ANKSTESNIS";
        protected const string TORNENOR_KITAS_CMD_NAME = "TORNENOR_KITAS";
        protected const string TORNENOR_PAZYMETI_CMD_NAME = "TORNENOR_PAZYMETI";
        protected const string TORNENOR_KONVERTUOTI_CMD_NAME = "TORNENOR_KONVERTUOTI";
        protected const string TORNENOR_EKSPORTUOTI_CMD_NAME = "TORNENOR_EKSPORTUOTI";

        protected static Dictionary<string, string> _commandAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"TIK", TORNENOR_TIKRINTI_CMD_NAME},
            {"SAR", TORNENOR_SARASAS_CMD_NAME},
            {"PIR", TORNENOR_PIRMAS_CMD_NAME},
            {"ART", TORNENOR_ARTINTI_CMD_NAME},
            {"ANK", TORNENOR_ANKSTESNIS_CMD_NAME},
            {"KIT", TORNENOR_KITAS_CMD_NAME},
            {"PAZ", TORNENOR_PAZYMETI_CMD_NAME},
            {"KON", TORNENOR_KONVERTUOTI_CMD_NAME},
            {"EKS", TORNENOR_EKSPORTUOTI_CMD_NAME}
        };

        public static bool TrySetUpCommandAliasesForAllAutoCadEditions(int setupStage)
        {
            var succeeded = true;
            try
            {
                _logger.Trace($"{nameof(TrySetUpCommandAliasesForAllAutoCadEditions)}({setupStage})");
                if (setupStage == 0)
                {
                    PgpEditor.PerformPgpModificationOnAllAutoCadEditions(pgpEd => pgpEd.AddMissingAliases(_commandAliases));
                }
                else if (setupStage == 1)
                {
                    PgpEditor.PerformPgpModificationOnAllAutoCadEditions(pgpEd => pgpEd.RemoveAliases(_commandAliases));
                }
                else
                {
                    succeeded = false;
                }
            }
            catch (System.Exception ex)
            {
                succeeded = false;
                _logger.Error(ex);
            }
            _logger.Trace($"{nameof(TrySetUpCommandAliasesForAllAutoCadEditions)} {(succeeded ? "success" : "failed")}");
            return succeeded;
        }

        protected static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();


    }

    public class Commands : CommandsBase
    {
        private static Dictionary<Document, SelectionSet> _invalidObjectSelectionSets = new Dictionary<Document, SelectionSet>();

        [CommandMethod(TORNENOR_TIKRINTI_CMD_NAME)]
        public static void TORNENOR_TIKRINTI()
        {
            InvokeCommandImplementation(_logger, doc =>
            {
                var drawingValidator = new DrawingValidator(doc);
                drawingValidator.PromptAndRunValidationAndDisplayReport();
                if (!drawingValidator.LastCommandCancelled)
                {
                    AcadUtils.SetSelectionSet(_invalidObjectSelectionSets, doc,
                        SelectionSet.FromObjectIds(drawingValidator.InvalidObjectIds));
                }
                return !drawingValidator.LastCommandCancelled;
            });
        }

        [LispFunction("TORNENOR_BLOGI")]
        public static SelectionSet TORNENOR_BLOGI_func(ResultBuffer args) =>
            InvokeFunctionImplementation(_logger, doc =>
                _invalidObjectSelectionSets.ContainsKey(doc) ? _invalidObjectSelectionSets[doc] : null);

        [LispFunction("TORNENOR_SARASAS")]
        public static void TORNENOR_SARASAS_func(ResultBuffer args) => InvokeFunctionImplementation(_logger, doc =>
        {
            var argsTv = args?.AsArray();
            if (argsTv != null && argsTv.Length == 1 && argsTv[0].Value is SelectionSet sel)
            {
                using (sel)
                {
                    EntityListManager.InitInstance(doc, sel.GetObjectIds(), showMessages: true);
                }
            }
            else
            {
                doc.Editor.WriteLine($"Naudojimas: (TORNENOR_SARASAS selection_set)");
            }
        });

        [CommandMethod(TORNENOR_SARASAS_CMD_NAME, Autodesk.AutoCAD.Runtime.CommandFlags.UsePickSet)]
        public static void TORNENOR_SARASAS() => InvokeCommandImplementation(_logger, doc =>
        {
            EntityListManager.InitInstance(doc, null, showMessages: true);
            return true;
        });

        [CommandMethod(TORNENOR_PIRMAS_CMD_NAME)]
        public static void TORNENOR_PIRMAS() => InvokeCommandImplementation(_logger, doc =>
        {
            var instance = EntityListManager.GetInstance(doc);
            if (instance == null) return true;

            instance.MoveToFront(printPos: true);
            instance.ZoomCurrent();
            return true;
        });

        [CommandMethod(TORNENOR_ARTINTI_CMD_NAME)]
        public static void TORNENOR_ARTINTI() => InvokeCommandImplementation(_logger, doc =>
        {
            var instance = EntityListManager.GetInstance(doc);
            instance?.ZoomCurrent();
            return true;
        });

        [CommandMethod(TORNENOR_ANKSTESNIS_CMD_NAME)]
        public static void TORNENOR_ANKSTESNIS() => InvokeCommandImplementation(_logger, doc =>
        {
            var instance = EntityListManager.GetInstance(doc);
            if (instance == null) return true;

            instance.MovePrevious();
            instance.ZoomCurrent();
            return true;
        });

        [CommandMethod(TORNENOR_KITAS_CMD_NAME)]
        public static void TORNENOR_KITAS() => InvokeCommandImplementation(_logger, doc =>
        {
            var instance = EntityListManager.GetInstance(doc);
            if (instance == null) return true;

            instance.MoveNext();
            instance.ZoomCurrent();
            return true;
        });

        [CommandMethod(TORNENOR_PAZYMETI_CMD_NAME)]
        public static void TORNENOR_PAZYMETI() => InvokeCommandImplementation(_logger, doc =>
        {
            EntityListManager.GetInstance(doc)?.SelectAll();
            return true;
        });

        [CommandMethod(TORNENOR_KONVERTUOTI_CMD_NAME)]
        public static void TORNENOR_KONVERTUOTI() => InvokeCommandImplementation(_logger, doc =>
        {
            var drawingConverter = new DrawingConverter(doc);
            drawingConverter.PromptAndRunConversionAndDisplayReport();
            return !drawingConverter.LastCommandCancelled;
        });

        [CommandMethod(TORNENOR_EKSPORTUOTI_CMD_NAME, Autodesk.AutoCAD.Runtime.CommandFlags.Session)]
        public static void TORNENOR_EKSPORTUOTI() => InvokeCommandImplementation(_logger, doc =>
        {
            var drawingValidator = new DrawingValidator(doc);
            drawingValidator.PromptAndRunValidationAndExportValidObjectsAndDisplayReport();
            return !drawingValidator.LastCommandCancelled;
        });

        [CommandMethod("TORNENOR_APIE", Autodesk.AutoCAD.Runtime.CommandFlags.Redraw)]
        public static void TORNENOR_APIE() => InvokeCommandImplementation(_logger, doc =>
        {
            new AboutBox().ShowDialog();
            return true;
        });

        public static void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            AcadUtils.SetSelectionSet(_invalidObjectSelectionSets, e.Document, null);
        }

        private static void InvokeCommandImplementation(Logger logger, Func<Document, bool> commandImplementation)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            try
            {
                doc.Editor.WriteLine(string.Empty);
                if (!commandImplementation(doc))
                {
                    doc.Editor.WriteLine("Komanda nutraukta.");
                }
            }
            catch (System.Exception ex)
            {
                doc.LogUnhandledException(logger, ex);
            }
        }

        private static void InvokeFunctionImplementation(Logger logger, Action<Document> functionImplementation)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            try
            {
                functionImplementation(doc);
            }
            catch (System.Exception ex)
            {
                doc.LogUnhandledException(logger, ex);
            }
        }

        private static T InvokeFunctionImplementation<T>(Logger logger, Func<Document, T> functionImplementation)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            try
            {
                return functionImplementation(doc);
            }
            catch (System.Exception ex)
            {
                doc.LogUnhandledException(logger, ex);
            }
            return default(T);
        }
    }
}
