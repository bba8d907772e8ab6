/*
 * Defines the base for CSV configuration records, each carrying an id read from the id column and
 * the row it came from, and the abstract configuration that receives the parsed records and keeps
 * its file path.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Generic;

namespace TELNELIX.Configuration
{
    public class RecordAtRow : RecordAtRow<int>
    {
        public RecordAtRow() : base(default(int), 0) { }
    }

    public class RecordAtRow<TId>
    {
        public const string IdColumnName = "nr";

        public RecordAtRow(TId id, int sourceRow)
        {
            Id = id;

            SourceRow = sourceRow;
        }

        public int SourceRow { get; set; }

        public TId Id { get; set; }

        

        public class ClassMap<T> : CsvHelper.Configuration.ClassMap<T> where T : RecordAtRow<TId>
        {
            public ClassMap()
            {

                Map(m => m.Id).Name(IdColumnName);
                // SourceRow never comes from the CSV; ValidateUniqueRecordIds prints it in
                // duplicate-id messages.
                Map(m => m.SourceRow).Ignore();
            }
        }


    }


    public abstract class Config
    {
        public abstract void SetRecords<TId>(List<RecordAtRow<TId>> records);

        public string FilePath { get; set; }
    }
}
