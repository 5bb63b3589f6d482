/*
 * Runs the chop-monster game screen on top of IGameFrame, supplying its buttons and panels through
 * the overridden properties. On each show it resets three lives and the stage counter, registers
 * callbacks with a ChopMonster instance and starts it on the current map. A finger down applies
 * force, and each frame it checks apples and moves the boss while one is active. Losing the last
 * life plays the death, waits one second and opens ResultFrame with the map and score.
 */
using garderel.LSharpScript;
using garderel.tab;
using garderel.cfg;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using garderel;
using Util;

namespace garderel.LSharpScript
{
    public class ChopMonsterFrame : IGameFrame
    {
        public Button setting;
        public Text score;
        public Button StartGameBtn;
        public RectTransform Hide;
        public Button closeUIButton;
        public RectTransform life;
        public Text passNumPlace_passNum;
        ChopMonster m_chopMonster = new ChopMonster();
        List<Transform> m_lifes = new List<Transform>();
        /// <summary>
        /// x is the lowest life count HideLife accepts and y is both the highest and the number of
        /// life icons GetLife collects.
        /// </summary>
        static Vector2 vec_LifeNum = new Vector2(0, 3);
        /// <summary>
        /// Lives left in the current run; OnShow sets it to 3 and KillOneLife counts it down.
        /// </summary>
        int m_lifeRemain = 0;
        /// <summary>
        /// Current stage number, starting at 1. CreatePassCustoms reads it to choose monster or
        /// boss stages, and PutInNextCustomsPass shows it and moves it on.
        /// </summary>
        int m_customsPass;

        void __LoadComponet(Transform transform)
        {
            setting = transform.Find("@setting").GetComponent<Button>();
            score = transform.Find("@score").GetComponent<Text>();
            StartGameBtn = transform.Find("@StartGameBtn").GetComponent<Button>();
            Hide = transform.Find("@Hide").GetComponent<RectTransform>();
            closeUIButton = transform.Find("@closeUIButton").GetComponent<Button>();
            life = transform.Find("@life").GetComponent<RectTransform>();
            passNumPlace_passNum = transform.Find("passNumPlace/@passNum").GetComponent<Text>();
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

        #region complete interface
        protected override Button settingButton
        {
            get
            {
                return setting;
            }
        }

        protected override Text scoreText
        {
            get
            {
                return score;
            }
        }

        protected override Button OpenGameBtn
        {
            get
            {
                return StartGameBtn;
            }
        }

        protected override Button TeachUICloseBtn
        {
            get
            {
                return closeUIButton;
            }
        }

        protected override Transform TeachUI
        {
            get
            {
                return Hide;
            }
        }
        #endregion

        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);

            __DoInit();

            base.OnInitialize(api);

            // Collects the life icons once, so the life container must already have at least three
            // children, each with a child of its own.
            GetLife();
        }

        public override void OnShow()
        {
            base.OnShow();

            // Hides every life icon before the life count is reset.
            ShowLife();
            m_lifeRemain = 3;
            m_customsPass = 1;

            m_chopMonster.GetCallBack(delegate ()
            {
                KillOneLife();
            }, delegate (bool open)
            {
                CreatePassCustoms(open);
            }, delegate ()
            {
                PutInNextCustomsPass();
            }, delegate ()
            {
                AddScore();
            });
            // Callbacks are registered before Initialize so that they are in place when the game
            // starts.
            m_chopMonster.Initialize(m_map.mapRes);
        }

        public override void OnHide()
        {
            // Teardown is started as a coroutine that waits one frame before uninitializing the
            // game and stopping all coroutines.
            api.coroutineHelper.StartCoroutine(EndGame(true));
            base.OnHide();
        }

        #region Touch[touch => 监听射击每帧监听当前伤害状态]
        protected override void OnFingerHandler(FingerEvent eventData)
        {
            if (eventData.GetType() == typeof(FingerDownEvent))
            {
                m_chopMonster.AddForce();
            }
        }

        protected override void Update()
        {
            m_chopMonster.CheckAppleDes();
            if (m_chopMonster.m_bossOpen)
            {
                m_chopMonster.BossMove();
            }
        }
        #endregion

        #region 内部方法
        private void AddScore()
        {
            m_score++;
            score.text = m_score.ToString();
        }

        private void CreatePassCustoms(bool CreateNow)
        {
            // Every fourth stage is a boss stage and the rest are monster stages: stages 1, 2, 3
            // and 5 spawn monsters, while 4 and 8 spawn the boss.
            if (m_customsPass % 4 != 0 || m_customsPass == 0)
            {
                api.coroutineHelper.StartCoroutine(m_chopMonster.CreateMonsterCustomsPass(CreateNow));
            }
            else
            {
                api.coroutineHelper.StartCoroutine(m_chopMonster.CreateBossCustomsPass());
                // On a boss stage the apple count is set to half the stage number, so stage 4
                // gives 2 and stage 8 gives 4.
                m_chopMonster.ChangeCreateAppleNum(m_customsPass / 2);
            }
        }



        private void PutInNextCustomsPass()
        {
            // Shows the number of the stage just completed, then moves to the next.
            passNumPlace_passNum.text = m_customsPass.ToString();
            m_customsPass++;
        }

        private void KillOneLife()
        {
            m_lifeRemain--;
            if (m_lifeRemain <= 0)
            {
                // The last life is shown as lost before the end-of-game coroutine starts.
                HideLife(m_lifeRemain);
                api.coroutineHelper.StartCoroutine(EndGame(false));
            }
            else
            {
                HideLife(m_lifeRemain);
            }
        }

        private void HideLife(int num)
        {
            // Counts outside 0 to 3 change nothing.
            if(num<vec_LifeNum.x || num> vec_LifeNum.y)
            {
                return;
            }
            // Shows the first (icon count - remaining) icons, which is one per life lost: 2
            // remaining shows icon 0, 0 remaining shows all three.
            for (int i = 0; i < m_lifes.Count - num; i++)
            {
                UnityHelper.Show(m_lifes[i]);
            }
        }


        private void ShowLife()
        {
            for (int i = 0; i < m_lifes.Count; i++)
            {
                UnityHelper.Hide(m_lifes[i]);
            }
        }

        private void GetLife()
        {
            for (int i = 0; i < vec_LifeNum.y; i++)
            {
                // Takes the first child of each of the first three children of the life container.
                m_lifes.Add(life.GetChild(i).GetChild(0));
            }
        }

        IEnumerator EndGame(bool DeleteNow)
        {
            if (DeleteNow)
            {
                // Waits one frame before uninitializing the game and stopping all coroutines.
                yield return null;
                m_chopMonster.UnInitialize();
                api.coroutineHelper.StopAll();
            }
            else
            {
                m_chopMonster.PlayerDead();
                // Waits one second after the death before hiding this frame and passing m_map and
                // m_score to ResultFrame's Display.
                yield return WaitSeconds.Delay(1f);
                Singleton<GuiManager>.Inst().HideFrame(api);
                T.AsUI<ResultFrame>().Display(m_map, m_score);
            }
        }
        #endregion
    }
}
