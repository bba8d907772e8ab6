/*
 * Writes records to a semicolon-delimited UTF-8 CSV file through the same kind of class map the
 * reader uses; the map also defines the header row.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Generic;
using System.Text;

namespace TELNELIX.Configuration.CSVConfiguration
{
    public class CSVConfigWriter<TRecord>
        where TRecord : RecordAtRow<int>
    {
        private ClassMap<TRecord> _classMap;

        public CSVConfigWriter(ClassMap<TRecord> classMap)
        {
            _classMap = classMap;
        }

        public void Write(string filePath, IEnumerable<TRecord> records)
        {
            // Passing false truncates an existing file instead of appending to it.
            using (var writer = new System.IO.StreamWriter(filePath, false, Encoding.UTF8))
            {
                var csv = new CsvWriter(writer, true);
                csv.Configuration.RegisterClassMap(_classMap);
                csv.Configuration.Delimiter = ";";
                csv.WriteRecords(records);
            }
        }
    }
}
