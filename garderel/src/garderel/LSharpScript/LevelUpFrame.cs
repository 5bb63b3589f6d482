/*
 * Runs a level-up round of the LevelUp simulation in a game frame and turns its result into saved
 * progress. OnShow starts LevelUp on the map resource with OnResult as its result callback and
 * hooks OnUpdate to the per-frame timer; OnUpdate advances the simulation and copies coins and
 * height to the labels. Touches steer the player, and the slider sets the coin rate. After a
 * result, the succeed or failed button writes the coins, and on success possibly the next level,
 * to PlayerModule and returns to the home frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Util;
using garderel;
using garderel.cfg;

namespace garderel.LSharpScript
{
    public class LevelUpFrame : IGameFrame
    {
        public Slider costPerSec;
        public Text cost_value;
        public Text high;
        public Button setting;
        public Button StartGameBtn;
        public Image Hint;
        public Button HintClickAnyWhereBtn;
        public Button succeed;
        public Button failed;

        private void __LoadComponet(Transform transform)
        {
            costPerSec = transform.Find("@costPerSec").GetComponent<Slider>();
            cost_value = transform.Find("cost/@value").GetComponent<Text>();
            high = transform.Find("@high").GetComponent<Text>();
            setting = transform.Find("@setting").GetComponent<Button>();
            StartGameBtn = transform.Find("@StartGameBtn").GetComponent<Button>();
            Hint = transform.Find("@Hint").GetComponent<Image>();
            HintClickAnyWhereBtn = transform.Find("@HintClickAnyWhereBtn").GetComponent<Button>();
            succeed = transform.Find("@succeed").GetComponent<Button>();
            failed = transform.Find("@failed").GetComponent<Button>();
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
		
        LevelUp m_levelUp = new LevelUp();
        
        protected override Text scoreText { get { return high; } }
        protected override Button settingButton { get { return setting; } }
		protected override Button OpenGameBtn { get { return StartGameBtn; } }
		protected override Button TeachUICloseBtn { get { return HintClickAnyWhereBtn; } }
		protected override Transform TeachUI { get { return Hint.transform; } }
		public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            __DoInit();
            base.OnInitialize(api);
            // Every slider move passes its value straight to LevelUp as the coin rate.
            costPerSec.onValueChanged.AddListener(delegate(float cost)
            {
                m_levelUp.SetCoin(cost);
            });
            succeed.onClick.AddListener(delegate()
            {
                GuiManager.Inst().HideFrame(api.name);
                var lastLvCfg = CSingleton<tab.lvl>.Inst().Last();
                // The next level is saved only if it exists in the level table: with lv 9 and a
                // last id of 10, 10 > 10 is false, so level 10 is saved with the coins; with lv
                // 10, 11 > 10 is true, so only the coins are kept.
                if (!(HSingleton<PlayerModule>.Inst().lv + 1 > lastLvCfg.id))
                {
                    HSingleton<PlayerModule>.Inst().SetLevelUp(HSingleton<PlayerModule>.Inst().lv + 1, m_levelUp.player.coin.current);
                }
                else
                {
                    HSingleton<PlayerModule>.Inst().coin = m_levelUp.player.coin.current;
                }
                // Home is shown after the save, so it shows the new level and coins.
                GuiManager.Inst().ShowFrame(typeof(HomePageFrame).Name);
            });
            failed.onClick.AddListener(delegate()
            {
                GuiManager.Inst().HideFrame(api.name);
                // A failed round still keeps the coins left in the simulation, but the level is
                // not changed.
                HSingleton<PlayerModule>.Inst().coin = m_levelUp.player.coin.current;
                GuiManager.Inst().ShowFrame(typeof(HomePageFrame).Name);
            });
            // Cached once so OnFingerHandler can test each touch against the slider's area.
            m_sliderRc = costPerSec.GetComponent<RectTransform>();	
        }
        public override void OnShow()
        {
            base.OnShow();
            TimerManager.Inst().onFrameUpdate.Add(OnUpdate);
            m_levelUp.Initialize(m_map.mapRes, OnResult);

            // In Unity, setting a slider to the value it already holds fires no onValueChanged, so
            // the rate is also passed to LevelUp directly and every round starts at 0.5.
            costPerSec.value = 0.5f;
            m_levelUp.SetCoin(costPerSec.value);

            UnityHelper.Hide(succeed, false);
            UnityHelper.Hide(failed, false);
            // One update right away, so the labels show the new round's values before the first
            // timer tick.
            OnUpdate();
        }

        public override void OnHide()
        {
            m_levelUp.UnInitialize();
            
            TimerManager.Inst().onFrameUpdate.Rmv(OnUpdate);
            base.OnHide();
        }

        void OnResult(bool win)
        {
            api.StartCoroutine(AfterDisplay(win));
        }

        System.Collections.IEnumerator AfterDisplay(bool win)
        {
            // Only one result button appears, chosen by win, after WaitSeconds.Delay(2f) rather
            // than at the moment of the result.
            yield return WaitSeconds.Delay(2f);
            UnityHelper.ShowHide(succeed, win, false);
            UnityHelper.ShowHide(failed, !win, false);
        }

        protected override void OnPrepared()
        {
            m_levelUp.OnPrepared();
        }

        RectTransform m_sliderRc;
        protected override void OnFingerHandler(FingerEvent eventData)
        {
            Vector2 point;
            // Touches on the slider are ignored, so dragging it does not also steer the player;
            // a finger lifted there still stops the steering.
            if (eventData.GetType() != typeof(FingerUpEvent) && Framework.IsScreenInRectangle(eventData.Position, m_sliderRc))
            {
                return;
            }

            if (eventData.GetType() == typeof(FingerDownEvent))
            {

                if (Framework.ScreenToRectangleLocal(eventData.Position, out point, null))
                {
                    // The touch is mapped into local rectangle coordinates; a negative x steers
                    // left, and zero or more steers right.
                    m_levelUp.Doggle(point.x < 0 ? LevelUp.Direction.Left : LevelUp.Direction.Right);
                }
            }
            if (eventData.GetType() == typeof(FingerUpEvent))
            {
                // Lifting a finger stops steering, even over the slider, because finger-up events
                // pass the slider check above.
                m_levelUp.Doggle(LevelUp.Direction.None);
            }
        }

        void OnUpdate()
        {
            m_levelUp.OnUpdate(Time.deltaTime);

            cost_value.text = m_levelUp.player.coin.current.ToString();
            // Height is rounded for display, so a y of 12.6 shows as 13.
            high.text = Mathf.RoundToInt(m_levelUp.player.y).ToString();
        }
    }
}
