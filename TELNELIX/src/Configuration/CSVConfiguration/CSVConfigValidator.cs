/*
 * Turns CsvHelper reading failures and rule checks on parsed records into error messages that are
 * added to the inherited Errors collection. ConfigureCSVReaderReporting installs callbacks so that
 * missing fields and failed field checks or conversions are reported while reading goes on.
 * Subclasses supply ValidateRecord and ConfigureCSVReaderValidation for their record type. Each
 * protected Validate helper adds at most one error and returns false on failure, so callers can
 * chain them. Messages are built from format strings whose placeholders hold the file path, row,
 * an optional rule number and the column name.
 */
using Autodesk.AutoCAD.EditorInput;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TELNELIX.Utils;
using TELNELIX.Configuration.FilterExpressions;

namespace TELNELIX.Configuration.CSVConfiguration
{
    public abstract class CSVConfigValidator<TConfig, TRecord> : ConfigValidator<TConfig, TRecord>
        where TConfig : Config
        where TRecord : RecordAtRow<int>
    {
        /// <summary>
        /// {0} receives the file path and {1} the header name of the missing column.
        /// </summary>
        public const string MissingFieldErrorFormat = "Faile \"{0}\" trūksta stulpelio \"{1}\".";
        /// <summary>
        /// {0} is the file path, {1} the row and {2} the column header; the cell error format adds
        /// the error text as {3}.
        /// </summary>
        private const string _defaultCellAddressFormat = "Failo \"{0}\" {1} eilutėje, stulpelyje \"{2}\"";
        private const string _defaultCellErrorFormat
            = _defaultCellAddressFormat + " {3}";
        /// <summary>
        /// Adds the rule number as {2}, moves the column header to {3}, and the error format puts
        /// the error text in {4}.
        /// </summary>
        private const string _defaultRecordFieldAddressFormat
            = "Failo \"{0}\" {1} eilutėje esančios taisyklės nr. {2} stulpelyje \"{3}\"";
        private const string _defaultRecordFieldErrorFormat
            = _defaultRecordFieldAddressFormat + " {4}";
        private const string _defaultEmptyCellError = "privalo būti įvesta reikšmė.";
        /// <summary>
        /// {0} receives the cell text that was rejected.
        /// </summary>
        private const string _defaultInvalidValueError = "yra negalima reikšmė \"{0}\".";

        public CSVConfigValidator(Editor editor, Logger logger)
            : base(editor, logger)
        { }

        public void ConfigureCSVReaderReporting(IReaderConfiguration csvReaderConfig)
        {
            // Handling this callback stops CsvHelper from throwing, so a row with a missing field
            // is reported and reading goes on.
            csvReaderConfig.MissingFieldFound
                = (string[] headerNames, int index, ReadingContext context) =>
                Errors.Add(string.Format(MissingFieldErrorFormat, Config.FilePath, headerNames[index]));

            // Returning false makes CsvHelper swallow the exception, so the two handled kinds are
            // only reported; any other exception returns true and is rethrown.
            csvReaderConfig.ReadingExceptionOccurred = (readEx) =>
            {
                if (readEx is FieldValidationException)
                {
                    var validationEx = (FieldValidationException)readEx;

                    // A blank Field means the cell was empty, so it gets the empty-cell message
                    // instead of quoting a value.
                    if (string.IsNullOrWhiteSpace(validationEx.Field))
                    {
                        Errors.Add(FormatEmptyCellError(Config, validationEx.ReadingContext));
                    }
                    else
                    {
                        Errors.Add(FormatCellError(Config, validationEx.ReadingContext, string.Format(_defaultInvalidValueError, validationEx.Field)));
                    }

                    return false;
                }
                else if (readEx is TypeConverterException)
                {
                    return HandleConversionException((TypeConverterException)readEx);
                }

                return true;
            };
        }

        /// <summary>
        /// Picks the message from the target property type, so text in an int or double column gets
        /// a message that names the expected kind of number, while blank text is reported as an
        /// empty cell. Always returns false, so reading continues.
        /// </summary>
        private bool HandleConversionException(TypeConverterException conversionEx)
        {
            if (string.IsNullOrWhiteSpace(conversionEx.Text))
            {
                Errors.Add(FormatEmptyCellError(Config, conversionEx.ReadingContext));
            }
            else
            {
                // The 'as' cast gives null for a member that is not a property, and such a member
                // falls through to the generic invalid-value message.
                var memberType = (conversionEx.MemberMapData.Member as PropertyInfo)?.PropertyType;

                if (memberType == typeof(int))
                {
                    // The doubled braces come out of the interpolated string as single braces,
                    // which leaves placeholders {0}-{3} for the path, row, header and cell text.
                    Errors.Add(FormatCellError(
                        $"Failo \"{{0}}\" stulpelyje \"{{2}}\" reikšmės privalo būti sveikieji skaičiai, tačiau {{1}} eilutėje yra reikšmė \"{{3}}\".",
                        Config, conversionEx.ReadingContext, conversionEx.Text));
                }
                else if (memberType == typeof(double))
                {
                    Errors.Add(FormatCellError(
                        $"Failo \"{{0}}\" stulpelyje \"{{2}}\" reikšmės privalo būti sveikieji arba realieji skaičiai, tačiau {{1}} eilutėje yra reikšmė \"{{3}}\".",
                        Config, conversionEx.ReadingContext, conversionEx.Text));
                }
                else
                {
                    Errors.Add(FormatCellError(Config, conversionEx.ReadingContext, string.Format(_defaultInvalidValueError, conversionEx.Text)));
                }
            }

            return false;
        }

        /// <summary>
        /// Checks rule numbers for duplicates through the generic overload with int ids and a fixed
        /// duplicate-number message.
        /// </summary>
        protected void ValidateUniqueRecordIds<TRec>(ICollection<TRec> records)
            where TRec: RecordAtRow<int>
        {
            ValidateUniqueRecordIds<TRec, int>(records,
                "Failo \"{0}\" eilutėse {1} esančios taisyklės turi vienodą numerį {2}. Taisyklių numeriai privalo būti unikalūs.", null);
        }

        /// <summary>
        /// Called by the reader once for each parsed record, after its SourceRow has been set.
        /// </summary>
        public abstract bool ValidateRecord(TRecord record);

        /// <summary>
        /// Called by the reader after the reporting callbacks are installed and before any row is
        /// read.
        /// </summary>
        public abstract void ConfigureCSVReaderValidation(IReaderConfiguration csvReaderConfig);

        /// <summary>
        /// When allowEmpty is true the lambda turns off the emptiness check, so an empty name goes
        /// straight on to the character check.
        /// </summary>
        protected bool ValidateLayerName(RecordAtRow record, string layerName, string columnName, bool allowEmpty)
        {
            if (!ValidateNotEmpty(record, layerName, columnName, () => !allowEmpty))
                return false;

            // The offending characters are put together into one string for the message.
            var invalidChars = GetInvalidCharactersInLayerName(layerName);
            if (invalidChars.Any())
            {
                Errors.Add(FormatRecordFieldError(Config, record, columnName,
                    $"esančiame sluoksnio pavadinime yra šie neleistini simboliai: {new string(invalidChars)}"));
                return false;
            }

            return true;
        }

        protected bool ValidateLayerPattern(RecordAtRow record, WildcardPattern layerPattern, string columnName)
        {
            // Registers the forbidden layer-name characters and a message builder that changes its
            // wording when the pattern contains wildcards; this must happen before the pattern is
            // validated.
            layerPattern.SetInvalidLiteralsInPattern(_invalidLayerNameChars, (hasWildcards, invalidLiterals) =>
                $"{(hasWildcards ? "Sluoksnio pavadinimo šablone" : "Sluoksnio pavadinime")} yra šie {(hasWildcards ? "sluoksnio pavadinime " : string.Empty)}draudžiami simboliai: {invalidLiterals}");

            return ValidateWildcardPattern(record, layerPattern, columnName);
        }

        protected bool ValidateWildcardPattern(RecordAtRow record, WildcardPattern pattern, string columnName)
        {
            // Compiling fills pattern.Errors, and all of them are joined into a single message for
            // the column.
            pattern.ValidateAndCompile();
            if (pattern.Errors.Any())
            {
                Errors.Add(FormatRecordFieldError(Config, record, columnName,
                    $"aptiktos šios klaidos: {string.Join(", ", pattern.Errors)}"));
                return false;
            }
            return true;
        }

        protected bool ValidateRotation(RecordAtRow record, double? rotation,
            string columnName, Func<bool> validateOnlyWhenTrue)
        {
            // When the condition is false the column is not checked at all; the same condition is
            // evaluated again inside ValidateNotNull.
            if (!validateOnlyWhenTrue())
                return true;

            if (!ValidateNotNull(record, rotation, columnName, validateOnlyWhenTrue))
                return false;

            // The bounds are compared through tolerance helpers with 1e-06, and the message gives
            // the accepted interval as [0-360).
            if (!rotation.Value.GreaterOrEqualToDouble(0, 1e-06) || !rotation.Value.LessAndNotEqualToDouble(360, 1e-06))
            {
                Errors.Add(FormatRecordFieldError(Config, record, columnName,
                    $"esanti pasukimo reikšmė {rotation} nepatenka į intervalą [0-360)."));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whitespace-only text counts as empty. The condition is a delegate so that callers can
        /// make the check depend on other fields of the record; it is evaluated before the value is
        /// examined.
        /// </summary>
        protected bool ValidateNotEmpty(RecordAtRow record, string value, string columnName,
            Func<bool> validateOnlyWhenTrue)
        {
            if (!validateOnlyWhenTrue())
                return true;

            if (string.IsNullOrWhiteSpace(value))
            {
                Errors.Add(FormatEmptyRecordFieldError(record, columnName));
                return false;
            }
            return true;
        }

        protected bool ValidateNotNull(RecordAtRow record, object value, string columnName,
            Func<bool> validateOnlyWhenTrue)
        {
            if (!validateOnlyWhenTrue())
                return true;

            if (value == null)
            {
                Errors.Add(FormatEmptyRecordFieldError(record, columnName));
                return false;
            }
            return true;
        }

        protected bool ValidateAllowedValue(RecordAtRow record, string value, string columnName, HashSet<string> allowedValues,
            Func<bool> validateOnlyWhenTrue)
        {
            // An empty value always fails here with the empty-cell message.
            if (!ValidateNotEmpty(record, value, columnName, () => true))
                return false;

            // Membership uses the set's own comparer, which is case-sensitive for a
            // HashSet<string> built with the default comparer.
            if (!allowedValues.Contains(value))
            {
                Errors.Add(FormatRecordFieldError(Config, record, columnName,
                    string.Format(_defaultInvalidValueError, value)));
                return false;
            }

            return true;
        }

        private static string FormatEmptyCellError(TConfig config, ReadingContext context)
        {
            return FormatCellError(config, context, _defaultEmptyCellError);
        }

        /// <summary>
        /// When the header has the id column and this row's id cell parses as an int, the message
        /// also gives the rule number; otherwise it gives only the file, row and column. For
        /// example, id "7" at row 12 in column "x" fills the record-field format with 7, 12 and
        /// "x".
        /// </summary>
        private static string FormatCellError(TConfig config, ReadingContext context, string error)
        {
            if (context.NamedIndexes.ContainsKey(RecordAtRow.IdColumnName))
            {
                int? colIndex = context.NamedIndexes[RecordAtRow.IdColumnName].FirstOrDefault();
                int recordId;
                if (colIndex != null && int.TryParse(context.Record[(int)colIndex], out recordId))
                {
                    return FormatRecordFieldError(
                        _defaultRecordFieldErrorFormat,
                        config, recordId, context, error);
                }
            }

            return FormatCellError(
                _defaultCellErrorFormat,
                config, context, error);
        }

        /// <summary>
        /// CurrentIndex is the field that was being read when the failure happened, so its header
        /// names the column; TrimEnd removes the trailing space left when the error text is empty.
        /// </summary>
        private static string FormatCellError(string format,
            TConfig config, ReadingContext context, string error)
        {
            return string.Format(format,
                config.FilePath, context.Row, context.HeaderRecord[context.CurrentIndex], error)
                .TrimEnd();
        }

        /// <summary>
        /// Every record-field overload ends here: {0} path, {1} row, {2} rule number, {3} column
        /// and {4} error.
        /// </summary>
        private static string FormatRecordFieldError(string format,
            TConfig config, int recordId, int sourceRow, string columnName, string error)
        {
            return string.Format(format,
                config.FilePath, sourceRow, recordId, columnName, error)
                .TrimEnd();
        }

        private static string FormatRecordFieldError(string format,
            TConfig config, int recordId, ReadingContext context, string error)
        {
            return FormatRecordFieldError(format,
                config, recordId,
                context.Row, context.HeaderRecord[context.CurrentIndex],
                error);
        }

        private static string FormatRecordFieldError(
            TConfig config, int recordId, int sourceRow, string columnName, string error)
        {
            return FormatRecordFieldError(
                _defaultRecordFieldErrorFormat,
                config, recordId, sourceRow,
                columnName, error);
        }

        /// <summary>
        /// Used for checks on records that are already parsed, so the row and rule number come from
        /// the record instead of the reader context.
        /// </summary>
        protected static string FormatRecordFieldError(
            TConfig config, RecordAtRow record, string columnName, string error)
        {
            return FormatRecordFieldError(
                _defaultRecordFieldErrorFormat,
                config, record.Id, record.SourceRow,
                columnName, error);
        }

        private static string FormatEmptyRecordFieldError(
            TConfig config, RecordAtRow record, string columnName)
        {
            return FormatRecordFieldError(config, record, columnName, _defaultEmptyCellError);
        }

        /// <summary>
        /// Fills in the validator's current Config for callers that only have the record and
        /// column.
        /// </summary>
        public string FormatEmptyRecordFieldError(RecordAtRow record, string columnName)
        {
            return FormatEmptyRecordFieldError(Config, record, columnName);
        }
    }
}
