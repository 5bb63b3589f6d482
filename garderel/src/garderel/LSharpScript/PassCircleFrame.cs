/*
 * Drives a hold-and-release minigame on a PassCircle instance through two small state machines
 * that are read in every Update. A finger down starts apple creation timed from the press. The
 * matching finger up turns the hold time into a force, starts the player move and clears the apple
 * list a moment later. Callbacks given to PassCircle in OnShow reset the event, reopen input and
 * start a scene change, and each finished scene change adds a point. When PassCircle reports the
 * end, EndGame stops both machines, waits, and shows ResultFrame with the score.
 */
using UnityEngine;
using UnityEngine.UI;
using Util;
using garderel;
using garderel.cfg;

namespace garderel.LSharpScript
{
    public class PassCircleFrame : IGameFrame
    {
        public Button setting;
        public Text score;
        public Button StartGameBtn;
        public RectTransform Hide;
        public Button closeUIButton;

        private void __LoadComponet(Transform transform)
        {
            setting = transform.Find("@setting").GetComponent<Button>();
            score = transform.Find("score").GetComponent<Text>();
            StartGameBtn = transform.Find("@StartGameBtn").GetComponent<Button>();
            Hide = transform.Find("@Hide").GetComponent<RectTransform>();
            closeUIButton = transform.Find("@closeUIButton").GetComponent<Button>();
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

        PassCircle m_passcircle = new PassCircle();
        /// <summary>
        /// m_openController gates all touch input. m_openFingerUp is set only by a handled finger
        /// down, so a release with no matching press is ignored.
        /// </summary>
        bool m_openFingerUp;
        bool m_openController;
        WhatEvent m_enent = WhatEvent.None;
        ChangeScene m_changeScene = ChangeScene.None;
        enum WhatEvent
        {
            None,
            CreateApple,
            PlayerMove
        }
        enum ChangeScene
        {
            None,
            Changing,
            End,
            CloseChange// 最后一次转场景
        }

        protected override Button settingButton { get { return setting; } }
        protected override Text scoreText { get { return score; } }
		protected override Button OpenGameBtn { get { return StartGameBtn; } }
		protected override Button TeachUICloseBtn { get { return closeUIButton; } }
		protected override Transform TeachUI { get { return Hide; } }
		public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            __DoInit();
            base.OnInitialize(api);

            setting.onClick.AddListener(delegate()
            {

            });
        }
        public override void OnUnInitialize()
        {
            base.OnUnInitialize();
        }
        public override void OnShow()
        {
            base.OnShow();
            // In order, the callbacks ignore their score argument, end the current event, reopen
            // input, and start a scene change unless the game has already reached CloseChange.
            m_passcircle.ExtraInit(delegate(bool getScore)
            {

            }, delegate()
            {
                m_enent = WhatEvent.None;
            }, delegate()
            {
                m_openController = true;
            }, delegate()
            {
                m_startChangeScene = m_time;
                if (m_changeScene != ChangeScene.CloseChange)
                    m_changeScene = ChangeScene.Changing;
            });
            m_passcircle.Initialize(m_map.mapRes, delegate(bool win)
            {
                api.coroutineHelper.StartCoroutine(EndGame());
            });
            // These resets make each show start with input open and no event or scene change
            // pending.
            m_openController = true;
            m_openFingerUp = false;
            m_enent = WhatEvent.None;
            m_changeScene = ChangeScene.None;
            m_playerMoveTime = 0;
        }
        

        public override void OnHide()
        {
            m_passcircle.UnInitialize();
            base.OnHide();
        }

        private float m_time;
        private float m_startTime;
        private float m_playerMoveTime;
        private float m_playerForce;
        private float m_startChangeScene;
        protected override void Update()
        {
            // All timing here uses a doubled game clock, so a hold of 1.0 on m_time lasted half a
            // second of Time.time.
            m_time = Time.time*2;
            switch (m_enent)
            {
                case WhatEvent.None:
                    break;
                case WhatEvent.CreateApple:
                    m_passcircle.CreateApple(m_startTime, m_time);
                    break;
                case WhatEvent.PlayerMove:
                    // Input stays closed for the whole move; only the third ExtraInit callback or
                    // a finished scene change reopens it.
                    m_openController = false;
                    m_passcircle.PlayerMove(m_time - m_playerMoveTime, m_playerForce);
                    break;
                default:
                    break;
            }
            // Apples move every frame whatever the event state.
            m_passcircle.AllAppleParabolicMotion(m_time);


            switch (m_changeScene)
            {
                case ChangeScene.None:
                    break;
                case ChangeScene.Changing:
                    m_openController = false;
                    // Both flags are cleared while changing, so a finger held down through the
                    // change cannot start a move on release.
                    m_openFingerUp = false;
                    if (!m_passcircle.DetectionChangeScene())
                    {
                        // When DetectionChangeScene returns false, the next Update runs the End
                        // step once and returns to None.
                        m_changeScene = ChangeScene.End;
                    }
                    break;
                case ChangeScene.End:
                    m_openController= true;
                    m_score++;
                    m_passcircle.ChangeScene();
                    score.text = m_score.ToString();
                    m_changeScene = ChangeScene.None;
                    break;
                case ChangeScene.CloseChange:
                    break;
                default:
                    break;
            }
        }
        

        protected override void OnFingerHandler(FingerEvent eventData)
        {
            Debug.Log(m_openController);
            if (m_openController && eventData.GetType() == typeof(FingerDownEvent))
            {
                m_openFingerUp = true;
                m_enent = WhatEvent.CreateApple;
                // Both apple creation and the later force measure time from this press.
                m_startTime = m_time;
            }
            else if (m_openFingerUp && m_openController && eventData.GetType() == typeof(FingerUpEvent))
            {
                m_passcircle.FrogSpeak();
                m_enent = WhatEvent.PlayerMove;
                m_playerMoveTime = m_time;
                // Force comes from the hold length on the doubled clock: a press at m_time 10 and
                // a release at 13 pass 3 to GetForce.
                m_playerForce = m_passcircle.GetForce(m_time - m_startTime);
                // The apple list is cleared after WaitSeconds.Delay(.6f), not at the moment of
                // release.
                api.coroutineHelper.StartCoroutine(DestoryListApples());
            }
        }

        System.Collections.IEnumerator EndGame()
        {
            m_enent= WhatEvent.None;
            // CloseChange makes Update's scene-change branch do nothing and stops the fourth
            // ExtraInit callback from starting another change.
            m_changeScene = ChangeScene.CloseChange;
            m_passcircle.EndPlayerAnimation();
            yield return WaitSeconds.Delay(1);
            m_passcircle.EndGame();
            // The frame hides itself before ResultFrame is shown with the map and the score.
            GuiManager.Inst().HideFrame(api);
            T.AsUI<ResultFrame>().Display(m_map, m_score);
        }

        System.Collections.IEnumerator DestoryListApples()
        {
            yield return WaitSeconds.Delay(.6f);
            m_passcircle.DestoryListApple();
        }
    }
}
