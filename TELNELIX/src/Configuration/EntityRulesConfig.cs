/*
 * Holds the entity rules of one configuration and a set of the object classes they name, built the
 * first time it is read.
 */
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

using TELNELIX.Configuration.TypeConversion;

using TELNELIX.Configuration.FilterExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace TELNELIX.Configuration
{
    public abstract class EntityRulesConfig<TRule> : Config where TRule : EntityRule
    {
        public List<TRule> Rules {get;set;}

        private HashSet<RXClass> _allDefinedObjectClasses;

        public HashSet<RXClass> AllDefinedObjectClasses
        {
            get
            {
                if (_allDefinedObjectClasses == null)
                {
                    // Built once on first access, so Rules must already be set and later changes
                    // to Rules are not reflected. Repeated classes collapse to one entry.
                    _allDefinedObjectClasses = new HashSet<RXClass>(Rules.Select(r => r.ObjectClass));
                }

                return _allDefinedObjectClasses;
            }
        }

        public override void SetRecords<TId>(List<RecordAtRow<TId>> records)
        {
            // Records that are not TRule are dropped.
            Rules = records.OfType<TRule>().ToList();
        }
    }
}
