/*
 * A list item that stores one activity entry. When its button is clicked, it opens the UI frame
 * named by the activity's uiFrame and passes the activity to that frame's Display. SetValue must
 * run before any click, because the click handler reads m_activity.
 */
using garderel.cfg;
using UnityEngine.UI;
using UnityEngine.Events;
namespace garderel.LSharpScript
{
    public class ActivityItemPanel : ILSharpScript
    {
        private activity m_activity;

        private void __LoadComponet(UnityEngine.Transform transform)
        {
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

            // The Button on the item's own root drives the click, so the item prefab needs one.
            UnityEvent onClickEvent = api.GetComponent<Button>().onClick;
            onClickEvent.AddListener(() => {
                BehaviorWrapper win = Singleton<GuiManager>.Inst().ShowFrame(m_activity.uiFrame);
                // The opened frame is reached through As<IActivityFrame>, so the frame named in
                // uiFrame has to implement that interface.
                win.As<IActivityFrame>().Display(m_activity);
            });
        }

        public void SetValue(activity activity)
        {
            m_activity = activity;
        }
    }
   
}
