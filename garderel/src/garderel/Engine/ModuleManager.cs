// Holds the game's modules and tells each of them of login, logout and entering/leaving the main state.
using System.Collections.Generic;

namespace garderel
{
    public class ModuleManager : Singleton<ModuleManager>
    {
        readonly List<IModule> m_modules = new List<IModule>();

        public void Regist(IModule module) { m_modules.Add(module); }

        public void Login() { foreach (var m in m_modules) m.OnLogin(); }
        public void Logout() { foreach (var m in m_modules) m.OnLogout(); }
        public void MainEnter() { foreach (var m in m_modules) m.OnMainEnter(); }
        public void MainExit() { foreach (var m in m_modules) m.OnMainExit(); }
    }
}
