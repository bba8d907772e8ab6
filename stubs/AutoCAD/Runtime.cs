// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Runtime): command and LISP function
// attributes, the extension interface, the host's exception and runtime classes.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        UsePickSet = 1,
        Redraw = 2,
        Session = 4,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, 0) { }

        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
            Flags = flags;
        }

        public string GlobalName { get; }

        public CommandFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    public enum ErrorStatus
    {
        /// <summary>
        /// Numbered from 0 in this order here, unlike AutoCAD's own fixed codes.
        /// </summary>
        FileSharingViolation,
        FilerError,
        InvalidExtents,
        InvalidInput,
        KeyNotFound,
        DuplicateRecordName,
        NoActiveTransactions,
        NoDatabase,
        NullObjectId,
        WasErased,
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : this(errorStatus, errorStatus.ToString()) { }

        public Exception(ErrorStatus errorStatus, string message) : base(message)
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }

    public sealed class RXClass
    {
        internal RXClass(string dxfName)
        {
            DxfName = dxfName;
        }

        public string DxfName { get; }
    }

    public abstract class RXObject : IDisposable
    {
        private static readonly Dictionary<Type, RXClass> _classes = new Dictionary<Type, RXClass>();

        /// <summary>
        /// One RXClass per type; its DXF name is the one the type declares (upper-cased type name
        /// when it declares none).
        /// </summary>
        public static RXClass GetClass(Type type)
        {
            lock (_classes)
            {
                if (!_classes.TryGetValue(type, out var cls))
                {
                    var dxf = (DxfNameAttribute)Attribute.GetCustomAttribute(type, typeof(DxfNameAttribute), false);
                    // A type without a DxfName attribute gets its upper-cased type name here,
                    // whereas AutoCAD takes the DXF name from the class its runtime registers.
                    _classes[type] = cls = new RXClass(dxf?.Name ?? type.Name.ToUpperInvariant());
                }
                return cls;
            }
        }

        /// <summary>
        /// An empty body in this stub, unlike AutoCAD, where disposing releases the wrapped native
        /// object.
        /// </summary>
        public virtual void Dispose() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class DxfNameAttribute : Attribute
    {
        public DxfNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Imported with "using static" by the plug-in; none of its members are called.
    /// </summary>
    public static class SystemObjects
    {
    }
}
