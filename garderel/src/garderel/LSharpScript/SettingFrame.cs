/*
 * Pause dialog. Showing it sets Framework's pause flag and clears any earlier leave callback, and
 * hiding it clears the flag. Both buttons hide the frame, and leave also invokes the callback
 * stored by SetDelegater. Because OnShow sets m_ok to null, SetDelegater has to be called after
 * the frame is shown, or the callback is lost.
 */
using garderel;
using Util;
using UnityEngine.UI;
using System;
using UnityEngine;

namespace garderel.LSharpScript
{
    public class SettingFrame : ILSharpScript
    {
        public Text scorePenl_score;
        public Button option_leave;
        public Text option_leave_Text;
        public Button option_cancel;
        public Text option_cancel_Text;
        
        /// <summary>
        /// Callback for the leave button; null means leave only hides the frame.
        /// </summary>
        Action m_ok;
        
    	private void __LoadComponet(Transform transform) {
    		scorePenl_score = transform.Find("scorePenl/score").GetComponent<Text>();
    		option_leave = transform.Find("option/@leave").GetComponent<Button>();
    		option_leave_Text = transform.Find("option/@leave/Text").GetComponent<Text>();
    		option_cancel = transform.Find("option/@cancel").GetComponent<Button>();
    		option_cancel_Text = transform.Find("option/@cancel/Text").GetComponent<Text>();
    	}
    
    	private void __DoInit() {
    	}
    
    	private void __DoUninit() {
    	}
    
    	private void __DoShow() {
    	}
    
    	private void __DoHide() {
    	}

        public override void OnInitialize(BehaviorWrapper api)
        {
    		__LoadComponet(api.transform);
    		__DoInit();
            base.OnInitialize(api);
            
            option_leave.onClick.AddListener(() =>
            {
                GuiManager.Instance.HideFrame(api);
                // The callback runs after HideFrame has been called, not before.
                if (m_ok != null) m_ok();
            });
            option_cancel.onClick.AddListener(() =>
            {
                GuiManager.Instance.HideFrame(api);
            });
        }

        public override void OnUnInitialize()
        {
            base.OnUnInitialize();
        }

        public override void OnShow()
        {
            base.OnShow();
            Framework.Inst().pause = true;
            m_ok = null;
        }
        
        public override void OnHide()
        {
            Framework.Inst().pause = false;
            base.OnHide();
        }
        
        /// <summary>
        /// With no argument, leave acts the same as cancel.
        /// </summary>
        public void SetDelegater(Action ok = null)
        {
            m_ok = ok;
        }
    }
}
