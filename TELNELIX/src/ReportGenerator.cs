/*
 * Builds the reports shown or saved after validation, export and conversion. The summary reports
 * group entities by RX class, sorted by class name, and return an HTML table. Each row holds the
 * count of entities whose IsValid equals the requested flag and the class total, followed by a
 * totals row. The detailed reports ask for a save path, group the valid entities by rule, layer
 * and class, and append a totals row. They write the result as a semicolon-separated CSV file,
 * then offer to open it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;

using System.Windows;

using CsvHelper;
using CsvHelper.Configuration;

using NLog;

using TELNELIX.Configuration;
using TELNELIX.Utils;
using TELNELIX.DrawingConversion.Configuration;

namespace TELNELIX
{
    class ReportGenerator
    {
        private static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The page is filled with String.Format, so literal CSS braces are doubled; the table rows
        /// go into placeholder {0}.
        /// </summary>
        private const string _htmlPageTemplate = 
@"<!DOCTYPE html>
<html>
<head>
<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>
<style>
table, th, td {{
    border: 1px solid black;
    border-collapse: collapse;
}}
th, td {{
    padding: 5px;
    text-align: center;    
}}
tr.totals th {{
    text-align: right;
}}
</style>
</head>
<body>
<table style=""width:100%"">{0}</table>
</body>
</html>";

        #region Summary Report

        public static string GenerateValidationSummaryReportHTML(IList<DrawingEntity> ents)
        {
            // The validation summary counts the entities without a matching rule.
            return GenerateValidOrInvalidObjectsSummaryReportHTML(ents, false, "Klaidingų");
        }

        public static string GenerateExportSummaryReportHTML(IList<DrawingEntity> ents)
        {
            return GenerateValidOrInvalidObjectsSummaryReportHTML(ents, true, "Tinkamų");
        }

        public static string GenerateConversionSummaryReportHTML(IList<DrawingEntity> ents)
        {
            return GenerateValidOrInvalidObjectsSummaryReportHTML(ents, true, "Apdorota");
        }

        /// <summary>
        /// For example, three Line entities of which two are valid give "2" and "3" in the export
        /// summary, and "1" and "3" in the validation summary. Classes not in the supported set are
        /// labelled as unsupported around their class name.
        /// </summary>
        private static string GenerateValidOrInvalidObjectsSummaryReportHTML(IList<DrawingEntity> ents, bool validObjects, string columnHeader)
        {
            var groupedEnts = GroupByClass(ents);

            var innerHtml = new StringBuilder();
            innerHtml.AppendFormat("<tr><th>Objekto tipas</th><th>{0}, vnt.</th><th>Viso brėžinyje, vnt.</th></tr>", columnHeader);
            foreach (var gr in groupedEnts)
            {
                var first = gr.First();
                var className = first.ClassString;
                innerHtml.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", 
                                       first.IsSupported ? className : String.Format("Nepalaikomas ({0}) objektas", className), 
                                       gr.Count(de => de.IsValid == validObjects),
                                       gr.Count());
            }

            innerHtml.AppendFormat("<tr class=\"totals\"><th>Viso:</th><td>{0}</td><td>{1}</td></tr>", ents.Count(de => de.IsValid == validObjects), ents.Count);
            return String.Format(_htmlPageTemplate, innerHtml.ToString());
        }

        /// <summary>
        /// Each group is non-empty by construction, so First is always defined when ordering by
        /// class string and when building rows.
        /// </summary>
        private static List<List<DrawingEntity>> GroupByClass(IList<DrawingEntity> ents)
        {
            return ents.GroupBy(de => de.Class)
                       .Select(gr => gr.ToList()).OrderBy(gr => gr.First().ClassString).ToList();
        }

        #endregion
        #region Detailed Report

        public static void SaveDetailedExportReport(IList<DrawingEntity> ents)
        {
            SaveDetailedReport(ents, false);
        }

        public static void SaveDetailedConversionReport(IList<DrawingEntity> ents)
        {
            SaveDetailedReport(ents, true);
        }

        private static void SaveDetailedReport(IList<DrawingEntity> ents, bool conversionReport)
        {
            // Cancelling the dialog gives null, and nothing is written.
            var path = PromptDetailedReportSavePath();
            if (path == null)
                return;

            // Only valid entities are counted, keyed by rule id, layer (compared case-sensitively)
            // and class. As with DrawingEntity.EqualityComparer, the constant hash leaves grouping
            // to the predicate. Conversion reports cast each rule to EntityConversionRule to read
            // its modification description.
            var summaryRecords = ents.Where(de => de.IsValid)
                                     .GroupBy(de => de, new GenericEqualityComparer<DrawingEntity>((e1, e2) => 
                                                                                                   e1.MatchingRule.Id == e2.MatchingRule.Id &&
                                                                                                   String.Compare(e1.Layer, e2.Layer) == 0 &&
                                                                                                   e1.Class == e2.Class,
                                                                                                   e => 1))
                                     .Select(gr => new { 
                                                         RuleNumber = (int?)gr.First().MatchingRule.Id,
                                                         Layer = gr.First().Layer,
                                                         ClassString = gr.First().ClassString,
                                                         Length = gr.Count(),
                                                         Modification = conversionReport ?
                                                                        ((EntityConversionRule)gr.First().MatchingRule).ModificationDescription :
                                                                        null }
                                            )
                                     .OrderBy(gr => gr.RuleNumber)
                                     .ThenBy(gr => gr.Layer, StringNumericComparator.Instance)
                                     .ThenBy(gr => gr.ClassString)
                                     .ToList();
            // This anonymous object has the same property names, types and order as the projection
            // above, so the compiler treats it as the same type and it can be added to the list.
            // Because this row is always present, First below never runs on an empty list.
            summaryRecords.Add(new {
                                    RuleNumber = (Nullable<int>)null,
                                    Layer = String.Empty,
                                    ClassString = "Viso:",
                                    Length = summaryRecords.Sum(a => a.Length),
                                    Modification = String.Empty });
            try {
                using (var writer = new StreamWriter(path, false, Encoding.UTF8))
                using (var csv = new CsvWriter(writer)) {
                    csv.Configuration.Delimiter = ";";
                    // AutoMap builds the column map from the anonymous type, whose members are
                    // indexed in declaration order: rule number, layer, class, count and
                    // modification.
                    ClassMap map = csv.Configuration.AutoMap(summaryRecords.First().GetType());
                    // Use AutoMap for the object & override specific field configuration
                    map.MemberMaps[0].Name("Taisyklės Nr.");
                    map.MemberMaps[1].Name("Sluoksnis");
                    map.MemberMaps[2].Name("Objekto tipas");
                    map.MemberMaps[3].Name("Apdorota, vnt.");
                    // Only conversion reports keep the fifth column; export reports remove it.
                    if (conversionReport)
                        map.MemberMaps[4].Name("Pakeitimas");
                    else
                        map.MemberMaps.RemoveAt(4);
                    csv.WriteRecords(summaryRecords);
                }
                // This is the WPF MessageBox from System.Windows. Choosing Yes passes the path to
                // Process.Start, which opens the CSV file with its associated program.
                if (MessageBox.Show(
                    String.Format("Detali ataskaita išsaugota faile \"{1}\".{0}{0}Ar norite ją atidaryti?", Environment.NewLine, path),
                    ExtensionBase.DisplayName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    System.Diagnostics.Process.Start(path);
                }
            } catch (System.Exception ex) {
                // An IOException adds a hint to check whether the file is already open elsewhere.
                AcadUtils.ShowErrorMessageBoxAndLogException(
                String.Format("Klaida išsaugant failą \"{0}\"{1}", path, (ex is IOException) ? ", patikrinkite ar jis nėra atidarytas" : String.Empty), _logger, ex);
            }
        }
    
        private static string PromptDetailedReportSavePath()
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog {
                Title = "Išsaugoti detalią ataskaitą",
                Filter = "CSV (*.csv)|*.csv",
                RestoreDirectory = true
            };

            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (sfd.ShowDialog() != true)
                return null;
            return sfd.FileName;
        }

        #endregion
    }
}
