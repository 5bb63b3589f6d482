/*
 * Wraps a host FieldInfo as a VM field, resolving the field and declaring types to VM types once
 * at construction. Reads and writes replace a CuaInstance with its sysObj so that reflection acts
 * on the host object. Values travel as StackObject, and the object-typed GetValue and SetValue
 * route through the StackObject forms.
 */
using System.Reflection;

namespace VM
{
    class SysField : IField, IFieldDirectVisit, IRedirectTypeSpecify<SysField>
    {
        FieldInfo m_def = null;
        IType m_fieldType = null;
        IType m_declareType = null;

        public bool isStatic => m_def.IsStatic;
        public bool isPrivate => m_def.IsPrivate;
        public bool isPublic => m_def.IsPublic;
        public string name => m_def.Name;
        public IType fieldType => m_fieldType;
        public IType declareType => m_declareType;

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Used only by Redirect, which fills the fields itself.
        /// </summary>
        SysField() { }

        public SysField(Env env, FieldInfo field)
        {
            m_def = field;
            m_fieldType = env.GetType(field.FieldType);
            m_declareType = env.GetType(field.DeclaringType);
        }

        /// <summary>
        /// Returns a copy that shares the same FieldInfo and field type but reports the given
        /// SysTypeSpecify as its declaring type; the original is left unchanged.
        /// </summary>
        SysField IRedirectTypeSpecify<SysField>.Redirect(SysTypeSpecify specify)
        {
            return new SysField
            {
                m_declareType = specify,
                m_def = m_def,
                m_fieldType = m_fieldType
            };
        }

        public StackObject __GetValue(object self)
        {
            var cua = self as CuaInstance;
            if (cua != null)
                self = cua.sysObj;
            return new StackObject(m_def.GetValue(self));
        }

        public void __SetValue(object self, StackObject value)
        {
            var cua = self as CuaInstance;
            if (cua != null)
                self = cua.sysObj;
            // Int, Long and Object values are converted to the field's host type, with the env
            // taken from the declaring type, so an int can go into a short field. Float and Double
            // are stored as they are. Any other VT writes nothing.
            switch (value.VT)
            {
                case ValueTypes.Int:
                    m_def.SetValue(self, Helper.ToSystemObj(declareType.env, value.I, m_def.FieldType));
                    break;
                case ValueTypes.Long:
                    m_def.SetValue(self, Helper.ToSystemObj(declareType.env, value.L, m_def.FieldType));
                    break;
                case ValueTypes.Float:
                    m_def.SetValue(self, value.F);
                    break;
                case ValueTypes.Double:
                    m_def.SetValue(self, value.D);
                    break;
                case ValueTypes.Object:
                    m_def.SetValue(self, Helper.ToSystemObj(declareType.env, value.GetValue(false), m_def.FieldType));
                    break;
            }
        }

        public object GetValue(object self)
        {
            return __GetValue(self).GetValue(false);
        }

        public void SetValue(object self, object value)
        {
            __SetValue(self, new StackObject(value));
        }

        public object[] GetCustomAttributes(IType type, bool inherit)
        {
            return m_def.GetCustomAttributes(type.type, inherit);
        }

        public bool IsDefined(IType type, bool inherit)
        {
            return m_def.IsDefined(type.type, inherit);
        }
    }
}
