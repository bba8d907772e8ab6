// Stand-in for the AutoCAD .NET API: the stand-in's plain text form of a drawing, which
// Database.SaveAs writes and DocumentCollection.Open reads (and the stand-in host opens).
//
// One object a line: its type, then Property=value fields, all separated by ';' (so no value
// holds a ';'). Lines that are empty or start with '#' are skipped. Table records and multiline
// styles (LinetypeTableRecord, LayerTableRecord, TextStyleTableRecord, BlockTableRecord,
// MlineStyle, ViewportTableRecord) are found by Name, changed when the drawing already has them and
// added when not; every entity line adds an entity to model space. Fields that name another
// object (Layer, Linetype, TextStyleId, BlockTableRecord, Style, ...) give that object's name.
// Example:
//   LayerTableRecord; Name=Walls; Color=1
//   Line; Layer=Walls; Color=ByLayer; Vertices=0,0,0 10,0,0
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingFile
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Properties that name another object of the drawing, and where that object is kept.
        /// </summary>
        private static readonly Dictionary<string, Func<Database, ObjectId>> _references = new Dictionary<string, Func<Database, ObjectId>>
        {
            { "Layer", db => db.LayerTableId },
            { "Linetype", db => db.LinetypeTableId },
            { "LinetypeObjectId", db => db.LinetypeTableId },
            { "TextStyleId", db => db.TextStyleTableId },
            { "BlockTableRecord", db => db.BlockTableId },
            { "DynamicBlockTableRecord", db => db.BlockTableId },
            { "Style", db => db.MLStyleDictionaryId },
        };

        /// <summary>
        /// Where each kind of named object is kept, in the order the file lists them.
        /// </summary>
        private static readonly List<KeyValuePair<Type, Func<Database, ObjectId>>> _containers = new List<KeyValuePair<Type, Func<Database, ObjectId>>>
        {
            Kept<LinetypeTableRecord>(db => db.LinetypeTableId),
            Kept<LayerTableRecord>(db => db.LayerTableId),
            Kept<TextStyleTableRecord>(db => db.TextStyleTableId),
            Kept<BlockTableRecord>(db => db.BlockTableId),
            Kept<MlineStyle>(db => db.MLStyleDictionaryId),
            Kept<ViewportTableRecord>(db => db.ViewportTableId),
        };

        private static KeyValuePair<Type, Func<Database, ObjectId>> Kept<T>(Func<Database, ObjectId> container) =>
            new KeyValuePair<Type, Func<Database, ObjectId>>(typeof(T), container);

        private static readonly HashSet<Type> _valueTypes = new HashSet<Type>
        {
            typeof(string), typeof(bool), typeof(double), typeof(Point2d), typeof(Point3d), typeof(Vector3d), typeof(Color), typeof(List<Point3d>),
        };

        private static IEnumerable<PropertyInfo> Saved(Type type) => type.GetProperties(AllInstance)
            .Where(p => p.GetIndexParameters().Length == 0 && p.GetSetMethod(true) != null
                && (_references.ContainsKey(p.Name) || (p.PropertyType != typeof(ObjectId) && (p.PropertyType.IsEnum || _valueTypes.Contains(p.PropertyType)))))
            .OrderBy(p => p.Name == "Name" ? 0 : 1);

        internal static List<KeyValuePair<string, string>> Fields(DBObject obj)
        {
            var fields = new List<KeyValuePair<string, string>>();
            foreach (var p in Saved(obj.GetType()))
            {
                var text = Format(p.GetValue(obj));
                if (text != null)
                    fields.Add(new KeyValuePair<string, string>(p.Name, text));
            }
            return fields;
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null: return null;
                case ObjectId id: return Entity.NameOf(id);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case List<Point3d> points: return points.Count == 0 ? null : string.Join(" ", points);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Color)) return Color.Parse(text);
            if (type == typeof(List<Point3d>))
                return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => (Point3d)Parse(p, typeof(Point3d))).ToList();
            var c = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Point2d)) return new Point2d(c[0], c[1]);
            if (type == typeof(Point3d)) return new Point3d(c[0], c[1], c[2]);
            return new Vector3d(c[0], c[1], c[2]);
        }

        /// <summary>
        /// Sets the fields on an object of a database. A field that names another object finds
        /// it in that database; when source is another database, a missing one is copied from
        /// there first (and, with replace, one already there is overwritten).
        /// </summary>
        internal static void Apply(DBObject obj, IEnumerable<KeyValuePair<string, string>> fields, Database source, bool replace)
        {
            foreach (var field in fields)
            {
                var p = obj.GetType().GetProperty(field.Key, AllInstance);
                if (p == null || p.GetSetMethod(true) == null)
                    throw new Exception(ErrorStatus.InvalidInput, $"{obj.GetType().Name} has no property {field.Key}");
                if (_references.TryGetValue(field.Key, out var container))
                {
                    var id = Resolve(obj.Database, container, field.Value, source, replace);
                    p.SetValue(obj, p.PropertyType == typeof(ObjectId) ? (object)id : field.Value);
                }
                else
                {
                    p.SetValue(obj, Parse(field.Value, p.PropertyType));
                }
            }
        }

        private static ObjectId Resolve(Database db, Func<Database, ObjectId> container, string name, Database source, bool replace)
        {
            var found = Database.Container(container(db)).Find(name);
            if (source == null || source == db || (found != null && !replace))
                return found?.Id ?? throw new Exception(ErrorStatus.KeyNotFound, name);
            var original = Database.Container(container(source)).Find(name);
            if (found == null)
            {
                found = (DBObject)Activator.CreateInstance(original.GetType(), true);
                ((INamed)found).Name = name;
                Database.Container(container(db)).Insert(found);
            }
            Apply(found, Fields(original), source, replace);
            return found.Id;
        }

        internal static void Save(Database db, string path, DwgVersion version)
        {
            var lines = new List<string> { "# " + version };
            foreach (var kept in _containers)
                lines.AddRange(Database.Container(kept.Value(db)).Items.Where(o => !o.IsErased).Select(Line));
            lines.AddRange(db.ModelSpace.Entities.Where(e => !e.IsErased).Select(Line));
            File.WriteAllLines(path, lines);
        }

        private static string Line(DBObject obj) =>
            string.Join("; ", new[] { obj.GetType().Name }.Concat(Fields(obj).Select(f => f.Key + "=" + f.Value)));

        internal static Database Load(string path)
        {
            var db = new Database(true, true);
            var lines = File.ReadAllLines(path);
            for (var i = 0; i < lines.Length; i++)
            {
                var parts = lines[i].Split(';').Select(p => p.Trim()).ToList();
                if (parts[0].Length == 0 || parts[0].StartsWith("#"))
                    continue;
                try
                {
                    var type = typeof(Database).Assembly.GetType(typeof(Database).Namespace + "." + parts[0])
                        ?? throw new Exception(ErrorStatus.InvalidInput, "unknown object type " + parts[0]);
                    var fields = parts.Skip(1).Where(p => p.Length > 0).Select(p =>
                    {
                        var eq = p.IndexOf('=');
                        if (eq < 1) throw new Exception(ErrorStatus.InvalidInput, "a field without '=': " + p);
                        return new KeyValuePair<string, string>(p.Substring(0, eq).Trim(), p.Substring(eq + 1).Trim());
                    }).ToList();
                    var obj = typeof(Entity).IsAssignableFrom(type) ? NewEntity(db, type) : Named(db, type, fields);
                    Apply(obj, fields, null, false);
                }
                catch (System.Exception ex)
                {
                    throw new Exception(ErrorStatus.FilerError, $"{path}, line {i + 1}: {ex.Message}");
                }
            }
            return db;
        }

        private static DBObject NewEntity(Database db, Type type)
        {
            var entity = (Entity)Activator.CreateInstance(type, true);
            db.ModelSpace.AppendEntity(entity);
            entity.SetDatabaseDefaults();
            return entity;
        }

        private static DBObject Named(Database db, Type type, List<KeyValuePair<string, string>> fields)
        {
            var container = Database.Container(_containers.First(k => k.Key == type).Value(db));
            var name = fields.FirstOrDefault(f => f.Key == "Name").Value;
            var obj = container.Find(name);
            if (obj == null)
            {
                obj = (DBObject)Activator.CreateInstance(type, true);
                ((INamed)obj).Name = name;
                container.Insert(obj);
            }
            return obj;
        }
    }
}
