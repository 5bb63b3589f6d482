/*
 * A map entry on the home page. SetValue colours one star image per map drop by comparing each
 * drop's score with the player's old challenge score. A click either opens the level-up view on
 * HomePageFrame or replaces all frames with the map's own game frame. The help button shows the
 * map description in an OK message box.
 */
using garderel.cfg;
using UnityEngine;
using UnityEngine.UI;

namespace garderel.LSharpScript
{
    public class GameItemPanel : ILSharpScript
    {
        /// <summary>
        /// Index 0 is the colour for an earned star and index 1 the colour for an unearned one.
        /// Each Color converts implicitly to Color32.
        /// </summary>
        static Color32[] StarColor = { new Color(1,0.717f,0.354f,1), new Color(0.245f, 0.331f, 0.396f, 1)};
        private map m_map;

        public  RectTransform star;
		public UnityEngine.UI.Button help;

		private void __LoadComponet(UnityEngine.Transform transform)
        {
            star = transform.Find("@star").GetComponent<UnityEngine.RectTransform>();

help = transform.Find("@help").GetComponent<UnityEngine.UI.Button>();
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
        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            __DoInit();

            base.OnInitialize (api);

            UnityEngine.Events.UnityEvent onClickEvent = api.GetComponent<Button>().onClick;
            onClickEvent.AddListener(()=> {
                // A map whose uiFrame names LevelUpFrame goes back to the home page with its
                // level-up view instead of into a game frame, and the handler returns early.
                if(m_map.uiFrame == typeof(LevelUpFrame).Name)
                {
                    BehaviorWrapper homePageFrame =  Singleton<GuiManager>.Inst().ReplaceAll(typeof(HomePageFrame).Name);
                    homePageFrame.As<HomePageFrame>().ShowUIOfLevelUp();
                    return;
                }
                // The home page is hidden first. Then every frame is replaced by the map's frame,
                // which is treated as an IGameFrame and entered from outside.
                Singleton<GuiManager>.Inst().HideFrame(typeof(HomePageFrame).Name);    
                var win = Singleton<GuiManager>.Inst().ReplaceAll(m_map.uiFrame);
                win.As<IGameFrame>().FromOutEnterGame();
            });
            help.onClick.AddListener(()=> {
                MessageBoxFrame win = Singleton<GuiManager>.Inst().ShowFrame<MessageBoxFrame>();
                win.SetDesc(m_map.des, MsgBoxType.Ok);
            });
        }

        public void SetValue(map map)
        {
            m_map = map;
            // ChallengeUpdate for this map id supplies the old score that all the star thresholds
            // below are compared with.
            var state = HSingleton<PlayerModule>.Inst().ChallengeUpdate(m_map.id);
            int old = state.old;
            var drops = map.drops;
            for (int i = 0; i < drops.Length; i++)
            {
                // A drop counts as earned when the old score reaches its threshold. For example,
                // with old = 120 and drop scores 50, 100 and 150, stars 0 and 1 get the earned
                // colour and star 2 the other.
                if(old >=drops[i].score)
                {
                    // Star images are found by their index as a child name, so the star container
                    // needs children named "0", "1" and so on, one per drop.
                    star.Find(i.ToString()).GetComponent<Image>().color = StarColor[0];
                }else
                {
                    star.Find(i.ToString()).GetComponent<Image>().color = StarColor[1];
                }
                
            }
        }
    }
}
