/*
 * Post-game result screen. Display stores a map and score, updates the challenge best and, when
 * the map has an activity, the season best. It uploads the score when either counts as a
 * promotion, awards coins by score tier, and animates the stars and the coin counter. The rank
 * button swaps the result panel and a rank panel by scaling one to zero and the other to one, and
 * requests that map's PvE ranking. Replies arrive through OnTop99Sync, which is subscribed to
 * PlayerModule.onTops only between OnShow and OnHide. The buttons that read m_map need Display to
 * have run first.
 */
using garderel;
using Util;
using UnityEngine.UI;
using garderel.cfg;
using garderel.tab;
using garderel.pps;
using static garderel.HttpNetwork;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace garderel.LSharpScript
{
    public class ResultFrame : ILSharpScript
    {
        public Image result;
        public Text result_bestlabel;
        public Text result_score, result_best;
        public RectTransform result_stars;
        public Text result_title;
        public Image season;
        public Text season_best, season_title;
        public Button option_no, option_yes, option_rank;
        public Text currency;
        
        public RectTransform bgart;
        public Text bgart_warning;
        public Text bgart_gamename;
        public LSharpListSuper bgart_rank_clip_list;

        /// <summary>
        /// Duration in seconds of each panel scale tween. The second tween is delayed by the same
        /// amount, so the panels swap one after the other.
        /// </summary>
        const float time = 0.1f;
        
        cfg.map m_map;
        int m_score;
        /// <summary>
        /// False while the result panel is showing and true while the rank panel is; OnShow resets
        /// it to false.
        /// </summary>
        bool swithResultToRank;
        
    	private void __LoadComponet(Transform transform)
    	{
    		result = transform.Find("@result").GetComponent<Image>();
    		result_bestlabel = transform.Find("@result/bestlabel").GetComponent<Text>();
    		result_score = transform.Find("@result/@score").GetComponent<Text>();
    		result_best = transform.Find("@result/@best").GetComponent<Text>();
    		result_stars = transform.Find("@result/@stars").GetComponent<RectTransform>();
    		result_title = transform.Find("@result/@title").GetComponent<Text>();
    		season = transform.Find("@season").GetComponent<Image>();
    		season_best = transform.Find("@season/@best").GetComponent<Text>();
    		season_title = transform.Find("@season/@title").GetComponent<Text>();
    		option_no = transform.Find("option/@no").GetComponent<Button>();
    		option_yes = transform.Find("option/@yes").GetComponent<Button>();
    		option_rank = transform.Find("option/@rank").GetComponent<Button>();
    		currency = transform.Find("@currency").GetComponent<Text>();
    		bgart = transform.Find("@bgart").GetComponent<RectTransform>();
    		bgart_warning = transform.Find("@bgart/@warning").GetComponent<Text>();
    		bgart_gamename = transform.Find("@bgart/@gamename").GetComponent<Text>();
    		bgart_rank_clip_list = transform.Find("@bgart/rank/clip/@list").GetComponent<LSharpListSuper >();
    	}
    
    	private void __DoInit() {
    		bgart_rank_clip_list.OnInitialize();
    	}
    
    	private void __DoUninit() {
    		bgart_rank_clip_list.OnUnInitialize();
    	}
    
    	private void __DoShow() {
    		bgart_rank_clip_list.OnShow();
    	}
    
    	private void __DoHide() {
    		bgart_rank_clip_list.OnHide();
    	}
    	
    	/// <summary>
    	/// Star children of result_stars, in child order, gathered once in OnInitialize.
    	/// ShowStarsWay reveals them from index 0 up to the earned tier.
    	/// </summary>
    	private List<Transform> m_stars = new List<Transform>();
    
        public override void OnInitialize(BehaviorWrapper api)
        {
    		__LoadComponet(api.transform);
            // The item template is assigned before __DoInit runs the list's own OnInitialize.
            bgart_rank_clip_list.listItem = ILSharpWrapper.load(typeof(PvpRankItemPanel).Name);
    		__DoInit();
            base.OnInitialize(api);
            option_yes.onClick.AddListener(() =>
            {
                GuiManager.Inst().HideFrame(api.name);
                GuiManager.Inst().ShowFrame(m_map.uiFrame);
            });
            
            option_no.onClick.AddListener(() =>
            {
            	GuiManager.Inst().HideFrame(api.name);
            	GuiManager.Inst().ShowFrame(typeof(HomePageFrame).Name);
            });
            
            option_rank.onClick.AddListener(() =>
            {
                (swithResultToRank ? bgart : result.rectTransform).DOScale(Vector2.zero, time);
                (swithResultToRank ? result.rectTransform : bgart).DOScale(Vector2.one, time).SetDelay(time);
                swithResultToRank = !swithResultToRank;
                
                // The request is sent, and the top list PlayerModule currently holds is also
                // applied right away. OnTop99Sync filters both by map and type.
                var request = new GetRankRequest();
                request.type = ProtoRankType.Pve;
                request.mId = m_map.id;
                request.playerId = PlayerModule.Inst().playerId;
                http.Communicate(request);
                
                OnTop99Sync(PlayerModule.Inst().GetTops(ProtoRankType.Pve, m_map.id));
            });

            season.GetComponent<Button>().onClick.AddListener(()=>
            {
                var activity = tab.activity.Inst().Find(it=>it.mapId == m_map.id);
                if (activity != null)
                {
                    var frame = GuiManager.Inst().ShowFrame(activity.uiFrame);
                    T.As<IActivityFrame>(frame).Display(activity);
                }
            });

            // The coin text is set once here; later changes reach it through ShowCoinAnim in
            // Display.
            currency.text = PlayerModule.Inst().coin.ToString();
            
            result_stars.Show(false);
            
            for (int i = 0, max = result_stars.childCount; i < max; i++) {
                m_stars.Add(result_stars.GetChild(i));
            }
        }
        
        public override void OnShow()
        {
            base.OnShow();
            // Subscribed on show and removed in OnHide, so rank updates only touch the list while
            // the frame is visible.
            PlayerModule.Inst().onTops.Add(OnTop99Sync);
            swithResultToRank = false;
            // A zero-duration scale collapses the rank panel at once, matching swithResultToRank
            // being reset to false.
            bgart.DOScale(Vector2.zero, 0f);
            // 显示之前，隐藏 星星
            for (int i = m_stars.Count - 1; i >= 0; i--)
            {
                m_stars[i].Hide(false);
            }            
        }
        
        public override void OnHide()
        {
            bgart.DOScale(Vector2.zero, 0f);
            // Result is restored to full scale after a delay, so the next show starts on the
            // result panel even if the rank panel was open.
            result.transform.DOScale(Vector2.one, time).SetDelay(time);
            PlayerModule.Inst().onTops.Rmv(OnTop99Sync);
            base.OnHide();
        }
        
        void OnTop99Sync(PlayerModule.Rank rank)
        {
            // Replies for other maps or rank types are ignored, so a late answer cannot overwrite
            // this map's list.
            if (rank == null) return;
            var mapId = m_map.id;
            if (rank.type == ProtoRankType.Pve && rank.mId == mapId)
            {
                // A matching reply hides the no-connection warning that Display turned on.
                HideNoHttpUI();
                bgart_rank_clip_list.SetValues(rank.players.ToArray());
            }
        }
        
        public void Display(cfg.map map, int score)
        {
            m_map = map;
            m_score = score;
            result_score.text = score.ToString();
                                                                                        
            // The warning stays visible until a matching ranking reply reaches OnTop99Sync.
            ShowNoHttpUI();

            var promote = false;
            // ChallengeUpdate returns the old and new best. If now rises above old, the result
            // counts as a promotion.
            var best = PlayerModule.Inst().ChallengeUpdate(m_map.id, m_score);
            result_best.text = best.now.ToString();
            if (best.now > best.old)
            {
                promote = true;
            }
            
            // scoreMax reports the larger of the old and new challenge bests.
            TalkingDataGA.OnEvent($"[module] {m_map.name}", new TDGAKV { key = "scoreNow", value = m_score}, 
                new TDGAKV{key ="scoreMax", value =(best.now > best.old ?     best.now : best.old)});

            var activity = tab.activity.Inst().Find(it => it.mapId == m_map.id);
            season.ShowHide(activity != null, false);
            if (activity != null)
            {
                best = PlayerModule.Inst().SeasonUpdate(m_map.id, m_score);
                season_best.text = best.now.ToString();
                if (best.now > best.old)
                {
                    // A season best counts as a promotion only on weekdays listed in
                    // RankUploadDay. These are compared as DayOfWeek integers, with Sunday as 0.
                    if (Array.IndexOf(PlayerModule.RankUploadDay, (int)DateTime.Now.DayOfWeek) >= 0)
                    {
                        promote = true;
                    }
                }
            }

            if (promote)
            {
                // A single upload covers either kind of promotion and carries the raw score, not
                // the best.
                var request = new UploadScoreRequest();
                request.mapId = m_map.id;
                request.player = new ProtoRankPlayer();
                request.player.playerId = PlayerModule.Inst().playerId;
                request.player.name = PlayerModule.Inst().FullName();
                request.player.avatar = 0;
                request.player.score = m_score;
    
                http.Communicate(request);
            }

            bgart_gamename.text = CodeStr.StrValue(ClientErrorCode.ResultTitleName, map.name);
            
            // FindLastIndex picks the last drop whose score threshold m_score reaches. For
            // example, with thresholds 10, 50, 100, a score of 60 gives tier 1, and a score under
            // 10 gives -1, which skips the reward and the stars.
            var tier = Array.FindLastIndex(map.drops, it=>m_score >= it.score);
            if (tier >= 0)
            {
                var oldCoin= PlayerModule.Inst().coin;
                // Coins are credited at once. The animation only moves the displayed number from
                // oldCoin to the new total in 10 steps, 0.08 seconds apart.
                PlayerModule.Inst().coin += map.drops[tier].coin;
                api.coroutineHelper.StartCoroutine(ShowCoinAnim(oldCoin,PlayerModule.Inst().coin,10,0.08f));
                api.coroutineHelper.StartCoroutine(ShowStarsWay(m_stars, tier));
            }

            // The strings are split on '|' and looked up at tier+1, so entry 0 covers the no-tier
            // case and each tier i uses entry i+1.
            MusicManager.Inst().PlaySound(CodeStr.StrValue(ClientErrorCode.ResultAppraiseMusic).Split('|')[tier+1],1.1f);
            result_title.text = CodeStr.StrValue(ClientErrorCode.ResultAppraise).Split('|')[tier+1];
        }

        IEnumerator ShowStarsWay(IList<Transform> trans, int number)
        {
            // Reveals stars 0 through number inclusive, so tier t shows t+1 stars. Each star
            // scales down from ten times its size over 0.4 seconds before the next one starts.
            var index = 0;
            while (index <= number)
            {
                trans[index].Show(true);
                trans[index].DOScale(Vector3.one, 0.4f).From(Vector3.one * 10, true);
                yield return WaitSeconds.Delay(0.4f, TimeType.FixTime);
                ++index;
            }
        }

        void HideNoHttpUI()
        {
            bgart_warning.Hide(true);
        }

        void ShowNoHttpUI()
        {
            bgart_warning.Show(true);
        }

        IEnumerator ShowCoinAnim(int oldCoin, int coinValue,int changeCount, float spaceTime)
        {
            var  lastGoldCount= (float)oldCoin;
            // Per-step increment as a float. For example, going from 100 to 350 in 10 steps adds
            // 25 each time.
            var onceAddCount = (1.0f/changeCount) * (coinValue - lastGoldCount); 
            for (int i = 0; i < changeCount; i++)
            {
                yield return WaitSeconds.Delay(spaceTime, TimeType.FixTime);
                currency.text = ((int)(lastGoldCount+=onceAddCount)).ToString();                
            }
            // The int cast truncates each step, so the final line writes the exact total.
            currency.text= (coinValue).ToString();
        }
    }
}
