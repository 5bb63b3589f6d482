/*
 * Shows the end-of-fight result. On a win it adds the full reward to the player's coin. On a loss
 * it subtracts a random amount from the reward, which can turn into a coin loss that never takes
 * the balance below zero. The leave button returns to the home page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using garderel.LSharpScript;
using Util;

namespace garderel.LSharpScript
{
    public class BeatMonsterResultFrame : ILSharpScript
    {
        public Text background_npc_man_Speak_ResulText;
        public Button option_leave;
        public Button option_cancel;
        public Text currency;

        void __LoadComponet(Transform transform)
        {
            background_npc_man_Speak_ResulText = transform.Find("background/npc_man/Speak/@ResulText").GetComponent<Text>();
            option_leave = transform.Find("option/@leave").GetComponent<Button>();
            option_cancel = transform.Find("option/@cancel").GetComponent<Button>();
            currency = transform.Find("@currency").GetComponent<Text>();
        }
        void __DoInit()
        {
        }
        void __DoUninit()
        {
        }
        void __DoShow()
        {
        }
        void __DoHide()
        {
        }

        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);

            __DoInit();

            base.OnInitialize(api);

            #region event
            //Button------option_leave
            option_leave.onClick.AddListener(delegate ()
            {
                Singleton<GuiManager>.Inst().ReplaceAll(typeof(HomePageFrame).Name, false);
            });
            #endregion
        }

        public override void OnShow()
        {
            base.OnShow();
        }

        public override void OnHide()
        {
            base.OnHide();
        }

        /// <summary>
        /// 改变显示界面
        /// </summary>
        /// <param name="isWin"></param>
        /// <param name="num"></param>
        public void ShowUIChange(bool isWin, int num)
        {
            if (isWin)
            {
                background_npc_man_Speak_ResulText.text = "恭喜获得" + num.ToString() + "灵气";
                HSingleton<PlayerModule>.Inst().coin += num;
            }
            else
            {
                int coin = HSingleton<PlayerModule>.Inst().coin;
                // Random.Range with int bounds gives 0 to 49, so a loss yields anything from the
                // full reward down to 49 less than it.
                int change = num - UnityEngine.Random.Range(0, 50);
                if (change >= 0)
                {
                    background_npc_man_Speak_ResulText.text = "恭喜获得" + change.ToString() + "灵气";
                }
                else if (coin + change <= 0)
                {
                    change = -coin;
                    background_npc_man_Speak_ResulText.text = "抱歉，你在昏迷中失去" + Math.Abs(change).ToString() + "灵气";
                }
                else
                {
                    background_npc_man_Speak_ResulText.text = "抱歉，你在昏迷中失去" + Math.Abs(change).ToString() + "灵气";
                }
                // Applies the gain, the capped loss or the plain loss from the branches above.
                HSingleton<PlayerModule>.Inst().coin += change;
            }
            currency.text = HSingleton<PlayerModule>.Inst().coin.ToString();
        }
    }
}
