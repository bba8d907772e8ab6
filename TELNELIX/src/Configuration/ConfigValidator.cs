/*
 * Base for configuration checks: a subclass fills Errors from ValidateConfig, and PrintErrors
 * writes each message to the editor and the log. It also offers helpers that find characters not
 * allowed in layer names and that reject records sharing an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIX.Utils;
using Autodesk.AutoCAD.EditorInput;
using NLog;

using static TELNELIX.Utils.AcadUtils;

namespace TELNELIX.Configuration
{
    public abstract class ConfigValidator<TConfig, TRecord> where TConfig : Config
    {
        protected static readonly HashSet<char> _invalidLayerNameChars = new HashSet<char>
        {
            '<',
            '>',
            '/',
            '\\',
            '"',
            ':',
            ';',
            '?',
            '*',
            '|',
            ',',
            '=',
            '`'
        };

        public static HashSet<char> InvalidLayerNameChars => _invalidLayerNameChars;

        public TConfig Config { get; set; }

        public Editor Editor { get; set; }

        /// <summary>
        /// The reader clears this list before each read and treats any entry as a failure.
        /// </summary>
        public List<string> Errors { get; set; } = new List<string>();

        private Logger _logger;

        public ConfigValidator(Editor editor, Logger logger)
        {
            Editor = editor;
            _logger = logger;
        }

        public abstract void ValidateConfig();

        public void PrintErrors()
        {
            foreach (var error in Errors)
            {
                AcadUtils.WriteLine(Editor, error);
                _logger.Info(error);
            }
        }

        /// <summary>
        /// Returns every offending occurrence in order, so "a&lt;b&lt;" gives '&lt;' twice.
        /// </summary>
        protected char[] GetInvalidCharactersInLayerName(string layer)
        {
            return layer.Where(c => _invalidLayerNameChars.Contains(c)).ToArray();
        }

        /// <summary>
        /// Groups records by id, using the comparer if one is given. Each group with more than one
        /// record adds an error where {0} is Config.FilePath, {1} the comma-joined source rows and
        /// {2} the id; for example, id 5 at rows 3 and 7 gives "3, 7". Returns null on any
        /// duplicate, otherwise an id-to-record map built with the same comparer.
        /// </summary>
        protected Dictionary<TId, TRec> ValidateUniqueRecordIds<TRec, TId>(ICollection<TRec> records, string errorFormat, IEqualityComparer<TId> idComparer = null) where TRec : RecordAtRow<TId>
        {
            var groupedById = idComparer == null
                ? records.GroupBy(r => r.Id)
                : records.GroupBy(r => r.Id, idComparer);

            var selected = (from gr in groupedById
                            select gr.ToList())
            .ToList();

            var duplicates = selected.
                    Where(gr => gr.Count > 1);

            foreach (var duplicate in duplicates)
            {
                Errors.Add(string.Format(errorFormat,
                    Config.FilePath,
                    string.Join(", ", duplicate.Select(r => r.SourceRow.ToString()).ToArray()),
                    duplicate.First().Id
                    ));
            }

            if (duplicates.Any())
                return null;

            return idComparer == null ? records.ToDictionary(r => r.Id, r => r) : records.ToDictionary(r => r.Id, r => r, idComparer);
        }
    }
}
