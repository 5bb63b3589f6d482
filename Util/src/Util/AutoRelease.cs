/*
 * Base class for poolable objects. Dispose sends the instance once to the pool callback set by
 * __SetPoolHandler, then clears the callback so a second Dispose does nothing.
 */
using System;

namespace Util
{
    public abstract class AutoRelease : IPoolable, IDisposable
    {
        public abstract void UnInitialize();

        private Action<IPoolable> m_handler;
        internal void __SetPoolHandler(Action<IPoolable> handler)
        {
            m_handler = handler;
        }

        public void Dispose()
        {
            if(m_handler != null)
            {
                m_handler(this);
                m_handler = null;
            }
        }

        ~AutoRelease()
        {
        }
    }
}
