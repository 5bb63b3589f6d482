/*
 * Maps each VM type to its script methods, keyed by the host method's name, so that the bridge
 * classes resolve methods once per type.
 */
using System.Reflection;
using System.Collections.Generic;
using VM;

namespace garderel {
    internal class _MethodCache {
        private Dictionary<IType, Dictionary<string, IMethod>> m_methods = new Dictionary<IType, Dictionary<string, IMethod>>();

        public bool Cached(IType type) {
            return m_methods.ContainsKey(type);
        }

        public void Add(IType type, MethodInfo sysMethod, IMethod cvmMethod) {
            Dictionary<string, IMethod> methods;
            if(!m_methods.TryGetValue(type, out methods)) {
                m_methods.Add(type, methods = new Dictionary<string, IMethod>());
            }
            // Keys are names only, so adding a second method with the same name for a type throws.
            methods.Add(sysMethod.Name, cvmMethod);
        }

        public IMethod Find(IType type, MethodBase sysMethod) {
            IMethod cvmMethod;
            // Indexing throws if the type was never added, and an unknown name returns null.
            m_methods[type].TryGetValue(sysMethod.Name, out cvmMethod);
            return cvmMethod;
        }
    }
}
