/*
 * Wraps a host PropertyInfo as a VM property, resolving the property and declaring types at
 * construction. Reads and writes replace a CuaInstance with its sysObj. Incoming values are
 * converted to the property's host type with Helper.ToSystemObj, using the env of the declaring
 * type.
 */
using System.Reflection;

namespace VM
{
    class SysProperty : IProperty, IRedirectTypeSpecify<SysProperty>
    {
        PropertyInfo m_def = null;
        IType m_propertyType = null;
        IType m_declareType = null;

        public string name => m_def.Name;
        public bool CanRead => m_def.CanRead;
        public bool CanWrite => m_def.CanWrite;
        public IType propertyType => m_propertyType;
        public IType declareType => m_declareType;

        /// <summary>
        /// Used only by Redirect.
        /// </summary>
        SysProperty() { }

        public SysProperty(Env env, PropertyInfo property)
        {
            m_def = property;
            m_propertyType = env.GetType(m_def.PropertyType);
            m_declareType = env.GetType(m_def.DeclaringType);
        }

        /// <summary>
        /// Returns a copy that shares the PropertyInfo and property type but reports the given
        /// SysTypeSpecify as declaring type.
        /// </summary>
        SysProperty IRedirectTypeSpecify<SysProperty>.Redirect(SysTypeSpecify specify)
        {
            return new SysProperty
            {
                m_declareType = specify,
                m_def = m_def,
                m_propertyType = m_propertyType
            };
        }

        public void SetValue(object self, StackObject value)
        {
            var cua = self as CuaInstance;
            if (cua != null)
                self = cua.sysObj;
            // Numbers are converted to the property type (a double to a float property). Any other
            // VT does nothing.
            switch (value.VT)
            {
                case ValueTypes.Int:
                    m_def.SetValue(self, Helper.ToSystemObj(m_declareType.env, value.I, m_def.PropertyType));
                    break;
                case ValueTypes.Long:
                    m_def.SetValue(self, Helper.ToSystemObj(m_declareType.env, value.L, m_def.PropertyType));
                    break;
                case ValueTypes.Float:
                    m_def.SetValue(self, Helper.ToSystemObj(m_declareType.env, value.F, m_def.PropertyType));
                    break;
                case ValueTypes.Double:
                    m_def.SetValue(self, Helper.ToSystemObj(m_declareType.env, value.D, m_def.PropertyType));
                    break;
                case ValueTypes.Object:
                    m_def.SetValue(self, Helper.ToSystemObj(m_declareType.env, value.GetValue(false), m_def.PropertyType));
                    break;
            }
        }

        /// <summary>
        /// The object form passes the value straight to Helper.ToSystemObj with the property's host
        /// type, without wrapping it in a StackObject first.
        /// </summary>
        public void SetValue(object self, object value)
        {
            var cua = self as CuaInstance;
            if (cua != null)
                self = cua.sysObj;
            value = Helper.ToSystemObj(m_declareType.env, value, m_def.PropertyType);
            m_def.SetValue(self, value);
        }

        public object GetValue(object self)
        {
            var cua = self as CuaInstance;
            if (cua != null)
                self = cua.sysObj;
            // Returns the host value as it is, with no conversion back to a VM value.
            return m_def.GetValue(self);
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
