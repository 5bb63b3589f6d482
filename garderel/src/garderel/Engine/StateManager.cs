// The game's state machine. A state id holds the state in its high bits and a sub-state in its low 16 bits
// (Login = 65536, Main = 262144, Main's sub-states 1, 2...). Change leaves the current state and enters the new
// one, then its sub-state; the state's SubEnter asks for Load, which runs the loading step and then SubDone.
using System;

namespace garderel
{
    public class StateManager : Singleton<StateManager>
    {
        const int SubMask = 0xFFFF;

        LoadingManager m_loading;
        Func<int, IActionState> m_create;
        IActionState m_state;
        int m_type;
        bool m_switching;

        public void StartGame(LoadingManager loading, Func<int, IActionState> create)
        {
            m_loading = loading;
            m_create = create;
        }

        public void Change(int type)
        {
            m_switching = true;
            if (m_state != null)
            {
                m_state.SubLeave(m_type & SubMask);
                m_state.Leave();
            }
            m_type = type;
            m_state = m_create(type & ~SubMask);
            m_state.Enter();
            m_state.SubEnter(type & SubMask);
            m_switching = false;
        }

        public void Load(string scene, Action preLoad = null, bool newLoad = true)
        {
            m_loading.Load(scene, preLoad);
            m_state.SubDone(m_type & SubMask);
        }

        public bool IsSwitching()
        {
            return m_switching;
        }
    }

    // The loading step between a sub-state's enter and its done.
    public class LoadingManager
    {
        public void Load(string scene, Action preLoad)
        {
            UnityEngine.Debug.Log("Loading " + scene);
            if (preLoad != null) preLoad();
        }
    }
}
