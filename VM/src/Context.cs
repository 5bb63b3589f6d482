/*
 * Runs interpreted methods on one operand stack of 65536 StackObject slots and keeps a stack of
 * frames for the calls in progress. CallR is the outer entry: it saves the frame depth and stack
 * top, calls Call, and pops a result when the return type is not void. Call(IMethod, ...) pushes
 * the receiver and arguments, then Call(CuaMethod) pushes a Frame, runs its code and pops the
 * frame again after a normal return. On an exception, the frames above the saved depth become
 * trace lines and the stack is cut back to the saved top before logging.
 */
using System;
using System.Linq;
using Mono.Cecil;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

namespace VM
{
    internal class Context
    {
        /// <summary>
        /// Size of the slot array that is allocated once per context and handed to the operand
        /// stack.
        /// </summary>
        private const int MAX_STACK = 65536;
        public Env env { get; private set; }
        /// <summary>
        /// Slot array passed to m_nativeStack at construction.
        /// </summary>
        private StackObject[] m_ptr;
        internal Stack stack { get { return m_nativeStack; } }
        private Stack m_nativeStack;
        public object eax;
        /// <summary>
        /// True unless the resolved return type is the environment's void type; CallR and
        /// Call(CuaMethod) use it to decide whether a value sits on, or is pushed onto, the stack.
        /// </summary>
        public bool HasRet(IMethod method)
        {
            return method.mtypes.returnType != env.voidType;
        }
        /// <summary>
        /// One Frame per interpreted call in progress; Call(CuaMethod) pushes and pops it, and the
        /// trace methods read it or unwind it.
        /// </summary>
        private Stack<Frame> m_frames = new Stack<Frame>();
        public Context(Env env)
        {
            this.env = env;
            this.m_ptr = new StackObject[MAX_STACK];
            this.m_nativeStack = new Stack(m_ptr);
        }
        /// <summary>
        /// The declaring type is resolved in the caller's generic context, so a T in the reference
        /// becomes the caller's actual argument; that type must implement IContextMethodGet.
        /// </summary>
        public IMethod GetMethod(MethodReference methodRef, CuaMethod caller)
        {
            var type = env.DynamicType(methodRef.DeclaringType, caller);
            return (type as IContextMethodGet).GetMethod(methodRef, caller);
        }
        /// <summary>
        /// The lookup is by name only, across public, non-public, static and instance members.
        /// </summary>
        public IField GetField(FieldReference token, CuaMethod caller)
        {
            var type = env.DynamicType(token.DeclaringType, caller);
            return type.GetField(token.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static);
        }
        /// <summary>
        /// With main true, a failure is logged and swallowed and a default value is returned;
        /// otherwise it is logged and rethrown.
        /// </summary>
        internal object CallR(IMethod method, object self, object[] args, bool main)
        {
            // Depth and top are saved before the call, so a failure can cut both back to where
            // they were.
            int deep = StackDeep();
            int top = m_nativeStack.top;
            try
            {
                Call(method, self, args);
                return HasRet(method) ? m_nativeStack.PopValue() : null;
            }
            catch (Exception ex)
            {
                // An interpreter exception already carries a trace list, so the frames are
                // appended to it; any other exception is wrapped in a new CuaException with a
                // fresh list.
                var cuaEx = ex as CuaException;
                if (cuaEx != null)
                {
                    RetriveAndClearStackTrace(deep, cuaEx.traces);
                }
                else
                {
                    var traces = new LinkedList<string>();
                    RetriveAndClearStackTrace(deep, traces);
                    cuaEx = new CuaException(ex.Message, env, traces, ex);
                }
                // The slots this call pushed (receiver, arguments, locals, operands) go as well.
                m_nativeStack.Clear(m_nativeStack.top - top);
                env.logger.Fatal(cuaEx.Message, cuaEx);
                if (main)
                {
                    var retType = method.mtypes.returnType;
                    // A value-type result gets InitObj's value, so a method returning int yields
                    // its default instead of null; void and reference results give null.
                    return retType != env.voidType&&retType.IsValueType ? retType.InitObj() : null;
                }
                throw ex;
            }
        }
        internal int StackDeep()
        {
            return m_frames.Count;
        }
        internal void RetriveAndClearStackTrace(int deep, LinkedList<string> traces)
        {
            // Pops the frames above depth deep (the depth before the failed call), adding each to
            // the trace.
            Frame[] fs = new Frame[deep < m_frames.Count ? m_frames.Count - deep : 0];
            for (int i = 0; i < fs.Length; i++)
            {
                // Popping from the top puts the innermost frame first in fs.
                fs[i] = m_frames.Pop();
            }
            DumpStackTrace(fs, traces);
        }
        public string RetriveAndDumpStackTrace(LinkedList<string> traces, string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                traces.AddFirst(message);
            }
            // Unlike RetriveAndClearStackTrace, this leaves the frames on the stack; ToArray lists
            // them innermost first, after the optional message.
            DumpStackTrace(this.m_frames.ToArray(), traces);
            // The environment's shared scratch builder is emptied and reused; ToString copies out
            // the text.
            this.env.scratchBuilder.Length = 0;
            StringBuilder builder = this.env.scratchBuilder;
            foreach (string str in traces)
            {
                builder.AppendLine(str);
            }
            return builder.ToString();
        }
        private void DumpStackTrace(IList<Frame> frames, LinkedList<string> traces)
        {
            for (int i = 0; i < frames.Count; i++)
            {
                traces.AddLast(frames[i].StackInwind());
            }
        }
        #region invoke
        internal void Call(IMethod method, object self, object[] args)//stack中包含this
        {
            // A value-type script instance is pushed boxed and anything else as a plain value;
            // static methods get no receiver slot.
            if (!method.isStatic)
            {
                var cis = self as CuaInstance;
                if (cis != null && cis.type.IsValueType)
                {
                    m_nativeStack.PushBoxedValue(self);
                }
                else
                {
                    m_nativeStack.PushValue(self);
                }
            }
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    m_nativeStack.PushValue(args[i]);
                }
            }
            // Because of the cast, only CuaMethod instances can be run here.
            Call((CuaMethod)method);
        }
        internal void Call(CuaMethod method)//stack中获得this
        {
            if (method.body != null)
            {
                // The frame is pushed before the code runs, so nested calls and traces see it. It
                // is popped only after a normal return; when the code throws, CallR's unwinding
                // removes it.
                Frame f = new Frame(method, m_nativeStack);
                m_frames.Push(f);
                if (method.body.HasExceptionHandlers)
                {
                    f.RunCodeWithTry(method);
                }
                else
                {
                    f.RunCode(method);
                }
                m_frames.Pop();
            }
            else
            {
                // The receiver and arguments are dropped; a reference-type result is null.
                m_nativeStack.Clear(method.paramscount + (method.isStatic ? 0 : 1));
                if (HasRet(method))
                    m_nativeStack.PushValue(method.mtypes.returnType.IsValueType ? method.mtypes.returnType.InitObj() : null);
            }
        }
        #endregion

    }
}
