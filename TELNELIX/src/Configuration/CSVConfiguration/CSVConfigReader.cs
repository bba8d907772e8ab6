/*
 * Loads a semicolon-delimited CSV file into a Config, turning each data row into a TRecord through
 * a supplied CsvHelper class map. Read sets up the reader and lets the validator install its
 * callbacks. GetRecords then tags each record with its source row, collects it and validates it,
 * and the full list goes to the Config.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using TELNELIX.Utils;

namespace TELNELIX.Configuration.CSVConfiguration
{
    public class CSVConfigReader<TConfig, TRecord> : ConfigReader<TConfig, TRecord, CSVConfigValidator<TConfig, TRecord>>
        where TConfig : Config, new()
        where TRecord : RecordAtRow<int>
    {
        private ClassMap<TRecord> _recordClassMap;

        public CSVConfigReader(ClassMap<TRecord> recordClassMap)
        {
            _recordClassMap = recordClassMap;
        }

        protected override void Read(System.IO.FileStream fs, ref TConfig ret)
        {
            using (var csv = new CsvReader(new System.IO.StreamReader(fs), true))
            {
                // Header names from the file are lower-cased before matching, and setting
                // HeaderValidated to null turns off CsvHelper's header-mismatch callback.
                csv.Configuration.RegisterClassMap(_recordClassMap);
                csv.Configuration.Delimiter = ";";
                csv.Configuration.HeaderValidated = null;
                csv.Configuration.PrepareHeaderForMatch = (header, index) => header.ToLower();
                // The validator's callbacks must be in place before GetRecords runs, because
                // conversion and field errors are raised while rows are being read.
                _validator.ConfigureCSVReaderReporting(csv.Configuration);
                _validator.ConfigureCSVReaderValidation(csv.Configuration);

                var records = GetRecords(csv);
                ret.SetRecords(records);
            }
        }

        protected List<RecordAtRow<int>> GetRecords(CsvReader csv)
        {
            var records = new List<RecordAtRow<int>>();

            // An empty file, or one with no header row, gives an empty list instead of an error.
            if (!csv.Read() || !csv.ReadHeader())
                return records;
            csv.ValidateHeader<TRecord>();

            while (csv.Read())
            {
                var record = csv.GetRecord<TRecord>();

                if (record == null)
                    continue;

                // The reader's current row number is stored so that later messages can point to
                // the line in the file.
                record.SourceRow = csv.Context.Row;
                records.Add(record);
                // The record is added before it is validated and the result is not used, so a
                // record that fails validation still stays in the list.
                _validator.ValidateRecord(record);
            }

            return records;
        }
    }
}
