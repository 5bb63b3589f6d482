/*
 * Bridges interpreted code and host reflection. Ref stands in for a by-ref or out argument passed
 * to a host method. It records where the value lives (an object's field, an array slot or an
 * interpreter stack slot) and reads or writes through that location. Helper converts interpreter
 * values to host types before host calls, maps primitive types to codes, compares parameter type
 * lists, builds attribute objects and creates host instances. CuaMethod wraps a Cecil method
 * definition and, on its first Init, decodes the IL into OpCode records whose operands are already
 * resolved into types, fields, methods, constants and instruction indexes. CuaProperty routes
 * property reads and writes through its accessor CuaMethods via Env.Call.
 */
using System;

namespace VM
{
	/// <summary>
	/// 为C#方法提供的Out和Ref参数的引用类型的替代类型
	/// </summary>
    internal class Ref
	{
        /// <summary>
        /// Chooses which of self, field and index SetValue, Get and GetValue consult. The three
        /// Alloc methods are the only places that set it.
        /// </summary>
        RefType type;
        //类型为Array时
        //它是array对象实例
        //类型为Field时
        //它是self对象实例
        //类型为Stack时
        //它是stack对象实例
        object self;
        //类型为Field时
        //self的属性
        IFieldDirectVisit field;
        //类型为Array时
        //这是索引值
        //类型为Stack时
        //这是stack索引值
        int index;
		/// <summary>
		/// 用于赋值所用的辅助属性
		/// </summary>
		System.Array array { get { return (System.Array)self; } }

		/// <summary>
		/// Private, so every Ref comes from an Alloc method, which pairs the kind with the members
		/// that kind needs.
		/// </summary>
		Ref() { }

        /// <summary>
        /// A field reference needs both the field accessor and the object passed to it on every
        /// read and write.
        /// </summary>
        internal static Ref Alloc(IFieldDirectVisit field, object self)
        {
            Ref r = new Ref();
            r.type = RefType.Field;
            r.self = self;
            r.field = field;
            return r;
        }

        /// <summary>
        /// Keeps the array and the element index. The index is checked by System.Array only when
        /// the element is read or written.
        /// </summary>
        internal static Ref Alloc(System.Array array, int index)
        {
            Ref r = new Ref();
            r.type = RefType.Array;
            r.self = array;
            r.index = index;
            return r;
        }

        /// <summary>
        /// A stack reference stores only the slot index. The Stack itself is supplied on each read
        /// or write, so self stays null for this kind.
        /// </summary>
        internal static Ref Alloc(int index) {
            Ref r = new Ref();
            r.type = RefType.Stack;
            r.index = index;
            return r;
        }

        /// <summary>
        /// 设置引用类型指向的值
        /// </summary>
        /// <param name="stack">Stack对象，可为NULL</param>
        /// <param name="value">值对象</param>
        internal void SetValue(Stack stack, StackObject value)
        {
            // Field and Array kinds ignore stack, so a null Stack is fine for them; only the Stack
            // kind dereferences it. A type matching no case leaves the target unchanged rather
            // than throwing.
            switch (type) {
                case RefType.Field:
                    field.__SetValue(self, value);
                    break;
                case RefType.Array:
                    // Arrays hold host objects, so the StackObject is unwrapped with
                    // GetValue(false) before being stored at index.
                    array.SetValue(value.GetValue(false), index);
                    break;
                case RefType.Stack:
                    stack.SetStack(index, value);
                    break;
            }
        }

        /// <summary>
        /// 获取引用类型指向的值
        /// </summary>
        /// <param name="stack">Stack对象，可为NULL</param>
        /// <returns></returns>
        StackObject Get(Stack stack)
        {
            // Returns the target as a StackObject. Field and stack values come back as stored,
            // while an array element is wrapped in a new StackObject. The typed getters below all
            // go through here.
            switch (type)
            {
                case RefType.Field:
                    return field.__GetValue(self);
                case RefType.Array:
                    return new StackObject(array.GetValue(index));
                case RefType.Stack:
                    // Needs a non-null stack; the allowance for null in the summary holds only for
                    // the other two kinds.
                    return stack.GetStack(index);
                default:
                    throw new InvalidOperationException();
            }
        }

		/// <summary>
        /// 获取引用类型指向的32位整数类型的值
		/// </summary>
		/// <param name="stack">Stack对象，可为NULL</param>
		/// <returns></returns>
        public int GetIV(Stack stack)
		{
            // The typed getters share Get and differ only in which StackObject member they read
            // (I, L, F or D), so the caller must pick the one matching the value stored at the
            // target.
            return Get(stack).I;
		}

        /// <summary>
        /// 获取引用类型指向的64位整数类型的值
        /// </summary>
        /// <param name="stack">Stack对象，可为NULL</param>
        /// <returns></returns>
        public long GetLV(Stack stack)
		{
            return Get(stack).L;
		}

		/// <summary>
        /// 获取引用类型指向的单精度32位浮点类型的值
		/// </summary>
		/// <param name="stack">Stack对象，可为NULL</param>
		/// <returns></returns>
        public float GetFV(Stack stack)
		{
            return Get(stack).F;
		}

        /// <summary>
        /// 获取引用类型指向的双精度64位浮点类型的值
        /// </summary>
        /// <param name="stack">Stack对象，可为NULL</param>
        /// <returns></returns>
        public double GetDV(Stack stack)
		{
            return Get(stack).D;
		}

		/// <summary>
		/// 获取引用类型指向的值
		/// </summary>
		/// <param name="stack">Stack对象，可为NULL</param>
		/// <returns></returns>
        public object GetValue(Stack stack)
		{
            // Returns a host object rather than a StackObject. Field and stack values are
            // unwrapped with GetValue(true), while array elements are returned as the array holds
            // them, with no StackObject round trip.
            switch (type) {
                case RefType.Field:
                    return field.__GetValue(self).GetValue(true);
                case RefType.Array:
                    return array.GetValue(index);
                case RefType.Stack:
                    return stack.GetStack(index).GetValue(true);
                default:
                    throw new InvalidOperationException();
            }
		}
	}

	public static class Helper {
        /// <summary>
        /// Primitive codes as returned by GetPrimitiveCode. ToSystemObj switches on these codes.
        /// </summary>
        public const uint _Unknown = 0;
        public const uint _Boolean = 1;
        public const uint _Byte = 2;
        public const uint _SByte = 3;
        public const uint _Char = 4;
        public const uint _Int16 = 5;
        public const uint _UInt16 = 6;
        public const uint _Int32 = 7;
        public const uint _UInt32 = 8;
        public const uint _Int64 = 9;
        public const uint _UInt64 = 10;
        public const uint _Single = 11;
        public const uint _Double = 12;
        /// <summary>
        /// Not registered in m_primitiveCaches, so GetPrimitiveCode never returns this code.
        /// </summary>
        public const uint _BoxValueType = 15;
        /// <summary>
        /// IL metadata names for instance constructors and type initializers.
        /// </summary>
        public const string ctor = ".ctor";
        public const string cctor = ".cctor";

        /// <summary>
        /// Shared zero-length arrays, so empty results need no allocation; both MakeParameters
        /// overloads return NullTypes when there are no arguments.
        /// </summary>
        public static readonly global::VM.IType[] NullTypes = new global::VM.IType[0];
        public static readonly object NullObj = new object();
        public static readonly object[] NullObjs = new object[0];
        internal static readonly global::VM.IMethod[] NullMethods = new IMethod[0];

        /// <summary>
        /// Maps each of the twelve host primitive types, from Boolean to Double, to its code.
        /// Filled once in the static constructor and only read by GetPrimitiveCode afterwards.
        /// </summary>
        static System.Collections.Generic.Dictionary<Type, uint> m_primitiveCaches;

        /// <summary>
        /// Scripts hold reflection objects as the interpreter's wrappers (typeof gives an IType,
        /// GetFields an IField[], ...), so host generics and arrays over those types are made over
        /// the wrappers, and signatures compare the two (and arrays of them) as the same.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<Type, Type> m_wrappers = new System.Collections.Generic.Dictionary<Type, Type> {
            { typeof(Type), typeof(IType) }, { typeof(System.Reflection.FieldInfo), typeof(IField) },
            { typeof(System.Reflection.MethodInfo), typeof(IMethod) }, { typeof(System.Reflection.PropertyInfo), typeof(IProperty) } };
        /// <summary>
        /// Example: Type[] becomes IType[] and FieldInfo[][] becomes IField[][] by recursing on the
        /// element type. A multi-dimensional array such as Type[,] is not rank 1 and is returned
        /// unchanged. Lookup is by exact type, so any type other than the four keys comes back as
        /// itself.
        /// </summary>
        internal static Type ScriptSide(Type t) {
            Type w;
            if (t.IsArray && t.GetArrayRank() == 1)
                return ScriptSide(t.GetElementType()).MakeArrayType();
            return m_wrappers.TryGetValue(t, out w) ? w : t;
        }
        
        /// <summary>
        /// Runs before the first use of Helper's static members, so GetPrimitiveCode always sees
        /// the full table.
        /// </summary>
        static Helper() {
            m_primitiveCaches = new System.Collections.Generic.Dictionary<Type, uint>();
            m_primitiveCaches.Add(typeof(Boolean), _Boolean);
            m_primitiveCaches.Add(typeof(Byte), _Byte);
            m_primitiveCaches.Add(typeof(SByte), _SByte);
            m_primitiveCaches.Add(typeof(Char), _Char);
            m_primitiveCaches.Add(typeof(Int16), _Int16);
            m_primitiveCaches.Add(typeof(UInt16), _UInt16);
            m_primitiveCaches.Add(typeof(Int32), _Int32);
            m_primitiveCaches.Add(typeof(UInt32), _UInt32);
            m_primitiveCaches.Add(typeof(Int64), _Int64);
            m_primitiveCaches.Add(typeof(UInt64), _UInt64);
            m_primitiveCaches.Add(typeof(Single), _Single);
            m_primitiveCaches.Add(typeof(Double), _Double);
        }

        /// <summary>
        /// A missing type leaves code at 0, which is _Unknown. For example, typeof(int) gives 7
        /// (_Int32), while typeof(string) or typeof(IntPtr) gives 0.
        /// </summary>
        public static uint GetPrimitiveCode(Type t) {
            uint code = 0U;
            m_primitiveCaches.TryGetValue(t, out code);
            return code;
        }

        /// <summary>
        /// Builds the IType list for actual arguments. A script object contributes its interpreter
        /// type and anything else the env type of its runtime class, so the result reflects runtime
        /// rather than declared types. Each element must be non-null, because GetType is called on
        /// it.
        /// </summary>
        public static IType[] MakeParameters(Env env, params object[] args) {
            if (args.Length == 0)
                return NullTypes;
            IType[] parameters = new IType[args.Length];
            for (int i = 0; i < args.Length; i++) {
                CuaInstance ins = args[i] as CuaInstance;
                if (ins != null) {
                    parameters[i] = ins.type;
                } else {
                    parameters[i] = env.GetType(args[i].GetType());
                }
            }
            return parameters;
        }

        /// <summary>
        /// Maps the declared parameter types of a host method or constructor, in order, through
        /// env.GetType. A method with no parameters yields the shared NullTypes.
        /// </summary>
        public static IType[] MakeParameters(Env env, System.Reflection.MethodBase method) {
            var ps = method.GetParameters();
            if (ps.Length == 0)
                return NullTypes;
            IType[] a = new IType[ps.Length];
            for (int i = 0; i < ps.Length; i++) {
                a[i] = env.GetType(ps[i].ParameterType);
            }
            return a;
        }

        /// <summary>
        /// Positional comparison by reference. IType is an interface, so != here is identity, and a
        /// match needs the very same IType objects in the same order. Differing counts fail before
        /// any element is examined.
        /// </summary>
        internal static bool ArgTypesMatch(System.Collections.Generic.IList<IType> mparams, System.Collections.Generic.IList<IType> rargs) {
            if (mparams.Count == rargs.Count) {
                for (int i = 0; i < rargs.Count; i++) {
                    if (rargs[i] != mparams[i]) return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts an interpreter value to the host type a reflection call expects. Null passes
        /// through. A by-ref target is first dereferenced through its Ref against the current
        /// context stack and converted to the element type. The checks then run in order: exact
        /// type, enum, primitive, System.Type and script instance, and otherwise the value is
        /// returned unchanged.
        /// </summary>
        public static object ToSystemObj(Env env, object obj, Type to) {
            if (obj == null)
                return null;
            if (to.IsByRef) {
                to = to.GetElementType();
                // For a by-ref parameter, obj must be the Ref created for it. The value read here
                // is what gets converted, not the Ref.
                obj = (obj as Ref).GetValue(env.context.stack);
                if (obj == null)
                    return null;
            }
            Type objType = obj.GetType();
            if (objType == to)
                return obj;
            if (to.IsEnum) {
                // Enum.ToObject accepts an integral value; for example, int 2 becomes the enum
                // value numbered 2, boxed as the enum type.
                return Enum.ToObject(to, obj);
            }
            if (to.IsPrimitive) {
                // Each case converts with Convert, which throws OverflowException when the value
                // is out of range, for example int 300 to Byte. The unsigned 16-, 32- and 64-bit
                // targets go through the signed conversion and then a cast, so the source must
                // first fit the signed type.
                switch (Helper.GetPrimitiveCode(to)) {
                    case _Boolean:
                        // True only when the integer value is exactly 1: 1 gives true, while 0 and
                        // 2 give false.
                        return Convert.ToInt32(obj) == 1;
                    case _SByte:
                        return Convert.ToSByte(obj);
                    case _Byte:
                        return Convert.ToByte(obj);
                    case _Char:
                        return Convert.ToChar(obj);
                    case _Int16:
                        return Convert.ToInt16(obj);
                    case _UInt16:
                        return (UInt16)Convert.ToInt32(obj);
                    case _Int32:
                        return Convert.ToInt32(obj);
                    case _UInt32:
                        return (UInt32)Convert.ToInt32(obj);
                    case _Int64:
                        return Convert.ToInt64(obj);
                    case _UInt64:
                        return (UInt64)Convert.ToInt64(obj);
                    case _Single:
                        return Convert.ToSingle(obj);
                    case _Double:
                        return Convert.ToDouble(obj);
                    // Primitive types with no code, such as IntPtr, pass through unchanged.
                    default:
                        return obj;
                }
            }
            // A host Type is kept as it is. Otherwise obj is taken as an IType and its host type
            // is passed, matching the wrapper mapping in m_wrappers.
            if (to == typeof(Type)) {
                if (obj is Type)
                    return obj;
                else
                    return (obj as IType).type;
            }
            CuaInstance ins = obj as CuaInstance;
            if (ins != null) {
                // Script instances are converted by Env.Cross for the target type.
                return Env.Cross(ins, to);
            }
            return obj;
        }

        /// <summary>
        /// Gives copy semantics where value types need them. Script value types are deep-cloned,
        /// and host value types are copied via the method Env.GetMemberwiseClone returns. Reference
        /// types of either kind come back as the same object, and null stays null.
        /// </summary>
        internal static object PerformMemberwiseClone(object target) {
            if (target == null) {
                return target;
            }
            CuaInstance ins = target as CuaInstance;
            if (ins != null) {
                if (ins.type.IsValueType) {
                    return ins.DeepClone();
                } else {
                    return ins;
                }
            } else {
                Type type = target.GetType();
                if (type.IsValueType) {
                    var m = Env.GetMemberwiseClone(type);
                    return m.Invoke(target, null);
                }
                return target;
            }
        }

        /// <summary>
        /// Walks the class and each base class, checking every interface and recursing into that
        /// interface's own interfaces. A type is not counted as implementing itself: (IEnumerable,
        /// IEnumerable) is false, while (IEnumerable, List&lt;int&gt;) is true. A null child gives
        /// false.
        /// </summary>
        public static bool ImplementInterface(Type rootInterface, Type child) {
            for (; child != null; child = child.BaseType) {
                var interfaces = child.GetInterfaces();
                if (interfaces != null) {
                    for (int i = 0; i < interfaces.Length; i++) {
                        if (interfaces[i] == rootInterface)
                            return true;
                        if (ImplementInterface(rootInterface, interfaces[i]))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True for the same type or a strict subclass. IsSubclassOf does not consider interfaces;
        /// ImplementInterface covers those.
        /// </summary>
        public static bool ImplementBase(Type rootBase, Type child) {
            return rootBase == child || child.IsSubclassOf(rootBase);
        }

        /// <summary>
        /// Turns a Cecil attribute record into a live object. A script attribute type becomes a
        /// CuaInstance built from the record. A host type is constructed with the recorded
        /// constructor argument values, in order.
        /// </summary>
        internal static object Make(Env env, Mono.Cecil.CustomAttribute a) {
            object instance = null;
            IType atType = env.GetType(a.AttributeType); //CUA下的自定义属性不支持泛型
            CuaType t = atType as CuaType;
            if (t != null) {
                instance = new CuaInstance(t, a);
            } else {
                if (a.HasConstructorArguments) {
                    object[] _params = new object[a.ConstructorArguments.Count];
                    for (int j = 0; j < a.ConstructorArguments.Count; j++) {
                        _params[j] = a.ConstructorArguments[j].Value;
                    }
                    instance = ActivatorCreateInstance(atType as ISysType, _params);
                }
                else {
                    instance = ActivatorCreateInstance(atType as ISysType);
                }
            }
            if (a.HasProperties) {
                for (int j = 0; j < a.Properties.Count; j++) {
                    Mono.Cecil.CustomAttributeNamedArgument namedArg = a.Properties[j];
                    // Named properties are assigned after construction, so a value set here
                    // replaces whatever the constructor stored. The lookup spans public,
                    // non-public, static and instance members.
                    atType.GetProperty(namedArg.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .SetValue(instance, namedArg.Argument.Value);
                }
            }
            return instance;
        }

        /// <summary>
        /// Builds names such as Name&lt;X,Y&gt; from fullName and each argument's fullName. The
        /// shared StringBuilder is cleared first, so its earlier contents are lost. With no
        /// arguments, sb is untouched and fullName is returned as it is.
        /// </summary>
        internal static string GetTypeName(System.Text.StringBuilder sb, string fullName, System.Collections.Generic.IList<IType> gargs) {
            if (gargs.Count > 0) {
                sb.Length = 0;
                sb.Append(fullName);
                for (int i = 0; i < gargs.Count; i++) {
                    if (i == 0) sb.Append('<');
                    sb.Append(gargs[i].fullName);
                    sb.Append(i == gargs.Count - 1 ? '>' : ',');
                }
                return sb.ToString();
            } else {
                return fullName;
            }
        }

        internal static object ActivatorCreateInstance(Type type) {
            return Activator.CreateInstance(type);
        }

        internal static object ActivatorCreateInstance(Type type, params object[] args) {
            return Activator.CreateInstance(type, args);
        }

        /// <summary>
        /// Both ISysType overloads create the host object from type.type. When the type is a
        /// SysTypeSpecify, they wrap the object in a CuaInstance carrying that type; otherwise the
        /// bare host object is returned.
        /// </summary>
        internal static object ActivatorCreateInstance(ISysType type) {
            var obj = Activator.CreateInstance(type.type);
            var specify = type as SysTypeSpecify;
            if (specify != null) {
                return new CuaInstance(specify, obj);
            }
            return obj;

        }

        internal static object ActivatorCreateInstance(ISysType type, params object[] args) {
            var obj = Activator.CreateInstance(type.type, args);
            var specify = type as SysTypeSpecify;
            if (specify != null) {
                return new CuaInstance(specify, obj);
            }
            return obj;
        }
    }

    /// <summary>
    /// Interpreter method backed by a Cecil definition. Init decodes its IL lazily into opCodes,
    /// with addr mapping IL offsets to list positions.
    /// </summary>
    internal class CuaMethod : IMethod {
        public Mono.Cecil.MethodDefinition def { get { return m_def; } }
        private string m_name;
        private Mono.Cecil.MethodDefinition m_def;
        private CuaType m_declareType;
        private MethodTypes m_mtypes;
        private bool m_init;

        #region IMethodReference
        public string name{ get{ return m_name; } }
        public bool isStatic { get { return def.IsStatic; } }
        public bool isPrivate { get { return m_def.IsPrivate; } }
        public bool isPublic { get { return m_def.IsPublic; } }
        public IType declareType { get { return m_declareType; } }
        public MethodTypes mtypes { get { return m_mtypes; } }
        /// <summary>
        /// Cecil's Parameters excludes the implicit this, so instance methods report only their
        /// declared parameters.
        /// </summary>
        public int paramscount { get { return def.Parameters.Count; } }
        public Mono.Cecil.Cil.MethodBody body { get { return def.Body; } }
        #endregion

        /// <summary>
        /// Appends the generic arguments by short name, as in Select&lt;Int32,String&gt;; a
        /// non-generic method returns just its name.
        /// </summary>
        public override string ToString() {
            if (m_mtypes.gargs.Length != 0) {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(m_name).Append('<');
                for (int i = 0; i < m_mtypes.gargs.Length; i++) {
                    sb.Append(m_mtypes.gargs[i].name).Append(i == m_mtypes.gargs.Length - 1 ? '>' : ',');
                }
                return sb.ToString();
            }
            return m_name;
        }

        /// <summary>
        /// One decoded IL instruction. addr is its IL byte offset, code is its opcode, url and
        /// debugline give its source position, and the Token fields hold its operand already
        /// converted into the form that opcode needs.
        /// </summary>
        public class OpCode {
            public int addr;
            public Mono.Cecil.Cil.Code code;
            public string url;

            #region params
            internal object TokenUnknown;
            internal IType TokenType;
            internal IMethod TokenMethod;
            internal IFieldDirectVisit TokenField;
            internal string TokenStr;
            internal int[] TokenSwitchAddr;
            internal int TokenInteger;
            internal long TokenLong;
            internal float TokenSingle;
            internal double TokenDouble;
            #endregion

            public override string ToString() {
                return "IL_" + addr.ToString("X04") + " " + code;
            }

            /// <summary>
            /// Must run only after every instruction of body is in body.addr, because branch and
            /// switch targets, including forward ones, are looked up by IL offset. Init guarantees
            /// this by decoding in two passes.
            /// </summary>
            public void InitToken(Context context, CuaMethod body, object operand) {
                switch (code) {
                    case Mono.Cecil.Cil.Code.Br:
                    case Mono.Cecil.Cil.Code.Br_S:
                    case Mono.Cecil.Cil.Code.Leave:
                    case Mono.Cecil.Cil.Code.Leave_S:
                    case Mono.Cecil.Cil.Code.Brfalse:
                    case Mono.Cecil.Cil.Code.Brfalse_S:
                    case Mono.Cecil.Cil.Code.Brtrue:
                    case Mono.Cecil.Cil.Code.Brtrue_S:
                    case Mono.Cecil.Cil.Code.Beq:
                    case Mono.Cecil.Cil.Code.Beq_S:
                    case Mono.Cecil.Cil.Code.Bge:
                    case Mono.Cecil.Cil.Code.Bge_S:
                    case Mono.Cecil.Cil.Code.Bge_Un:
                    case Mono.Cecil.Cil.Code.Bge_Un_S:
                    case Mono.Cecil.Cil.Code.Bgt:
                    case Mono.Cecil.Cil.Code.Bgt_S:
                    case Mono.Cecil.Cil.Code.Bgt_Un:
                    case Mono.Cecil.Cil.Code.Bgt_Un_S:
                    case Mono.Cecil.Cil.Code.Ble:
                    case Mono.Cecil.Cil.Code.Ble_S:
                    case Mono.Cecil.Cil.Code.Ble_Un:
                    case Mono.Cecil.Cil.Code.Ble_Un_S:
                    case Mono.Cecil.Cil.Code.Blt:
                    case Mono.Cecil.Cil.Code.Blt_S:
                    case Mono.Cecil.Cil.Code.Blt_Un:
                    case Mono.Cecil.Cil.Code.Blt_Un_S:
                    case Mono.Cecil.Cil.Code.Bne_Un:
                    case Mono.Cecil.Cil.Code.Bne_Un_S:
                        // Branch targets become indexes into opCodes, so the interpreter can jump
                        // without searching. For example, a jump to the instruction at offset 0x1A
                        // that is the seventh in the body gives TokenInteger 6.
                        TokenInteger = body.addr[((Mono.Cecil.Cil.Instruction)operand).Offset];
                        break;
                    case Mono.Cecil.Cil.Code.Constrained:
                    case Mono.Cecil.Cil.Code.Box:
                    case Mono.Cecil.Cil.Code.Castclass:
                    case Mono.Cecil.Cil.Code.Ldobj:
                    case Mono.Cecil.Cil.Code.Newarr:
                    case Mono.Cecil.Cil.Code.Initobj:
                    case Mono.Cecil.Cil.Code.Isinst:
                    case Mono.Cecil.Cil.Code.Stobj:
                    case Mono.Cecil.Cil.Code.Unbox:
                    case Mono.Cecil.Cil.Code.Unbox_Any:
                        // Type operands are resolved through DynamicType, with the owning method
                        // passed in as context.
                        TokenType = context.env.DynamicType(operand as Mono.Cecil.TypeReference, body);
                        break;
                    case Mono.Cecil.Cil.Code.Stfld:
                    case Mono.Cecil.Cil.Code.Ldflda:
                    case Mono.Cecil.Cil.Code.Ldfld:
                    case Mono.Cecil.Cil.Code.Stsfld:
                    case Mono.Cecil.Cil.Code.Ldsfld:
                    case Mono.Cecil.Cil.Code.Ldsflda:
                        // Field operands are resolved once and cast to IFieldDirectVisit, the same
                        // interface Ref uses to read and write fields.
                        TokenField = (IFieldDirectVisit)context.GetField(operand as Mono.Cecil.FieldReference, body);
                        break;
                    case Mono.Cecil.Cil.Code.Call:
                    case Mono.Cecil.Cil.Code.Callvirt:
                    case Mono.Cecil.Cil.Code.Newobj:
                    case Mono.Cecil.Cil.Code.Ldftn:
                    case Mono.Cecil.Cil.Code.Ldvirtftn:
                        // Method operands for calls, object creation and function pointers are
                        // resolved once here rather than on each execution.
                        TokenMethod = context.GetMethod(operand as Mono.Cecil.MethodReference, body);
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4:
                        TokenInteger = (int)operand;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_S:
                        // The short form's operand is an sbyte, so the cast keeps the sign: an
                        // operand of -5 loads -5.
                        TokenInteger = (sbyte)operand;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_M1:
                        // The ldc.i4 shortcut opcodes carry their constant in the opcode itself.
                        // It is written out here so that every integer load reads TokenInteger in
                        // the same way.
                        TokenInteger = -1;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_0:
                        TokenInteger = 0;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_1:
                        TokenInteger = 1;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_2:
                        TokenInteger = 2;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_3:
                        TokenInteger = 3;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_4:
                        TokenInteger = 4;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_5:
                        TokenInteger = 5;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_6:
                        TokenInteger = 6;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_7:
                        TokenInteger = 7;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I4_8:
                        TokenInteger = 8;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_I8:
                        TokenLong = (long)operand;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_R4:
                        TokenSingle = (float)operand;
                        break;
                    case Mono.Cecil.Cil.Code.Ldc_R8:
                        TokenDouble = (double)operand;
                        break;
                    case Mono.Cecil.Cil.Code.Ldstr:
                        TokenStr = (string)operand;
                        break;
                    // Likewise, ldloc.0 to ldloc.3 encode the local index in the opcode.
                    case Mono.Cecil.Cil.Code.Ldloc_0:
                        TokenInteger = 0;
                        break;
                    case Mono.Cecil.Cil.Code.Ldloc_1:
                        TokenInteger = 1;
                        break;
                    case Mono.Cecil.Cil.Code.Ldloc_2:
                        TokenInteger = 2;
                        break;
                    case Mono.Cecil.Cil.Code.Ldloc_3:
                        TokenInteger = 3;
                        break;
                    case Mono.Cecil.Cil.Code.Ldloc:
                    case Mono.Cecil.Cil.Code.Ldloc_S:
                    case Mono.Cecil.Cil.Code.Ldloca:
                    case Mono.Cecil.Cil.Code.Ldloca_S:
                    case Mono.Cecil.Cil.Code.Stloc:
                    case Mono.Cecil.Cil.Code.Stloc_S:
                        // The explicit local forms take the index from the VariableDefinition,
                        // covering load, address-of and store.
                        TokenInteger = (operand as Mono.Cecil.Cil.VariableDefinition).Index;
                        break;
                    case Mono.Cecil.Cil.Code.Ldarg:
                    case Mono.Cecil.Cil.Code.Ldarg_S:
                    case Mono.Cecil.Cil.Code.Ldarga:
                    case Mono.Cecil.Cil.Code.Ldarga_S:
                    case Mono.Cecil.Cil.Code.Starg:
                    case Mono.Cecil.Cil.Code.Starg_S:
                        // The argument index comes from ParameterDefinition.Index, the parameter's
                        // position in the declared list.
                        TokenInteger = (operand as Mono.Cecil.ParameterDefinition).Index;
                        break;
                    case Mono.Cecil.Cil.Code.Switch:
                        Mono.Cecil.Cil.Instruction[] ins = operand as Mono.Cecil.Cil.Instruction[];
                        // Each switch case maps to an instruction index the same way a single
                        // branch does, keeping the table order.
                        TokenSwitchAddr = new int[ins.Length];
                        for (int i = 0; i < ins.Length; i++) {
                            TokenSwitchAddr[i] = body.addr[ins[i].Offset];
                        }
                        break;
                    case Mono.Cecil.Cil.Code.Ldtoken:
                    default:
                        // Ldtoken and every opcode not listed keep the raw Cecil operand, or null
                        // for opcodes that have none.
                        TokenUnknown = operand;
                        break;
                }
            }

            /// <summary>
            /// -1 means no sequence point was seen at or before this instruction.
            /// </summary>
            public int debugline = -1;
        }

        /// <summary>
        /// Decoded instructions in body order. Init fills it, so it stays empty until Init runs.
        /// </summary>
        public System.Collections.Generic.List<OpCode> opCodes = new System.Collections.Generic.List<OpCode>();
        /// <summary>
        /// Maps an IL byte offset to a position in opCodes; InitToken uses it to turn branch
        /// targets into indexes.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int> addr = new System.Collections.Generic.Dictionary<int, int>();

        /// <summary>
        /// Only stores the definition; decoding waits for Init.
        /// </summary>
        public CuaMethod(CuaType declareType, Mono.Cecil.MethodDefinition mdef, MethodTypes mtypes) {
            m_def = mdef;
            m_declareType = declareType;
            m_name = m_def.Name;
            m_mtypes = mtypes;
            m_init = false;
        }

        /// <summary>
        /// A generic instance is resolved to its open definition, and the concrete generic
        /// arguments are kept in mtypes.
        /// </summary>
        public CuaMethod(CuaType declareType, Mono.Cecil.GenericInstanceMethod mdef, MethodTypes mtypes) : this(declareType, mdef.Resolve(), mtypes) { }

        /// <summary>
        /// Builds a fresh object through Helper.Make for each attribute whose type is the identical
        /// requested IType, so each call returns new instances.
        /// </summary>
        public object[] GetCustomAttributes(IType type, bool inherit) {
            System.Collections.Generic.List<object> _list = new System.Collections.Generic.List<object>();
            for (int i = 0; i < m_def.CustomAttributes.Count; i++) {
                var a = m_def.CustomAttributes[i];
                if (type == m_declareType.env.GetType(a.AttributeType)) {
                    _list.Add(Helper.Make(type.env, a));
                }
            }
            return _list.ToArray();
        }

        /// <summary>
        /// Uses the same identity test as GetCustomAttributes but stops at the first match, without
        /// building anything.
        /// </summary>
        public bool IsDefined(IType type, bool inherit) {
            for (int i = 0; i < m_def.CustomAttributes.Count; i++) {
                var a = m_def.CustomAttributes[i];
                if (type == m_declareType.env.GetType(a.AttributeType)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// m_init is set before decoding, so a nested Init on the same method while tokens are
        /// being resolved returns at once instead of decoding twice.
        /// </summary>
        public void Init() {
            if (m_init)
                return;
            m_init = true;
            Mono.Cecil.Cil.MethodBody _body = m_def.Body;
            Mono.Cecil.Cil.MethodDebugInformation di = m_def.DebugInformation;
            Mono.Cecil.Cil.SequencePoint lastsp = null;
            // The first pass creates every OpCode and fills addr. Operands wait for the second
            // pass because branches may point forward.
            for (int i = 0; i < _body.Instructions.Count; i++) {
                var _ins = _body.Instructions[i];
                var op = new OpCode();
                op.code = _ins.OpCode.Code;
                op.addr = _ins.Offset;
                var sp = di.GetSequencePoint(_ins);
                if (sp == null) {
                    sp = lastsp;
                }
                else {
                    lastsp = sp;
                }
                if(sp != null) {
                    op.url = sp.Document.Url;
                    op.debugline = sp.StartLine;
                }
                opCodes.Add(op);
                addr[op.addr] = i;
            }
            // The second pass resolves operands, now that addr holds every offset.
            for (int i = 0; i < _body.Instructions.Count; i++) {
                var op = opCodes[i];
                var _ins = _body.Instructions[i];
                op.InitToken(declareType.env.context, this, _ins.Operand);
            }
        }
    }

	/// <summary>
	/// Script property backed by a Cecil definition. Reads and writes call its getter and setter
	/// CuaMethods through Env.Call.
	/// </summary>
	internal class CuaProperty : IProperty {

        private Env m_env;
        private Mono.Cecil.PropertyDefinition m_def;
        private IType m_propertyType;
        private CuaType m_declareType;
        private CuaMethod m_methodRead;
        private CuaMethod m_methodWrite;

        public string name { get{ return m_def.Name; } }

        public bool CanRead { get{ return m_def.GetMethod != null; } }

        public bool CanWrite { get{ return m_def.SetMethod != null; } }

        public IType propertyType { get{ return m_propertyType; } }

        public IType declareType { get{ return m_declareType; } }

        internal Mono.Cecil.PropertyDefinition definition { get { return m_def; } }

        public override string ToString() {
            return name;
        }

        public CuaProperty(Env env, CuaType declareType, Mono.Cecil.PropertyDefinition def) {
            m_env = env;
            m_declareType = declareType;
            m_def = def;
            // The property type is resolved against the declaring type's generic arguments.
            m_propertyType = declareType.env.GetType(def.PropertyType, declareType.gargs);
            // The accessors are looked up once here; a missing getter or setter leaves its field
            // null.
            if (CanRead) {
                m_methodRead = declareType.GetMethod(def.GetMethod) as CuaMethod;
            }
            if (CanWrite) {
                m_methodWrite = declareType.GetMethod(def.SetMethod) as CuaMethod;
            }
        }

        public void SetValue(object self, StackObject value) {
            // Unwraps the StackObject with GetValue(false) and passes the host value to the object
            // overload.
            SetValue(self, value.GetValue(false));
        }
    
        public void SetValue(object self, object value) {
            // Calls the setter with the value as its only argument.
            m_env.Call(m_methodWrite, self, new object[] { value });
        }

        public object GetValue(object self) {
            // Calls the getter with no argument array.
            return m_env.Call(m_methodRead, self, null);
        }

        /// <summary>
        /// Applies the same identity matching as CuaMethod.GetCustomAttributes to the property's
        /// own attributes.
        /// </summary>
        public object[] GetCustomAttributes(IType type, bool inherit) {
            System.Collections.Generic.List<object> _list = new System.Collections.Generic.List<object>();
            for (int i = 0; i < m_def.CustomAttributes.Count; i++) {
                var a = m_def.CustomAttributes[i];
                if (type == m_declareType.env.GetType(a.AttributeType)) {
                    _list.Add(Helper.Make(type.env, a));
                }
            }
            return _list.ToArray();
        }

        public bool IsDefined(IType type, bool inherit) {
            for (int i = 0; i < m_def.CustomAttributes.Count; i++) {
                var a = m_def.CustomAttributes[i];
                if (type == m_declareType.env.GetType(a.AttributeType)) {
                    return true;
                }
            }
            return false;
        }
	}
}
