/*
 * Runs the triple-jump game screen by handing its child UI to the IGameFrame base and driving a
 * TripleJump instance. OnShow resets the game and initialises it with the map resource, with
 * OnResult as the end callback. Each frame, Update shows the score and moves the scene. OnPrepared
 * turns on the player's body once per show, and finger-down presses make the player jump. On a
 * result, input stops, the player dies, and after a one-second delay the frame hides and
 * ResultFrame shows the map with the final score.
 */
namespace garderel.LSharpScript
{
    public class TripleJumpFrame : IGameFrame
    {
        private TripleJump m_tripleJump = new TripleJump();
        public UnityEngine.UI.Button setting;
        

public UnityEngine.UI.Text score;
        

public UnityEngine.UI.Button StartGameBtn;
        

public UnityEngine.UI.Image Hint;
        

public UnityEngine.UI.Button HintClickAnyWhereBtn;
        /// <summary>
        /// Set true on show and false on result. It gates jumps, so no press counts after the game
        /// ends.
        /// </summary>
        private bool m_alive;

        private void __LoadComponet(UnityEngine.Transform transform)
        {
            setting = transform.Find("@setting").GetComponent<UnityEngine.UI.Button>();

score = transform.Find("@score").GetComponent<UnityEngine.UI.Text>();

StartGameBtn = transform.Find("@StartGameBtn").GetComponent<UnityEngine.UI.Button>();

Hint = transform.Find("@Hint").GetComponent<UnityEngine.UI.Image>();

HintClickAnyWhereBtn = transform.Find("@HintClickAnyWhereBtn").GetComponent<UnityEngine.UI.Button>();
        }

        private void __DoInit ()
        {
        }
        private void __DoUninit()
        {
        }
        private void __DoShow ()
        {
        }
        private void __DoHide ()
        {
        }
        /// <summary>
        /// These overrides give the base class the controls it works with: the score text, settings
        /// button and start button, plus the hint panel and its close button.
        /// </summary>
        protected override UnityEngine.UI.Text scoreText
        {
            get { return score; }
        }

        protected override UnityEngine.UI.Button settingButton
        {
            get { return setting; }
        }

        protected override UnityEngine.UI.Button OpenGameBtn
        {
            get { return StartGameBtn; }
        }

        protected override UnityEngine.UI.Button TeachUICloseBtn
        {
            get { return HintClickAnyWhereBtn; }
        }

        protected override UnityEngine.Transform TeachUI
        {
            get { return Hint.transform; }
        }

        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            __DoInit();

            base.OnInitialize (api);
        }
        public override void OnShow()
        {
            base.OnShow();

            // openGame is cleared before Initialize, so OnPrepared will open the player body again
            // on every show.
            m_alive = true;
            m_tripleJump.openGame = false;
            m_tripleJump.Initialize(m_map.mapRes, OnResult);

        }
        public override void OnHide()
        {
            // Teardown runs before base.OnHide and stops all coroutines. A pending CrashDeath
            // delay is therefore dropped if the frame hides before it finishes.
            m_tripleJump.UnInitialize();
            api.coroutineHelper.StopAll();
            base.OnHide ();
        }

        protected override  void Update()
        {
            score.text = m_tripleJump.player.score.ToString();
            m_tripleJump.MoveScene();
        }

        protected override void OnPrepared()
        {
            // openGame makes this run once per show; the toggle sets it to true after the body is
            // opened.
            if(!m_tripleJump.openGame)
            {
                m_tripleJump.OpenPlayerRb();
                m_tripleJump.openGame = !m_tripleJump.openGame;
            }
        }

        protected override void OnFingerHandler(FingerEvent eventData)
        {
            // Each press is a jump while the player is alive.
            if (m_alive && eventData.GetType() == typeof(FingerDownEvent)) m_tripleJump.Jump();
        }

        /// <summary>
        /// Ends the run. m_alive goes false first so later presses are ignored, then the death step
        /// and the delayed result start on the api's coroutine helper.
        /// </summary>
        void OnResult(bool win)
        {
            m_alive = false;
            m_tripleJump.PlayerDie();
            api.coroutineHelper.StartCoroutine(CrashDeath());
        }

        System.Collections.IEnumerator CrashDeath()
        {
            yield return garderel.WaitSeconds.Delay(1);
            DieProc();
        }
        void DieProc()
        {
            Singleton<GuiManager>.Inst().HideFrame(api);
            // The score is read from the player after the one-second delay, stored in the base
            // field, and passed with the map to ResultFrame.
            m_score = m_tripleJump.player.score;
            T.AsUI<ResultFrame>().Display(m_map, m_score);
        }
    }
}
