/*
 * Holds one value-stack slot as a struct with separate int, long, float, double and object fields
 * plus a type word, so numbers travel unboxed while host objects sit in O. Setters write the field
 * that fits the value's size and record the kind with the exact primitive code. GetValue reverses
 * this to give host code a boxed value of the right type. Clone and GetValue copy object slots
 * memberwise unless a box marker says to keep the reference. The static comparison methods switch
 * on the kind and compare only slots whose kinds match.
 */
using System;

namespace VM
{
    /// <summary>
    /// One slot of the value stack; the top byte of m_valueType holds the kind and the low 24 bits
    /// hold the exact primitive code.
    /// </summary>
    struct StackObject
    {
        /// <summary>
        /// Kinds sit in the top byte: Integer is 1 &lt;&lt; 24, Long 2 &lt;&lt; 24, and so on up to
        /// Object at 5 &lt;&lt; 24.
        /// </summary>
        public const uint Integer = 16777216u;
        public const uint Long = 33554432u;
        public const uint Float = 50331648u;
        public const uint Double = 67108864u;
        public const uint Object = 83886080u;

        /// <summary>
        /// Low bit marking a box held in a numeric slot (SetBoxEnum, Frame.Box), so null checks see
        /// an object however small the number.
        /// </summary>
        const uint Boxed = 0x800000u;

        /// <summary>
        /// The same kinds under the names Frame uses.
        /// </summary>
        public static class ValueType
        {
            public const uint Integer = StackObject.Integer;
            public const uint Long = StackObject.Long;
            public const uint Single = StackObject.Float;
            public const uint Double = StackObject.Double;
            public const uint Object = StackObject.Object;
        }

        /// <summary>
        /// Each kind has its own field rather than shared storage, and each setter writes only its
        /// own field. After a kind change the other fields, O included, keep their old contents.
        /// Only the field chosen by VT is meaningful, except that a boxed enum also reads O.
        /// </summary>
        internal int I;
        internal long L;
        internal float F;
        internal double D;
        internal object O;
        /// <summary>
        /// Type word built as kind OR an optional Boxed bit OR a low code. VT reads the kind,
        /// GetValue reads the low code, and BoxedEnum compares the whole word.
        /// </summary>
        uint m_valueType;

        public uint VT
        {
            // Masks off the low 24 bits, leaving only the kind.
            get { return m_valueType & 0xff000000; }
        }

        /// <summary>
        /// Numeric kinds print the CLR name of their storage field with the value, so a byte slot
        /// prints as System.Int32. The Object case prints the kind as a number. A word with no
        /// known kind, such as an unset slot, prints only that number, which is 0 for a default
        /// slot.
        /// </summary>
        public override string ToString()
        {
            switch (VT)
            {
                case StackObject.Integer:
                    return I.GetType().ToString() + " : " + I.ToString();
                case StackObject.Long:
                    return L.GetType().ToString() + " : " + L.ToString();
                case StackObject.Float:
                    return F.GetType().ToString() + " : " + F.ToString();
                case StackObject.Double:
                    return D.GetType().ToString() + " : " + D.ToString();
                case StackObject.Object:
                    return VT.ToString() + " : " + (O != null ? O.ToString() : "null");
            }
            return VT.ToString();
        }

        /// <summary>
        /// Truth test for conditional branches. The Boxed bit is checked before any value is read,
        /// so a boxed enum whose value is 0 is still true. Integer kinds and a word with no known
        /// kind fall through to I != 0, which makes a default slot false.
        /// </summary>
        internal bool _CheckBRTrue()
        {
            if ((m_valueType & Boxed) != 0)
                return true;
            switch (VT)
            {
                case Long:
                    return L != 0;
                case Float:
                    return F != 0;
                case Double:
                    return D != 0;
                case Object:
                    return O != null;
            }
            return I != 0;
        }

        /// <summary>
        /// Rebuilds a boxed value of the exact primitive type from the low code. Objects are
        /// memberwise cloned unless asRef is set or the slot came from SetBoxedValue, which marks
        /// it with low code 15.
        /// </summary>
        public object GetValue(bool asRef = false)
        {
            var vt = VT;
            // Clearing the Boxed bit lets a slot marked by MarkBox decode as it did before
            // marking; an Int32 slot after MarkBox still yields its int.
            var lower = m_valueType & 0x00ffffff & ~Boxed;
            switch (vt)
            {
                case StackObject.Integer:
                    switch (lower)
                    {
                        case Constant.BooleanCode:
                            return I != 0;
                        case Constant.ByteCode:
                            return (byte)I;
                        case Constant.SByteCode:
                            return (sbyte)I;
                        case Constant.CharCode:
                            return (char)I;
                        case Constant.Int16Code:
                            return (short)I;
                        case Constant.UInt16Code:
                            return (ushort)I;
                        case Constant.Int32Code:
                            return I;
                        case Constant.UInt32Code:
                            return (uint)I;
                        default:
                            return I;
                    }
                case StackObject.Long:
                    switch (lower)
                    {
                        case Constant.Int64Code:
                            return L;
                        case Constant.UInt64Code:
                            // Reverses the bit-for-bit store in SetLV(ulong): L = -1 comes back as
                            // 18446744073709551615.
                            return (ulong)L;
                        default:
                            return L;
                    }
                case StackObject.Float:
                    return F;
                case StackObject.Double:
                    return D;
                case StackObject.Object:
                    if (asRef || lower == Helper._BoxValueType)
                        return O;
                    return Helper.PerformMemberwiseClone(O);
            }
            // Reached only when the kind is none of the five, as in a default slot whose type word
            // is 0.
            return null;
        }

        /// <summary>
        /// Sets the slot to the default value of t: enums become integer 0, primitives a typed
        /// zero, other value types a fresh instance, reference types null.
        /// </summary>
        public void Init(IType t)
        {
            // Enums take the Int32 low code here, whereas SetOV stores an enum with low code 0.
            if (t.IsEnum)
            {
                SetIV(0);
            }
            else if (t.type.IsPrimitive)
            {
                switch (Helper.GetPrimitiveCode(t.type))
                {
                    case Constant.BooleanCode:
                        SetIV(false);
                        break;
                    case Constant.ByteCode:
                        SetIV((byte)0);
                        break;
                    case Constant.SByteCode:
                        SetIV((sbyte)0);
                        break;
                    case Constant.Int16Code:
                        SetIV((short)0);
                        break;
                    case Constant.UInt16Code:
                        SetIV((ushort)0);
                        break;
                    case Constant.CharCode:
                        SetIV((char)0);
                        break;
                    case Constant.Int32Code:
                        SetIV(0);
                        break;
                    case Constant.UInt32Code:
                        SetIV(0u);
                        break;
                    case Constant.Int64Code:
                        SetLV((long)0);
                        break;
                    case Constant.UInt64Code:
                        SetLV((ulong)0);
                        break;
                    case Constant.SingleCode:
                        SetFV((float)0);
                        break;
                    case Constant.DoubleCode:
                        SetDV((double)0);
                        break;
                    default:
                        // A primitive code with no case throws NotImplementedException and leaves
                        // the slot as it was.
                        throw new NotImplementedException();
                }
            }
            else
            {
                // Value types take whatever the type's InitObj builds; reference types become a
                // null object slot.
                SetOV(t.IsValueType ? t.InitObj() : null);
            }
        }

        /// <summary>
        /// A struct constructor must assign every field before calling a method, hence the zeroing
        /// before SetOV.
        /// </summary>
        public StackObject(object value)
        {
            I = 0;
            L = 0;
            F = 0;
            D = 0;
            m_valueType = 0;
            O = null;

            SetOV(value);
        }

        public void SetIV(bool value)
        {
            m_valueType = StackObject.Integer | Constant.BooleanCode;
            I = value ? 1 : 0;
        }

        public void SetIV(byte value)
        {
            m_valueType = StackObject.Integer | Constant.ByteCode;
            I = value;
        }

        public void SetIV(sbyte value)
        {
            m_valueType = StackObject.Integer | Constant.SByteCode;
            // Sign-extended into I, so sbyte -1 is held as -1, while byte, ushort and char values
            // stay non-negative.
            I = value;
        }

        public void SetIV(short value)
        {
            m_valueType = StackObject.Integer | Constant.Int16Code;
            I = value;
        }

        public void SetIV(ushort value)
        {
            m_valueType = StackObject.Integer | Constant.UInt16Code;
            I = value;
        }

        public void SetIV(char value)
        {
            m_valueType = StackObject.Integer | Constant.CharCode;
            I = value;
        }

        public void SetIV(int value)
        {
            m_valueType = StackObject.Integer | Constant.Int32Code;
            I = value;
        }

        /// <summary>
        /// Stored bit for bit, so uint 4294967295 is kept as I = -1; the unsigned compare methods
        /// cast it back.
        /// </summary>
        public void SetIV(uint value)
        {
            m_valueType = StackObject.Integer | Constant.UInt32Code;
            I = (int)value;
        }

        public void SetLV(long value)
        {
            m_valueType = StackObject.Long | Constant.Int64Code;
            L = value;
        }

        public void SetLV(ulong value)
        {
            m_valueType = StackObject.Long | Constant.UInt64Code;
            // Same bit-for-bit store as SetIV(uint): ulong 18446744073709551615 becomes L = -1.
            L = (long)value;
        }

        public void SetFV(float value)
        {
            m_valueType = StackObject.Float | Constant.SingleCode;
            F = value;
        }

        public void SetDV(double value)
        {
            m_valueType = StackObject.Double | Constant.DoubleCode;
            D = value;
        }

        /// <summary>
        /// Boxed primitives are unpacked into numeric slots and enums into plain Integer with low
        /// code 0; only other values stay as Object.
        /// </summary>
        public void SetOV(object value)
        {
            // Null takes the Object kind with low code 0, so Eq counts it equal to any Object slot
            // whose O is null.
            if (value == null)
            {
                m_valueType = StackObject.Object;
                O = value;
            }
            else
            {
                var t = value.GetType();
                if (t.IsPrimitive)
                {
                    // Each case unboxes with exactly the type its code names, so the value lands
                    // in the numeric field for its size, with float and double kept apart.
                    switch (Helper.GetPrimitiveCode(t))
                    {
                        case Constant.BooleanCode:
                            SetIV((bool)value);
                            break;
                        case Constant.ByteCode:
                            SetIV((byte)value);
                            break;
                        case Constant.SByteCode:
                            SetIV((sbyte)value);
                            break;
                        case Constant.Int16Code:
                            SetIV((short)value);
                            break;
                        case Constant.UInt16Code:
                            SetIV((ushort)value);
                            break;
                        case Constant.CharCode:
                            SetIV((char)value);
                            break;
                        case Constant.Int32Code:
                            SetIV((int)value);
                            break;
                        case Constant.UInt32Code:
                            SetIV((uint)value);
                            break;
                        case Constant.Int64Code:
                            SetLV((long)value);
                            break;
                        case Constant.UInt64Code:
                            SetLV((ulong)value);
                            break;
                        case Constant.SingleCode:
                            SetFV((float)value);
                            break;
                        case Constant.DoubleCode:
                            SetDV((double)value);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
                else if (t.IsEnum)
                {
                    // Convert.ToInt32 throws for enum values outside the int range, such as large
                    // long- or ulong-based enums.
                    m_valueType = StackObject.Integer;
                    I = Convert.ToInt32(value);
                }
                else
                {
                    // Any other value, a boxed struct included, is held by reference with low code
                    // 0, so GetValue and Clone hand back memberwise copies of it.
                    m_valueType = StackObject.Object;
                    O = value;
                }
            }
        }

        /// <summary>
        /// Kind is fixed as Integer while the low code comes from the given type.
        /// </summary>
        public void SetBoxIV(int value, Type t)
        {
            I = value;
            m_valueType = StackObject.Integer | Helper.GetPrimitiveCode(t);
        }

        public void SetBoxLV(long value, Type t)
        {
            // Same pattern as SetBoxIV for 64-bit values; the low code from t later decides
            // whether GetValue returns long or ulong.
            L = value;
            m_valueType = StackObject.Long | Helper.GetPrimitiveCode(t);
        }

        public void SetBoxFV(float value, Type type)
        {
            F = value;
            m_valueType = StackObject.Float | Constant.SingleCode;
        }

        public void SetBoxDV(double value, Type type)
        {
            D = value;
            m_valueType = StackObject.Double | Constant.DoubleCode;
        }

        public void SetBoxedValue(object value)
        {
            // Only O and the type word change, and the numeric fields keep their earlier contents.
            // The Object kind makes Eq compare the box by reference.
            O = value;
            m_valueType = StackObject.Object | Helper._BoxValueType;
        }

        /// <summary>
        /// A boxed script enum stays an Integer (host code sees the int) marked with low code 16,
        /// its script type kept in O, so ToString on the box gives the member name.
        /// </summary>
        public void SetBoxEnum(int value, IType type)
        {
            I = value;
            O = type;
            m_valueType = StackObject.Integer | Boxed | 16u;
        }

        public IType BoxedEnum
        {
            // Matches the whole word, so only a slot last written by SetBoxEnum qualifies. MarkBox
            // leaves it intact because the Boxed bit is already set.
            get { return m_valueType == (StackObject.Integer | Boxed | 16u) ? (IType)O : null; }
        }

        public void MarkBox()
        {
            // Adds only the Boxed bit: VT and the low code stay the same, so comparisons and
            // GetValue treat the value as before, while _CheckBRTrue and Gt_Un now see an object.
            m_valueType |= Boxed;
        }

        /// <summary>
        /// Object slots hold a memberwise copy after cloning, so a value type loaded twice does not
        /// share one instance; numeric slots are copied by value.
        /// </summary>
        public StackObject Clone()
        {
            if (VT == StackObject.Object)
            {
                // this is copied by value, so only the copy's O is replaced and the original slot
                // keeps its reference. A slot marked with low code 15 comes back sharing O.
                var v = this;
                v.O = GetValue();
                return v;
            }
            return this;
        }

        public override bool Equals(object obj)
        {
            // An argument that is not a StackObject, null included, is never equal.
            return obj is StackObject ? Eq(this, (StackObject)obj) : false;
        }

        /// <summary>
        /// Slots of different kinds are never equal; objects compare by reference, not by Equals.
        /// </summary>
        public static bool Eq(StackObject x, StackObject y)
        {
            // Only the kind is compared, not the low code, so bool true, int 1 and uint 1 are all
            // equal. A float NaN is not equal to itself.
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        return x.I == y.I;
                    case StackObject.Long:
                        return x.L == y.L;
                    case StackObject.Float:
                        return x.F == y.F;
                    case StackObject.Double:
                        return x.D == y.D;
                    case StackObject.Object:
                        return ReferenceEquals(x.O, y.O);
                }
            }
            return false;
        }

        public static bool NEq(StackObject x, StackObject y)
        {
            // Slots of different kinds therefore always count as not equal.
            return !StackObject.Eq(x, y);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool Gt(StackObject x, StackObject y)
        {
            // Returns x > y for matching kinds. Mismatched kinds give false, and two Object slots
            // throw NotImplementedException.
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        return x.I > y.I;
                    case StackObject.Long:
                        return x.L > y.L;
                    case StackObject.Float:
                        return x.F > y.F;
                    case StackObject.Double:
                        return x.D > y.D;
                    default:
                        throw new NotImplementedException();
                }
            }
            return false;
        }

        /// <summary>
        /// Unsigned compare: integers are reinterpreted as unsigned, so -1 is greater than 1. For
        /// objects only x being non-null matters, and a box in a numeric slot is never null.
        /// </summary>
        public static bool Gt_Un(StackObject x, StackObject y)
        {
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        return (uint)x.I > (uint)y.I;
                    case StackObject.Long:
                        return (ulong)x.L > (ulong)y.L;
                    case StackObject.Float:
                        return x.F > y.F;
                    case StackObject.Double:
                        return x.D > y.D;
                    case Object:
                        return x.O != null;
                        
                }
            }
            // Example: x from SetBoxEnum with value 0 and y a null Object slot differ in kind, and
            // x carries Boxed, so the result is true. An unmarked numeric x against an object
            // gives false.
            return (x.m_valueType & Boxed) != 0 && y.VT == Object;
        }

        public static bool GtEq(StackObject x, StackObject y)
        {
            // Returns x >= y under the same kind rules as Gt.
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        return x.I >= y.I;
                    case StackObject.Long:
                        return x.L >= y.L;
                    case StackObject.Float:
                        return x.F >= y.F;
                    case StackObject.Double:
                        return x.D >= y.D;
                    default:
                        throw new NotImplementedException();
                }
            }
            return false;
        }

        public static bool GtEq_Un(StackObject x, StackObject y)
        {
            // Integer and long operands are compared as unsigned, and float and double compare as
            // usual. Object slots throw here, unlike in Gt_Un.
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        return (uint)x.I >= (uint)y.I;
                    case StackObject.Long:
                        return (ulong)x.L >= (ulong)y.L;
                    case StackObject.Float:
                        return x.F >= y.F;
                    case StackObject.Double:
                        return x.D >= y.D;
                    default:
                        throw new NotImplementedException();
                }
            }
            return false;
        }

        public static bool Le(StackObject x, StackObject y)
        {
            // Returns x < y strictly for matching kinds; LeEq is the <= form.
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        return x.I < y.I;
                    case StackObject.Long:
                        return x.L < y.L;
                    case StackObject.Float:
                        return x.F < y.F;
                    case StackObject.Double:
                        return x.D < y.D;
                    default:
                        throw new NotImplementedException();
                }
            }
            return false;
        }

        public static bool Le_Un(StackObject x, StackObject y)
        {
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        // Example: x.I = -1 and y.I = 1 compares 4294967295 < 1, giving false
                        // where the signed Le gives true.
                        return (uint)x.I < (uint)y.I;
                    case StackObject.Long:
                        return (ulong)x.L < (ulong)y.L;
                    case StackObject.Float:
                        return x.F < y.F;
                    case StackObject.Double:
                        return x.D < y.D;
                    default:
                        throw new NotImplementedException();
                }
            }
            return false;
        }

        public static bool LeEq(StackObject x, StackObject y)
        {
            if (x.VT == y.VT)
            {
                // Returns x <= y. Mismatched kinds give false, and Object slots throw.
                switch (x.VT)
                {
                    case StackObject.Integer:
                        return x.I <= y.I;
                    case StackObject.Long:
                        return x.L <= y.L;
                    case StackObject.Float:
                        return x.F <= y.F;
                    case StackObject.Double:
                        return x.D <= y.D;
                    default:
                        throw new NotImplementedException();
                }
            }
            return false;
        }

        public static bool LeEq_Un(StackObject x, StackObject y)
        {
            if (x.VT == y.VT)
            {
                switch (x.VT)
                {
                    case StackObject.Integer:
                        // Unsigned form of LeEq: -1 <= 0 is false here, since -1 reads as
                        // 4294967295.
                        return (uint)x.I <= (uint)y.I;
                    case StackObject.Long:
                        return (ulong)x.L <= (ulong)y.L;
                    case StackObject.Float:
                        return x.F <= y.F;
                    case StackObject.Double:
                        return x.D <= y.D;
                    default:
                        throw new NotImplementedException();
                }
            }
            return false;
        }
    }
}
