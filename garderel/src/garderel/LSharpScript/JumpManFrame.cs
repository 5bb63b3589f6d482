/*
 * Runs the jump mini-game on top of IGameFrame. It maps its five widgets onto the base's abstract
 * properties and drives a JumpMan instance. On each show it registers a callback that clears bears
 * and one that ends the game, then loads the map resource. After start, OnPrepared launches the
 * bear coroutine, finger-down events push the player, and Update moves the scene and shows the
 * height. EndGame turns the last height into the score and opens ResultFrame after one second.
 */
using Util;
using UnityEngine;
using DG.Tweening;
using garderel;
using garderel.cfg;
using garderel.tab;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
namespace garderel.LSharpScript
{
    public class JumpManFrame : IGameFrame {
        public UnityEngine.UI.Button setting;
        public UnityEngine.UI.Text score;
        public UnityEngine.UI.Button StartGameBtn;
        public UnityEngine.UI.Image Hint;
        public UnityEngine.UI.Button HintClickAnyWhereBtn;
        
        void __LoadComponet(Transform transform) {
            setting = transform.Find("@setting").GetComponent<UnityEngine.UI.Button>();
            score = transform.Find("@score").GetComponent<UnityEngine.UI.Text>();
            StartGameBtn = transform.Find("@StartGameBtn").GetComponent<UnityEngine.UI.Button>();
            Hint = transform.Find("@Hint").GetComponent<UnityEngine.UI.Image>();
            HintClickAnyWhereBtn = transform.Find("@HintClickAnyWhereBtn").GetComponent<UnityEngine.UI.Button>();
        }
        
        void __DoInit() {
            
        }

        void __DoUninit() {
            
        }
        
        void __DoShow() {
            
        }

        void __DoHide() {
            
        }
        protected override Text scoreText { get { return score; } }
        
        protected override Button settingButton { get { return setting; } }
        
        protected override Button OpenGameBtn { get { return StartGameBtn; } }
        
        protected override Button TeachUICloseBtn { get { return HintClickAnyWhereBtn; } }
        
        protected override Transform TeachUI { get { return Hint.transform; } }
        
        private JumpMan m_jumpMan = new JumpMan();
        private DemoJump m_demoJump;
        
        /// <summary>
        /// Components load before base.OnInitialize because the base adds listeners through the
        /// abstract properties that return them.
        /// </summary>
        public override void OnInitialize(BehaviorWrapper api) {
            __LoadComponet(api.transform);
            __DoInit();
            base.OnInitialize(api);   
        }
        
        public override void OnUnInitialize() {
            base.OnUnInitialize();
        }
        
        public override void OnShow() {
            base.OnShow();
            m_jumpMan.GetCallBack(()=>
            {
                // The clear step runs as a coroutine that waits one frame before deleting.
                api.coroutineHelper.StartCoroutine(DeleAllBear(), null, true);
            });
            // The bool passed to the end callback is ignored, so any call ends the game.
            m_jumpMan.Initialize(m_map.mapRes, (bool gettrue) => {
                api.coroutineHelper.StartCoroutine(EndGame(), null, true);
            });
        }
        
        public override void OnHide() {
            // Coroutines are stopped before JumpMan is uninitialized, so none of them runs against
            // it afterwards.
            api.coroutineHelper.StopAll();
            m_jumpMan.UnInitialize();
            base.OnHide();
        }
        
        protected override void OnFingerHandler(FingerEvent eventData) {
            // The check is an exact type comparison, so only a FingerDownEvent itself adds force.
            if(eventData.GetType() == typeof(FingerDownEvent)) {
                m_jumpMan.PlayerAddForce();
            }
        }
       
        protected override void OnPrepared() {
            m_demoJump = m_jumpMan.GetDemoJump();
            m_demoJump.fightStarted = true;
            m_demoJump.firstTimeInGame = true;
            api.coroutineHelper.StartCoroutine(m_demoJump.BearRush(), null, true);
        }
        
        private float m_high;

        protected override void Update() {
            m_jumpMan.UseOffsetUpdate();
            m_jumpMan.CheckForce();
            m_jumpMan.MoveScene();
            // The height is offset by 7 and truncated for display. For example, a player height of
            // 12.8 gives 19.8 and shows 19.
            m_high = m_jumpMan.GetPlayerHigh()+7;
            score.text = ((int)(m_high)).ToString();    
        }
        
        IEnumerator EndGame() {
            m_demoJump.fightStarted = false;
            // The score is the last height computed by Update, truncated.
            m_score = (int)m_high;
            yield return WaitSeconds.Delay(1f);
            Singleton<GuiManager>.Inst().HideFrame(api);
            T.AsUI<ResultFrame>().Display(m_map, m_score);
        }

        private IEnumerator DeleAllBear()
        {
            // Waits one frame before deleting the bears and effects.
            yield return null;
            m_jumpMan.DeleAllBearAndEffect();
        }
    }
}
