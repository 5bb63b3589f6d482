/*
 * Models one field of a script type, read from Cecil metadata, and reads and writes its value. The
 * owning type gives each field an index. Instance fields index into the object's own slot array.
 * Static fields, numbered from STATIC_IDX up, go through the type's static instance to the type's
 * static table. A negative index sends the access by name to the matching field of the object's
 * system base object. GetValue and SetValue wrap the StackObject accessors for plain objects, and
 * InitField builds the fresh value slot that holders of the field keep.
 */
namespace VM
{
    using Mono.Cecil;
    using System.Collections.Generic;
    using System.Reflection;

    class CuaField : IField, IMemberInfo, IFieldDirectVisit
    {
        /// <summary>
        /// Slot index from the owning type's layout: 0 to 0xFFFF for instance fields, STATIC_IDX
        /// and above for static ones. The CuaInstance indexer tells the two apart by that
        /// threshold.
        /// </summary>
        int m_idx;
        internal int idx { get { return m_idx; } }

        public string name
        {
            get;
            private set;
        }

        public bool isStatic
        {
            get { return definition.IsStatic; }
        }

        public bool isPrivate
        {
            get { return definition.IsPrivate; }
        }

        public bool isPublic
        {
            get { return definition.IsPublic; }
        }

        public IType fieldType
        {
            get;
            private set;
        }

        /// <summary>
        /// m_instanceType is the type whose field table holds this entry, which is the derived type
        /// even for an inherited field, and whose static instance backs static access.
        /// m_declareType is the class that declares the field.
        /// </summary>
        CuaType m_instanceType;
        CuaType m_declareType;
        Mono.Cecil.FieldDefinition m_def;

        public IType declareType
        {
            get
            {
                return m_declareType;
            }
        }

        public CuaType instanceType
        {
            get
            {
                return m_instanceType;
            }
        }

        internal FieldDefinition definition
        {
            get
            {
                return m_def;
            }
        }

        public override string ToString()
        {
            return name;
        }

        public CuaField(CuaType instanceType, CuaType declareType, Mono.Cecil.FieldDefinition def, int idx)
        {
            this.m_instanceType = instanceType;
            this.m_declareType = declareType;
            m_def = def;
            // The type is resolved with the declaring class's generic arguments, so a field of
            // type T in a generic base gets the argument bound for that base.
            this.fieldType = declareType.env.GetType(def.FieldType, declareType.gargs);
            this.name = def.Name;
            m_idx = idx;
        }

        public StackObject __GetValue(object self)
        {
            // Static fields ignore self, and reading staticInstance may first create it and run
            // the static constructor. Instance fields need self to be a CuaInstance.
            var instance = isStatic ? m_instanceType.staticInstance : self as CuaInstance;
            if (m_idx >= 0)
            {
                return instance[m_idx];
            }
            else
            {
                // The lookup includes non-public members and matches static or instance to this
                // field. It then delegates to that field's direct access on the wrapped system
                // object.
                IField fi = instance.sysBaseType.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance));
                return (fi as IFieldDirectVisit).__GetValue(instance.sysObj);
            }
        }

        public void __SetValue(object self, StackObject value)
        {
            var instance = isStatic ? m_instanceType.staticInstance : self as CuaInstance;
            if (m_idx >= 0)
            {
                instance[m_idx] = value;
            }
            else
            {
                IField fi = instance.sysBaseType.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance));
                (fi as IFieldDirectVisit).__SetValue(instance.sysObj, value);
            }
        }

        public object GetValue(object self)
        {
            // Reads through the same index path as __GetValue and unwraps the StackObject into a
            // plain object.
            return __GetValue(self).GetValue(false);
        }

        public void SetValue(object self, object value)
        {
            // Wraps the plain value in a StackObject and stores it through the same index path.
            __SetValue(self, new StackObject(value));
        }

        public object[] GetCustomAttributes(IType type, bool inherit)
        {
            var list = new List<object>();
            for (int i = 0; i < m_def.CustomAttributes.Count; i++)
            {
                var attribute = m_def.CustomAttributes[i];
                // An attribute matches only when its resolved type is the same IType object as
                // type, so derived attribute types are not counted.
                if (type == m_declareType.env.GetType(attribute.AttributeType, null))
                {
                    list.Add(Helper.Make(type.env, attribute));
                }
            }
            return list.ToArray();
        }

        public bool IsDefined(IType type, bool inherit)
        {
            for (int i = 0; i < m_def.CustomAttributes.Count; i++)
            {
                var attribute = m_def.CustomAttributes[i];
                if (type == m_declareType.env.GetType(attribute.AttributeType, null))
                {
                    return true;
                }
            }
            return false;
        }

        internal CuaFieldValue InitField()
        {
            CuaFieldValue value = new CuaFieldValue() { _debugName = name };
            // The slot is initialised for the field's type as resolved against the declaring
            // class, so its starting value fits that type.
            var ftyp = m_declareType.env.GetFieldType(definition, m_declareType);
            value.v.Init(ftyp);
            return value;
        }
    }
}
