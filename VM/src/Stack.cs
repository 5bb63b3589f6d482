/*
 * Implements the VM's evaluation stack over a caller-supplied StackObject array, with top counting
 * the filled slots from index 0. Typed pushes write into the existing slot at top through its
 * setters, while PushFieldValue, Store and SetStack place a given StackObject into the array, and
 * Dup and Load push a Clone of an existing slot. Absolute offsets (GetStack, SetStack, Store,
 * Load) index from the bottom, independent of top. Nothing checks bounds, so callers must keep top
 * within the array.
 */
using System;

namespace VM
{
    class Stack
    {
        public int top
        {
            get { return m_top; }
        }

        /// <summary>
        /// The array itself becomes the storage and is not copied, so its length is the stack's
        /// capacity and the caller still holds a reference to it.
        /// </summary>
        public Stack(StackObject[] s)
        {
            m_list = s;
            m_top = 0;
        }

        /// <summary>
        /// Needs a nonempty stack; the new top entry is a Clone of the old top, and top grows by
        /// one.
        /// </summary>
        public void Dup()
        {
            var v = Peek();
            m_list[m_top++] = v.Clone();
        }

        public void Push(bool value)
        {
            m_list[m_top++].SetIV(value);
        }

        public void Push(byte value)
        {
            m_list[m_top++].SetIV(value);
        }

        public void Push(sbyte value)
        {
            m_list[m_top++].SetIV(value);
        }

        public void Push(short value)
        {
            m_list[m_top++].SetIV(value);
        }

        public void Push(ushort value)
        {
            m_list[m_top++].SetIV(value);
        }

        public void Push(int value)
        {
            m_list[m_top++].SetIV(value);
        }

        public void Push(uint value)
        {
            m_list[m_top++].SetIV(value);
        }

        public void Push(long value)
        {
            m_list[m_top++].SetLV(value);
        }

        public void Push(ulong value)
        {
            m_list[m_top++].SetLV(value);
        }

        public void Push(float value)
        {
            m_list[m_top++].SetFV(value);
        }

        public void Push(double value)
        {
            m_list[m_top++].SetDV(value);
        }

        public void PushValue(object v)
        {
            m_list[m_top++].SetOV(v);
        }

        public void PushFieldValue(StackObject value)
        {
            m_list[m_top++] = value;
        }

        public void PushInteger(int v, Type t)
        {
            m_list[m_top++].SetBoxIV(v, t);
        }

        public void PushLong(long v, Type t)
        {
            m_list[m_top++].SetBoxLV(v, t);
        }

        public void PushSingle(float v, Type t)
        {
            m_list[m_top++].SetBoxFV(v, t);
        }

        public void PushDouble(double v, Type t)
        {
            m_list[m_top++].SetBoxDV(v, t);
        }

        public void PushBoxedValue(object v)
        {
            m_list[m_top++].SetBoxedValue(v);
        }

        public void PushBoxEnum(int v, IType t)
        {
            m_list[m_top++].SetBoxEnum(v, t);
        }

        /// <summary>
        /// Acts on the entry just below top, so it applies to the most recent push.
        /// </summary>
        public void MarkBox()
        {
            m_list[m_top - 1].MarkBox();
        }

        public StackObject Pop()
        {
            // On an empty stack m_top drops to -1 before the read, and the array access then
            // throws IndexOutOfRangeException.
            return m_list[--m_top];
        }

        public StackObject Peek()
        {
            return m_list[m_top - 1];
        }

        /// <summary>
        /// Offset 1 is the top entry, the same as Peek(), and 2 is the one below it; for example,
        /// with top 5, Peek(2) reads slot 3.
        /// </summary>
        public StackObject Peek(int offset)
        {
            return m_list[m_top - offset];
        }

        /// <summary>
        /// Index counted from the bottom of the array, unrelated to top.
        /// </summary>
        public StackObject GetStack(int offset)
        {
            return m_list[offset];
        }

        public void SetStack(int offset, StackObject v)
        {
            m_list[offset] = v;
        }

        public int PopAsInteger()
        {
            return m_list[--m_top].I;
        }

        public long PopAsLong()
        {
            return m_list[--m_top].L;
        }

        public float PopAsSingle()
        {
            return m_list[--m_top].F;
        }

        public double PopAsDouble()
        {
            return m_list[--m_top].D;
        }

        public object PopValue()
        {
            return m_list[--m_top].GetValue();
        }

        /// <summary>
        /// Pops first, then writes the popped entry to absolute slot offset; with top 3, Store(0)
        /// moves slot 2 into slot 0 and leaves top at 2.
        /// </summary>
        public void Store(int offset)
        {
            m_list[offset] = Pop();
        }

        public void Load(int offset)
        {
            m_list[m_top++] = m_list[offset].Clone();
        }

        /// <summary>
        /// Only lowers top by c; the dropped slots keep their contents until later pushes reuse
        /// them.
        /// </summary>
        public void Clear(int c)
        {
            m_top -= c;
        }

        StackObject[] m_list;
        int m_top;
    }
}
