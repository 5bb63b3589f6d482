/*
 * Holds a named StackObject. Clone clones the value, and ToString prints the name, a colon and the
 * value.
 */
namespace VM {
    internal struct CuaFieldValue {
        public string _debugName;
        public StackObject v;
        public CuaFieldValue Clone() {
            return new CuaFieldValue { _debugName = _debugName, v = v.Clone()};
        }
        public override string ToString() {
            return _debugName + ":" + v.ToString();
        }
    }
}
