/*
 * Shows a PvP season leaderboard for one activity's map, together with a reward panel and a
 * countdown. Display records the activity, asks the server for the rank, and draws any cached rank
 * at once. While the frame is shown, onTops replies go through OnTop99Sync, which fills the list,
 * the player's rank, the reward item and the reward-state controls. A claim goes to PlayerModule,
 * and onSeasonReward for this activity switches the panel to its done state. Update rewrites the
 * countdown text every frame from the local clock.
 */
using garderel;
using garderel.cfg;
using garderel.tab;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace garderel.LSharpScript
{
    public class PvpRankFrame : ILSharpScript, IActivityFrame
    {
        public Button go;
        public Button reward;
        public Button close;
        public Text rankTitle;
        public LSharpListSuper clip_list;
        public Text tickDown;
        public RectTransform failShow;
        public Button failShow_bg_close;
        public Image rewardPanel;
        public Text rewardPanel_artroot_peopleplace;
        public Text rewardPanel_artroot_peoplefamily;
        public Text rewardPanel_rank;
        public RectTransform rewardPanel_rank_itemRoot;
        public Text rewardPanel_rankDes_rewardName;
        public Image rewardPanel_doing;
        public Text rewardPanel_doing_Text;
        public RectTransform rewardPanel_reward;
        public Button rewardPanel_reward_norm;
        public Button rewardPanel_reward_ad;
        public Image rewardPanel_done;
        public Button rewardPanel_close;
		
        private void __LoadComponet(Transform transform)
        {
            go = transform.Find("@go").GetComponent<Button>();
            reward = transform.Find("@reward").GetComponent<Button>();
            close = transform.Find("@close").GetComponent<Button>();
            rankTitle = transform.Find("@rankTitle").GetComponent<Text>();
            clip_list = transform.Find("clip/@list").GetComponent<LSharpListSuper>();
            tickDown = transform.Find("@tickDown").GetComponent<Text>();
            failShow = transform.Find("@failShow").GetComponent<RectTransform>();
            failShow_bg_close = transform.Find("@failShow/bg/@close").GetComponent<Button>();
            rewardPanel = transform.Find("@rewardPanel").GetComponent<Image>();
            rewardPanel_artroot_peopleplace = transform.Find("@rewardPanel/artroot/@peopleplace").GetComponent<Text>();
            rewardPanel_artroot_peoplefamily = transform.Find("@rewardPanel/artroot/@peoplefamily").GetComponent<Text>();
            rewardPanel_rank = transform.Find("@rewardPanel/@rank").GetComponent<Text>();
            rewardPanel_rank_itemRoot = transform.Find("@rewardPanel/@rank/@itemRoot").GetComponent<RectTransform>();
            rewardPanel_rankDes_rewardName = transform.Find("@rewardPanel/rankDes/@rewardName").GetComponent<Text>();
            rewardPanel_doing = transform.Find("@rewardPanel/@doing").GetComponent<Image>();
            rewardPanel_doing_Text = transform.Find("@rewardPanel/@doing/@Text").GetComponent<Text>();
            rewardPanel_reward = transform.Find("@rewardPanel/@reward").GetComponent<RectTransform>();
            rewardPanel_reward_norm = transform.Find("@rewardPanel/@reward/@norm").GetComponent<Button>();
            rewardPanel_reward_ad = transform.Find("@rewardPanel/@reward/@ad").GetComponent<Button>();
            rewardPanel_done = transform.Find("@rewardPanel/@done").GetComponent<Image>();
            rewardPanel_close = transform.Find("@rewardPanel/@close").GetComponent<Button>();
		}
		
        private void __DoInit()
        {
            clip_list.OnInitialize();
		}
		
        private void __DoUninit()
        {
            clip_list.OnUnInitialize();
		}
		
        private void __DoShow()
        {
            clip_list.OnShow();
		}
		
        private void __DoHide()
        {
            clip_list.OnHide();
        }

        public override void OnInitialize(BehaviorWrapper api)
        {
            __LoadComponet(api.transform);
            // Rows are drawn with PvpRankItemPanel, the same item template that RankFrame uses.
            clip_list.listItem = ILSharpWrapper.load(typeof(PvpRankItemPanel).Name);
            __DoInit();
            base.OnInitialize(api);

            go.onClick.AddListener(delegate()
            {
                // Enters the activity's map: every open frame is replaced by the map's game frame,
                // which is then told it was entered from outside.
                var map = CSingleton<tab.map>.Inst().Find(m_activity.mapId);
                var ui = GuiManager.Inst().ReplaceAll(map.uiFrame);
                ui.As<IGameFrame>().FromOutEnterGame();
            });

            reward.onClick.AddListener(delegate()
            {
                UnityHelper.Show(rewardPanel);
            });

            close.onClick.AddListener(delegate()
            {
                GuiManager.Inst().ReplaceAll(typeof(HomePageFrame).Name);
            });


            rewardPanel_reward_norm.onClick.AddListener(delegate()
            {
                // Nothing is redrawn here; the panel changes when onSeasonReward fires for this
                // activity, which OnSeasonReward handles.
                HSingleton<PlayerModule>.Inst().TryGetSeasonReward(m_activity, m_rank);
            });

            rewardPanel_reward_ad.onClick.AddListener(delegate()
            {
            });

            failShow_bg_close.onClick.AddListener(delegate()
            {
                GuiManager.Inst().ReplaceAll(typeof(HomePageFrame).Name);
            });


            rewardPanel_close.onClick.AddListener(delegate()
            {
                UnityHelper.Hide(rewardPanel);
            });
        }
		
        public override void OnShow()
        {
            base.OnShow();

            // Each show starts without the failure notice; Display shows it again if no rank is
            // cached.
            UnityHelper.Hide(failShow);
            TimerManager.Inst().onFrameUpdate.Add(Update);

            HSingleton<PlayerModule>.Inst().onTops.Add(OnTop99Sync);
            HSingleton<PlayerModule>.Inst().onSeasonReward.Add(OnSeasonReward);

            // System.DayOfWeek counts Sunday as 0, so with a WeekDays of 7, a Thursday (4) gives
            // (7 + 1 - 4) % 7 = 4, a Monday gives 0 and a Sunday gives 1.
            m_today = (PlayerModule.WeekDays + 1 - (int)System.DateTime.Now.DayOfWeek) % PlayerModule.WeekDays;
            rewardPanel_artroot_peopleplace.text = CodeStr.StrValue(ClientErrorCode.PvpLookAddr, HSingleton<PlayerModule>.Inst().addr);
            rewardPanel_artroot_peoplefamily.text = CodeStr.StrValue(ClientErrorCode.PvpLookFirstName, HSingleton<PlayerModule>.Inst().firstName);
        }
	
        public override void OnHide()
        {
            HSingleton<PlayerModule>.Inst().onTops.Rmv(OnTop99Sync);
            HSingleton<PlayerModule>.Inst().onSeasonReward.Rmv(OnSeasonReward);
            TimerManager.Inst().onFrameUpdate.Rmv(Update);

            base.OnHide();
        }

        /// <summary>
        /// Holds the reward item's model in the panel, so the next sync can return it to the pool.
        /// </summary>
        GameObject m_go;
        void DestroyAwardGo()
        {
            // Unity's object truth test also treats a destroyed object as absent.
            if (m_go)
            {
                GameObjPool.Inst().DestroyObj(m_go);
                m_go = null;
            }
        }

        void OnTop99Sync(PlayerModule.Rank rank)
        {
            // Only PvP replies for this activity's map are used; every other rank is ignored.
            if (rank.type == pps.ProtoRankType.Pvp && rank.mId == m_activity.mapId)
            {
                m_rank = rank;
                clip_list.SetValues(rank.players.ToArray());
                UnityHelper.Hide(failShow);
                // myRank is zero-based, so the shown rank is one higher; a negative myRank shows
                // the fixed text "10000".
                rewardPanel_rank.text = m_rank.myRank >= 0 ? (m_rank.myRank + 1).ToString() : "10000";

                //奖励显示
                DestroyAwardGo();
                // The award for myRank, negative values included, picks the item whose name and
                // model are shown. The old model was released just above, so only one model stays
                // under itemRoot.
                var award = PlayerModule.GetRankAward(m_activity, m_rank.myRank);
                var item = CSingleton<tab.item>.Inst().Find(award.itemId);
                rewardPanel_rankDes_rewardName.text = item.name;
                m_go = GameObjPool.Inst().CreateObjSync(item.res);
                UnityHelper.Show(m_go.transform, rewardPanel_rank_itemRoot);

                //按钮显示
                int curDay = (int)System.DateTime.Now.DayOfWeek;
                // In System.DayOfWeek, 2 is Tuesday; on any other day the reward is still in
                // progress and the in-progress mark shows.
                bool end = curDay != 2;
                // texts[0] is shown on Tuesday and texts[1] is a format for the days left, so the
                // string must hold both parts separated by '|'.
                var texts = CodeStr.StrValue(ClientErrorCode.HowAwayToTuesday).Split('|');
                int endDay = 2;
                UnityHelper.ShowHide(rewardPanel_doing, end);
                if (end)
                {
                    // Days until the next Tuesday: with a WeekDays of 7, a Friday (5) gives (7 + 2
                    // - 5) % 7 = 4, and a Wednesday (3) gives 6.
                    int daysLeft = (PlayerModule.WeekDays + endDay - curDay) % PlayerModule.WeekDays;
                    tickDown.text = string.Format(texts[1], daysLeft);
                }
                else
                {
                    // On Tuesday the claim buttons show if the season reward is still available;
                    // otherwise the done mark shows.
                    DisplayReward(HSingleton<PlayerModule>.Inst().HasSeasonReward(m_activity, m_rank));
                    tickDown.text = texts[0];
                }
            }
        }

        void OnSeasonReward(int mId)
        {
            // Matched against the activity id, not the map id used by the rank filter.
            if (m_activity.id == mId)
            {
                DisplayReward(false);
            }
        }

        void DisplayReward(bool award)
        {
            // The claim buttons and the done mark are always shown opposite to each other.
            UnityHelper.ShowHide(rewardPanel_reward, award);
            UnityHelper.ShowHide(rewardPanel_done, !award);
        }

        cfg.activity m_activity;
        PlayerModule.Rank m_rank;
        public void Display(cfg.activity activity)
        {
            m_activity = activity;
            var map = CSingleton<tab.map>.Inst().Find(m_activity.mapId);
            rankTitle.text = string.Format(CodeStr.StrValue(ClientErrorCode.PvpTitleName), CSingleton<tab.map>.Inst().Find(activity.mapId).name);
            // The reply is not awaited. The cached rank below is drawn meanwhile, and OnTop99Sync,
            // subscribed in OnShow, redraws when a matching rank arrives.
            pps.GetRankRequest request = new pps.GetRankRequest() { type = pps.ProtoRankType.Pvp, mId = m_activity.mapId, playerId = HSingleton<PlayerModule>.Inst().playerId };
            HttpNetwork.http.Communicate(request);

            m_rank = HSingleton<PlayerModule>.Inst().GetTops(pps.ProtoRankType.Pvp, m_activity.mapId);
            if (m_rank == null)
            {
                // Without a cached rank the failure notice stays up until a matching sync hides
                // it.
                UnityHelper.Show(failShow);
            }
            else
            {
                OnTop99Sync(m_rank);
            }
        }



        int m_today;
        void Update()
        {
            // Time left until midnight on the local clock: at 14:05:30 this gives 9, 54 and 29,
            // padded to 09, 54 and 29.
            int hour = 23 - System.DateTime.Now.Hour;
            int minute = 59 - System.DateTime.Now.Minute;
            int second = 59 - System.DateTime.Now.Second;
            rewardPanel_doing_Text.text = CodeStr.StrValue(ClientErrorCode.PvpLookTime, m_today, TimeToBeautiful(hour), TimeToBeautiful(minute), TimeToBeautiful(second));
        }

        string TimeToBeautiful(int time)
        {
            // Pads single digits with one zero, so 7 becomes "07" and 12 stays "12".
            return (time < 10 ? "0" : "") + time;
        }
    }
}
