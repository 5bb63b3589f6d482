/*
 * A list item holding one string. SetValue stores the string and shows it. A click on the inner
 * "@Btn" button passes the stored string to CreatePlayerFrame.ChangeAddr. The show, hide and
 * uninitialize overrides just call the base versions.
 */
using UnityEngine.UI;
using UnityEngine.Events;
namespace garderel.LSharpScript
{
    public class NativePlaceItemPanel : ILSharpScript
    {
        public UnityEngine.UI.Button Btn;
        public UnityEngine.UI.Text Text;
        string m_str;

        private void __LoadComponet(UnityEngine.Transform transform)
        {
            Btn = transform.Find("@Btn").GetComponent<UnityEngine.UI.Button>();

Text = transform.Find("@Text").GetComponent<UnityEngine.UI.Text>();
        }

        private void __DoInit()
        {
        }
        private void __DoUninit()
        {
        }
        private void __DoShow()
        {
        }
        private void __DoHide()
        {
        }
        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            __DoInit();

            base.OnInitialize(api);

            // The listener goes on the child Btn found by __LoadComponet, not on a Button at the
            // item root as in the sibling panels. So __LoadComponet must run first, or Btn is
            // still null here.
            UnityEvent onClickEvent = Btn.onClick;
            onClickEvent.AddListener(() => {
                T.AsUI<CreatePlayerFrame>().ChangeAddr(m_str);
            });
        }

        public override void OnUnInitialize()
        {
            base.OnUnInitialize();
        }

        public override void OnShow()
        {
            base.OnShow();
        }

        public override void OnHide()
        {
            base.OnHide();
        }

        public void SetValue(System.Object str)
        {
            // m_str keeps the text for the click handler. A null argument throws at ToString.
            m_str = str.ToString();
            Text.text = m_str;
        }
    }
   
}
