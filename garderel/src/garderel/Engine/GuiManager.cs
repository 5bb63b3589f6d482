// Opens and closes the game's frames. A frame is the prefab named like its script class (a blank placeholder when
// the prefab is missing), made once and kept: OnInitialize runs when it is made, OnShow each time it opens,
// OnHide each time it closes. Open frames are kept in the order they opened; the last is on top.
using System.Collections.Generic;
using UnityEngine;

namespace garderel
{
    public class GuiManager : Singleton<GuiManager>
    {
        readonly Dictionary<string, BehaviorWrapper> m_frames = new Dictionary<string, BehaviorWrapper>();
        readonly List<BehaviorWrapper> m_shown = new List<BehaviorWrapper>();

        public void Initialize()
        {
        }

        // Closes every frame and drops them all.
        public void Uninitialize()
        {
            foreach (var frame in m_frames.Values)
            {
                HideFrame(frame);
                frame.OnUnInitialize();
                Object.Destroy(frame.gameObject);
            }
            m_frames.Clear();
        }

        // Opens the frame (making it first if needed); a frame already open is returned as it is.
        public BehaviorWrapper ShowFrame(string name)
        {
            BehaviorWrapper frame;
            if (!m_frames.TryGetValue(name, out frame))
            {
                var go = GameObjPool.Instantiate(name);
                var wrapper = go.GetComponent<ILSharpWrapper>();
                wrapper.script = name;
                m_frames.Add(name, frame = wrapper);
                m_shown.Add(frame);
                frame.OnInitialize();
            }
            else if (!m_shown.Contains(frame))
            {
                m_shown.Add(frame);
                frame.gameObject.SetActive(true);
            }
            else
            {
                return frame;
            }
            frame.OnShow();
            return frame;
        }

        public void HideFrame(string name)
        {
            BehaviorWrapper frame;
            if (m_frames.TryGetValue(name, out frame)) HideFrame(frame);
        }

        public void HideFrame(BehaviorWrapper frame)
        {
            if (!m_shown.Remove(frame)) return;
            frame.OnHide();
            frame.gameObject.SetActive(false);
        }

        // Closes every open frame but this one and opens it. The second argument (callers pass false) made no
        // difference that its callers show; it is taken and not used.
        public BehaviorWrapper ReplaceAll(string name, bool unused = true)
        {
            foreach (var frame in m_shown.ToArray())
            {
                if (frame.name != name) HideFrame(frame);
            }
            return ShowFrame(name);
        }

        public bool IsTop(string name)
        {
            return m_shown.Count > 0 && m_shown[m_shown.Count - 1].name == name;
        }
    }
}
