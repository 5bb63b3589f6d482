/*
 * A list item holding one string. SetValue stores the value's ToString and shows it. A click on
 * the item's root button passes that stored string to CreatePlayerFrame.ChangeFirstsName.
 */
using UnityEngine.UI;
using UnityEngine.Events;
namespace garderel.LSharpScript
{
    public class FamilyItemPanel : ILSharpScript
    {
        public UnityEngine.UI.Text Text;
        string m_str;

        private void __LoadComponet(UnityEngine.Transform transform)
        {
            // This panel looks up a child named "Text" without the "@" prefix that the other
            // panels use.
            Text = transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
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

            UnityEvent onClickEvent = api.GetComponent<Button>().onClick;
            onClickEvent.AddListener(() => {
                T.AsUI<CreatePlayerFrame>().ChangeFirstsName(m_str);
            });
        }

        public void SetValue(System.Object str)
        {
            // ToString is called directly, so a null argument throws here. m_str keeps the text
            // for the click handler.
            m_str = str.ToString();
            Text.text = m_str;
        }
    }

}
