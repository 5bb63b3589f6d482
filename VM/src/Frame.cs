/*
 * Interprets one method body by running its pre-translated opcode list against a Stack shared with
 * the caller. The constructor places the frame over the caller's already-pushed receiver and
 * arguments, then pushes one default slot per local. RunCodeWithTry drives RunCode, whose loop
 * fetches the instruction at codePos, advances codePos and dispatches to a handler. Each handler
 * pops its operands and pushes its result; branch handlers overwrite codePos. Exceptions come back
 * through RunCodeWithTry, which asks JumpToErr for a catch, runs finally clauses through
 * RunFinally, and otherwise records a trace and rethrows. Ret removes the frame's slots and keeps
 * the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace VM
{
    /// <summary>
    /// One activation of an interpreted method. Its view of the shared Stack runs from bottom
    /// (receiver or first argument) through locVars (first local) up to the current top, which is
    /// its evaluation stack. codePos indexes the method's opCodes list, not IL bytes, and is the
    /// only cursor RunCode uses. The fields m_finally and m_err carry state across nested RunCode
    /// and RunCodeWithTry calls on the same frame. The static m_scriptErrors and m_readOnlyStructs
    /// are shared by every frame.
    /// </summary>
    internal class Frame
    {
        #region data
        /// <summary> 运行时环境 </summary>
        Env env;
        /// <summary> 当前栈帧的虚拟机代码 </summary>
        CuaMethod m_method;
        /// <summary> 名称 </summary>
        public string Name;
        /// <summary> 语句地址指针(初始指向0) </summary>
        public int codePos = 0;
        /// <summary> 参数数量 </summary>
        int argsCount;
        /// <summary> 虚拟机栈 </summary>
        Stack stack;

        /// <summary> 栈帧底部地址 </summary>
        public int bottom { get; private set; }
        /// <summary> 变量表的起始地指针(包括 this 与函数参数) </summary>
        public int locVars { get; private set; }
        /// <summary> 函数参数数量 </summary>
        public int paramsCount { get; private set; }
        /// <summary> 当前的虚拟机代码 </summary>
        public CuaMethod codebody { get; private set; }
        #endregion

        #region non-public
        /// <summary>
        /// 获取指令所在文件与行
        /// </summary>
        internal void StackInwind(StringBuilder sb)
        {
            // RunCode advances codePos before it runs an instruction, so codePos - 1 is the
            // instruction that is running or that threw. This therefore describes the current
            // instruction, as long as at least one has been fetched.
            var op = m_method.opCodes[codePos - 1];
            // The file and line prefix appears only when the instruction carries a source url. For
            // url "a.cs" and debugline 12 the text starts "a.cs(12): ", followed by the declaring
            // type's full name, a dot and the method's ToString.
            if (!string.IsNullOrEmpty(op.url))
            {
                sb.Append(op.url).Append("(").Append(op.debugline).Append("): ");
            }
            sb.Append(m_method.declareType.fullName).Append('.').Append(m_method.ToString());
        }

        /// <summary>
        /// The builder lives on env and is shared, so it is emptied first and its content is
        /// captured by ToString before any other caller can reuse it.
        /// </summary>
        internal string StackInwind()
        {
            env.scratchBuilder.Length = 0;
            StackInwind(env.scratchBuilder);
            return env.scratchBuilder.ToString();
        }

        /// <summary>
        /// 清除栈帧
        /// </summary>
        internal void Clear()
        {
            // stack.top - bottom counts every slot this frame owns. For a static method with 2
            // arguments pushed at slots 8 and 9, one local at 10 and top 11, Clear(3) drops
            // arguments, local and leftovers together.
            stack.Clear(stack.top - bottom);
        }

        /// <summary>
        /// The caller must have pushed the receiver (for instance methods) and all arguments onto
        /// this same stack immediately before construction, because bottom and locVars are computed
        /// from stack.top.
        /// </summary>
        internal Frame(CuaMethod method, Stack stack)
        {
            // The runtime environment comes from the method's declaring type, so frames of methods
            // from different environments use their own scratch builder, logger and context.
            this.env = method.declareType.env;
            this.m_method = method;
            this.Name = method.name;
            this.stack = stack;
            this.paramsCount = method.paramscount;
            // Instance methods carry the receiver as a hidden first argument, so the argument slot
            // count is the parameter count plus one. A static method with 2 parameters takes 2
            // slots; an instance method with 2 parameters takes 3.
            this.argsCount = paramsCount + (method.isStatic ? 0 : 1);
            // Locals start at the current top, directly above the arguments the caller already
            // pushed. This is why the frame must be built before any local slot is pushed.
            this.locVars = stack.top;
            // The bottom is the first argument slot (or "this"). Clear() later pops everything
            // from the top down to here, so the caller's arguments are removed together with the
            // locals.
            this.bottom = stack.top - argsCount;
            // Init runs on the code body before the locals are laid out and before SetCodePos
            // reads codebody.addr at the end of the constructor.
            this.codebody = method;
            codebody.Init();

            // Local slots are pushed in declaration order, so the stloc/ldloc index N maps to
            // locVars + N. Reordering or skipping a push would shift every later local.
            for (int i = 0; i < method.def.Body.Variables.Count; i++)
            {
                var v = method.def.Body.Variables[i];
                // Each primitive local gets a zero of a specific CLR type, and the Stack.Push
                // overload that takes that type decides the slot's tag, which later arithmetic
                // handlers compare.
                if (v.VariableType.IsPrimitive)
                {
                    switch (v.VariableType.MetadataType)
                    {
                        case MetadataType.Boolean:
                            stack.Push(false);
                            break;
                        case MetadataType.Char:
                            // Char is kept as a 16-bit unsigned zero.
                            stack.Push((ushort)0);
                            break;
                        case MetadataType.Byte:
                            stack.Push((byte)0);
                            break;
                        case MetadataType.SByte:
                            stack.Push((sbyte)0);
                            break;
                        case MetadataType.UInt16:
                            // UInt16 is pushed as a uint zero, not as a ushort.
                            stack.Push((uint)0);
                            break;
                        case MetadataType.Int16:
                            // Int16 is pushed as an int zero, not as a short.
                            stack.Push(0);
                            break;
                        case MetadataType.UInt32:
                            stack.Push((uint)0);
                            break;
                        case MetadataType.Int32:
                            stack.Push(0);
                            break;
                        case MetadataType.UInt64:
                            stack.Push((ulong)0);
                            break;
                        case MetadataType.Int64:
                            stack.Push((long)0);
                            break;
                        case MetadataType.Single:
                            stack.Push((float)0);
                            break;
                        case MetadataType.Double:
                            stack.Push((double)0);
                            break;
                        case MetadataType.IntPtr:
                        case MetadataType.UIntPtr:
                            // Native-sized integer locals stop frame creation with
                            // NotImplementedException.
                            throw new NotImplementedException();
                    }
                }
                else if (v.VariableType.IsValueType)
                {
                    // A struct local needs a real default instance, so the matching runtime type
                    // is resolved and asked for its zeroed value.
                    var t = env.DynamicType(v.VariableType, method);
                    stack.PushValue(t.InitObj());
                }
                else
                {
                    // Reference-type locals start as null.
                    stack.PushValue(null);
                }
            }
            // Execution starts from the instruction mapped to IL offset 0.
            SetCodePos(0);
        }

        /// <summary>
        /// 设置语句地址
        /// </summary>
        private void SetCodePos(int offset)
        {
            // The argument is an IL byte offset. addr translates it into an index into opCodes,
            // because codePos counts instructions, not bytes.
            codePos = codebody.addr[offset];
        }

        /// <summary>
        /// This maps the current instruction index back to the Cecil instruction with the same IL
        /// offset, which the try-range checks need. It does a linear scan and returns null when
        /// nothing matches.
        /// </summary>
        private Instruction GetCode()
        {
            // With no code body there is no instruction list to search, and the caller receives
            // null.
            if (codebody == null)
                return null;
            // RunCode has already moved past the failing instruction, so the one that threw is at
            // codePos - 1.
            int index = codebody.opCodes[codePos - 1].addr;
            // The scan is linear in the method's instruction count. GetCode is called from
            // JumpToErr, so the cost falls only on the exception path.
            for (int i = 0; i < codebody.body.Instructions.Count; i++)
            {
                var ins = codebody.body.Instructions[i];
                if (index == ins.Offset)
                    return ins;
            }
            return null;
        }

        /// <summary> 异常处理 </summary>
        public bool JumpToErr(CuaMethod method, Exception err, int deep)
        {
            // ins is the Cecil instruction that failed. Its IL offset is the one compared with
            // every handler's try range below.
            var ins = GetCode();
            // enterTry gathers finally and fault clauses whose try covers the failing instruction
            // and that come before the matching catch in table order. closeHandler is the first
            // matching catch clause, if there is one.
            List<ExceptionHandler> enterTry = new List<ExceptionHandler>();
            ExceptionHandler closeHandler = null;
            CuaInstance scriptErr;
            // scriptErr is found only when Throw recorded the script instance that wraps this host
            // exception. For exceptions raised by host code or by the interpreter it stays null,
            // and matching falls back to the host type.
            m_scriptErrors.TryGetValue(err, out scriptErr);

            // Clauses are searched in table order, which puts inner try blocks first: the first
            // catch of a matching type wins, and the finally and fault clauses met before it run.
            foreach (var err_table in method.body.ExceptionHandlers)
            {
                // The try range holds TryStart up to, not including, TryEnd.
                if (err_table.TryStart.Offset > ins.Offset || err_table.TryEnd.Offset <= ins.Offset)
                    continue;
                // Finally and fault clauses are only recorded here and run after the search. They
                // run whether or not a catch is found, so an exception leaving this frame has
                // already run this frame's finally blocks.
                if (err_table.HandlerType == ExceptionHandlerType.Finally || err_table.HandlerType == ExceptionHandlerType.Fault)
                {
                    enterTry.Add(err_table);
                    continue;
                }
                // Filter clauses are ignored.
                if (err_table.HandlerType != ExceptionHandlerType.Catch)
                    continue;
                // The catch type is resolved against the current method on every match attempt, so
                // generic catch types resolve in this method's context.
                var h_type = env.DynamicType(err_table.CatchType, method);
                var t_handler = h_type.type;
                // A script exception is matched by its script type, a host one by its class or a
                // base class.
                if (scriptErr != null && h_type is CuaType ? !h_type.IsAssignableFrom(scriptErr.type) : t_handler != err.GetType() && !err.GetType().IsSubclassOf(t_handler))
                    continue;
                // The search stops at the first catch that accepts the exception. Catch clauses
                // later in the table, which belong to outer try blocks, are not considered.
                closeHandler = err_table;
                break;
            }

            // The collected handlers run in table order, innermost first, before control enters
            // the catch. Each one moves codePos, which is then reset by SetCodePos below when a
            // catch is found.
            for (int i = 0; i < enterTry.Count; i++)
                RunFinally(enterTry[i]);
            if (closeHandler != null)
            {
                //鉴于异常类型的继承性,对于满足条件在更外层方法调用中catch的异常,将可能在更内层的方法调用中被处理
                // The frames of the calls that threw and their stack slots are dropped, so the
                // handler starts on this frame's empty evaluation stack.
                env.context.RetriveAndClearStackTrace(deep, new LinkedList<string>());
                // Everything above the locals is discarded, leaving receiver, arguments and locals
                // intact. With locVars 10, two locals and top 15, Clear(3) leaves top at 12, so
                // the handler starts with an empty evaluation stack.
                stack.Clear(stack.top - locVars - method.def.Body.Variables.Count);
                SetCodePos(closeHandler.HandlerStart.Offset);
                (m_err ?? (m_err = new Dictionary<ExceptionHandler, Exception>()))[closeHandler] = err;
                // IL expects the exception object on the stack at handler entry. The script
                // instance is pushed when one was recorded, so script catch code sees its own
                // exception object rather than the host wrapper.
                stack.PushValue(scriptErr ?? (object)err);
                // The handler runs recursively inside this try. An exception thrown from the
                // handler is then routed through the same search again.
                RunCodeWithTry(method);
                // The nested RunCodeWithTry has already run the handler and the rest of the method
                // up to its ret. The caller's catch block only has to return quietly.
                return true;
            }
            // No catch here: the finally clauses have already run, and RunCodeWithTry goes on to
            // record the trace and rethrow.
            return false;
        }

        /// <summary>
        /// Runs a finally or fault handler up to its endfinally.
        /// </summary>
        private void RunFinally(ExceptionHandler h)
        {
            // Jumping to the handler start and raising m_finally makes the nested RunCode return
            // at the matching endfinally instead of running on. codePos is left wherever the
            // handler stopped, so every caller sets codePos again afterwards.
            SetCodePos(h.HandlerStart.Offset);
            m_finally++;
            try
            {
                // The nested loop runs on the same frame and stack, so values the finally handler
                // pushes or stores affect this frame directly.
                RunCode(m_method);
            }
            finally
            {
                // The counter is restored even if the finally handler throws, so an exception
                // escaping a finally does not leave later endfinally instructions in return mode.
                m_finally--;
            }
        }
        /// <summary> finally handlers being run (RunCode returns at their endfinally) </summary>
        int m_finally;
        /// <summary> the exception of each catch handler entered, for rethrow </summary>
        Dictionary<ExceptionHandler, Exception> m_err;
        /// <summary> the script exception object behind each thrown host exception </summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Exception, CuaInstance> m_scriptErrors = new System.Runtime.CompilerServices.ConditionalWeakTable<Exception, CuaInstance>();
        /// <summary> whether each host struct type is readonly </summary>
        static readonly Dictionary<Type, bool> m_readOnlyStructs = new Dictionary<Type, bool>();
        /// <summary>
        /// The result is cached per type in a static dictionary shared by every frame, and the lock
        /// guards it against concurrent frames. The attribute check does not look at base types.
        /// </summary>
        static bool IsReadOnlyStruct(Type t)
        {
            lock (m_readOnlyStructs)
            {
                bool ret;
                // The first query for a type reflects once and stores the answer. Later queries
                // read the cached bool without reflection.
                if (!m_readOnlyStructs.TryGetValue(t, out ret))
                    m_readOnlyStructs.Add(t, ret = t.IsDefined(typeof(System.Runtime.CompilerServices.IsReadOnlyAttribute), false));
                return ret;
            }
        }

        /// <summary>
        /// 执行虚拟机代码
        /// </summary>
        public void RunCodeWithTry(CuaMethod method)
        {
            // The call depth at entry marks where this frame's trace lines begin; stack_deep - 1
            // also includes this frame.
            var stack_deep = env.context.StackDeep();
            // Every exception raised while this frame's code runs, including from nested
            // interpreted or host calls that reach here, is handled by the catch block below.
            try
            {
                RunCode(method);
            }
            catch (Exception err)
            {
                bool catched = false;
                // A method without exception handlers skips the search entirely and goes straight
                // to trace recording and rethrow.
                if (method.body.HasExceptionHandlers)
                {
                    catched = JumpToErr(method, err, stack_deep);
                }
                // Uncaught exceptions get a trace from this frame and are logged before they
                // leave. Every frame that does not catch repeats this.
                if (!catched)
                {
                    CuaException err_cua = err as CuaException;
                    if (err_cua != null)
                    {
                        // An exception that is already a CuaException gets this frame's trace
                        // appended to its own list, so one trace grows as the exception passes
                        // outward through frames.
                        env.context.RetriveAndClearStackTrace(stack_deep - 1, err_cua.traces);
                    }
                    else
                    {
                        // Exceptions from host code or the interpreter get a fresh trace list and
                        // a CuaException wrapper that keeps the original as its inner exception.
                        var traces = new LinkedList<string>();
                        env.context.RetriveAndClearStackTrace(stack_deep - 1, traces);
                        err_cua = new CuaException(err.Message, env, traces, err);
                    }
                    // Logging happens here, before the rethrow, so a frame further out that does
                    // catch the exception still finds it logged.
                    env.logger.Fatal(err_cua.Message, err_cua);
                    // The original exception is thrown rather than the wrapper, so callers see the
                    // underlying type. The wrapper is only used for logging.
                    throw err;
                }
            }
        }

        /// <summary>
        /// 执行虚拟机代码
        /// </summary>
        public void RunCode(CuaMethod method)
        {
            // The loop exits in only three ways: Ret returns, endfinally returns while m_finally
            // is positive, or a handler throws.
            while (true)
            {
                // codePos is advanced before dispatch. Branch handlers therefore overwrite it with
                // the target index, and handlers that need the current instruction read codePos -
                // 1.
                var op = method.opCodes[codePos++];
                switch (op.code)
                {
                    #region 控制
                    case Code.Nop:
                        break;
                    // Ret removes this frame's slots. The return statement ends this RunCode call,
                    // and RunCodeWithTry then returns as well.
                    case Code.Ret:
                        Ret();
                        return;
                    // Leave runs the finally clauses it exits before jumping, which plain Br does
                    // not do.
                    case Code.Leave:
                    case Code.Leave_S:
                        Leave(op.TokenInteger);
                        break;
                    // Branch operands are already opCodes indices, so they are assigned to codePos
                    // directly without going through the IL byte offset map in SetCodePos.
                    case Code.Br_S:
                    case Code.Br:
                        Br(op.TokenInteger);
                        break;
                    case Code.Brtrue_S:
                    case Code.Brtrue:
                        Brtrue(op.TokenInteger);
                        break;
                    case Code.Brfalse_S:
                    case Code.Brfalse:
                        Brfalse(op.TokenInteger);
                        break;
                    case Code.Beq_S:
                    case Code.Beq:
                        Beq(op.TokenInteger);
                        break;
                    case Code.Bne_Un_S:
                    case Code.Bne_Un:
                        Bne_Un(op.TokenInteger);
                        break;
                    case Code.Bge_S:
                    case Code.Bge:
                        Bge(op.TokenInteger);
                        break;
                    case Code.Bge_Un_S:
                    case Code.Bge_Un:
                        Bge_Un(op.TokenInteger);
                        break;
                    case Code.Bgt_S:
                    case Code.Bgt:
                        Bgt(op.TokenInteger);
                        break;
                    case Code.Bgt_Un_S:
                    case Code.Bgt_Un:
                        Bgt_Un(op.TokenInteger);
                        break;
                    case Code.Ble_S:
                    case Code.Ble:
                        Ble(op.TokenInteger);
                        break;
                    case Code.Ble_Un_S:
                    case Code.Ble_Un:
                        Ble_Un(op.TokenInteger);
                        break;
                    case Code.Blt_S:
                    case Code.Blt:
                        Blt(op.TokenInteger);
                        break;
                    case Code.Blt_Un_S:
                    case Code.Blt_Un:
                        Blt_Un(op.TokenInteger);
                        break;
                    // Ends a finally handler run by RunFinally.
                    case Code.Endfinally:
                        // Outside a RunFinally call the counter is 0, so endfinally does nothing
                        // and execution moves on to the next instruction.
                        if (m_finally > 0)
                            return;
                        break;

                    #endregion

                    #region 比较
                    // Comparisons push the int 1 or 0, which is the form that Brtrue, Brfalse and
                    // arithmetic expect.
                    case Code.Ceq:
                        Ceq();
                        break;
                    case Code.Cgt:
                        Cgt();
                        break;
                    case Code.Cgt_Un:
                        Cgt_Un();
                        break;
                    case Code.Clt:
                        Clt();
                        break;
                    case Code.Clt_Un:
                        Clt_Un();
                        break;
                    case Code.Ckfinite:
                        Ckfinite();
                        break;
                    #endregion

                    #region 常量入栈
                    // Both encodings store their operand in TokenInteger, so the short and long
                    // forms push the same int.
                    case Code.Ldc_I4_S:
                    case Code.Ldc_I4:
                        stack.Push(op.TokenInteger);
                        break;
                    case Code.Ldc_I4_M1:
                        stack.Push(-1);
                        break;
                    case Code.Ldc_I4_0:
                        stack.Push(0);
                        break;
                    case Code.Ldc_I4_1:
                        stack.Push(1);
                        break;
                    case Code.Ldc_I4_2:
                        stack.Push(2);
                        break;
                    case Code.Ldc_I4_3:
                        stack.Push(3);
                        break;
                    case Code.Ldc_I4_4:
                        stack.Push(4);
                        break;
                    case Code.Ldc_I4_5:
                        stack.Push(5);
                        break;
                    case Code.Ldc_I4_6:
                        stack.Push(6);
                        break;
                    case Code.Ldc_I4_7:
                        stack.Push(7);
                        break;
                    case Code.Ldc_I4_8:
                        stack.Push(8);
                        break;
                    // Constants keep their width: ldc.i8 pushes a long, ldc.r4 a float and ldc.r8
                    // a double, each with its own slot tag.
                    case Code.Ldc_I8:
                        stack.Push(op.TokenLong);
                        break;
                    case Code.Ldc_R4:
                        stack.Push(op.TokenSingle);
                        break;
                    case Code.Ldc_R8:
                        stack.Push(op.TokenDouble);
                        break;
                    #endregion

                    #region 局部变量
                    case Code.Stloc_S:
                    case Code.Stloc:
                        // Local slots are offset from locVars, while arguments below are offset
                        // from bottom.
                        stack.Store(locVars + op.TokenInteger);
                        break;
                    case Code.Stloc_0:
                        stack.Store(locVars + 0);
                        break;
                    case Code.Stloc_1:
                        stack.Store(locVars + 1);
                        break;
                    case Code.Stloc_2:
                        stack.Store(locVars + 2);
                        break;
                    case Code.Stloc_3:
                        stack.Store(locVars + 3);
                        break;
                    // Loading a local copies its slot onto the top of the stack. Store does the
                    // reverse, popping the top into the slot.
                    case Code.Ldloc_S:
                    case Code.Ldloc:
                        stack.Load(locVars + op.TokenInteger);
                        break;
                    case Code.Ldloc_0:
                        stack.Load(locVars + 0);
                        break;
                    case Code.Ldloc_1:
                        stack.Load(locVars + 1);
                        break;
                    case Code.Ldloc_2:
                        stack.Load(locVars + 2);
                        break;
                    case Code.Ldloc_3:
                        stack.Load(locVars + 3);
                        break;
                    case Code.Ldloca:
                    case Code.Ldloca_S:
                        // Taking a local's address produces a Ref to its absolute stack slot, not
                        // a copy of the value.
                        stack.PushValue(Ref.Alloc(locVars + op.TokenInteger));
                        break;
                    #endregion

                    // The string literal comes from the translated instruction and is pushed as an
                    // object value.
                    case Code.Ldstr:
                        stack.PushValue(op.TokenStr);
                        break;
                    // The flag tells Call whether to look for an override on the runtime receiver.
                    // Only callvirt asks for virtual dispatch.
                    case Code.Call:
                        Call(op.TokenMethod, false);
                        break;
                    case Code.Callvirt:
                        Call(op.TokenMethod, true);
                        break;

                    case Code.Newobj:
                        NewObj(op.TokenMethod);
                        break;

                    // The function pointer is the resolved method object itself, pushed as an
                    // ordinary object value.
                    case Code.Ldftn:
                        Ldftn(op.TokenMethod);
                        break;

                    // Unlike ldftn, this consumes the receiver so that the pushed method can be
                    // its override.
                    case Code.Ldvirtftn:
                        Ldvirtftn(op.TokenMethod);
                        break;

                    case Code.Add:
                        Add();
                        break;
                    // All six checked forms share one handler, which chooses the operation from
                    // the opcode it is given.
                    case Code.Add_Ovf:
                    case Code.Add_Ovf_Un:
                    case Code.Sub_Ovf:
                    case Code.Sub_Ovf_Un:
                    case Code.Mul_Ovf:
                    case Code.Mul_Ovf_Un:
                        Ovf(op.code);
                        break;

                    case Code.Sub:
                        Sub();
                        break;

                    case Code.Mul:
                        Mul();
                        break;

                    case Code.Div:
                        Div();
                        break;

                    case Code.Div_Un:
                        Div_Un();
                        break;

                    case Code.Rem:
                        Rem();
                        break;

                    case Code.Rem_Un:
                        Rem_Un();
                        break;
                    case Code.Neg:
                        Neg();
                        break;
                    case Code.Ldarg_S:
                    case Code.Ldarg:
                        // For the indexed form, the operand is the parameter index, so "this" must
                        // be skipped for instance methods. The short ldarg_N forms below use raw
                        // slot numbers, where slot 0 is "this" in instance methods.
                        stack.Load(bottom + (method.isStatic ? 0 : 1) + op.TokenInteger);
                        break;
                    // ldarg.0 to ldarg.3 index slots directly from bottom, so in an instance
                    // method ldarg.0 loads the receiver and ldarg.1 the first parameter.
                    case Code.Ldarg_0:
                        stack.Load(bottom + 0);
                        break;
                    case Code.Ldarg_1:
                        stack.Load(bottom + 1);
                        break;
                    case Code.Ldarg_2:
                        stack.Load(bottom + 2);
                        break;
                    case Code.Ldarg_3:
                        stack.Load(bottom + 3);
                        break;
                    // The address of an argument is a Ref to its absolute slot, so stores through
                    // it change the argument in this frame.
                    case Code.Ldarga:
                    case Code.Ldarga_S:
                        stack.PushValue(Ref.Alloc(bottom + (method.isStatic ? 0 : 1) + op.TokenInteger));
                        break;
                    // starg uses the same parameter-index arithmetic as ldarg and ldarga, adding
                    // one for instance methods.
                    case Code.Starg:
                    case Code.Starg_S:
                        stack.Store(bottom + (method.isStatic ? 0 : 1) + op.TokenInteger);
                        break;

                    #region 装换
                    case Code.Conv_I1:
                    case Code.Conv_Ovf_I1_Un:
                    case Code.Conv_Ovf_I1:
                        Conv_I1();
                        break;
                    case Code.Conv_U1:
                    case Code.Conv_Ovf_U1:
                    case Code.Conv_Ovf_U1_Un:
                        Conv_U1();
                        break;
                    case Code.Conv_U2:
                    case Code.Conv_Ovf_U2:
                    case Code.Conv_Ovf_U2_Un:
                        Conv_U2();
                        break;
                    case Code.Conv_I2:
                    case Code.Conv_Ovf_I2_Un:
                    case Code.Conv_Ovf_I2:
                        Conv_I2();
                        break;
                    case Code.Conv_U4:
                    // Native-sized conversions share the 32-bit paths. The overflow-checked
                    // variants reuse the unchecked casts.
                    case Code.Conv_U:
                    case Code.Conv_Ovf_U4:
                    case Code.Conv_Ovf_U4_Un:
                        Conv_U4();
                        break;
                    case Code.Conv_I4:
                    case Code.Conv_I:
                    case Code.Conv_Ovf_I4:
                    case Code.Conv_Ovf_I4_Un:
                    case Code.Conv_Ovf_I:
                    case Code.Conv_Ovf_I_Un:
                        Conv_I4();
                        break;
                    case Code.Conv_I8:
                    case Code.Conv_Ovf_I8_Un:
                    case Code.Conv_Ovf_I8:
                        Conv_I8();
                        break;
                    case Code.Conv_U8:
                    case Code.Conv_Ovf_U8_Un:
                    case Code.Conv_Ovf_U8:
                        Conv_U8();
                        break;
                    case Code.Conv_R4:
                        Conv_R4();
                        break;
                    case Code.Conv_R8:
                        Conv_R8();
                        break;
                    case Code.Conv_R_Un:
                        Conv_R_Un();
                        break;
                    #endregion

                    #region 数组
                    // Array operations read the array from an object slot and cast it to a
                    // concrete element array type in the handler.
                    case Code.Ldlen:
                        LdLen();
                        break;
                    case Code.Ldelema:
                        Ldelema();
                        break;
                    case Code.Ldelem_I1:
                    case Code.Ldelem_U1:
                        Ldelem_I1();
                        break;
                    case Code.Ldelem_I2:
                    case Code.Ldelem_U2:
                        Ldelem_I2();
                        break;
                    case Code.Ldelem_I4:
                    // Native int arrays are read as Int32 arrays.
                    case Code.Ldelem_I:
                        Ldelem_I4();
                        break;
                    case Code.Ldelem_U4:
                        Ldelem_U4();
                        break;
                    case Code.Ldelem_I8:
                        Ldelem_I8();
                        break;
                    case Code.Ldelem_R4:
                        Ldelem_R4();
                        break;
                    case Code.Ldelem_R8:
                        Ldelem_R8();
                        break;
                    case Code.Ldelem_Ref:
                    // ldelem with a type token is treated as a reference read via Array.GetValue.
                    case Code.Ldelem_Any:
                        Ldelem_Ref();
                        break;
                    case Code.Stelem_I1:
                        Stelem_I1();
                        break;
                    case Code.Stelem_I2:
                        Stelem_I2();
                        break;
                    case Code.Stelem_I:
                    case Code.Stelem_I4:
                        Stelem_I4();
                        break;
                    case Code.Stelem_I8:
                        Stelem_I8();
                        break;
                    case Code.Stelem_R4:
                        Stelem_R4();
                        break;
                    case Code.Stelem_R8:
                        Stelem_R8();
                        break;
                    case Code.Stelem_Ref:
                    case Code.Stelem_Any:
                        Stelem_Ref();
                        break;
                    #endregion

                    // Dup copies the top slot, tag included, so a boxed mark or a Ref stays the
                    // same in both copies.
                    case Code.Dup:
                        stack.Dup();
                        break;
                    case Code.Pop:
                        // Pop discards exactly one slot.
                        stack.Clear(1);
                        break;

                    #region 字段读写
                    // Instance field handlers accept either an object or a Ref as receiver. A Ref
                    // is resolved to its target before the field is read or written.
                    case Code.Ldfld:
                        Ldfld(op.TokenField);
                        break;
                    case Code.Ldflda:
                        Ldflda(op.TokenField);
                        break;
                    case Code.Ldsfld:
                        Ldsfld(op.TokenField);
                        break;
                    case Code.Ldsflda:
                        Ldsflda(op.TokenField);
                        break;
                    case Code.Stfld:
                        Stfld(op.TokenField);
                        break;
                    case Code.Stsfld:
                        Stsfld(op.TokenField);
                        break;
                    #endregion
                    #region 类型
                    // Box and Unbox keep primitive values in numeric slots and convert between
                    // tags and host objects.
                    case Code.Box:
                        Box(op.TokenType);
                        break;
                    case Code.Unbox:
                    case Code.Unbox_Any:
                        Unbox(op.TokenType);
                        break;
                    case Code.Newarr:
                        NewArr(op.TokenType);
                        break;
                    // The constrained prefix has no effect here: the following callvirt does its
                    // own dispatch, except ToString on a script enum, which gives the member name.
                    case Code.Constrained:
                        // The next instruction is only peeked here, not consumed, so in the
                        // ordinary case the callvirt runs normally on the next loop pass.
                        var next = method.opCodes[codePos];
                        if (op.TokenType is CuaType && op.TokenType.IsEnum && next.code == Code.Callvirt && next.TokenMethod.name == "ToString" && next.TokenMethod.paramscount == 0)
                        {
                            stack.PushValue(EnumName(op.TokenType, Convert.ToInt64((stack.PopValue() as Ref).GetValue(stack))));
                            // The enum name is already on the stack, so the callvirt is skipped. A
                            // script enum with member B = 2 and value 2 gives "B"; value 5 with no
                            // member gives "5".
                            codePos++;
                        }
                        break;
                    case Code.Isinst:
                        Isinst(op.TokenType);
                        break;
                    // Castclass only checks the value and leaves it in place; a failed check
                    // throws.
                    case Code.Castclass:
                        Castclass(op.TokenType);
                        break;
                    #endregion

                    #region 对象类型
                    // initobj, ldtoken and volatile work through addresses, tokens and prefixes
                    // rather than stack values.
                    case Code.Initobj:
                        Initobj(op.TokenType);
                        break;
                    case Code.Ldtoken:
                        // The token is resolved against the running method so generic context and
                        // module lookups use the current code body.
                        Ldtoken(op.TokenUnknown, codebody);
                        break;
                    // The volatile prefix has no effect in this interpreter; the next instruction
                    // runs as usual.
                    case Code.Volatile:
                        Volatile();
                        break;
                    #endregion

                    #region 未实现
                    // Break, Jmp and Calli stop execution with NotImplementedException.
                    case Code.Break: //不实现
                    case Code.Jmp:
                    case Code.Calli: //不实现
                        throw new NotImplementedException();

                    #endregion

                    case Code.Ldnull:
                        Ldnull();
                        break;
                    // The table holds opCodes indices, so a taken case is assigned to codePos
                    // directly.
                    case Code.Switch:
                        Switch(op.TokenSwitchAddr);
                        break;
                    // Indirect loads pop a Ref and read through it. The handler chooses the width
                    // and sign of the pushed value.
                    case Code.Ldind_I1:
                        Ldind_I1();
                        break;
                    case Code.Ldind_U1:
                        Ldind_U1();
                        break;
                    case Code.Ldind_I2:
                        Ldind_I2();
                        break;
                    case Code.Ldind_U2:
                        Ldind_U2();
                        break;
                    case Code.Ldind_I4:
                        Ldind_I4();
                        break;
                    case Code.Ldind_I8:
                        Ldind_I8();
                        break;
                    case Code.Ldind_I:
                        Ldind_I();
                        break;
                    case Code.Ldind_R4:
                        Ldind_R4();
                        break;
                    case Code.Ldind_R8:
                        Ldind_R8();
                        break;
                    case Code.Ldind_U4:
                        Ldind_U4();
                        break;
                    case Code.Ldind_Ref:
                        Ldind_Ref();
                        break;
                    // Indirect stores pop the value first and the Ref second, following IL operand
                    // order.
                    case Code.Stind_Ref:
                        Stind_Ref();
                        break;
                    case Code.Stind_I:
                        Stind();
                        break;
                    case Code.Stind_I1:
                        Stind_I1();
                        break;
                    case Code.Stind_I2:
                        Stind_I2();
                        break;
                    case Code.Stind_I4:
                        Stind_I4();
                        break;
                    case Code.Stind_I8:
                        Stind_I8();
                        break;
                    case Code.Stind_R4:
                        Stind_R4();
                        break;
                    case Code.Stind_R8:
                        Stind_R8();
                        break;
                    // Bitwise operators accept only int or long operands with matching tags.
                    case Code.And:
                        And();
                        break;
                    case Code.Or:
                        Or();
                        break;
                    case Code.Xor:
                        Xor();
                        break;
                    case Code.Shl:
                        Shl();
                        break;
                    case Code.Shr:
                        Shr();
                        break;
                    case Code.Shr_Un:
                        Shr_Un();
                        break;
                    case Code.Not:
                        Not();
                        break;
                    case Code.Ldobj:
                        Ldobj();
                        break;
                    case Code.Stobj:
                        Stobj();
                        break;
                    // Throw turns the popped value into a host exception and throws it. Control
                    // goes back to RunCodeWithTry.
                    case Code.Throw:
                        Throw(op.TokenUnknown);
                        break;
                    // Rethrow finds the original exception of the enclosing catch handler instead
                    // of using a stack value.
                    case Code.Rethrow:
                        Rethrow();
                        break;
                    #region 不支持
                    case Code.Localloc: //不实现
                    case Code.Readonly:
                    // These unsupported codes fall through to the default and throw.
                    case Code.Endfilter: //不实现,不支持
                        #endregion

                    // The thrown message carries the unsupported opcode name, so the instruction
                    // can be identified from the message alone.
                    default:
                        throw new Exception("未实现的OpCode:" + op.code);

                }
            }
        }

        /// <summary>
        /// The return value is held in the context while the frame's slots are removed, then pushed
        /// back. After the return, the caller's stack has lost the arguments and gained at most one
        /// value.
        /// </summary>
        public void Ret()
        {
            // Whether the method returns a value is asked of the context twice, because the value
            // must be taken off before Clear and pushed back afterwards.
            if (env.context.HasRet(m_method))
            {
                env.context.eax = stack.PopValue();
            }
            // Example: a static method with one argument at slot 8 and one local, returning a
            // value on top, has top 11. The pop leaves 10, Clear(2) leaves 8, and the push puts
            // the result at 8, where the argument was.
            Clear();
            if (env.context.HasRet(m_method))
            {
                stack.PushValue(env.context.eax);
            }
        }

        /// <summary> the name of a script enum member by its value, or the number if none has it </summary>
        static string EnumName(IType type, long v)
        {
            // The enum's fields are scanned in declaration order each time. If several static
            // constants share the value, the first one's name is returned.
            var f = ((CuaType)type).def.Fields.FirstOrDefault(it => it.IsStatic && it.HasConstant && Convert.ToInt64(it.Constant) == v);
            return f != null ? f.Name : v.ToString();
        }

        /// <summary>
        /// The raw slot is popped, not its object value, so its numeric tag decides how the box is
        /// built.
        /// </summary>
        public void Box(IType type)
        {
            var obj = stack.Pop();
            // Enums are boxed as real enum objects built from the integer payload, so the boxed
            // value has the enum type rather than its underlying integer type.
            if (type.type.IsEnum)
            {
                // Host enum types are rebuilt from the int payload with Enum.ToObject, so the
                // result has the real enum type.
                stack.PushBoxedValue(Enum.ToObject(type.type, obj.I));
            }
            // A script enum is held as an int; the box keeps its script type.
            else if (type is CuaType && type.IsEnum)
                stack.PushBoxEnum(obj.I, type);
            else
            {
                // Each numeric tag is pushed again through a typed overload that records the
                // target host type for the box.
                switch (obj.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.PushInteger(obj.I, type.type);
                        break;
                    case StackObject.ValueType.Long:
                        stack.PushLong(obj.L, type.type);
                        break;
                    case StackObject.ValueType.Single:
                        stack.PushSingle(obj.F, type.type);
                        break;
                    case StackObject.ValueType.Double:
                        stack.PushDouble(obj.D, type.type);
                        break;
                    case StackObject.ValueType.Object:
                        // A struct already held as an object is boxed as it is, without being
                        // retyped.
                        stack.PushBoxedValue(obj.GetValue(false));
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // A boxed primitive stays in its numeric slot, marked so null checks see an object.
                if (obj.VT != StackObject.ValueType.Object)
                    stack.MarkBox();
            }
        }
        /// <summary>
        /// This serves both unbox and unbox.any. Primitives are re-tagged with the target type.
        /// Objects are type-checked and then memberwise-cloned, so the unboxed copy does not alias
        /// the box.
        /// </summary>
        public void Unbox(IType type)
        {
            // Boxed primitives arrive as numeric slots and are simply re-pushed with the target
            // type. No type check is made for them.
            var obj = stack.Pop();
            switch (obj.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.PushInteger(obj.I, type.type);
                    break;
                case StackObject.ValueType.Long:
                    stack.PushLong(obj.L, type.type);
                    break;
                case StackObject.ValueType.Single:
                    stack.PushSingle(obj.F, type.type);
                    break;
                case StackObject.ValueType.Double:
                    stack.PushDouble(obj.D, type.type);
                    break;
                case StackObject.ValueType.Object:
                    {
                        // Only Object-tagged slots are type-checked. A value that fails the check
                        // raises InvalidCastException.
                        object v = obj.GetValue(false);
                        CuaInstance instance = v as CuaInstance;
                        // Interpreted instances are checked against the interpreted type. Host
                        // objects are checked with reflection's IsAssignableFrom.
                        if (instance != null && type.IsAssignableFrom(instance.type)
                            || (instance == null && type.type.IsAssignableFrom(v.GetType())))
                        {
                            stack.PushValue(Helper.PerformMemberwiseClone(v));
                        }
                        else
                            throw new System.InvalidCastException();
                        break;
                    }
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The target is an opCodes index, so codePos points at the target instruction for the next
        /// fetch.
        /// </summary>
        public void Br(int addr_index)
        {
            codePos = addr_index;
        }
        /// <summary>
        /// Runs the finally handlers of the try blocks this leave exits, innermost first, then jumps.
        /// </summary>
        public void Leave(int addr_index)
        {
            // from is the IL offset of the leave instruction and to is that of its target.
            // Example: with a try covering offsets 10 to 30, a leave at 25 to 40 runs the finally,
            // but a leave at 25 to 12 stays inside and runs none.
            int from = codebody.opCodes[codePos - 1].addr, to = codebody.opCodes[addr_index].addr;
            foreach (var h in m_method.body.ExceptionHandlers)
            {
                if (h.HandlerType == ExceptionHandlerType.Finally && h.TryStart.Offset <= from && from < h.TryEnd.Offset && (to < h.TryStart.Offset || h.TryEnd.Offset <= to))
                    RunFinally(h);
            }
            // RunFinally moves codePos, so the jump target is set only after every qualifying
            // finally has run.
            codePos = addr_index;
        }
        public void Brtrue(int addr_index)
        {
            // The condition is consumed whether or not the branch is taken. _CheckBRTrue decides
            // what counts as true for the slot's tag.
            if (stack.Pop()._CheckBRTrue())
            {
                codePos = addr_index;
            }
        }
        public void Brfalse(int addr_index)
        {
            if (!stack.Pop()._CheckBRTrue())
            {
                codePos = addr_index;
            }
        }
        public void Beq(int addr_index)
        {
            // The second operand is popped first. A is the right-hand value and B is the left, so
            // B op A keeps IL operand order.
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.Eq(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Bne_Un(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.NEq(B, A))
            {
                codePos = addr_index;
            }
        }
        /// <summary>
        /// Example: with 5 pushed before 3, A is 3 and B is 5, and GtEq(5, 3) is true, so the
        /// branch is taken. The remaining conditional branches pop their operands the same way.
        /// </summary>
        public void Bge(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.GtEq(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Bge_Un(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.GtEq_Un(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Bgt(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.Gt(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Bgt_Un(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.Gt_Un(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Ble(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.LeEq(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Ble_Un(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.LeEq_Un(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Blt(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            // Le is used here as a strict less-than test for blt.
            if (StackObject.Le(B, A))
            {
                codePos = addr_index;
            }
        }
        public void Blt_Un(int addr_index)
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (StackObject.Le_Un(B, A))
            {
                codePos = addr_index;
            }
        }
        /// <summary>
        /// The result is an int 1 or 0, not a bool, matching what ceq leaves in IL.
        /// </summary>
        public void Ceq()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            stack.Push(StackObject.Eq(B, A) ? 1 : 0);
        }
        public void Cgt()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            stack.Push(StackObject.Gt(B, A) ? 1 : 0);
        }
        public void Cgt_Un()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            stack.Push(StackObject.Gt_Un(B, A) ? 1 : 0);
        }
        public void Clt()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            stack.Push(StackObject.Le(B, A) ? 1 : 0);
        }
        public void Clt_Un()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            stack.Push(StackObject.Le_Un(B, A) ? 1 : 0);
        }
        /// <summary>
        /// Only float and double values are checked. Integer-tagged values throw
        /// NotImplementedException.
        /// </summary>
        public void Ckfinite()
        {
            // The value stays on the stack; NaN or an infinity throws.
            var A = stack.Peek();
            switch (A.VT)
            {
                case StackObject.ValueType.Single:
                    if (float.IsInfinity(A.F) || float.IsNaN(A.F))
                        throw new ArithmeticException();
                    break;
                case StackObject.ValueType.Double:
                    if (double.IsInfinity(A.D) || double.IsNaN(A.D))
                        throw new ArithmeticException();
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Integer results wrap without overflow checks. Overflow checking is done only by Ovf.
        /// </summary>
        public void Add()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            // The operation runs only when both operands have the same tag. When they differ,
            // nothing is pushed and both are consumed, for example int + long.
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push(B.I + A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L + A.L);
                        break;
                    case StackObject.ValueType.Single:
                        stack.Push(B.F + A.F);
                        break;
                    case StackObject.ValueType.Double:
                        stack.Push(B.D + A.D);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Checked add, sub and mul (C# checked arithmetic) on two int or two long operands; the
        /// .un forms work on the unsigned values. Overflow throws OverflowException.
        /// </summary>
        public void Ovf(Code code)
        {
            // The switch follows B's tag only, and A is read in the same representation. Example:
            // Add_Ovf_Un on int -1 and 1 computes 4294967295 + 1 as uint and throws
            // OverflowException.
            var A = stack.Pop();
            var B = stack.Pop();
            switch (B.VT)
            {
                case StackObject.ValueType.Integer:
                    // The unchecked casts reinterpret the bits. The signed value -1 becomes
                    // 4294967295 for the unsigned forms, and the uint or ulong result is pushed
                    // through the unsigned Push overload.
                    uint ua = unchecked((uint)A.I), ub = unchecked((uint)B.I);
                    switch (code)
                    {
                        case Code.Add_Ovf: stack.Push(checked(B.I + A.I)); break;
                        case Code.Sub_Ovf: stack.Push(checked(B.I - A.I)); break;
                        case Code.Mul_Ovf: stack.Push(checked(B.I * A.I)); break;
                        case Code.Add_Ovf_Un: stack.Push(checked(ub + ua)); break;
                        case Code.Sub_Ovf_Un: stack.Push(checked(ub - ua)); break;
                        default: stack.Push(checked(ub * ua)); break;
                    }
                    break;
                case StackObject.ValueType.Long:
                    ulong la = unchecked((ulong)A.L), lb = unchecked((ulong)B.L);
                    switch (code)
                    {
                        case Code.Add_Ovf: stack.Push(checked(B.L + A.L)); break;
                        case Code.Sub_Ovf: stack.Push(checked(B.L - A.L)); break;
                        case Code.Mul_Ovf: stack.Push(checked(B.L * A.L)); break;
                        case Code.Add_Ovf_Un: stack.Push(checked(lb + la)); break;
                        case Code.Sub_Ovf_Un: stack.Push(checked(lb - la)); break;
                        default: stack.Push(checked(lb * la)); break;
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Sub and Mul follow Add: same-tag operands only, with B on the left to keep IL order.
        /// </summary>
        public void Sub()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push(B.I - A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L - A.L);
                        break;
                    case StackObject.ValueType.Single:
                        stack.Push(B.F - A.F);
                        break;
                    case StackObject.ValueType.Double:
                        stack.Push(B.D - A.D);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        public void Mul()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push(B.I * A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L * A.L);
                        break;
                    case StackObject.ValueType.Single:
                        stack.Push(B.F * A.F);
                        break;
                    case StackObject.ValueType.Double:
                        stack.Push(B.D * A.D);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// For ints, C# division truncates toward zero, so -7 / 2 gives -3.
        /// </summary>
        public void Div()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        // Integer division by zero raises DivideByZeroException from the host.
                        // Float division yields Infinity or NaN.
                        stack.Push(B.I / A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L / A.L);
                        break;
                    case StackObject.ValueType.Single:
                        stack.Push(B.F / A.F);
                        break;
                    case StackObject.ValueType.Double:
                        stack.Push(B.D / A.D);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        public void Div_Un()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        // Reinterpreting the bits as unsigned changes the result. For example, -2
                        // / 2 gives 2147483647 rather than -1.
                        stack.Push((int)((uint)B.I / (uint)A.I));
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push((long)((ulong)B.L / (ulong)A.L));
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// C# remainder takes the dividend's sign: -7 % 2 gives -1. The float and double forms use
        /// the same operator.
        /// </summary>
        public void Rem()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push(B.I % A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L % A.L);
                        break;
                    case StackObject.ValueType.Single:
                        stack.Push(B.F % A.F);
                        break;
                    case StackObject.ValueType.Double:
                        stack.Push(B.D % A.D);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Operands are reinterpreted as unsigned. For example, -1 % 10 is computed as 4294967295 %
        /// 10 and gives 5.
        /// </summary>
        public void Rem_Un()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push((int)((uint)B.I % (uint)A.I));
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push((long)((ulong)B.L % (ulong)A.L));
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Negation keeps the operand's tag. Only int, long, float and double are supported.
        /// </summary>
        public void Neg()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push(-A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push(-A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push(-A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push(-A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Float to integer conversions truncate toward zero, so -2.7 becomes -2 before narrowing.
        /// </summary>
        public void Conv_I1()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    // Narrowing keeps only the low bits without checks. For example, 300 becomes
                    // 44.
                    stack.Push((sbyte)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((sbyte)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((sbyte)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((sbyte)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Only the low 8 bits are kept: 300 becomes 44 and -1 becomes 255.
        /// </summary>
        public void Conv_U1()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((byte)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((byte)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((byte)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((byte)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Only the low 16 bits are kept, sign-extended: 40000 becomes -25536.
        /// </summary>
        public void Conv_I2()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((short)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((short)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((short)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((short)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Only the low 16 bits are kept, zero-extended: -1 becomes 65535.
        /// </summary>
        public void Conv_U2()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((ushort)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((ushort)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((ushort)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((ushort)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// A long is cut to its low 32 bits: 4294967297 becomes 1.
        /// </summary>
        public void Conv_I4()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push(A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((int)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((int)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((int)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// The uint overload is used, so -1 is pushed as the unsigned 4294967295.
        /// </summary>
        public void Conv_U4()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((uint)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((uint)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((uint)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((uint)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// An int is sign-extended, so -1 stays -1 as a long.
        /// </summary>
        public void Conv_I8()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((long)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push(A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((long)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((long)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// The int path goes through uint first, so it zero-extends: -1 becomes 4294967295, not the
        /// all-ones 64-bit value.
        /// </summary>
        public void Conv_U8()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((ulong)(uint)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((ulong)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((ulong)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((ulong)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Wide integers can lose precision: the long 16777217 becomes the float 16777216.
        /// </summary>
        public void Conv_R4()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((float)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((float)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push(A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push((float)A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Every source tag is widened to double. A long beyond 2^53 may round.
        /// </summary>
        public void Conv_R8()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push((double)A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((double)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((double)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push(A.D);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Conv_R_Un()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    // The unsigned reinterpretation yields a double. For example, -1 becomes
                    // 4294967295.
                    stack.Push((double)(uint)A.I);
                    break;
                case StackObject.ValueType.Long:
                    // A long is read as unsigned before widening, so -1 becomes about
                    // 1.8446744073709552E19.
                    stack.Push((double)(ulong)A.L);
                    break;
                case StackObject.ValueType.Single:
                    stack.Push((double)A.F);
                    break;
                case StackObject.ValueType.Double:
                    stack.Push(A.D);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The length comes from the stack as an int. A negative length makes Array.CreateInstance
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public void NewArr(IType ilType)
        {
            var length = stack.PopAsInteger();
            // Arrays of Type become arrays of IType, because type tokens are carried as IType
            // values at runtime (and so for the other reflection wrappers).
            Type t = Helper.ScriptSide(ilType.type);
            var arr = Array.CreateInstance(t, length);
            // Script structs start as their default value, not null.
            if (ilType is CuaType && ilType.IsValueType && !ilType.IsEnum)
            {
                // Each element gets its own InitObj result, so elements of a script struct array
                // are separate instances.
                for (int i = 0; i < length; i++)
                    arr.SetValue(ilType.InitObj(), i);
            }
            stack.PushValue(arr);
        }
        /// <summary>
        /// The length is pushed as an int slot.
        /// </summary>
        public void LdLen()
        {
            var arr = stack.PopValue() as Array;
            stack.Push(arr.Length);
        }
        /// <summary>
        /// Index and array are popped in reverse of their push order, as in every element handler
        /// here.
        /// </summary>
        public void Ldelema()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as Array;
            // The element address is a Ref bound to the array and index, so writes through it
            // reach the array.
            stack.PushValue(Ref.Alloc(arr, index));
        }
        /// <summary>
        /// The concrete array type decides how elements are read. byte and sbyte are widened to
        /// int, and a bool reads as 1 or 0. Any other type throws NotImplementedException.
        /// </summary>
        public void Ldelem_I1()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as Array;
            // The concrete array type decides the element read, since ldelem.i1 and ldelem.u1
            // share this path. Bools read as 1 or 0.
            if (arr is byte[])
            {
                var t = arr as byte[];
                stack.Push((int)t[index]);
            }
            else if (arr is sbyte[])
            {
                var t = arr as sbyte[];
                stack.Push((int)t[index]);
            }
            else if (arr is bool[])
            {
                var t = arr as bool[];
                stack.Push(t[index] ? 1 : 0);
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// short, ushort and char arrays share this path. short and ushort go through their own
        /// Push overloads, and char is widened as unsigned.
        /// </summary>
        public void Ldelem_I2()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as Array;
            if (arr is short[])
            {
                var t = arr as short[];
                stack.Push(t[index]);
            }
            else if (arr is ushort[])
            {
                var t = arr as ushort[];
                stack.Push(t[index]);
            }
            else if (arr is char[])
            {
                var t = arr as char[];
                // Chars are widened as unsigned 16-bit values.
                stack.Push((ushort)t[index]);
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// The array is read as int[]. ldelem.i also lands here.
        /// </summary>
        public void Ldelem_I4()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as int[];
            stack.Push(arr[index]);
        }
        /// <summary>
        /// The element is cast to int, so 4294967295 is pushed as -1.
        /// </summary>
        public void Ldelem_U4()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as uint[];
            stack.Push((int)arr[index]);
        }
        public void Ldelem_I8()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue();
            // Any non-long array is assumed to be ulong[]. Its bits are reinterpreted as long, so
            // ulong.MaxValue reads as -1.
            if (arr is long[])
                stack.Push((arr as long[])[index]);
            else
                stack.Push((long)((arr as ulong[])[index]));
        }
        public void Ldelem_R4()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as float[];
            stack.Push(arr[index]);
        }
        public void Ldelem_R8()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as double[];
            stack.Push(arr[index]);
        }
        /// <summary>
        /// A CuaInstance element is pushed as a memberwise clone, so changes to the pushed copy do
        /// not reach the stored element. Other elements are pushed as they are.
        /// </summary>
        public void Ldelem_Ref()
        {
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as Array;
            var v = arr.GetValue(index);
            stack.PushValue(v is CuaInstance ? Helper.PerformMemberwiseClone(v) : v);
        }

        /// <summary>
        /// Operands are popped in reverse: value, then index, then array. Unmatched array types are
        /// silently skipped.
        /// </summary>
        public void Stelem_I1()
        {
            // The value is read as an int and narrowed to fit the array: 300 stored into a byte
            // array gives 44, and any nonzero value stores true into a bool array.
            var v = stack.PopAsInteger();
            var index = stack.PopAsInteger();
            var arr = stack.PopValue();
            if (arr is sbyte[])
            {
                var t = arr as sbyte[];
                t[index] = (sbyte)v;
            }
            else if (arr is byte[])
            {
                var t = arr as byte[];
                t[index] = (byte)v;
            }
            else if (arr is bool[])
            {
                var t = arr as bool[];
                t[index] = v != 0;
            }
        }
        public void Stelem_I2()
        {
            // Narrowing again keeps the low 16 bits: 65 stores 'A' into a char array.
            var v = stack.PopAsInteger();
            var index = stack.PopAsInteger();
            var arr = stack.PopValue();
            if (arr is char[])
            {
                var t = arr as char[];
                t[index] = (char)v;
            }
            else if (arr is short[])
            {
                var t = arr as short[];
                t[index] = (short)v;
            }
            else if (arr is ushort[])
            {
                var t = arr as ushort[];
                t[index] = (ushort)v;
            }
        }
        public void Stelem_I4()
        {
            // The int bits are stored unchanged into a uint array, so -1 becomes 4294967295.
            var v = stack.PopAsInteger();
            var index = stack.PopAsInteger();
            var arr = stack.PopValue();
            if (arr is int[])
            {
                var t = arr as int[];
                t[index] = v;
            }
            else if (arr is uint[])
            {
                var t = arr as uint[];
                t[index] = (uint)v;
            }
        }
        public void Stelem_I8()
        {
            // The long bits are stored unchanged into a ulong array, so -1 becomes the all-ones
            // value.
            var v = stack.PopAsLong();
            var index = stack.PopAsInteger();
            var arr = stack.PopValue();
            if (arr is long[])
            {
                var t = arr as long[];
                t[index] = v;
            }
            else if (arr is ulong[])
            {
                var t = arr as ulong[];
                t[index] = (ulong)v;
            }
        }
        /// <summary>
        /// The array is read as float[], and the value is popped as a float.
        /// </summary>
        public void Stelem_R4()
        {
            var v = stack.PopAsSingle();
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as float[];
            arr[index] = v;
        }
        public void Stelem_R8()
        {
            var v = stack.PopAsDouble();
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as double[];
            arr[index] = v;
        }
        /// <summary>
        /// The conversion target is typeof(object), so typing is left to Array.SetValue, which
        /// throws if the converted value does not fit the element type.
        /// </summary>
        public void Stelem_Ref()
        {
            var v = stack.PopValue();
            var index = stack.PopAsInteger();
            var arr = stack.PopValue() as Array;
            // Values are converted to host objects before storing, so interpreted values can be
            // stored in typed host arrays.
            arr.SetValue(Helper.ToSystemObj(env, v, typeof(object)), index);
        }

        /// <summary>
        /// Arguments are popped last-first and filled from the end, so objs[0] is the first
        /// argument. The receiver is not included and stays on the stack below them.
        /// </summary>
        private object[] GetArgs(IMethod m)
        {
            // Example: with a, b and c pushed in order and paramscount 3, c goes to objs[2], b to
            // objs[1] and a to objs[0]. With no parameters nothing is popped.
            object[] objs = new object[m.paramscount];
            for (int i = 0; i < m.paramscount; i++)
                objs[m.paramscount - 1 - i] = stack.PopValue();
            return objs;
        }

        #region 方法调用
        /// <summary>
        /// Arguments are popped first, because newobj has no receiver on the stack; the instance is
        /// created here.
        /// </summary>
        private void NewObj(IMethod method)
        {
            var objs = GetArgs(method);
            CuaMethod m = method as CuaMethod;
            if (m != null)
            {
                // An interpreted constructor runs on a fresh instance, which is then pushed. A
                // host constructor is invoked through reflection and returns the new object.
                var obj = new CuaInstance(method.declareType as CuaType);
                // The script constructor runs through the context with the explicit receiver and
                // argument array, and the instance is pushed after it returns.
                env.context.Call(method, obj, objs);
                stack.PushValue(obj);
            }
            else
            {
                // For a host constructor the receiver passed to Invoke is null, and its return
                // value is the new object.
                stack.PushValue((method as SysMethod).Invoke(env, null, objs));
            }
        }
        private void Call(IMethod method, bool virt)
        {
            // A null method means the call could not be resolved. The message names the calling
            // method and the instruction.
            if (method == null)
                throw new MissingMethodException("unresolved method called in " + m_method.declareType.fullName + "." + m_method + " at " + m_method.opCodes[codePos - 1]);
            var sysMethod = method as SysMethod;
            if (sysMethod != null)
            {
                var objs = GetArgs(sysMethod);
                object obj = null;
                Ref objRef = null;
                // Host instance calls take their receiver after the arguments, because GetArgs
                // left it just below them.
                if (!sysMethod.isStatic)
                {
                    // ToString on a boxed script enum gives the member name.
                    var boxedEnum = stack.Peek().BoxedEnum;
                    if (boxedEnum != null && virt && sysMethod.name == "ToString" && sysMethod.paramscount == 0)
                    {
                        // The receiver slot holds the enum's int payload, which is turned into the
                        // member name in place of a host ToString call.
                        stack.PushValue(EnumName(boxedEnum, stack.Pop().I));
                        return;
                    }
                    obj = stack.PopValue();
                    objRef = obj as Ref;
                    // A Ref receiver, such as the address of a struct local or array element, is
                    // resolved to its current value. objRef is kept for the write-back after the
                    // call.
                    if (obj is Ref)
                        obj = (obj as Ref).GetValue(stack);
                }
                if (virt)
                {
                    CuaInstance cuaInstance = obj as CuaInstance;
                    // A callvirt on a host method whose receiver is an interpreted subclass may
                    // hit a scripted override. That override runs in the interpreter, and a host
                    // override replaces the method to invoke.
                    if (cuaInstance != null && cuaInstance.type != method.declareType)
                    {
                        // The override is looked up on the script instance's type. A null result
                        // keeps the original host method.
                        var m = cuaInstance.GetMethodVirtual(sysMethod);
                        if (m != null)
                        {
                            if (m is CuaMethod)
                            {
                                // A script override is called with the receiver and the arguments
                                // already popped. The host method is not invoked at all.
                                env.context.Call(m, cuaInstance, objs);
                                return;
                            }
                            else
                            {
                                sysMethod = m as SysMethod;
                            }
                        }
                    }
                }
                // Invoke gets the resolved receiver, null for static methods, and the arguments in
                // declaration order.
                var ret = sysMethod.Invoke(env, obj, objs);
                // A host struct reached through an address (say an array element) is a boxed copy,
                // so what the method changed in it is written back. A readonly struct changes
                // nothing, and its address may be that of a readonly field (DateTime.MinValue).
                if (objRef != null && obj != null && obj.GetType().IsValueType && !obj.GetType().IsPrimitive
                    && !IsReadOnlyStruct(obj.GetType()))
                    objRef.SetValue(stack, new StackObject(obj));
                // A script struct that host code returns (say from a List) is a copy, as in the CLR;
                // a host struct returned as an object or interface (say an enumerator) is a box,
                // shared, not copied.
                if (env.context.HasRet(sysMethod))
                {
                    var rt = ret != null ? ret.GetType() : null;
                    if (rt != null && rt.IsValueType && !rt.IsPrimitive && !rt.IsEnum && !sysMethod.mtypes.returnType.IsValueType)
                        stack.PushBoxedValue(ret);
                    else
                        stack.PushValue(ret is CuaInstance ? Helper.PerformMemberwiseClone(ret) : ret);
                }
            }
            else
            {
                // Interpreted calls pop nothing here. The callee's frame takes over the receiver
                // and argument slots.
                var m = method as CuaMethod;
                if (virt)
                {
                    // The receiver sits right under the arguments; Peek's depth counts from the
                    // top, with paramscount + 1 reaching "this".
                    object a = stack.Peek(m.paramscount + 1).GetValue(true);
                    if (a is Ref)
                        a = (a as Ref).GetValue(stack);
                    var t = a as CuaInstance;
                    // An override is looked up only when the receiver's runtime type differs from
                    // the declaring type.
                    if (t.type != m.declareType)
                        m = t.GetMethodVirtual(m) as CuaMethod;
                    // Interpreted calls leave the arguments and receiver on the stack. The new
                    // frame takes them as its own slots.
                    env.context.Call(m);
                }
                else
                {
                    // A non-virtual interpreted call uses the stack layout as it is, without
                    // looking at the receiver.
                    env.context.Call(m);
                }
            }
        }
        #endregion


        #region 字段读写
        /// <summary>
        /// The receiver is popped and the field value pushed in its place, so the stack depth stays
        /// the same.
        /// </summary>
        private void Ldfld(IFieldDirectVisit field)
        {
            object instance = stack.PopValue();
            if (instance is Ref)
                instance = (instance as Ref).GetValue(stack);
            // Field values are cloned on load, so later writes to the copy do not affect the
            // stored field.
            stack.PushFieldValue(field.__GetValue(instance).Clone());
        }
        /// <summary>
        /// Static fields are read with a null instance, and the value is cloned as in Ldfld.
        /// </summary>
        private void Ldsfld(IFieldDirectVisit field)
        {
            stack.PushFieldValue(field.__GetValue(null).Clone());
        }

        /// <summary>
        /// The address is a Ref to the field on the resolved instance, so later reads and writes
        /// through it go to that field.
        /// </summary>
        private void Ldflda(IFieldDirectVisit field)
        {
            object instance = stack.PopValue();
            if (instance is Ref)
                instance = (instance as Ref).GetValue(stack);
            stack.PushValue(Ref.Alloc(field, instance));
        }
        /// <summary>
        /// Static field addresses are Refs with a null instance.
        /// </summary>
        private void Ldsflda(IFieldDirectVisit field)
        {
            stack.PushValue(Ref.Alloc(field, null));
        }
        /// <summary>
        /// The value is popped as a raw slot before the receiver, so its tag reaches __SetValue
        /// unchanged.
        /// </summary>
        private void Stfld(IFieldDirectVisit field)
        {
            var value = stack.Pop();
            object instance = stack.PopValue();
            var r = instance as Ref;
            if (instance is Ref)
                instance = (instance as Ref).GetValue(stack);
            field.__SetValue(instance, value);
            // A host struct reached through an address is a boxed copy, so it is written back.
            if (r != null && instance != null && instance.GetType().IsValueType)
                r.SetValue(stack, new StackObject(instance));
        }
        /// <summary>
        /// Static stores pass a null instance, and only the value is popped.
        /// </summary>
        private void Stsfld(IFieldDirectVisit field)
        {
            var value = stack.Pop();
            field.__SetValue(null, value);
        }
        #endregion


        public void Isinst(IType type)
        {
            var obj = stack.Pop();
            // Isinst pushes null on a failed test, never throws; a passed value keeps its slot, so a
            // box stays marked.
            if (type.IsInst(obj.GetValue()))
                stack.PushFieldValue(obj);
            else
                stack.PushValue(null);
        }
        /// <summary>
        /// Field tokens are pushed as the context's field object and type tokens as the resolved
        /// runtime type. Any other token kind throws.
        /// </summary>
        public void Ldtoken(object token, CuaMethod caller)
        {
            if (token is FieldReference)
            {
                stack.PushValue(env.context.GetField(token as FieldReference, caller));
            }
            else if (token is TypeReference)
            {
                stack.PushValue(env.DynamicType(token as TypeReference, caller));
            }
            else
                throw new NotImplementedException("不可处理的token" + token.GetType().ToString());
        }
        public void Ldftn(IMethod method)
        {
            stack.PushValue(method);
        }
        /// <summary>
        /// The receiver is consumed, and the pushed method is the override if one was found,
        /// otherwise the method from the instruction.
        /// </summary>
        public void Ldvirtftn(IMethod method)
        {
            var obj = stack.PopValue();
            CuaInstance instance = obj as CuaInstance;
            if (instance != null)
            {
                if (instance.type != method.declareType)
                {
                    var v = instance.GetMethodVirtual(method);
                    if (v != null)
                        method = v;
                }
            }
            else
            {
                // For host objects, the override is found by name and parameter types on the
                // runtime type, with the declaring type's qualified name as the
                // explicit-implementation key.
                var type = env.GetType(obj.GetType()) as ISysType;
                // The lookup runs only when the runtime type differs from the declaring type. A
                // failed lookup keeps the original method.
                if (method.declareType != type)
                {
                    var v = type.FindMethod(method.name, method.declareType.fullName + "." + method.name, method.mtypes, true, MetadataToken.Zero);
                    if (v != null)
                        method = v;
                }
            }
            stack.PushValue(method);
        }

        public void Ldnull()
        {
            stack.PushValue(null);
        }
        /// <summary>
        /// Example: with a table of 3 entries, 1 jumps to index[1], while 3 or -1 fall through to
        /// the next instruction.
        /// </summary>
        public void Switch(int[] index)
        {
            int i = stack.PopAsInteger();
            // An index outside the table falls through to the next instruction.
            if (i >= 0 && i < index.Length)
            {
                codePos = index[i];
            }
        }
        /// <summary>
        /// The int read through the Ref is narrowed: a stored 200 loads as -56 with ldind.i1 and as
        /// 200 with ldind.u1.
        /// </summary>
        public void Ldind_I1()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push((sbyte)r.GetIV(stack));
        }
        public void Ldind_U1()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push((byte)r.GetIV(stack));
        }
        /// <summary>
        /// The same narrowing applies to 16 bits: 40000 loads as -25536 with ldind.i2 and as 40000
        /// with ldind.u2.
        /// </summary>
        public void Ldind_I2()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push((short)r.GetIV(stack));
        }
        public void Ldind_U2()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push((ushort)r.GetIV(stack));
        }
        public void Ldind_I4()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push(r.GetIV(stack));
        }
        /// <summary>
        /// The 64-bit value is read with GetLV, and the float and double forms below use GetFV and
        /// GetDV.
        /// </summary>
        public void Ldind_I8()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push(r.GetLV(stack));
        }
        /// <summary>
        /// Native int loads read the same int that ldind.i4 reads.
        /// </summary>
        public void Ldind_I()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push(r.GetIV(stack));
        }
        public void Ldind_R4()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push(r.GetFV(stack));
        }
        public void Ldind_R8()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push(r.GetDV(stack));
        }
        /// <summary>
        /// The int bits are pushed through the uint overload, so -1 loads as 4294967295.
        /// </summary>
        public void Ldind_U4()
        {
            Ref r = stack.PopValue() as Ref;
            stack.Push((uint)r.GetIV(stack));
        }
        public void Ldind_Ref()
        {
            Ref r = stack.PopValue() as Ref;
            stack.PushValue(r.GetValue(stack));
        }
        /// <summary>
        /// Every stind variant pops the value slot and then the Ref, and passes the slot as it is
        /// to SetValue. Any narrowing is left to the Ref.
        /// </summary>
        public void Stind_Ref()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        public void Stind()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        public void Stind_I1()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        public void Stind_I2()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        public void Stind_I4()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        public void Stind_I8()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        public void Stind_R4()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        public void Stind_R8()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        /// <summary>
        /// Operands with differing tags are both consumed and nothing is pushed, as in Add.
        /// </summary>
        public void And()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push(B.I & A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L & A.L);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        public void Or()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push(B.I | A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L | A.L);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Unlike And and Or, operands with differing tags raise NotImplementedException here.
        /// </summary>
        public void Xor()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            if (B.VT == A.VT)
            {
                switch (B.VT)
                {
                    case StackObject.ValueType.Integer:
                        stack.Push(B.I ^ A.I);
                        break;
                    case StackObject.ValueType.Long:
                        stack.Push(B.L ^ A.L);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// C# masks the shift count, to 5 bits for int and 6 bits for long, so an int 1 &lt;&lt; 33
        /// gives 2.
        /// </summary>
        public void Shl()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            // Shifts follow the value's tag only. The amount is always read as an int.
            switch (B.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push(B.I << A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push(B.L << A.I);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// The shift is arithmetic and keeps the sign: -8 &gt;&gt; 1 gives -4.
        /// </summary>
        public void Shr()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            switch (B.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push(B.I >> A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push(B.L >> A.I);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// The shift is logical. The int -8 is read as 4294967288 and gives 2147483644; a long
        /// result is pushed as ulong.
        /// </summary>
        public void Shr_Un()
        {
            var A = stack.Pop();
            var B = stack.Pop();
            switch (B.VT)
            {
                case StackObject.ValueType.Integer:
                    // The uint result is pushed through the uint overload.
                    stack.Push((uint)B.I >> A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push((ulong)B.L >> A.I);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Bitwise complement keeps the tag: ~0 gives -1.
        /// </summary>
        public void Not()
        {
            var A = stack.Pop();
            switch (A.VT)
            {
                case StackObject.ValueType.Integer:
                    stack.Push(~A.I);
                    break;
                case StackObject.ValueType.Long:
                    stack.Push(~A.L);
                    break;
                default:
                    throw new NotImplementedException();
            }

        }

        /// <summary>
        /// Only Object-tagged, non-null values are tested. Null and numeric slots pass, and the
        /// value stays on the stack either way.
        /// </summary>
        public void Castclass(IType type)
        {
            var obj = stack.Peek();
            if (obj.VT == StackObject.Object && obj.O != null && !type.IsInst(obj.O))
                throw new InvalidCastException("Unable to cast object of type '" + obj.O + "' to type '" + type.fullName + "'.");
        }

        /// <summary>
        /// The instruction's operand is not used; the exception value comes from the stack.
        /// </summary>
        public void Throw(object obj)
        {
            object val = stack.PopValue();
            Exception err = val as Exception;
            // Interpreted exception subclasses throw their wrapped host exception. Any other value
            // becomes a generic Exception.
            if (err == null)
            {
                var t = val as CuaInstance;
                if (t != null)
                {
                    // The host exception inside a script instance is the one thrown. The table
                    // entry lets JumpToErr match it by script type and hand the script object back
                    // to a catch.
                    err = t.sysObj as Exception;
                    if (err != null)
                        m_scriptErrors.AddOrUpdate(err, t);
                }
            }
            if (err == null)
                err = new Exception("Unknow exception");
            throw err;
        }
        public void Rethrow()
        {
            // Rethrow throws the exception of the innermost catch handler it is in (inner handlers
            // come first in the table).
            int at = codebody.opCodes[codePos - 1].addr;
            // at is the IL offset of the rethrow. A handler whose HandlerEnd is null reaches the
            // end of the method, so only its start is compared.
            throw m_err[m_method.body.ExceptionHandlers.First(h => h.HandlerType == ExceptionHandlerType.Catch
                && h.HandlerStart.Offset <= at && (h.HandlerEnd == null || at < h.HandlerEnd.Offset))];
        }

        /// <summary>
        /// The volatile prefix needs no action here; the following load or store runs unchanged.
        /// </summary>
        public void Volatile()
        {
        }
        /// <summary>
        /// Reference types get null and value types get the default from InitObj, written through
        /// the popped address.
        /// </summary>
        public void Initobj(IType type)
        {
            var r = stack.PopValue() as Ref;
            // The address target is overwritten with the type's default value.
            r.SetValue(stack, new StackObject(type.IsValueType ? type.InitObj() : null));
        }

        /// <summary>
        /// ldobj reads the whole value through the Ref and pushes it as an object.
        /// </summary>
        public void Ldobj()
        {
            var r = stack.PopValue() as Ref;
            stack.PushValue(r.GetValue(stack));
        }
        /// <summary>
        /// stobj pops the value before the address and writes the slot through the Ref unchanged.
        /// </summary>
        public void Stobj()
        {
            var v = stack.Pop();
            var r = stack.PopValue() as Ref;
            r.SetValue(stack, v);
        }
        #endregion

    }
}
