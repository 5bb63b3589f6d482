/*
 * Represents one object of a script type at runtime, or a system value wrapped under a specified
 * system type. A script object holds one slot per instance field, in the numbering its CuaType
 * lays out. It reaches static fields through the same indexer by index range. It may also own an
 * object of its system base type, created once by CtorSysObj, on which inherited system members
 * act. It caches delegates made from its methods, resolves virtual calls against its own runtime
 * type by name and signature, and can deep-clone itself.
 */
namespace VM
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class CuaInstance
    {
        private IType m_type;
        private object m_sysObj;
        internal IType sysBaseType
        {
            get
            {
                return (type as CuaType).sysBaseType;
            }
        }
        internal object sysObj
        {
            get
            {
                return m_sysObj;
            }
        }

        public IType type
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// A shared empty array for objects with no instance fields, so they allocate no slot
        /// array. DeepClone keeps sharing it when there is nothing to copy.
        /// </summary>
        private static readonly CuaFieldValue[] NullFields = new CuaFieldValue[0];
        CuaFieldValue[] m_fields = NullFields;

        Dictionary<(IMethod, System.Type), Delegate> m_delegates = new Dictionary<(IMethod, System.Type), Delegate>();

        /// <summary>
        /// Used only by DeepClone, which sets every member itself. The field initialiser still runs
        /// here, so a clone starts with an empty delegate cache.
        /// </summary>
        CuaInstance()
        {
        }

        /// <summary>
        /// What object.ToString gives a script object natively: its type's full name.
        /// </summary>
        public override string ToString()
        {
            return m_type.fullName;
        }

        internal CuaInstance(CuaType type)
        {
            m_type = type;
            // The type hands out fresh slots, placed so that slot i belongs to the field whose idx
            // is i.
            m_fields = type.InstanceFields();
        }

        /// <summary>
        /// Builds an attribute object. Field slots are set up first, so the constructor can write
        /// to them. Then, if the attribute has constructor arguments, the .ctor whose parameters
        /// match their resolved types is called on this with the raw argument values. With no
        /// arguments, no constructor runs.
        /// </summary>
        internal CuaInstance(CuaType type, Mono.Cecil.CustomAttribute attribute)
        {
            m_type = type;

            m_fields = type.InstanceFields();
            if (attribute.HasConstructorArguments)
            {
                var types = new IType[attribute.ConstructorArguments.Count];
                var args = new object[attribute.ConstructorArguments.Count];
                for (int i = 0; i < types.Length; i++)
                {
                    var arg = attribute.ConstructorArguments[i];
                    types[i] = type.env.GetType(arg.Type, null);
                    args[i] = arg.Value;
                }

                // GetMethod with a name and argument types searches only this type, not its bases,
                // so the constructor must be declared on the attribute type itself.
                var mt = type.GetMethod(".ctor", types);
                type.env.Call(mt, this, args);
            }
        }

        /// <summary>
        /// A wrapper for a system value, with no field slots: m_fields stays the shared empty
        /// array.
        /// </summary>
        internal CuaInstance(SysTypeSpecify typeSpecify, object value)
        {
            m_type = typeSpecify;
            m_sysObj = value;
        }

        internal void CtorSysObj(params object[] args)
        {
            // Runs once. After the system object exists, later calls return at once, so only the
            // first call's args are used.
            if (sysObj != null)
                return;

            CuaType itype = type as CuaType;
            if (itype != null)
            {
                // The system base type builds the base object, with this instance passed along
                // with args. Helper.NullObj is used when there is no system base type.
                m_sysObj = itype.sysBaseType != null ? itype.sysBaseType.CreateBaseObj(this, args) : Helper.NullObj;
            }
        }

        public CuaInstance DeepClone()
        {
            // The system object is copied memberwise, and each field value through its own Clone.
            CuaInstance c = new CuaInstance() { m_type = type, m_sysObj = Helper.PerformMemberwiseClone(sysObj) };
            c.m_fields = NullFields;

            if (m_fields.Length > 0)
            {
                c.m_fields = new CuaFieldValue[m_fields.Length];
                for (int i = 0; i < m_fields.Length; i++)
                {
                    c.m_fields[i] = m_fields[i].Clone();
                }
            }
            return c;
        }

        /// <summary>
        /// An index below STATIC_IDX addresses this object's slot array. Any higher index goes to
        /// the type's static table, so instance and static fields share one access path. For
        /// example, idx 0x10002 reads static slot 2 of the type.
        /// </summary>
        internal StackObject this[int idx]
        {
            get
            {
                return idx < CuaType.STATIC_IDX ? m_fields[idx].v : (type as CuaType)[idx];
            }
            set
            {
                if (idx < CuaType.STATIC_IDX)
                {
                    m_fields[idx].v = value;
                }
                else
                {
                    (type as CuaType)[idx] = value;
                }
            }
        }

        internal Delegate GetDelegate(System.Type deleType, IMethod method)
        {
            Delegate dele = null;
            if (!m_delegates.TryGetValue((method, deleType), out dele))
            {
                // Cached per method and delegate type, so a method made into a delegate again
                // gives the same delegate (removing a handler finds the one added).
                dele = DelegateBridge.MakeDelegate(deleType, this, method);
                m_delegates[(method, deleType)] = dele;
            }

            return dele;
        }

        /// <summary>
        /// Finds the implementation of method in this object's runtime type. It searches by simple
        /// name or by the explicit-implementation name "DeclaringType.Method", with the same
        /// argument types, walking base classes (virt is true).
        /// </summary>
        internal IMethod GetMethodVirtual(IMethod method)
        {
            CuaType ctype = type as CuaType;
            var dname = method.declareType.fullName;
            // An explicit implementation of a generic interface is named as C# writes the
            // interface: Ns.IFace<Ns.Arg>.Method.
            var gargs = method.declareType.gargs;
            if (gargs != null && gargs.Count > 0 && dname.IndexOf('`') > 0)
                dname = Helper.GetTypeName(new System.Text.StringBuilder(), dname.Substring(0, dname.IndexOf('`')), gargs);
            if (ctype != null)
            {
                return ctype.FindMethod(method.name, dname + "." + method.name, method.mtypes,true);
            }
            else
            {
                // For a system runtime type, the system type's own lookup is used, with a zero
                // metadata token.
                return (type as ISysType).FindMethod(method.name, dname + "." + method.name, method.mtypes,true,Mono.Cecil.MetadataToken.Zero);
            }
        }

        /// <summary>
        /// Unwraps a SysTypeSpecify wrapper to its system object. Any other value, including script
        /// objects and null, is returned unchanged.
        /// </summary>
        public static object RetriveSpecifyValue(object value)
        {
            var cvalue = value as CuaInstance;
            return (cvalue != null && cvalue.type is SysTypeSpecify) ? cvalue.sysObj : value;
        }
    }
}
