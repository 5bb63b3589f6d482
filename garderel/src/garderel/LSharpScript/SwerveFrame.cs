/*
 * Swerve game frame. It hands its widgets to the IGameFrame base through overridden properties and
 * drives a Swerve object. Each finger press while alive flips direction, builds and clears ways,
 * and starts the game on the first press. When CheckLength passes, the press also schedules a
 * check 0.3 seconds later that adds a point only if the player is still alive. Update moves the
 * player while the game runs and pops PopUI on multiples of four, and every fifth point plays a
 * number sound and shows PopNumUI for a second. Swerve's end callback hides the frame and passes
 * the map and score to ResultFrame.
 */
using garderel;
using Util;
using garderel.cfg;
using garderel.tab;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace garderel.LSharpScript
{    
    public class SwerveFrame : IGameFrame
    {
        public Button setting;
        public Text score;
        public Image PopUI;
        public Image PopNumUI;
        public Text PopNumUI_Text;
        public Button StartGameBtn;
        public Image Hide;
        public Button HideCloseBtn;
        
        Swerve m_swerve = new Swerve();
        
        float 	m_time;
		float	m_startTime;
	
		/// <summary>
		/// Cleared by the second GetCallBack action. While false, presses do nothing and pending
		/// score checks add no points.
		/// </summary>
		bool	m_alive;
		/// <summary>
		/// Current direction, flipped on each press and passed to CreateWays, ChangeFace and
		/// MovePlayer.
		/// </summary>
		bool	m_right;
		/// <summary>
		/// Cleared together with m_alive, which stops Update from moving the player.
		/// </summary>
		bool	m_openGame;
		bool	m_startGame;
		/// <summary>
		/// Set by each press and cleared when PopUI shows, so the pop fires once per press rather
		/// than every frame while the score sits on a multiple of four.
		/// </summary>
		bool    m_onceClick;
		
    	private void __LoadComponet(Transform transform) {
    		setting = transform.Find("@setting").GetComponent<Button >();
    		score = transform.Find("@score").GetComponent<Text >();
    		PopUI = transform.Find("@PopUI").GetComponent<Image >();
    		PopNumUI = transform.Find("@PopNumUI").GetComponent<Image >();
    		PopNumUI_Text = transform.Find("@PopNumUI/@Text").GetComponent<Text >();
    		StartGameBtn = transform.Find("@StartGameBtn").GetComponent<Button >();
    		Hide = transform.Find("@Hide").GetComponent<Image >();
    		HideCloseBtn = transform.Find("@HideCloseBtn").GetComponent<Button >();
      	}
    
    	private void __DoInit() {
    	}
    
    	private void __DoUninit() {
    	}
    
    	private void __DoShow() {
    	}
    
    	private void __DoHide() {
    	}

        protected override Text scoreText
		{
			get { return score; }
		}
		
        protected override Button settingButton
		{
			get { return setting; }
		}
		
        protected override Button OpenGameBtn
		{
			get { return StartGameBtn; }
		}
		
		protected override Button TeachUICloseBtn
		{
			get { return HideCloseBtn; }
		}
		
        protected override Transform TeachUI
		{
			get { return Hide.transform; }
		}

		public override void OnInitialize(BehaviorWrapper api)
        {
    		__LoadComponet(api.transform);
    		__DoInit();
            base.OnInitialize(api);
        }
        
        public override void OnUnInitialize()
        {
            base.OnUnInitialize();
        }

        public override void OnShow()
        {
            base.OnShow();
            m_startGame = false;
            m_right = false;
            m_openGame = true;
            m_alive = true;
            PopNumUI.Hide(true);
            // A near-instant scale to zero hides PopUI when the frame is shown.
            DG.Tweening.ShortcutExtensions.DOScale(PopUI.transform, new Vector3(0, 0, 0), 0.01f);
            PopNumUI_Text.text = PopUpWindowsUIFrame.Inst().ZeroToNine[0];
            
            m_swerve.GetCallBack(() =>
            {
                api.coroutineHelper.StartCoroutine(m_swerve.CrashDeath());
            },
            () =>
            {
                m_openGame = false;
            	m_alive = false;
            });
            
            // The end callback ignores its argument, so any ending goes to DieProc.
            m_swerve.Initialize(m_map.mapRes, win=> DieProc());
            OpenBeforeGame();
        }
        
        public override void OnHide()
        {
            m_swerve.UnInitialize();
            PopUI.transform.DOKill();
            api.coroutineHelper.StopAll();
	        base.OnHide();
        }
        
        protected override void OnFingerHandler(FingerEvent eventData)
        {            
            // The exact type check means only FingerDownEvent itself counts as a press.
            if (eventData.GetType() == typeof(FingerDownEvent) && m_alive)
            {
                m_onceClick = true;
                m_right = !m_right;
				m_swerve.CreateWays(m_right);				
                m_swerve.ChangeFace(m_right);
				m_swerve.DestroyWays();
				
				if (!m_startGame)
				{
					m_swerve.StartGame();
					m_startGame = true;
					m_startTime = Time.time;
				}
				
				if (m_swerve.CheckLength())
				{
				    // Each qualifying press starts its own delayed check, so two presses within
				    // 0.3 seconds can each add a point if the player is still alive.
				    api.coroutineHelper.StartCoroutine(CheckAliveToAddScore());
				}
			}
		}

		protected override void Update()
		{
			if (m_startGame && m_openGame)
			{
				m_time = Time.time - m_startTime;
				m_swerve.MovePlayer(m_right);
			}
			// For example, at score 8 after a press, PopUI grows over 0.2 seconds and shrinks
			// again after a 1 second delay. Score 0 is excluded.
			if (m_onceClick && m_score % 4 == 0 && m_score != 0)
			{
                m_onceClick = false;
			    PopUI.transform.DOScale(new Vector3(1, 1, 1), 0.2f);
                PopUI.transform.DOScale(new Vector3(0, 0, 0), 0.2f).SetDelay(1f);
			}
		}
		
		void DieProc()
		{
			GuiManager.Inst().HideFrame(api);
			// The frame is hidden first; ResultFrame then receives the map and the final score.
			T.AsUI<ResultFrame>().Display(m_map, m_score);
		}
		
	    IEnumerator CheckAliveToAddScore()
	    {
			yield return WaitSeconds.Delay(0.3f, TimeType.FixTime);
	        if (m_alive)
	        {
                ++m_score;
                
		        score.text = m_score.ToString();
		        // Every fifth point, such as 5, 10 or 15, plays the number sound and shows the
		        // number popup.
		        if (m_score % 5 ==0)
		        {
				    api.coroutineHelper.StartCoroutine(MusicFrame.Inst().OpenNumMusic(m_score));
                    api.coroutineHelper.StartCoroutine(ShowUI());
                }
            }
	    }
	    private IEnumerator ShowUI()
	    {
	       PopUpWindowsUIFrame.Inst().ChangeNumOfUI(PopNumUI, PopNumUI_Text, m_score);
            yield return WaitSeconds.Delay(1, TimeType.FixTime);
            PopNumUI.Hide(true);
        }
    }
}
