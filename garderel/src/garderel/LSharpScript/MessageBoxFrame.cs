using System;
using UnityEngine;
using UnityEngine.UI;

namespace garderel.LSharpScript
{
    public enum MsgBoxType
    {
        Ok,
    }

    /// <summary>
    /// A message with an OK button. OK hides the box, then runs the delegate set by SetDelegater,
    /// which is cleared on every show.
    /// </summary>
    public class MessageBoxFrame : ILSharpScript
    {
        public Text desc;
        public Button ok;

        Action m_ok;

        private void __LoadComponet(Transform transform)
        {
            desc = transform.Find("@desc").GetComponent<Text>();
            ok = transform.Find("@ok").GetComponent<Button>();
        }

        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            base.OnInitialize(api);

            ok.onClick.AddListener(() =>
            {
                GuiManager.Instance.HideFrame(api);
                if (m_ok != null) m_ok();
            });
        }

        public override void OnShow()
        {
            base.OnShow();
            m_ok = null;
        }

        public void SetDesc(string text, MsgBoxType type = MsgBoxType.Ok)
        {
            desc.text = text;
        }

        public void SetDelegater(Action ok = null)
        {
            m_ok = ok;
        }
    }
}
