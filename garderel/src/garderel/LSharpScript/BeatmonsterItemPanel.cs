/*
 * A list entry for a monster-beating area. SetValue stores the entry, picks a random target count
 * and writes the label. A click on the item's button replaces all frames with
 * BeatMonsterFightFrame and starts a game with that count and the area string. The count is picked
 * once per SetValue, so the game opened by a click uses the same number the label shows.
 */
using garderel;
using UnityEngine;
using UnityEngine.UI;
namespace garderel.LSharpScript
{
    public class BeatmonsterItemPanel : ILSharpScript
    {
        /// <summary>
        /// Starts as an empty instance, so a click that comes before SetValue reads a default
        /// AreaStr rather than a null reference.
        /// </summary>
        BestMonsterNum m_monsterNum = new BestMonsterNum();
        public UnityEngine.UI.Text Text;
        int Num;

        private void __LoadComponet(UnityEngine.Transform transform)
        {
            // Looked up by the child name "@Text". If Find returns null for a missing child,
            // GetComponent throws.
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

            UnityEngine.Events.UnityEvent onClickEvent = api.GetComponent<Button>().onClick;
            onClickEvent.AddListener(() =>
            {
                BehaviorWrapper btFrame = Singleton<GuiManager>.Inst().ReplaceAll(typeof(BeatMonsterFightFrame).Name);
                btFrame.As<BeatMonsterFightFrame>().OpenGame(Num, m_monsterNum.AreaStr);
            });
        }

        public void SetValue(BestMonsterNum entry)
        {
            m_monsterNum = entry;
            // Range(int, int) leaves out the upper bound, so for Num = 20 the result lies in 3..9;
            // for entry.Num below 8 the upper bound is 3 or less.
            Num = UnityEngine.Random.Range(3, entry.Num / 2);
            // The label is formatted through the BeatMonsterPlayerShow message code with the area,
            // the picked count and the entry's total.
            Text.text = CodeStr.StrValue(ClientErrorCode.BeatMonsterPlayerShow, entry.AreaStr, Num, entry.Num);
        }
    }

}
