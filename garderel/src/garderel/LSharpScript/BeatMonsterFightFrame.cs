/*
 * Runs the monster-fight screen: it turns joystick drags and button presses into calls on a
 * BeatMonsterFightTwice instance, and shows what that instance reports back as HP, minimap
 * markers, kill count, status text and button cooldown masks. OnInitialize wires the widgets and
 * listeners once. OnShow registers the callbacks, resets the per-run counters and starts the game.
 * OpenGame then sets the monster count and area and spawns the monsters. OnHide returns every
 * minimap marker to the pool before uninitializing the game object. The run ends either through
 * the game's own end callback or the win button, and both lead to JumpRequst.
 */
using garderel.LSharpScript;
using garderel.tab;
using garderel.cfg;
using garderel;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Util;

namespace garderel.LSharpScript 
{
    public class BeatMonsterFightFrame : ILSharpScript,ITouchMessage
    {
        public Text getThingsShow;
        public Text Bottom_npc_background_mask_ShowText;
        public RectTransform Bottom_flappyMan;
        public RectTransform Bottom_flappyMan_stars;
        public RectTransform Bottom_cutTree;
        public RectTransform Bottom_cutTree_stars;
        public RectTransform Bottom_tripleJump;
        public RectTransform Bottom_tripleJump_stars;
        public Button hurt_auto;
        public Image hurt_auto_turnOn;
        public Button hurt_click;
        public Image hurt_click_mask;
        public Button recover_click;
        public Image recover_click_mask;
        public Slider BloodSlider;
        public Text BloodText;
        public Button outBtn;
        public Text outBtn_KillNumText;
        public Image outBtn_WinShow;
        public Button outBtn_WinShow_winBtn;
        public Image HintUI;
        public Button HintUI_jumpHome;
        public Button HintUI_close;
        public Text mapName_mapText;
        public Image minimap;
        public RectTransform minimap_monster;
        public Image minimap_player;
        public Image rocker;
        /// <summary>
        /// Pool key for the minimap monster marker prefab, used by MyMonster when it creates and
        /// returns markers.
        /// </summary>
        private const string miniMonster = "beatMonster_miniMapM";
        /// <summary>
        /// Game logic for this screen; every gameplay action and callback in this frame goes
        /// through this one instance.
        /// </summary>
        private BeatMonsterFightTwice beatMonsterFightTwice = new BeatMonsterFightTwice();
        /// <summary>
        /// Total monsters set by OpenGame; ChangeShowUINum uses it for the kill display and the win
        /// threshold.
        /// </summary>
        int m_monsterNum; //怪物数量
        int m_monsterKill;//怪物击杀数量

        List<MyMonster> m_miniMapMonsters = new List<MyMonster>();//小地图怪物
        /// <summary>
        /// Holds the value the next press of hurt_auto passes on, so it is the opposite of what the
        /// indicator shows; OnShow sets it to true with the indicator hidden.
        /// </summary>
        bool openPlayerVolAtk = false; //打开自动攻击

        Joystick mJoystick; //摇杆脚本
        RectTransform rockerTransform;//摇杆selftransform

        /// <summary>
        /// Active cooldown masks, advanced on each player update callback by updateChangeShow and
        /// removed when they expire.
        /// </summary>
        List<ShowLittleTimeWillDo> m_showMaskCDs = new List<ShowLittleTimeWillDo>();//列表

        void __LoadComponet(Transform transform)
        {
            getThingsShow = transform.Find("@getThingsShow").GetComponent<Text>();
            Bottom_npc_background_mask_ShowText = transform.Find("Bottom/npc_background/mask/@ShowText").GetComponent<Text>();
            Bottom_flappyMan = transform.Find("Bottom/@flappyMan").GetComponent<RectTransform>();
            Bottom_flappyMan_stars = transform.Find("Bottom/@flappyMan/@stars").GetComponent<RectTransform>();
            Bottom_cutTree = transform.Find("Bottom/@cutTree").GetComponent<RectTransform>();
            Bottom_cutTree_stars = transform.Find("Bottom/@cutTree/@stars").GetComponent<RectTransform>();
            Bottom_tripleJump = transform.Find("Bottom/@tripleJump").GetComponent<RectTransform>();
            Bottom_tripleJump_stars = transform.Find("Bottom/@tripleJump/@stars").GetComponent<RectTransform>();
            hurt_auto = transform.Find("@hurt_auto").GetComponent<Button>();
            hurt_auto_turnOn = transform.Find("@hurt_auto/@turnOn").GetComponent<Image>();
            hurt_click = transform.Find("@hurt_click").GetComponent<Button>();
            hurt_click_mask = transform.Find("@hurt_click_mask").GetComponent<Image>();
            recover_click = transform.Find("@recover_click").GetComponent<Button>();
            recover_click_mask = transform.Find("@recover_click_mask").GetComponent<Image>();
            BloodSlider = transform.Find("@BloodSlider").GetComponent<Slider>();
            BloodText = transform.Find("@BloodText").GetComponent<Text>();
            outBtn = transform.Find("@outBtn").GetComponent<Button>();
            outBtn_KillNumText = transform.Find("@outBtn/@KillNumText").GetComponent<Text>();
            outBtn_WinShow = transform.Find("@outBtn/@WinShow").GetComponent<Image>();
            outBtn_WinShow_winBtn = transform.Find("@outBtn/@WinShow/@winBtn").GetComponent<Button>();
            HintUI = transform.Find("@HintUI").GetComponent<Image>();
            HintUI_jumpHome = transform.Find("@HintUI/@jumpHome").GetComponent<Button>();
            HintUI_close = transform.Find("@HintUI/@close").GetComponent<Button>();
            mapName_mapText = transform.Find("mapName/@mapText").GetComponent<Text>();
            minimap = transform.Find("@minimap").GetComponent<Image>();
            minimap_monster = transform.Find("@minimap/@monster").GetComponent<RectTransform>();
            minimap_player = transform.Find("@minimap/@player").GetComponent<Image>();
            rocker = transform.Find("@rocker").GetComponent<Image>();
        }
        void __DoInit()
        {
        }
        void __DoUninit()
        {
        }
        void __DoShow()
        {
        }
        void __DoHide()
        {
        }

        public override void OnInitialize(BehaviorWrapper api)
        {
            // Widgets must be looked up before __DoInit and the listeners below use them.
            __LoadComponet(api.transform);

            __DoInit();

            base.OnInitialize(api);

            //添加OnPointerDown方法等UGUI方法监听
            api.GetComponent<TouchMessageFrame>().message = this;

            rockerTransform = rocker.rectTransform;

            mJoystick = rockerTransform.GetComponent<Joystick>();
            // The Joystick calls JoystickHandle with its knob while it is being moved.
            mJoystick.JoystickMoveHandle = JoystickHandle;

            #region event
            //按下结束游戏button
            outBtn.onClick.AddListener(delegate ()
            {
                UnityHelper.Show(HintUI, true);
            });

            //Button------HintUI_jumpHome
            HintUI_jumpHome.onClick.AddListener(delegate ()
            {
                Singleton<GuiManager>.Inst().ReplaceAll(typeof(HomePageFrame).Name, false);
            });

            //Button------HintUI_close
            HintUI_close.onClick.AddListener(delegate ()
            {
                UnityHelper.Hide(HintUI, true);
            });

            //Button
            hurt_auto.onClick.AddListener(delegate ()
            {
                // Sends the current flag, shows the indicator to match, then flips it. Starting
                // from OnShow, the first press sends true and shows the indicator; the second
                // sends false and hides it.
                beatMonsterFightTwice.OpenPlayerVolAtk(openPlayerVolAtk);
                ShowVolAtk(openPlayerVolAtk);
                openPlayerVolAtk = !openPlayerVolAtk;
            });

            //Button------hurt_click
            hurt_click.onClick.AddListener(delegate ()
            {
                beatMonsterFightTwice.OpenPlayerBeatClick();
            });

            //Button------recover_click
            recover_click.onClick.AddListener(delegate ()
            {
                beatMonsterFightTwice.OpenPlayerRevertBlood();
            });

            //Button------outBtn_WinShow_winBtn
            outBtn_WinShow_winBtn.onClick.AddListener(delegate ()
            {
                JumpRequst(true);
            });
            #endregion
        }

        void JoystickHandle(RectTransform knob)
        {
            // Step is the knob's world offset from the joystick base, divided by 100 and scaled by
            // frame time. For example, a knob 50 units right of the base at deltaTime 0.02 moves
            // the player 50/100*0.02 = 0.01 on x.
            beatMonsterFightTwice.PlayerMove((knob.transform.position.x - rockerTransform.position.x) / 100f * Time.deltaTime, (knob.transform.position.y - rockerTransform.position.y) / 100f * Time.deltaTime);
        }

        public override void OnShow()
        {
            base.OnShow();

            Singleton<MusicManager>.Inst().ChangeBgm("BGM_JinYong", 1f);

            //关键级//显示血量
            beatMonsterFightTwice.GetCallback(delegate (float hp, float maxHp)
            {
                // HP updates from the game drive the blood bar.
                ChangeBloodSlider(hp, maxHp);
            }, delegate (Vector3 vec3)
            {
                // Player position updates move the player dot on the minimap.
                MiniMapPlayerShow(vec3);
            }, delegate (Vector3 vec3, int num)
            {
                 // Each spawned monster reports its position and id, which become a minimap
                 // marker.
                 ShowMonsterMiniMap(vec3, num);
             }, (num) =>
             {
                 // Each killed monster reports its id; this removes its marker and counts the
                 // kill.
                 DestoryOneMiniMapMonster(num);
             });
             // Paired with ShowVolAtk(!openPlayerVolAtk) below, this starts each run with auto
             // attack shown as off and the next hurt_auto press turning it on.
             openPlayerVolAtk = true;
            //击杀数
            m_monsterKill = 0;
            ShowVolAtk(!openPlayerVolAtk);
            // The end callback passes win or loss straight to JumpRequst, which leaves this
            // screen.
            beatMonsterFightTwice.Initialize(CodeStr.StrValue(ClientErrorCode.BeatMonsterGameName), (bool isWin)=> 
            {
                JumpRequst(isWin);
            });
            // Both panels start hidden on each show; outBtn_WinShow appears again only once
            // ChangeShowUINum's kill threshold is met.
            UnityHelper.Hide(HintUI, false);
            UnityHelper.Hide(outBtn_WinShow, false);
            // Each bottom entry shows the player's best stars for one map id, taken from
            // BeatMonsterFight.map_nums at indices 0, 1 and 2.
            ChangeStarShow(Bottom_flappyMan_stars, HSingleton<PlayerModule>.Inst().GetMyBestStars(BeatMonsterFight.map_nums[0]));
            ChangeStarShow(Bottom_tripleJump_stars, HSingleton<PlayerModule>.Inst().GetMyBestStars(BeatMonsterFight.map_nums[1]));
            ChangeStarShow(Bottom_cutTree_stars, HSingleton<PlayerModule>.Inst().GetMyBestStars(BeatMonsterFight.map_nums[2]));
            //玩家改变状态
            beatMonsterFightTwice.SetPlayerCallback((str)=> { ChangeShowThing(str); }, (show) => { ShowUIMask(show); }, ()=> { updateChangeShow(); });

            // Both cooldown masks start hidden; ShowUIMask shows one when the game reports a
            // cooldown.
            UnityHelper.ShowHide(hurt_click_mask, false, false);
            UnityHelper.ShowHide(recover_click_mask, false, false);
        }

        public override void OnHide()
        {
            // Markers go back to the pool first, while the list still holds them, and then the
            // game is uninitialized.
            DestoryMiniMapMonster();
            beatMonsterFightTwice.UnInitialize();
            base.OnHide();
        }

        /// <summary>
        /// maxHp is the maximum HP. At or above the maximum the bar is full, and otherwise it shows
        /// the ratio, e.g. 30/120 gives 0.25. The two comparisons cover every non-NaN value, so the
        /// last branch runs only for NaN.
        /// </summary>
        public void ChangeBloodSlider(float hp, float maxHp)
        {
            if (hp >= maxHp)
            {
                // This branch also takes hp 0 with maxHp 0, so an empty maximum shows a full bar
                // and no division happens.
                BloodSlider.value = 1;
                BloodText.text = hp.ToString() + "/" + maxHp.ToString();
            }
            else if (hp <= maxHp)
            {
                BloodSlider.value = hp / maxHp;
                BloodText.text = hp.ToString() + "/" + maxHp.ToString();
            }
            else
            {
                BloodSlider.value = 0;
                BloodText.text = hp.ToString() + "/" + maxHp.ToString();
            }
        }

        #region method
        /// <summary>
        /// 结束回调
        /// </summary>
        private void JumpRequst(bool isWin)
        {
            // The reward is ten per kill, so 7 kills give 70.
            int num = m_monsterKill * 10;
            // ReplaceAll swaps every open frame for the result frame, and the returned wrapper
            // passes on the outcome and reward.
            BehaviorWrapper resultFrame = Singleton<GuiManager>.Inst().ReplaceAll(typeof(BeatMonsterResultFrame).Name, false);
            resultFrame.As<BeatMonsterResultFrame>().ShowUIChange(isWin, num);
        }

        /// <summary>
        /// 开启游戏
        /// </summary>
        /// <param name="num"></param>
        public void OpenGame(int num,string area)
        {
            // Must run after OnShow has called Initialize, since the spawn callbacks that build
            // minimap markers are registered there.
            m_monsterNum = num;
            beatMonsterFightTwice.CreateMonster(m_monsterNum,area);
            //outBtn_KillNumText
            outBtn_KillNumText.text = "0/" + m_monsterNum.ToString();
            mapName_mapText.text = area.ToString();
            Name playerName = HSingleton<PlayerModule>.Inst().GetName();
            // Fills the NPC text from a format code with the player's area, first name and last
            // name.
            Bottom_npc_background_mask_ShowText.text = CodeStr.StrValue(ClientErrorCode.BeatMonster_PlayerName, playerName.Area, playerName.FirstName, playerName.LastName);
        }

        /// <summary>
        /// 改变击杀数
        /// </summary>
        private void ChangeShowUINum()
        {
            //outBtn_KillNumText
            outBtn_KillNumText.text = m_monsterKill.ToString() + "/" + m_monsterNum.ToString();
            // Integer division sets the win threshold at a third of the monsters rounded down: 10
            // monsters need 3 kills. With fewer than 3 monsters the threshold is 0, so the first
            // kill shows the win button.
            if (m_monsterKill >= m_monsterNum / 3)
            {
                UnityHelper.Show(outBtn_WinShow, false);
            }
        }

        /// <summary>
        /// 开启玩家自动攻击
        /// </summary>
        /// <param name="isopen"></param>
        private void ShowVolAtk(bool isopen)
        {
            UnityHelper.ShowHide(hurt_auto_turnOn, isopen, false);
        }

        /// <summary>
        /// 玩家小地图移动
        /// </summary>
        /// <param name="vec"></param>
        private void MiniMapPlayerShow(Vector3 vec)
        {
            // Scales game coordinates by 4, the same factor MyMonster uses, so player and monster
            // markers share one minimap scale.
            minimap_player.transform.localPosition = vec * 4;
        }

        /// <summary>
        /// 改变显示事情
        /// </summary>
        /// <param name="str"></param>
        private void ChangeShowThing(string str)
        {
            getThingsShow.text = str;
            // Sets the text first so that ShowThings receives the new message, with a time of 1f.
            ShowThings.Inst().ShowLittleTime(getThingsShow, 1f);
        }

        /// <summary>
        /// 显示小地图怪物
        /// </summary>
        /// <param name="vec3"></param>
        private void ShowMonsterMiniMap(Vector3 vec3, int num)
        {
            // Each marker is parented under minimap_monster and keeps the id that
            // DestoryOneMiniMapMonster later matches.
            m_miniMapMonsters.Add(new MyMonster(minimap_monster.transform, vec3, num));
        }

        /// <summary>
        /// 销毁小地图 1个 怪物
        /// </summary>
        /// <param name="num"></param>
        private void DestoryOneMiniMapMonster(int num)
        {
            // Only the first marker found with the id, searching from the end, is returned to the
            // pool and removed.
            for (int i = m_miniMapMonsters.Count - 1; i >= 0; i--)
            {
                if (m_miniMapMonsters[i].Num == num)
                {
                    m_miniMapMonsters[i].DestoryMonster();
                    m_miniMapMonsters.RemoveAt(i);
                    break;
                }
            }
            // A kill is counted whether or not a marker with that id was found.
            m_monsterKill++;
            ChangeShowUINum();
        }

        /// <summary>
        /// 销毁小地图怪物
        /// </summary>
        private void DestoryMiniMapMonster()
        {
            // Returns every marker to the pool, then empties the list, so a later show starts with
            // no markers.
            for (int i = m_miniMapMonsters.Count - 1; i >= 0; i--)
            {
                m_miniMapMonsters[i].DestoryMonster();
            }
            m_miniMapMonsters.Clear();
        }

        /// <summary>
        /// 改变星星
        /// </summary>
        /// <param name="go"></param>
        /// <param name="num"></param>
        private void ChangeStarShow(Transform go, int num)
        {
            // The star container needs at least five children. Stars 0 to num-1 are shown and the
            // rest hidden, so num 3 shows three and hides two. Any num of 0 or less hides all
            // five.
            for (int i = 0; i < 5; i++)
            {
                UnityHelper.ShowHide(go.GetChild(i), i < num, false);
            }
        }

        /// <summary>
        /// 显示mask面板
        /// </summary>
        /// <param name="btnMask"></param>
        private void ShowUIMask(ShowLittleTime btnMask)
        {
            // Only recoverMask and Hurt start a cooldown, and each call appends a new one-second
            // entry even while one for the same button is still running.
            switch (btnMask)
            {
                case ShowLittleTime.None:
                    break;
                case ShowLittleTime.recoverMask:
                    ShowLittleTimeWillDo recoverMask = new ShowLittleTimeWillDo(1f, ShowLittleTime.recoverMask);
                    UnityHelper.Show(recover_click_mask, false);
                    recoverMask.ShowThingWillDo = delegate ()
                    {
                        // Fill runs from 1 down to 0 over the cooldown; at CdTime 0.25 of 1 second
                        // it is 0.75.
                        ChangeShowMaskUI(recover_click_mask, 1 - recoverMask.CdTime / recoverMask.ContinueTime);
                    };
                    recoverMask.EndCallback = delegate ()
                    {
                        UnityHelper.Hide(recover_click_mask);
                    };
                    m_showMaskCDs.Add(recoverMask);
                    break;

                case ShowLittleTime.Hurt:
                    ShowLittleTimeWillDo hurtMask = new ShowLittleTimeWillDo(1f, ShowLittleTime.Hurt);
                    UnityHelper.Show(hurt_click_mask, false);
                    hurtMask.ShowThingWillDo = delegate ()
                    {
                        ChangeShowMaskUI(hurt_click_mask, 1 - hurtMask.CdTime / hurtMask.ContinueTime);
                    };
                    hurtMask.EndCallback = delegate ()
                    {
                        UnityHelper.Hide(hurt_click_mask);
                    };
                    m_showMaskCDs.Add(hurtMask);
                    break;
                default:
                    break;
            }
        }

        private void ChangeShowMaskUI(Image image, float num)
        {
            image.fillAmount = num;
        }

        /// <summary>
        /// 监听enum改变
        /// </summary>
        private void updateChangeShow()
        {
            // Runs backwards so RemoveAt does not skip the entry after a removed one.
            for (int i = m_showMaskCDs.Count - 1; i >= 0; i--)
            {
                // An entry gains deltaTime and calls Update on each call until CdTime reaches
                // ContinueTime. The call after that runs End and drops it. At 0.02 seconds per
                // frame, a one-second mask updates about 50 times before it ends.
                if (m_showMaskCDs[i].CdTime < m_showMaskCDs[i].ContinueTime)
                {
                    m_showMaskCDs[i].CdTime += Time.deltaTime;
                    m_showMaskCDs[i].Update();
                }
                else
                {
                    m_showMaskCDs[i].End();
                    m_showMaskCDs.RemoveAt(i);
                }
            }
        }

        #endregion

        #region MyClass
        /// <summary>
        /// One minimap marker for a monster: a pooled object plus the id used to find it when that
        /// monster dies.
        /// </summary>
        class MyMonster
        {
            GameObject go;
            int num;
            public int Num
            {
                get { return this.num; }
            }
            public MyMonster(Transform parent, Vector3 vec3,int inum)
            {
                go = Singleton<GameObjPool>.Inst().CreateObjSync(miniMonster, true);
                go.transform.SetParent(parent);
                // Uses the same scale of 4 as MiniMapPlayerShow.
                go.transform.localPosition = vec3 * 4;
                num = inum;
            }
            public void DestoryMonster()
            {
                Singleton<GameObjPool>.Inst().DestroyObj(go);
            }
        }
        #endregion

        #region 监听事件
        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            //移动摇杆到指定位置
            Vector2 uipos;
            // Moves the joystick base to the touch point in its parent's local space; if the
            // conversion fails, the base stays where it was.
            if (Framework.ScreenToRectangleLocal(eventData.position, out uipos, (RectTransform)rockerTransform.parent))
            {
                rockerTransform.anchoredPosition = uipos;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The drag events are passed to the Joystick, which reports knob movement back through
            // JoystickHandle.
            mJoystick.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            mJoystick.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            mJoystick.OnEndDrag(eventData);
        }

        public void OnStationary(PointerEventData ev)
        {
        }
        #endregion
    }
}
