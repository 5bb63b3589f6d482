/*
 * Base class for mini-game frames. Subclasses supply five widgets through abstract properties, and
 * this class wires them. Until the start button is pressed it keeps the Framework paused and holds
 * back frame updates and finger and gesture events. Once started, it forwards these to virtual
 * hooks. OnShow subscribes handlers to TimerManager and FingerGestures and OnHide removes the same
 * ones, so each show needs a matching hide. m_map is resolved at initialization by matching the
 * map table's uiFrame to this frame's name.
 */
using Util;
using UnityEngine;
using DG.Tweening;
using garderel;
using garderel.cfg;
using garderel.tab;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace garderel.LSharpScript
{
    public abstract class IGameFrame : ILSharpScript {
        protected cfg.map m_map;
        protected int m_score = 0;
        protected bool m_prepared = false;
        
        protected abstract Button settingButton { get; }
        
        protected abstract Text scoreText { get; }
        
        protected abstract Button TeachUICloseBtn { get; }
        
        protected abstract Transform TeachUI { get; }

        protected abstract Button OpenGameBtn { get; }
        
        // ILSharpScript...
        public override void OnInitialize(BehaviorWrapper api) {
            base.OnInitialize(api);
            // Opens SettingFrame and gives it a delegate that closes this game frame and returns
            // to the home frame.
            settingButton.onClick.AddListener(()=> {
                T.AsUI<SettingFrame>().SetDelegater(()=> {
                    Singleton<GuiManager>.Inst().HideFrame(api);
                    Singleton<GuiManager>.Inst().ShowFrame(typeof(HomePageFrame).Name);
                });
            });
			
            TeachUICloseBtn.onClick.AddListener(() => {
                UnityHelper.Hide(TeachUI, false);
                UnityHelper.Hide(TeachUICloseBtn, false);
            });
			
            // Setting m_prepared lets the wrappers below start forwarding. The Framework is
            // unpaused before OnPrepared runs.
            OpenGameBtn.onClick.AddListener(() => {
                UnityHelper.Hide(OpenGameBtn, false);
                m_prepared = true;
                Singleton<Framework>.Inst().pause = false;
                OnPrepared();
            });
            m_map = CSingleton<tab.map>.Inst().Find((it) => { return it.uiFrame == api.name; });
        }
        
        public override void OnShow() {
            base.OnShow();
            Singleton<MusicManager>.Inst().ChangeBgm("music_bgm_fight", 1f);
            Singleton<TimerManager>.Inst().onFrameUpdate.Add(__Update);
            FingerGestures.OnGestureEvent += __OnGestureHandler;
            FingerGestures.OnFingerEvent += __OnFingerHandler;
            FingerGestures.GlobalTouchFilter = ShouldProcessTouch;
            // Each show resets the score and the prepared flag, and stays paused until start is
            // pressed.
            m_score = 0;
            m_prepared = false;
            scoreText.text = m_score.ToString();
            UnityHelper.Hide(TeachUI, false);
            UnityHelper.Hide(TeachUICloseBtn, false);
            UnityHelper.Show(OpenGameBtn, false);
            Singleton<Framework>.Inst().pause = true;
            TDGAMission.OnBegin(api.name);
        }
        
        public override void OnHide() {
            TDGAMission.OnCompleted(api.name);
            Singleton<Framework>.Inst().pause = false;
            FingerGestures.GlobalTouchFilter = null;
            FingerGestures.OnFingerEvent -= __OnFingerHandler;
            FingerGestures.OnGestureEvent -= __OnGestureHandler;
            Singleton<TimerManager>.Inst().onFrameUpdate.Rmv(__Update);
            
            base.OnHide();
        }
        // ...ILSharpScript

        private bool ShouldProcessTouch(int fingerIndex, Vector2 screenPos) {
            // A touch is accepted only while this frame is on top of the GUI stack and the teach
            // overlay is hidden.
            return Singleton<GuiManager>.Inst().IsTop(api.name) && !UnityHelper.IsShow(TeachUI);
        }

        /// <summary>
        /// Each wrapper drops its call until m_prepared is true, so subclass hooks never run before
        /// start.
        /// </summary>
        private void __Update() { if(m_prepared) Update(); }

        private void __OnFingerHandler(FingerEvent eventData) { if(m_prepared) OnFingerHandler(eventData); }

        private void __OnGestureHandler(Gesture gesture) { if(m_prepared) OnGestureHandler(gesture); }

        // EventHandler...
        protected virtual void OnPrepared() { }

        protected virtual void OnFingerHandler(FingerEvent eventData) { }
        
        protected virtual void OnGestureHandler(Gesture gesture) { }
        
        protected virtual void Update() { }
        // ...EventHandler

        public virtual void FromOutEnterGame() {
            // While the teach overlay is shown, ShouldProcessTouch rejects all touches.
            UnityHelper.Show(TeachUI, false);
            UnityHelper.Show(TeachUICloseBtn, false);
        }
        
        /// <summary>
        /// Does the prepared step without hiding the start button or calling OnPrepared.
        /// </summary>
        protected virtual void OpenBeforeGame() {
            m_prepared = true;
            Singleton<Framework>.Inst().pause = false;
        }
    }
}
