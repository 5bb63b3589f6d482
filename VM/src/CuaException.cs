/*
 * Exception raised for interpreted code; it carries the Env it came from and a list of stack trace
 * lines that Context fills as frames unwind, and a null trace list becomes an empty one.
 */
using System;
using System.Collections.Generic;

namespace VM
{
    public class CuaException : Exception
    {
        private  Env m_context;
        public Env ctx
        {
            get { return m_context; }
        }
        private LinkedList<string> m_traces;
        public  LinkedList<string> traces
        {
            get{ return m_traces;}
        }
        private int m_deep;
        public int stackDeep
        {
            get{return m_deep;}
            set{m_deep = value;}
        }
        public CuaException(string message, Env context, LinkedList<string> traces, Exception innerException) : base(message, innerException)
        {
            m_context = context;
            m_traces = traces ?? new LinkedList<string>();
        }
    }
}
