/*
 * Edits AutoCAD's acad.pgp command alias file as an in-memory list of lines. A caller finds the
 * file, either through the host application's file search or by scanning every acad.pgp under the
 * roaming application data Autodesk folder. Load must run before any edit, because the edit
 * methods work on the loaded list. AddMissingAliases and RemoveAliases change that list and mark
 * it modified only when its line count changes, and CreateBackupAndSaveIfModified then copies the
 * old file aside and overwrites it. PerformPgpModification wraps this load, edit and save order
 * around a caller's action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Autodesk.AutoCAD.DatabaseServices;

namespace TELNELIX.Utils
{
    class PgpEditor
    {
        private const string ACAD_PGP_NAME = "acad.pgp";
        private static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();

        private string _pgpPath;
        private List<string> _pgpContent;
        /// <summary>
        /// Set by the edit methods only when the line count changes, and never cleared.
        /// </summary>
        private bool _modified;

        public PgpEditor( string pgpPath )
        {
            _pgpPath = pgpPath;
        }

        /// <summary>
        /// Any exception while searching for the file is swallowed and gives null.
        /// </summary>
        public static PgpEditor TryGetForActivePgp()
        {
            PgpEditor me = null;
            try
            {
                string acadPath = HostApplicationServices.Current?.FindFile( ACAD_PGP_NAME, null, FindFileHint.Default );
                me = new PgpEditor( acadPath );
            }
            catch ( Exception )
            {
            }

            return me;
        }

        public void Load()
        {
            _pgpContent = File.ReadAllLines( _pgpPath ).ToList();
        }

        void Save()
        {
            File.WriteAllLines( _pgpPath, _pgpContent );
        }

        /// <summary>
        /// The backup is taken before Save, so it holds the file as it was before this edit.
        /// </summary>
        public void CreateBackupAndSaveIfModified()
        {
            if ( !_modified )
            {
                return;
            }
            MiscUtils.CreateBackup( _pgpPath );
            Save();
        }

        /// <summary>
        /// Aliases are matched by the name before the first comma, ignoring case, and the command
        /// they point to is not checked. Each alias not yet present is appended in upper case, so
        /// {"ln": "line"} adds the line "LN,\t*LINE".
        /// </summary>
        public void AddMissingAliases( Dictionary<string, string> aliases )
        {
            var theseAliasStrings = new HashSet<string>( aliases.Keys, StringComparer.OrdinalIgnoreCase );

            foreach ( string existingPgpLine in _pgpContent )
            {
                var aliasStr = ParsePossibleAlias( existingPgpLine );
                if ( aliasStr != null )
                {
                    theseAliasStrings.Remove( aliasStr );
                }
            }
            var missingPgpLines = theseAliasStrings.Select( a => a.ToUpper() + ",\t*" + aliases[a].ToUpper() );
            int originalCount = _pgpContent.Count;
            _pgpContent.AddRange( missingPgpLines );
            if ( _pgpContent.Count != originalCount )
            {
                _modified = true;
            }
        }

        private string ParsePossibleAlias( string pgpLine )
        {
            int indexOfComma;
            return ParsePossibleAlias( pgpLine, out indexOfComma );
        }

        /// <summary>
        /// Returns the trimmed text before the first comma, or null if there is no comma: " L,
        /// *LINE" gives "L" with indexOfComma 2.
        /// </summary>
        private string ParsePossibleAlias( string pgpLine, out int indexOfComma )
        {
            indexOfComma = pgpLine.IndexOf( ',' );
            if ( indexOfComma < 0 )
            {
                return null;
            }
            return pgpLine.Substring( 0, indexOfComma ).Trim();
        }

        public void RemoveAliases( Dictionary<string, string> aliases )
        {
            int originalCount = _pgpContent.Count;
            for ( int i = 0; i < _pgpContent.Count; i++ )
            {
                string pgpLine = _pgpContent[i];
                int indexOfComma;
                var alias = ParsePossibleAlias( pgpLine, out indexOfComma );
                if ( alias == null )
                {
                    continue;
                }
                // Start of the command part, just past the comma.
                int iComma = indexOfComma + 1;
                // Skips lines that end at the comma. The alias lookup ignores case, as in
                // AddMissingAliases.
                var key = aliases.Keys.FirstOrDefault( k => string.Equals( k, alias, StringComparison.OrdinalIgnoreCase ) );
                if ( iComma > pgpLine.Length - 1 || key == null )
                {
                    continue;
                }
                string value = aliases[key];
                // The value only has to appear somewhere after the comma, ignoring case, so "line"
                // matches "L,\t*LINE" and also "L,\t*PLINE".
                if ( pgpLine.IndexOf( value, iComma, StringComparison.OrdinalIgnoreCase ) <= -1 )
                {
                    continue;
                }

                _pgpContent.RemoveAt( i );
                // Step back so that the line shifted into index i is checked on the next pass.
                i--;
            }

            if ( _pgpContent.Count != originalCount )
            {
                _modified = true;
            }
        }

        /// <summary>
        /// A null path means the host's active acad.pgp; a path that does not exist is ignored
        /// without error. Exceptions from Load, the action or the save reach the caller.
        /// </summary>
        public static void PerformPgpModification( string pgpPath, Action<PgpEditor> action )
        {
            PgpEditor edit = null;
            if ( pgpPath == null )
            {
                edit = TryGetForActivePgp();
            }
            else if ( File.Exists( pgpPath ) )
            {
                edit = new PgpEditor( pgpPath );
            }
            if ( edit == null )
            {
                return;
            }
            edit.Load();
            action( edit );
            edit.CreateBackupAndSaveIfModified();
        }

        public static void PerformPgpModificationOnAllAutoCadEditions( Action<PgpEditor> action )
        {
            // The list is gathered before any file is written, so backups created during the loop
            // do not change what gets visited.
            List<string> acadPgpPaths = Directory.EnumerateFiles(
                Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "Autodesk" ),
                ACAD_PGP_NAME, SearchOption.AllDirectories ).ToList();
            foreach ( string pgpPath in acadPgpPaths )
            {
                try
                {
                    PerformPgpModification( pgpPath, action );
                }
                catch ( Exception e )
                {
                    // A failure on one file is logged and the loop goes on with the rest.
                    _logger.Error( e, "Klaida redaguojant failą \"" + pgpPath + "\"" );
                }
            }
        }
    }
}
