/*
 * Collects general helpers: parsing decimals the same way under any culture, comparing doubles
 * within a tolerance, making backup copies under a free file name, building k-element
 * combinations, and an insertion-ordered set. TryParse depends on the lazily built number format
 * below, and CreateBackup depends on GetNonExistingFileName to pick a target that does not exist
 * yet. OrderedSet keeps a hash set and a list in step, so membership checks are hashed while
 * enumeration and indexing follow insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TELNELIX.Utils
{
    public static class MiscUtils
    {
        /// <summary>
        /// Multiply radians by this (about 57.2958) to get degrees; DegreesToRads is its inverse,
        /// so 180 degrees times DegreesToRads gives π.
        /// </summary>
        public static double RadsToDegrees = 180.0 / Math.PI;
        public static double DegreesToRads = ( 1.0 / RadsToDegrees );

        /// <summary>
        /// Tam kad visiskai aiškiai būtų naudojami taškai dešimtainėms, kad giliau nereikėtų ieškoti svaigulių priežasčių
        /// </summary>
        static NumberFormatInfo _numberFormatInfoDecimalSeparatorPoint = null;
        /// <summary>
        /// Built on first access and then reused, so every later call returns the same instance.
        /// </summary>
        public static NumberFormatInfo NumberFormatInfoDecimalSeparatorPoint
        {
            get
            {
                if ( _numberFormatInfoDecimalSeparatorPoint == null )
                {
                    // The culture's format is cloned rather than changed in place, and only the
                    // decimal separator is replaced, so the other culture settings stay as they
                    // were.
                    _numberFormatInfoDecimalSeparatorPoint = ( NumberFormatInfo ) CultureInfo.InstalledUICulture.NumberFormat.Clone();
                    _numberFormatInfoDecimalSeparatorPoint.NumberDecimalSeparator = ".";
                }
                return _numberFormatInfoDecimalSeparatorPoint;
            }
        }

        /// <summary>
        /// Every comma becomes a point before parsing, so "3,5" and "3.5" both give 3.5 whatever
        /// the machine's culture is.
        /// </summary>
        public static bool TryParse( this string s, out double result )
        {
            return double.TryParse( s.Replace( ',', '.' ), NumberStyles.Float | NumberStyles.AllowThousands, MiscUtils.NumberFormatInfoDecimalSeparatorPoint, out result );
        }

        /// <summary>
        /// The comparison is strict: with the default tolerance, 1.0 and 1.0000005 are equal, but
        /// values exactly 1e-6 apart are not.
        /// </summary>
        public static bool EqualToDouble( this double a, double b, double tolerance = 1e-6 )
        {
            return Math.Abs( a - b ) < tolerance;
        }

        /// <summary>
        /// With the default tolerance, 1.0 against 1.0000005 gives false even though 1.0 &lt;
        /// 1.0000005, because the two count as equal.
        /// </summary>
        public static bool LessAndNotEqualToDouble( this double a, double b, double tolerance = 1e-6 )
        {
            return a < b && !a.EqualToDouble( b, tolerance );
        }

        /// <summary>
        /// With the default tolerance, 0.9999995 against 1.0 gives true, because values within
        /// tolerance count as equal.
        /// </summary>
        public static bool GreaterOrEqualToDouble( this double a, double b, double tolerance = 1e-6 )
        {
            return a > b || a.EqualToDouble( b, tolerance );
        }

        /// <summary>
        /// The backup goes next to the file as "name.ext.bak", or "name.ext.bak1", "name.ext.bak2"
        /// and so on if earlier backups exist. Any exception from the copy, such as a missing
        /// source, gives false; exceptions while choosing the name are not caught here.
        /// </summary>
        public static bool CreateBackup( string path )
        {
            bool success = true;
            string bak = GetNonExistingFileName( path + ".bak", true );
            try
            {
                File.Copy( path, bak );
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <param name="desiredFileName">Tarkim, kelias iki failo PRIE failo</param>
        public static string GetNonExistingFileName( string desiredFileName, bool appendToEnd = false )
        {
            // The name is returned unchanged when no file exists at that path. Otherwise a counter
            // is tried from 1 upward: "C:\d\a.txt" becomes "C:\d\a (1).txt", then "C:\d\a
            // (2).txt"; with appendToEnd the counter goes after the extension, as in
            // "C:\d\a.txt1".
            string folder = Directory.GetParent( desiredFileName ).FullName;
            string name = Path.GetFileNameWithoutExtension( desiredFileName );
            string extension = Path.GetExtension( desiredFileName );

            string unExistingName = desiredFileName;//default if it doesn't exist
            for ( int i = 1; new FileInfo( unExistingName ).Exists; i++ )
            {
                // The candidate is rebuilt from the folder, name and extension on each pass, so
                // counters never pile up, as in "a (1) (2)".
                StringBuilder en = new StringBuilder();
                en.Append( Path.Combine( folder, name ) );
                if ( !appendToEnd )
                {
                    en.AppendFormat( " ({0})", i );
                }
                if ( !string.IsNullOrEmpty( extension ) )
                {
                    en.Append( extension );
                }
                if ( appendToEnd )
                {
                    en.Append( i );
                }
                unExistingName = en.ToString();
            }
            return unExistingName;
        }

        /// <summary>
        /// Recursive: each element is paired with every (k-1)-combination of the elements after it,
        /// so source order is kept and no set repeats. For [a, b, c] and k = 2 this gives [a, b],
        /// [a, c], [b, c]; k = 0 gives one empty list, and k greater than the count gives none.
        /// </summary>
        public static List<List<T>> Combinations<T>( this IEnumerable<T> elements, int k )
        {
            return k == 0
                ? new List<List<T>>() { new List<T>() }
                : elements.SelectMany( ( e, i ) =>
                    elements.Skip( i + 1 ).Combinations( k - 1 ).Select( c => new[] { e }.Concat( c ).ToList() ) ).ToList();
        }
    }

    /// <summary>
    /// A collection that rejects duplicates, as judged by the given comparer, and enumerates in
    /// first-insertion order.
    /// </summary>
    public class OrderedSet<T> : ICollection<T>
    {
        private readonly ISet<T> m_Set;
        private readonly List<T> m_List;

        public OrderedSet() : this( EqualityComparer<T>.Default )
        {
        }

        public OrderedSet( IEqualityComparer<T> comparer )
        {
            m_Set = new HashSet<T>( comparer );
            m_List = new List<T>();
        }

        public T this[int i]
        {
            get { return m_List[i]; }
        }

        public int Count
        {
            get { return m_Set.Count; }
        }

        void ICollection<T>.Add( T item )
        {
            Add( item );
        }

        /// <summary>
        /// A duplicate returns false and keeps its original position; the list and the set are only
        /// changed together.
        /// </summary>
        public bool Add( T item )
        {
            if ( m_Set.Contains( item ) )
                return false;

            m_List.Add( item );
            m_Set.Add( item );

            return true;
        }

        public void Clear()
        {
            m_List.Clear();
            m_Set.Clear();
        }

        /// <summary>
        /// The set is checked first, so an item that is absent leaves the list untouched. Removing
        /// from the list shifts the indexes of every later item down by one.
        /// </summary>
        public bool Remove( T item )
        {
            if ( !m_Set.Remove( item ) )
                return false;

            m_List.Remove( item );
            return true;
        }

        /// <summary>
        /// Enumerates the list, so items come in insertion order, and the set or list must not be
        /// changed during enumeration.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains( T item )
        {
            return m_Set.Contains( item );
        }

        public void CopyTo( T[] array, int arrayIndex )
        {
            m_List.CopyTo( array, arrayIndex );
        }

        public virtual bool IsReadOnly
        {
            get { return m_Set.IsReadOnly; }
        }
    }
}
