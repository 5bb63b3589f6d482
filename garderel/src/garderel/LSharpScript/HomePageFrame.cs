/*
 * Runs the home screen. It finds its widgets by child path and fills the activity list once and
 * the map list on each show. It wires buttons that open or close the passport, NPC, advertising
 * and special popups, or that switch frames through GuiManager. OnInitialize must run first,
 * because every other method uses the fields it fills. PlayerModule is the shared state: names,
 * coin, level, rank and the last ad date are read from it, and coin and that date are written back
 * when the ad reward is claimed.
 */
using Util;
using LitJson;
using UnityEngine;
using DG.Tweening;
using garderel;
using garderel.cfg;
using garderel.tab;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace garderel.LSharpScript
{
    public class HomePageFrame : ILSharpScript {
        public UnityEngine.UI.Image clip_viewport_content_other;
        public UnityEngine.UI.Image clip_viewport_content_other_shop;
        public UnityEngine.UI.Image clip_viewport_content_other_achieve;
        public LSharpListContainer clip_viewport_content_game;
        public UnityEngine.RectTransform clip_viewport_content_thePlayer;
        public UnityEngine.UI.Text clip_viewport_content_thePlayer_dynamic_art_PathManager_pather_vistroName;
        public LSharpListContainer clip_viewport_content_activity;
        public UnityEngine.UI.Button clip_viewport_content_static_art_welcomeNpc;
        public UnityEngine.UI.Button clip_viewport_content_advertisingBtn;
        public UnityEngine.UI.Image clip_viewport_content_specialPop;
        public UnityEngine.UI.Button clip_viewport_content_specialPop_close;
        public UnityEngine.UI.Button clip_viewport_content_specialPop_enter;
        public UnityEngine.UI.Text clip_viewport_content_specialPop_Text;
        public UnityEngine.UI.Button clip_viewport_content_specialPop_jump;
        public UnityEngine.UI.Button clip_viewport_content_InBeatMonsterBtn;
        public UnityEngine.UI.Image passport;
        public UnityEngine.UI.Text passport_mText;
        public UnityEngine.UI.Button passport_closebtn;
        public UnityEngine.RectTransform welcomeNpc;
        public UnityEngine.UI.Text welcomeNpc_npcSpeak_bg_activityText;
        public UnityEngine.UI.Button welcomeNpc_close;
        public UnityEngine.UI.Button welcomeNpc_jumpToPrize;
        public UnityEngine.UI.Image advertisingPop;
        public UnityEngine.UI.Button advertisingPop_ddd;
        public UnityEngine.UI.Button advertisingPop_closebtn;
        public UnityEngine.RectTransform ShowUI;
        public UnityEngine.UI.Button ShowUI_playerinfo;
        public UnityEngine.UI.Button ShowUI_JumpBeat;
        public UnityEngine.UI.Button ShowUI_shopBtn;
        public UnityEngine.UI.Button ShowUI_unknownBtn;
        
        /// <summary>
        /// Each field is resolved from a fixed path under the frame root. If a path is missing,
        /// Find returns null and the chained GetComponent throws, so the prefab hierarchy must
        /// match these strings exactly.
        /// </summary>
        void __LoadComponet(Transform transform) {
            clip_viewport_content_other = transform.Find("clip/viewport/content/@other").GetComponent<UnityEngine.UI.Image>();
            clip_viewport_content_other_shop = transform.Find("clip/viewport/content/@other/@shop").GetComponent<UnityEngine.UI.Image>();
            clip_viewport_content_other_achieve = transform.Find("clip/viewport/content/@other/@achieve").GetComponent<UnityEngine.UI.Image>();
            clip_viewport_content_game = transform.Find("clip/viewport/content/@game").GetComponent<LSharpListContainer>();
            clip_viewport_content_thePlayer = transform.Find("clip/viewport/content/@thePlayer").GetComponent<UnityEngine.RectTransform>();
            clip_viewport_content_thePlayer_dynamic_art_PathManager_pather_vistroName = transform.Find("clip/viewport/content/@thePlayer/dynamic_art_PathManager/pather/@vistroName").GetComponent<UnityEngine.UI.Text>();
            clip_viewport_content_activity = transform.Find("clip/viewport/content/@activity").GetComponent<LSharpListContainer>();
            clip_viewport_content_static_art_welcomeNpc = transform.Find("clip/viewport/content/@static_art_welcomeNpc").GetComponent<UnityEngine.UI.Button>();
            clip_viewport_content_advertisingBtn = transform.Find("clip/viewport/content/@advertisingBtn").GetComponent<UnityEngine.UI.Button>();
            clip_viewport_content_specialPop = transform.Find("clip/viewport/content/@specialPop").GetComponent<UnityEngine.UI.Image>();
            clip_viewport_content_specialPop_close = transform.Find("clip/viewport/content/@specialPop/@close").GetComponent<UnityEngine.UI.Button>();
            clip_viewport_content_specialPop_enter = transform.Find("clip/viewport/content/@specialPop/@enter").GetComponent<UnityEngine.UI.Button>();
            clip_viewport_content_specialPop_Text = transform.Find("clip/viewport/content/@specialPop/@Text").GetComponent<UnityEngine.UI.Text>();
            clip_viewport_content_specialPop_jump = transform.Find("clip/viewport/content/@specialPop/@jump").GetComponent<UnityEngine.UI.Button>();
            clip_viewport_content_InBeatMonsterBtn = transform.Find("clip/viewport/content/@InBeatMonsterBtn").GetComponent<UnityEngine.UI.Button>();
            passport = transform.Find("@passport").GetComponent<UnityEngine.UI.Image>();
            passport_mText = transform.Find("@passport/@mText").GetComponent<UnityEngine.UI.Text>();
            passport_closebtn = transform.Find("@passport/@closebtn").GetComponent<UnityEngine.UI.Button>();
            welcomeNpc = transform.Find("@welcomeNpc").GetComponent<UnityEngine.RectTransform>();
            welcomeNpc_npcSpeak_bg_activityText = transform.Find("@welcomeNpc/npcSpeak_bg/@activityText").GetComponent<UnityEngine.UI.Text>();
            welcomeNpc_close = transform.Find("@welcomeNpc/@close").GetComponent<UnityEngine.UI.Button>();
            welcomeNpc_jumpToPrize = transform.Find("@welcomeNpc/@jumpToPrize").GetComponent<UnityEngine.UI.Button>();
            advertisingPop = transform.Find("@advertisingPop").GetComponent<UnityEngine.UI.Image>();
            advertisingPop_ddd = transform.Find("@advertisingPop/@ddd").GetComponent<UnityEngine.UI.Button>();
            advertisingPop_closebtn = transform.Find("@advertisingPop/@closebtn").GetComponent<UnityEngine.UI.Button>();
            ShowUI = transform.Find("@ShowUI").GetComponent<UnityEngine.RectTransform>();
            ShowUI_playerinfo = transform.Find("@ShowUI/@playerinfo").GetComponent<UnityEngine.UI.Button>();
            ShowUI_JumpBeat = transform.Find("@ShowUI/@JumpBeat").GetComponent<UnityEngine.UI.Button>();
            ShowUI_shopBtn = transform.Find("@ShowUI/@shopBtn").GetComponent<UnityEngine.UI.Button>();
            ShowUI_unknownBtn = transform.Find("@ShowUI/@unknownBtn").GetComponent<UnityEngine.UI.Button>();
        }
        
        /// <summary>
        /// Passes this lifecycle stage on to the two child list containers. The uninit, show and
        /// hide helpers below do the same for their own stage.
        /// </summary>
        void __DoInit() {
            clip_viewport_content_game.OnInitialize();
            clip_viewport_content_activity.OnInitialize();
        }

        void __DoUninit() {
            clip_viewport_content_game.OnUnInitialize();
            clip_viewport_content_activity.OnUnInitialize();
        }
        
        void __DoShow() {
            clip_viewport_content_game.OnShow();
            clip_viewport_content_activity.OnShow();
        }

        void __DoHide() {
            clip_viewport_content_game.OnHide();
            clip_viewport_content_activity.OnHide();
        }
        
        /// <summary>
        /// Components are loaded before anything else because every later step here dereferences
        /// them.
        /// </summary>
        public override void OnInitialize(BehaviorWrapper api) {
            __LoadComponet(api.transform);
            base.OnInitialize(api);
            __DoInit();
            // Cleared so that the first OnShow only arms the flag and leaves the current music
            // alone (see OpenBGM).
            m_openBGM = false;
            UnityHelper.Hide(clip_viewport_content_specialPop, true);
            UnityHelper.Hide(welcomeNpc, true);
            // The activity list is filled once, here, from the whole activity table, unlike the
            // map list, which OnShow refreshes every time.
            clip_viewport_content_activity.SetValues(CSingleton<garderel.tab.activity>.Inst().RecordList.ToArray());
            // The callback only matters for code 100. Success and all other results are ignored
            // (see CloseWhenExcept).
            garderel.HttpNetwork.http.StartGame(GamePath.debug.rankURL,(Net.ReasonType reason, int code) =>
            {
                CloseWhenExcept(reason, code);
            });
            // The pather button has no field of its own, so it is looked up under thePlayer here.
            // Like the player-info button, it only shows the passport.
            clip_viewport_content_thePlayer.Find("dynamic_art_PathManager/pather").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
            {
                UnityHelper.Show(passport, true);
            });
            passport_closebtn.onClick.AddListener(()=>
            {
                UnityHelper.Hide(passport, true);
            });
            welcomeNpc_close.onClick.AddListener(()=>
            {
                UnityHelper.Hide(welcomeNpc, true);
            });
            clip_viewport_content_static_art_welcomeNpc.onClick.AddListener(()=>
            {
                UnityHelper.Show(welcomeNpc, true);
            });
            // The advertising popup is shown and hidden with false as the second argument,
            // matching the calls on it in OpenAd.
            clip_viewport_content_advertisingBtn.onClick.AddListener(()=>
            {
                UnityHelper.Show(advertisingPop, false);
            });
            advertisingPop_closebtn.onClick.AddListener(()=>
            {
                UnityHelper.Hide(advertisingPop, false);
            });
            clip_viewport_content_specialPop_close.onClick.AddListener(()=> UnityHelper.Hide(clip_viewport_content_specialPop, true));
            // Enter hides this frame and calls ReplaceAll with LevelUpFrame. It then hides the
            // popup so that the popup is closed if the home frame comes back.
            clip_viewport_content_specialPop_enter.onClick.AddListener(()=>
            {
                Singleton<GuiManager>.Inst().HideFrame(typeof(HomePageFrame).Name);
                Singleton<GuiManager>.Inst().ReplaceAll(typeof(LevelUpFrame).Name, false);
                UnityHelper.Hide(clip_viewport_content_specialPop, true);
            });
            // Jump leaves the popup visible, and OnShow does not hide it, so it is still open when
            // the home frame is shown again.
            clip_viewport_content_specialPop_jump.onClick.AddListener(()=>
            {
                Singleton<GuiManager>.Inst().HideFrame(typeof(HomePageFrame).Name);
                Singleton<GuiManager>.Inst().ShowFrame(typeof(RankHeroFrame).Name);
            });
            ShowUI_playerinfo.onClick.AddListener(()=>
            {
                UnityHelper.Show(passport, true);
            });
            // Unlike the popup buttons, this one calls ReplaceAll directly without first hiding
            // the home frame.
            ShowUI_JumpBeat.onClick.AddListener(()=>
            {
                Singleton<GuiManager>.Inst().ReplaceAll(typeof(BeatMonsterFrame).Name, false);
            });
        }
        
        /// <summary>
        /// The teardown order is the reverse of OnInitialize: the base runs first here, then the
        /// child containers.
        /// </summary>
        public override void OnUnInitialize() {
            base.OnUnInitialize();
            __DoUninit();
        }
        
        /// <summary>
        /// Runs on every display: the child containers, then the base, then music and ad state,
        /// then a fresh map list and the player texts.
        /// </summary>
        public override void OnShow() {
            __DoShow();
            base.OnShow();
            OpenBGM();
            OpenAd();

            clip_viewport_content_game.SetValues(CSingleton<garderel.tab.map>.Inst().RecordList.ToArray());
            // An empty full name means no player exists yet. In that case the creation frame is
            // shown and the player texts are not built. Otherwise GetNumOfPlayer builds them.
            if(string.IsNullOrEmpty(HSingleton<PlayerModule>.Inst().FullName()))
            {
                Singleton<GuiManager>.Inst().ShowFrame(typeof(CreatePlayerFrame).Name);
            }
            else
            {
                GetNumOfPlayer();
            }
            
        }
        
        public override void OnHide() {
            base.OnHide();
            __DoHide();
        }
        
        /// <summary>
        /// A reason of Nothing with code 0 counts as success and does nothing. Code 100, with any
        /// reason, shows a message box with the text for 100 and Application.Quit as its delegate.
        /// Any other combination is ignored.
        /// </summary>
        private void CloseWhenExcept(Net.ReasonType reason, int code) {
            if(reason == Net.ReasonType.Nothing && code == 0) { }
            else if(code == 100) {
                MessageBoxFrame msgbox = Singleton<GuiManager>.Instance.ShowFrame<MessageBoxFrame>();
                msgbox.SetDesc(garderel.CodeStr.StrValue(100));
                msgbox.SetDelegater(Application.Quit);
            }
        }
        
        void OnPlatformAuthInfo()
        {
        }

        void Login()
        {
        }
        
        // 金币
        private int PriseCoin = Random.Range(500, 5000);
       
        /// <summary>
        /// Builds the NPC greeting, the passport text and the name label for the first activity
        /// record, so the activity table must hold at least one record. A null rank or a negative
        /// myRank uses the unranked message keys. Otherwise the shown rank is myRank + 1, so myRank
        /// 0 displays as 1.
        /// </summary>
        public void GetNumOfPlayer()
        {
            // The passport is closed whenever these texts are rebuilt.
            UnityHelper.Hide(passport, true);
            garderel.cfg.activity act = CSingleton<garderel.tab.activity>.Inst().RecordList.ToArray()[0];
            welcomeNpc_npcSpeak_bg_activityText.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackageNpcSpeak, CSingleton<garderel.tab.map>.Inst().Find(act.mapId).name);
            // Looks up the LD_PVP ranking for the first activity's map.
            PlayerModule.Rank rank = HSingleton<PlayerModule>.Inst().GetTops(garderel.pps.ProtoRankType.LD_PVP, act.mapId);
            PlayerModule.UResult challenge = HSingleton<PlayerModule>.Inst().ChallengeUpdate(act.mapId);
            // The level picks an entry from the '|'-separated LvRealm text and is capped at 6. For
            // example, lv 9 uses index 6, so that text needs at least seven parts.
            int titleLevel = HSingleton<PlayerModule>.Inst().lv;
            if(titleLevel > 6) titleLevel = 6;
                    
            if(null == rank || rank.myRank < 0)
            {
                // Arguments in order: first name, last name, addr, challenge count, realm title,
                // coin. The ranked variant below inserts the displayed rank after the challenge
                // count.
                passport_mText.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackagePlayerOutMessage, HSingleton<PlayerModule>.Inst().firstName, HSingleton<PlayerModule>.Inst().lastName, HSingleton<PlayerModule>.Inst().addr, challenge.now.ToString(), garderel.CodeStr.StrValue(ClientErrorCode.LvRealm).Split('|')[titleLevel], HSingleton<PlayerModule>.Inst().coin);
                clip_viewport_content_thePlayer_dynamic_art_PathManager_pather_vistroName.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackageOutPlayer, HSingleton<PlayerModule>.Inst().firstName, HSingleton<PlayerModule>.Inst().lastName);
            }
            else
            {
                passport_mText.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackagePlayerMessage, HSingleton<PlayerModule>.Inst().firstName, HSingleton<PlayerModule>.Inst().lastName, HSingleton<PlayerModule>.Inst().addr, challenge.now.ToString(), rank.myRank + 1, garderel.CodeStr.StrValue(ClientErrorCode.LvRealm).Split('|')[titleLevel], HSingleton<PlayerModule>.Inst().coin);
                clip_viewport_content_thePlayer_dynamic_art_PathManager_pather_vistroName.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackagePlayer, HSingleton<PlayerModule>.Inst().firstName, HSingleton<PlayerModule>.Inst().lastName, rank.myRank + 1);
            }
        }
        

        /// <summary>
        /// Always writes the unranked form of the label, even for a ranked player. The passport
        /// text is left unchanged.
        /// </summary>
        public void ChangePlayerName()
        {
            clip_viewport_content_thePlayer_dynamic_art_PathManager_pather_vistroName.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackageOutPlayer, HSingleton<PlayerModule>.Inst().firstName, HSingleton<PlayerModule>.Inst().lastName);
        }
        
        private const int NumOfCoinCanEnter = 1000;
        private bool m_openBGM;

        /// <summary>
        /// The enter button is shown only when coin is at least NumOfCoinCanEnter. For example,
        /// 1000 coins shows it with the can-enter text, while 999 hides it and shows the
        /// cannot-enter text. The close and jump buttons are not touched.
        /// </summary>
        public void ShowUIOfLevelUp()
        {
            UnityHelper.Show(clip_viewport_content_specialPop, true);
            if(HSingleton<PlayerModule>.Inst().coin >= NumOfCoinCanEnter)
            {
                clip_viewport_content_specialPop_Text.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackageCanEnterGame);
                UnityHelper.Show(clip_viewport_content_specialPop_enter, true);
            }
            else
            {
                clip_viewport_content_specialPop_Text.text = garderel.CodeStr.StrValue(ClientErrorCode.HomePackageCannotEnterGame);
                UnityHelper.Hide(clip_viewport_content_specialPop_enter, true);
            }
        }

        /// <summary>
        /// The first call after OnInitialize only sets the flag. Every later call switches the
        /// music back to BGMusic01, for example after a game frame has set its own track in
        /// IGameFrame.OnShow.
        /// </summary>
        void OpenBGM()
        {
            if(m_openBGM)
            {
                Singleton<MusicManager>.Inst().ChangeBgm("BGMusic01", 1f);
            }else{
                m_openBGM = true;
            }
        }

        /// <summary>
        /// Resets the ad state on each show: the popup is hidden, the claim button is shown, and
        /// its old listeners are cleared so they don't pile up across shows. If pfAd falls on
        /// another date than today, one claim listener is added. If it is the same date, the button
        /// is hidden, which allows one claim per calendar day.
        /// </summary>
        void OpenAd()
        {
            UnityHelper.Hide(advertisingPop, false);
            System.DateTime nowTime = System.DateTime.Now;
            UnityHelper.Show(advertisingPop_ddd, false);
            advertisingPop_ddd.onClick.RemoveAllListeners();
            // The dates are compared, year included.
            if(nowTime.Date != HSingleton<PlayerModule>.Inst().pfAd.Date)
            {
                // pfAd receives the time taken when OpenAd ran, not the time of the click.
                advertisingPop_ddd.onClick.AddListener(()=>
                {
                    // PriseCoin is drawn once, when this object is created, from 500 to 4999,
                    // since the int Random.Range excludes its upper bound. Every claim on this
                    // instance therefore grants the same amount.
                    HSingleton<PlayerModule>.Inst().coin += PriseCoin;
                    HSingleton<PlayerModule>.Inst().pfAd = nowTime;
                    UnityHelper.Hide(advertisingPop_ddd, false);
                });
            }
            else
            {
                UnityHelper.Hide(advertisingPop_ddd, false);
            }
        }
    }
}
