/*
 * Runs a top-down melee fight in a square that spans -45 to 45 on both axes. Initialize loads the
 * map, builds the player and registers Update with the frame timer; CreateMonster scatters named
 * monsters; UnInitialize returns the pooled objects and unregisters. Each frame, Update moves the
 * camera onto the player, sends position and health out through the callbacks given to
 * GetCallback, and lets Check remove dead monsters and pick the nearest living one. It then steps
 * the player against that monster and every monster against the player, using distance checks and
 * two-second charge timers driven by Time.deltaTime. Damage, heals and misses reach the screen
 * through the static ShowHurtBubble callback, so GetCallback must run before the first frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using config;
using DG.Tweening;
using UnityEngine;
using Util;

namespace garderel
{
    class BeatMonsterFight : IGameScene
    {
        //资源所需
        private const string bloodReturnMusic = "bloodReturnMusic";
        private const string flyCutHurtMusic = "flyCutHurtMusic";
        private const string fireMusic = "fireMusic";
        /// <summary>
        /// Keys passed to GameObjPool.CreateObjSync. HurtBubblePrefab also names the child inside
        /// the bubble that carries its TextMesh, as HurtBubble shows.
        /// </summary>
        private const string monsterPrefab = "beatmonster_monster";
        private const string playerPrefab = "beatmonster_player";
        private const string HurtBubblePrefab = "beatmonster_HurtBubble";
        private const string Effect_blood_withoutGravityPrefab = "effect_blood_withoutGravity";
        //记录怪物死亡数量
        public int killMonster = 0;
        //地图相关
        private Transform m_scene;

        //比例
        private static Vector2 mapBig = new Vector2(-45f, 45f);

        //摄像机
        private Transform m_camera;

        //人物
        private Player m_player;
        /// <summary>
        /// GetNames fills these lists once and CreateName picks one entry from each, so both must
        /// hold entries before any monster is created.
        /// </summary>
        private List<string> m_firsts = new List<string>();
        private List<string> m_lasts = new List<string>();
        //怪物
        private List<Monster> m_monsters = new List<Monster>();
        //怪物死亡
        private List<GameObject> m_monstersDied = new List<GameObject>();

        //回调相关
        //砍死一只怪物
        private Action KillMonsterShow;
        //结束回调
        private Action<bool> EndCallBack;
        //页面血条显示
        private Action<float, float> ChangeBloodSlider;
        //小地图位置传递
        private Action<Vector3> changeMyPlayerMinoMap;
        //小地图产生怪物
        private Action<Vector3,int> getMonstersMiniMap;
        //产生掉血气泡
        private static Action<Color, string, Vector3> ShowHurtBubble;
        //小地图销毁怪物
        private Action<int> MiniMapDestoryOne;
        //怪物参数初始化
        public static int[] map_nums = new[] { 3, 4, 1, 2 };
        /// <summary>
        /// Base values for attack, move_speed, hp and mp, in that order. map_nums lists, in the
        /// same order, the levels whose best stars the player adds on top. ShowValueStars subtracts
        /// these bases again, so only the random part is drawn as stars.
        /// </summary>
        private static int[] values_num = new[] { 1, 1, 10, 1 };

        //初始化
        public override void Initialize(string mapRes, Action<bool> callbackEnd)
        {
            //调用update
            Singleton<Util.TimerManager>.Inst().onFrameUpdate.Add(Update);
            // Names must be loaded before CreateMonster runs, because every monster is named
            // through CreateName.
            GetNames();
            // The map sits at the origin, so the mapBig bounds and the spawn grid are world
            // coordinates measured from there.
            m_scene = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes).transform;
            m_scene.position = Vector3.zero;
            m_camera = Singleton<Framework>.Inst().camera2d.transform;
            CreatePlayer();
            // Resets the count reported through KillMonsterShow for this run.
            killMonster = 0;
        }
        public override void UnInitialize()
        {
            // Puts the camera back at the origin, at the same depth MoveCamera keeps while it
            // follows the player.
            m_camera.position = new Vector3(0f, 0f, -27);
            DestoryPlayer();
            DestoryMonster();
            // Blood splashes from killed monsters stay on the map until teardown and are returned
            // to the pool here.
            for (var i = m_monstersDied.Count - 1; i >= 0; i--)
            {
                Singleton<GameObjPool>.Inst().DestroyObj(m_monstersDied[i]);
            }
            m_monstersDied.Clear();
            Singleton<GameObjPool>.Inst().DestroyObj(m_scene.gameObject);
            // Without this step the timer would keep calling Update against the player object that
            // was just released.
            Singleton<Util.TimerManager>.Inst().onFrameUpdate.Rmv(Update);
        }
        /// <summary>
        /// 获取所有名字
        /// </summary>
        private void GetNames()
        {
            // Each record adds its non-empty first and last parts separately, so the two lists can
            // differ in length.
            for (var i = 0; i < CSingleton<tab.name>.Inst().RecordList.Count; i++)
            {
                var record = CSingleton<tab.name>.Inst().RecordList[i];
                if (!string.IsNullOrEmpty(record.first)) m_firsts.Add(record.first);
                if (!string.IsNullOrEmpty(record.last)) m_lasts.Add(record.last);
            }
        }
        /// <summary>
        /// 制作随机名字
        /// </summary>
        /// <returns></returns>
        private string CreateName()
        {
            // Integer Random.Range excludes its upper bound, so any index from 0 to Count-1 can
            // come up. If a list is empty, index 0 is out of range and the call throws.
            return m_firsts[UnityEngine.Random.Range(0, m_firsts.Count)] +
                   m_lasts[UnityEngine.Random.Range(0, m_lasts.Count)];
        }
        /// <summary>
        /// 获取所有的回调
        /// </summary>
        /// <param name="changeBloodSlider"></param>
        /// <param name="showHurtBubble"></param>
        /// <param name="endcallback"></param>
        /// <param name="changeshow"></param>
        /// <param name="changeMiniMap"></param>
        public void GetCallback(Action<float, float> changeBloodSlider, Action<Color, string, Vector3> showHurtBubble, Action<bool> endcallback, Action changeshow, Action<Vector3> changeMiniMap, Action<Vector3,int> miniMapMonster, Action<int> MiniMapDestory)
        {
            // These callbacks are invoked without null checks in Update, Check and CreateMonster.
            // This method must therefore run before monsters are created and before the first
            // frame after Initialize.
            ChangeBloodSlider = changeBloodSlider;
            // The field is static so the nested Player and Monster classes can call it directly. A
            // later GetCallback on any instance replaces it for all instances.
            ShowHurtBubble = showHurtBubble;
            EndCallBack = endcallback;
            KillMonsterShow = changeshow;
            changeMyPlayerMinoMap = changeMiniMap;
            getMonstersMiniMap = miniMapMonster;
            MiniMapDestoryOne = MiniMapDestory;
        }
        /// <summary>
        /// 掉血气泡
        /// </summary>
        /// <returns></returns>
        public IEnumerator HurtBubble(Color color, string hurt, Vector3 vector3)
        {
            // Nothing here runs until the iterator is stepped, so callers must start it as a
            // coroutine. The bubble is shown for one second and then given back to the pool.
            var bubble = Singleton<GameObjPool>.Inst().CreateObjSync(HurtBubblePrefab);
            bubble.transform.position = vector3;
            var text = bubble.transform.Find(HurtBubblePrefab).GetComponent<TextMesh>();
            text.color = color;
            text.text = hurt;
            yield return WaitSeconds.Delay(1f);
            Singleton<GameObjPool>.Inst().DestroyObj(bubble);
        }

        #region 战斗
        #region 更新过程
        /// <summary>
        /// 每一帧刷新（不一定需要，但可能啊有些“加速度”操作）
        /// </summary>
        private void Update()
        {
            // The order matters. The camera and UI follow the position left by the last move,
            // Check removes dead monsters before anyone acts, and the player then acts before the
            // monsters.
            MoveCamera();
            changeMyPlayerMinoMap(m_player.ThisGo.transform.position);
            ChangeBloodSlider(m_player.GetBlood()[0], m_player.GetBlood()[1]);
            Monster monster = Check();
            if (monster != null)
            {
                m_player.PlayerUpdate(monster);
            }
            else
            {
                // When no living monster is returned, only the skill visuals are hidden. ClickBeat
                // and RevertBlood run only inside PlayerUpdate, so a charge in progress pauses
                // here and resumes later.
                m_player.WhenGameClose();
            }
            // Monsters run after the player. A monster the player brought to zero health this
            // frame switches to Die in its own _Update and is removed by the next frame's Check.
            for (int i = 0; i < m_monsters.Count; i++)
            {
                m_monsters[i]._Update(m_player);
            }
        }

        /// <summary>
        /// 移动镜头
        /// </summary>
        private void MoveCamera()
        {
            // Keeps the camera centred on the player at a fixed depth of -27 along z.
            m_camera.transform.position = m_player.ThisGo.transform.position + new Vector3(0f, 0f, -27f);
        }

        /// <summary>
        /// 检测(返回最近的怪物,不得不说这个方法写的有些僵硬冗余，感觉可以，不是，应该有更简单的办法)
        /// </summary>
        private Monster Check()
        {
            // -1 means no candidate has been found yet.
            var nearest = -1;
            if (m_monsters != null)
            {
                // Only living monsters closer than 100 units can be chosen. The far corners of the
                // square are about 127 apart, so with the player at (45,45) a monster at (-45,-45)
                // is never returned.
                var nearestDistance = 100f;
                // Walking backwards lets RemoveAt drop dead monsters without skipping the next
                // element.
                for (var i = m_monsters.Count - 1; i >= 0; i--)
                {
                    var distance = CheckDistance(m_monsters[i].ThisGo.transform.position,
                        m_player.ThisGo.transform.position);
                    // A dead monster never passes this test, so it falls through to the removal
                    // branch whatever its distance.
                    if (distance < nearestDistance && m_monsters[i].State != State.Die)
                    {
                        nearestDistance = distance;
                        nearest = i;
                    }
                    else if (m_monsters[i].State == State.Die)
                    {
                        Monster monster = m_monsters[i];
                        // Each death is handled once: the minimap entry is removed by map id, a
                        // blood splash is left at the position, the object goes back to the pool,
                        // and the kill counter and KillMonsterShow are updated.
                        MiniMapDestoryOne(monster.m_mapId);
                        CreateMonsterDied(monster.ThisGo.transform.position);
                        m_monsters.RemoveAt(i);
                        if (nearest > i) nearest--;
                        monster.DestoryMonster();
                        killMonster++;
                        KillMonsterShow();
                    }
                }
                // The player's death timer runs here rather than in PlayerUpdate, so it keeps
                // advancing even when no monster is nearby.
                if (m_player.State == State.Die)
                {
                    // Once about one second of frame time has built up, the fight ends as a loss.
                    // From then on, EndCallBack(false) is called on every frame until Update is
                    // unregistered.
                    if (m_player.m_dieTime <= 1f)
                    {
                        m_player.m_dieTime += Time.deltaTime;
                    }
                    else
                    {
                        EndCallBack(false);
                    }
                }
                // The index was taken before later removals in the same pass. Because the loop
                // runs backwards, removals come at lower indexes and move it down with them; the
                // count is checked again before use.
                if (nearest >= 0)
                {
                    if (m_monsters.Count > nearest)
                    {
                        return m_monsters[nearest];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 产生被杀死的怪物
        /// </summary>
        /// <param name="position"></param>
        private void CreateMonsterDied(Vector3 position)
        {
            // The splash is kept in m_monstersDied so that UnInitialize can release it.
            var blood = Singleton<GameObjPool>.Inst().CreateObjSync(Effect_blood_withoutGravityPrefab);
            blood.transform.position = position;
            m_monstersDied.Add(blood);
        }
        #endregion
        #region 创建和销毁
        /// <summary>
        /// 创造怪物
        /// </summary>
        public void CreateMonster(int num, string area)
        {
            // First pass: try each cell of a grid whose cells have roughly equal area, 8100 (90 ×
            // 90) divided by num, with a 50% chance per cell. Any shortfall is placed afterwards.
            int placed = 0;
            // 8100 / num is integer division, and a num of 0 throws DivideByZeroException. For
            // example, num = 9 gives 900 and a side of 30, and num = 100 gives 81 and a side of 9.
            float squareRoot = (float)Math.Sqrt(8100 / num);
            for (var i = 0; i < (90f / squareRoot); i++)
            {
                for (var j = 0; j < (90f / squareRoot); j++)
                {
                    // A cell is used only while its far edge stays below 45 units from the -45
                    // start. With a side of 30, only cell (0,0), spanning -45 to -15, qualifies.
                    // With a side of 9, the sixteen cells with i and j from 0 to 3 qualify,
                    // spanning -45 to -9. placed < num stops placement at num.
                    if (UnityEngine.Random.Range(0, 100) < 50 && placed < num && squareRoot * (j + 1) < 45f && squareRoot * (i + 1) < 45f)
                    {
                        var position = new Vector3();
                        // mapBig.x and mapBig.y act as the lower and upper bound for both axes.
                        // The position is drawn uniformly inside the chosen cell.
                        position.x = UnityEngine.Random.Range(mapBig.x + (squareRoot * j), mapBig.x + (squareRoot * (j + 1)));
                        position.y = UnityEngine.Random.Range(mapBig.x + (squareRoot * i), mapBig.x + (squareRoot * (i + 1)));
                        position.z = 0f;
                        var monster = new Monster(GetAttributeFormula(),
                            position, area + "·" + CreateName(), placed);
                        m_monsters.Add(monster);
                        getMonstersMiniMap(position, placed);
                        placed++;
                    }
                }
            }
            if (placed < num)
            {
                int missing = num - placed;
                for (var i = 0; i < missing; i++)
                {
                    var position = new Vector3();
                    // Monsters that did not fit the grid are spread uniformly over the whole
                    // square on both axes.
                    position.x = UnityEngine.Random.Range(mapBig.x, mapBig.y);
                    position.y = UnityEngine.Random.Range(mapBig.x, mapBig.y);
                    position.z = 0f;
                    var monster = new Monster(GetAttributeFormula(),
                        position, area + "·" + CreateName(), placed + 1 + i);
                    m_monsters.Add(monster);
                    getMonstersMiniMap(position, placed + 1 + i);
                }
            }
        }

        /// <summary>
        /// 销毁怪物用的函数
        /// </summary>
        private void DestoryMonster()
        {
            // Returns every monster object to the pool, then empties the list so that Check and
            // Update see no monsters.
            for (var i = m_monsters.Count - 1; i >= 0; i--)
            {
                m_monsters[i].DestoryMonster();
            }
            m_monsters.Clear();
        }

        /// <summary>
        /// 创造role
        /// </summary>
        private void CreatePlayer()
        {
            // true selects the star-based stats. The Player constructor then overrides move_speed
            // with 6.
            m_player = new Player(GetAttributeFormula(true));
            m_player.ThisGo.transform.position = new Vector3(0f, 0f, 0f);
        }

        /// <summary>
        /// 销毁该role
        /// </summary>
        private void DestoryPlayer()
        {
            m_player.DestoryPlayer();
        }
        #endregion
        #region 玩家属性获取和计算
        /// <summary>
        /// 获取每道题的最佳成绩
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        private int GetGameBest(int num)
        {
            // Best stars the player earned on level num, as reported by PlayerModule.
            return HSingleton<PlayerModule>.Inst().GetMyBestStars(num);
        }
        /// <summary>
        /// 通过关卡成绩或随机值计算属性
        /// </summary>
        /// <returns></returns>
        private BeatValues GetAttributeFormula(bool IsRandom = false)
        {
            var beatValues = new BeatValues();
            // IsRandom true is the player path: each stat is its base plus the best stars of the
            // level at the same index of map_nums. For example, attack is 1 plus the best stars on
            // level 3, and hp is 10 plus the best stars on level 1.
            if (IsRandom)
            {
                var lv = HSingleton<PlayerModule>.Inst().lv;
                beatValues.attack = values_num[0] + GetGameBest(map_nums[0]);
                beatValues.move_speed = values_num[1] + GetGameBest(map_nums[1]);
                beatValues.hp = values_num[2] + GetGameBest(map_nums[2]);
                beatValues.mp = values_num[3] + GetGameBest(map_nums[3]);
                return beatValues;
            }
            else
            {
                // Monsters get the base plus a random roll. That gives attack 1 to 4, move_speed 1
                // to 6, hp 10 to 15 and mp 1 to 6.
                beatValues.attack = values_num[0] + RandomOneValue(true);
                beatValues.move_speed = values_num[1] + RandomOneValue(false);
                beatValues.hp = values_num[2] + RandomOneValue(false);
                beatValues.mp = values_num[3] + RandomOneValue(false);
                return beatValues;
            }
        }

        /// <summary>
        /// 随机
        /// </summary>
        /// <param name="IsDown"></param>
        /// <returns></returns>
        private int RandomOneValue(bool IsDown)
        {
            // Integer Range excludes the upper bound, so IsDown gives 0 to 3 and otherwise 0 to 5.
            // Both keep the star rows in ShowValueStars within their five stars.
            if (IsDown) return UnityEngine.Random.Range(0, 4);
            else return UnityEngine.Random.Range(0, 6);
        }
        #endregion

        #region 用户操作
        /// <summary>
        /// 用户使用滑动操作
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void MovePlayer(float x, float y)
        {
            // The swipe is passed on as a direction. Player.MovePlayer scales it and keeps the
            // player inside the square.
            m_player.MovePlayer(x, y);
        }

        /// <summary>
        /// 打开攻击功能
        /// </summary>
        /// <param name="IsOpen"></param>
        public void OpenPlayerVolAtk(bool IsOpen)
        {
            // Only sets the flag. The timed volley itself runs in Player.OnAttack while the player
            // is in Attack state.
            m_player.openVolAtk(IsOpen);
        }

        /// <summary>
        /// 回血功能
        /// </summary>
        public void OpenPlayerRevertBlood()
        {
            // Ignored while another skill is charging; see Player.openRevertBlood.
            m_player.openRevertBlood(true);
        }

        /// <summary>
        /// 点击攻击
        /// </summary>
        public void OpenPlayerBeatClick()
        {
            // Ignored while another skill is charging; see Player.openClickBeat.
            m_player.openClickBeat(true);
        }
        #endregion
        /// <summary>
        /// 求二维平面上的两点距离
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <returns></returns>
        public static float CheckDistance(Vector3 vec1, Vector3 vec2)
        {
            // Vector3.Distance includes z. Every position set in this class uses z = 0, so the
            // result equals the distance on the plane.
            return Vector3.Distance(vec1, vec2);
        }
        #endregion

        #region 类
        //角色类
        private class Player : GameFightValue
        {
            //角色上下的文字提示
            private Transform playerCdValueShow;
            private Transform playerFlyCut;
            private Transform playerTalk_Revert;
            private Transform playerTalk_Beat;
            private Transform playerTalk_Blade;
            private Transform playerAtk_Show;
            private Transform playerCharge;
            private Transform playerClaw_enemyhitplay;
            //清除攻击相关开关
            private bool openVolBeat;
            /// <summary>
            /// Seconds spent dead, advanced by BeatMonsterFight.Check. Once it passes 1, the loss
            /// callback fires.
            /// </summary>
            public float m_dieTime;
            //技能释放相关
            //血量
            private float m_hp;
            ////自定义cd
            //记录主动技能冷却
            private float m_cd_Vol;
            /// <summary>
            /// Charge timers in seconds for the click strike and, on the next line, the heal. Each
            /// one fires after reaching 2.
            /// </summary>
            private float m_cd_Click;
            private float m_cd_Revert;
            ////技能开关开关
            //点击攻击技能开关
            private bool m_open_click;
            //恢复血量开关开关
            private bool m_open_Revert;
            ////响应距离
            private float m_check;
            //数值显示
            private SpriteRenderer Full;
            //角色属性数值
            private BeatValues m_playerValues;
            //主角物体
            private GameObject playerObj;
            //攻击特效显示状态
            private bool openAtkShow;
            /// <summary>
            /// Seconds the attack effect has been flying. It is hidden once this reaches 0.1.
            /// </summary>
            private float AtkShowTime;
            //怪物和主角专属状态
            //角色State
            private State m_state = State.Unknown;
            public override float Hp => m_hp;
            public override GameObject ThisGo => playerObj;
            public override BeatValues ThisBeatValue => m_playerValues;
            public override State State => m_state;
            //当前使用的技能
            private MyCd m_cdIn = MyCd.None;
            /// <summary>
            /// Records which skill currently owns the shared charge bar. Only one of BeatClick and
            /// RevertBlood can charge at a time.
            /// </summary>
            private enum MyCd
            {
                None,
                BeatClick,
                RevertBlood
            }
            //创造主角
            public Player(BeatValues basics)
            {
                // Child transforms are looked up by their @-prefixed names in the player prefab.
                // If a child is missing, the calls made on it below throw.
                playerObj = Singleton<GameObjPool>.Inst().CreateObjSync(playerPrefab);
                //攻击按钮
                playerFlyCut = playerObj.transform.Find("@sword");
                //技能释放进度图标
                Full = playerObj.transform.Find("@cd/@full").GetComponent<SpriteRenderer>();
                //技能可释放提示
                playerCdValueShow = playerObj.transform.Find("@cd");
                playerTalk_Revert = playerObj.transform.Find("@talk_Revert");
                playerTalk_Beat = playerObj.transform.Find("@talk_Beat");
                playerAtk_Show = playerObj.transform.Find("@atk_show");
                playerTalk_Blade = playerObj.transform.Find("@talk_Blade");
                playerCharge = playerObj.transform.Find("@charge");
                playerClaw_enemyhitplay = playerObj.transform.Find("@claw_enemyhitplayer");
                playerTalk_Revert.GetComponent<CloseHurtShow>().SetTime(1);
                playerTalk_Beat.GetComponent<CloseHurtShow>().SetTime(1);
                playerTalk_Blade.GetComponent<CloseHurtShow>().SetTime(1);
                playerClaw_enemyhitplay.GetComponent<CloseHurtShow>().SetTime(0.7f);
                m_playerValues = basics;
                m_state = State.Wait;
                // Health starts full, at the maximum set by the stats.
                m_hp = m_playerValues.hp;
                // The star-based move_speed is replaced by a fixed 6, so MovePlayer always scales
                // input by 2.5 + 0.6 = 3.1.
                m_playerValues.move_speed = 6;
                //设置cd
                openVolBeat = false;
                m_open_click = false;
                m_open_Revert = false;
                m_cdIn = MyCd.None;
                //设置攻击范围
                openFlyCut(false);
                //设置cd的ui表现
                ChangeCdValue(0);
                //设置攻击警戒圈
                m_check = float.Parse(CodeStr.StrValue(ClientErrorCode.BeatMonster_playerCheckNum));
                Util.UnityHelper.Hide(playerCdValueShow);
                Util.UnityHelper.Hide(playerAtk_Show);
                Util.UnityHelper.Hide(playerCharge);
                //以上部分是为了打开游戏的时候的状态进行的初始化，包括一些transform和cd或半径的初始化，需要节约游戏资源。
            }

            /// <summary>  
            /// 游戏处于解答题目的时候
            /// </summary>
            public void WhenGameClose()
            {
                // Hides only the charge and attack visuals; state, flags and timers are left
                // untouched.
                Util.UnityHelper.Hide(playerCdValueShow);
                Util.UnityHelper.Hide(playerCharge);
                Util.UnityHelper.Hide(playerClaw_enemyhitplay);
                Util.UnityHelper.Hide(playerAtk_Show);
            }
            /// <summary>
            /// 角色更新方法
            /// </summary>  
            /// <param name="monster"></param>
            public void PlayerUpdate(Monster monster)
            {
                // Death is latched: once hp reaches zero, the state stays Die.
                if (m_state != State.Die && m_hp <= 0f)
                {
                    m_state = State.Die;
                }
                // Update always passes a living monster, so a dead player still runs the skill
                // methods below. The switch has no Die case, so it neither waits nor attacks.
                if (m_state == State.Die && monster == null) return;
                // Skill timers run before the state logic, so a charge that completes this frame
                // fires before this frame's attack check.
                ClickBeat(monster);
                RevertBlood();
                MoveAtkShow(monster);
                switch (m_state)
                {
                    case State.Wait:
                        // Wait regenerates health and switches to Attack once the nearest monster
                        // comes within m_check.
                        OnWait(monster.ThisGo.transform);
                        break;
                    case State.Attack:
                        OnAttack(monster);
                        break;
                }
            }
            /// <summary>
            /// 滑动回复量转UI表现（回血、击打）
            /// </summary>
            /// <param name="num"></param>
            private void ChangeCdValue(float num)
            {
                // A width of 2.5 is a full bar and num is the charge fraction. For example, 1 s of
                // a 2 s charge gives 0.5 and a width of 1.25.
                Full.size = new Vector2(num * 2.5f, 0.28f);
            }

            /// <summary>
            /// 销毁主角物体
            /// </summary>
            public void DestoryPlayer()
            {
                Singleton<GameObjPool>.Inst().DestroyObj(playerObj);
            }

            /// <summary>
            /// 逻辑层面 第二
            /// </summary>
            /// <param name="monster"></param>
            public void OnAttack(Monster monster)
            {
                // A hit needs the target in range and alive, and openVolBeat must be on. The
                // volley timer advances only while all of these hold.
                if (BeatMonsterFight.CheckDistance(playerObj.transform.position, monster.ThisGo.transform.position) <= m_check
                     && monster.State != State.Die)
                {
                    if (openVolBeat)
                    {
                        // After each 2 s of built-up time, the player deals its attack value,
                        // shows the effect and bubble, plays the sound and restarts the timer.
                        if (m_state == State.Attack && m_cd_Vol >= 2)
                        {
                            var value = m_playerValues.attack;
                            OpenAtkShow();
                            monster.BeAttacked(value);
                            ShowHurtBubble(Color.red, value.ToString(), monster.ThisGo.transform.position + new Vector3(0f, 2f, 0f));
                            Singleton<MusicManager>.Inst().PlaySound(flyCutHurtMusic, 1f);
                            m_cd_Vol = 0;
                        }
                        else if (m_cd_Vol < 2)
                        {
                            m_cd_Vol += Time.deltaTime;
                        }
                        else
                        {
                            m_cd_Vol = 0;
                        }
                    }
                }
                else if (monster.State != State.Die && BeatMonsterFight.CheckDistance(
                             playerObj.transform.position, monster.ThisGo.transform.position) >= 8f)
                {
                    // The player leaves Attack only at 8 units or more. Between m_check and 8 it
                    // stays in Attack without striking.
                    m_state = State.Wait;
                }
            }
            #region 打开判定范围
            private void openFlyCut(bool isOpen)
            {
                Util.UnityHelper.ShowHide(playerFlyCut, isOpen);
            }

            private void openVolAtkBtnShow(bool isOpen)
            {
                Util.UnityHelper.ShowHide(playerFlyCut, isOpen);
            }
            #endregion
            #region 打开功能
            public void openVolAtk(bool isOpen)
            {
                openVolBeat = isOpen;
            }

            public void openClickBeat(bool isOpen)
            {
                // Starts only when no skill is charging. A second press while one is running is
                // ignored and does not restart the timer.
                if (m_cdIn == MyCd.None)
                {
                    m_open_click = isOpen;
                    m_cdIn = MyCd.BeatClick;
                    Util.UnityHelper.Show(playerTalk_Beat);
                    Util.UnityHelper.Show(playerCdValueShow);
                    Util.UnityHelper.Show(playerCharge);
                }
            }

            public void openRevertBlood(bool isOpen)
            {
                if (m_cdIn == MyCd.None)
                {
                    m_open_Revert = isOpen;
                    m_cdIn = MyCd.RevertBlood;
                    Util.UnityHelper.Show(playerTalk_Revert);
                    Util.UnityHelper.Show(playerCdValueShow);
                    Util.UnityHelper.Show(playerCharge);
                }
            }
            #endregion

            #region 角色动作
            /// <summary>
            /// 等待
            /// </summary>
            /// <param name="monster"></param>
            public void OnWait(Transform monster)
            {
                //随时升血
                if (m_hp < m_playerValues.hp)
                {
                    // Regeneration is one hit point per frame while waiting, so its speed depends
                    // on frame rate. A +1 bubble appears on each of those frames until health is
                    // full.
                    m_hp++;
                    ShowHurtBubble(Color.green, "+1",
                        playerObj.transform.position + new Vector3(0f, 1f, 0f));
                }
                else
                {
                    // Also clamps any health above the maximum back down to it.
                    m_hp = m_playerValues.hp;
                }
                float distance = BeatMonsterFight.CheckDistance(playerObj.transform.position, monster.position);
                //如果距离较近就转到攻击
                if (BeatMonsterFight.CheckDistance(playerObj.transform.position, monster.position) <= m_check)
                {
                    m_state = State.Attack;
                }
            }
            #endregion

            #region 角色和怪物同样的方法
            /// <summary>
            /// 获得角色血量
            /// </summary>
            /// <returns></returns>
            public float[] GetBlood()
            {
                // Index 0 is current health and index 1 the maximum; Update passes both to
                // ChangeBloodSlider.
                float[] blood = new float[2];
                blood[0] = m_hp;
                blood[1] = m_playerValues.hp;
                return blood;
            }

            /// <summary>
            /// 被攻击
            /// </summary>
            /// <param name="hurt"></param>
            public void BeAttacked(float hurt)
            {
                // Zero or negative damage shows Miss instead of lowering health. Health is not
                // clamped here, so it can drop below zero, and PlayerUpdate then marks the player
                // dead.
                if (hurt > 0)
                {
                    m_hp -= hurt;
                    ShowHurtBubble(Color.white, "-" + hurt.ToString(), playerObj.transform.position + new Vector3(0f, 1f, 0f));
                }
                else
                {
                    ShowHurtBubble(Color.white, "Miss", playerObj.transform.position + new Vector3(0f, 1f, 0f));
                }
                // The claw effect is shown on every call, hit or miss.
                Util.UnityHelper.Show(playerClaw_enemyhitplay);
            }

            /// <summary>
            /// 移动
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            public void MovePlayer(float x, float y)
            {
                // The speed factor is 2.5 + 0.1 × move_speed. With move_speed 6, an input of (1,
                // 0) moves 3.1 units.
                float dx = x * (2.5f + 0.1f * m_playerValues.move_speed);
                float dy = y * (2.5f + 0.1f * m_playerValues.move_speed);
                Vector3 next = playerObj.transform.position + new Vector3(dx, dy, 0f);
                // Each axis is handled on its own. A step is applied if it lands inside [-45, 45],
                // or if it points back inward from outside. At x = 44 with dx = 3.1, the target
                // 47.1 is out of range and dx > 0, so x stays put while y can still move.
                if (next.x >= mapBig.x && next.x <= mapBig.y)
                {
                    playerObj.transform.position += new Vector3(dx, 0f, 0f);
                }
                else if (next.x <= mapBig.x && x > 0)
                {
                    playerObj.transform.position += new Vector3(dx, 0f, 0f);
                }
                else if (next.x >= mapBig.y && x < 0)
                {
                    playerObj.transform.position += new Vector3(dx, 0f, 0f);
                }
                if (next.y >= mapBig.x && next.y <= mapBig.y)
                {
                    playerObj.transform.position += new Vector3(0f, dy, 0f);
                }
                else if (next.y <= mapBig.x && y > 0)
                {
                    playerObj.transform.position += new Vector3(0f, dy, 0f);
                }
                else if (next.y >= mapBig.y && y < 0)
                {
                    playerObj.transform.position += new Vector3(0f, dy, 0f);
                }
            }

            /// <summary>
            /// 滑动点击攻击
            /// </summary>
            /// <param name="monster"></param>
            private void ClickBeat(Monster monster)
            {
                // Click strike: charges for just over 2 s while filling the shared bar, then fires
                // once.
                if (m_open_click)
                {
                    if (m_cd_Click <= 2)
                    {
                        m_cd_Click += Time.deltaTime;
                        ChangeCdValue(m_cd_Click / 2);
                    }
                    else
                    {
                        // If the nearest monster is out of range when the charge completes, the
                        // strike is used up without dealing damage.
                        if (BeatMonsterFight.CheckDistance(playerObj.transform.position, monster.ThisGo.transform.position) <= m_check)
                        {
                            // Fixed damage of 8. Monster.BeAttacked shows its special hit effect
                            // for exactly this amount.
                            var value = 8;
                            monster.BeAttacked(value);
                            ShowHurtBubble(Color.red, value.ToString(), monster.ThisGo.transform.position + new Vector3(0f, 2f, 0f));
                            Singleton<MusicManager>.Inst().PlaySound(fireMusic, 1f);
                        }
                        // Resets the timer, flags and UI so that another skill can start.
                        ChangeCdValue(0);
                        m_cd_Click = 0;
                        m_open_click = false;
                        m_cdIn = MyCd.None;
                        Util.UnityHelper.Hide(playerCdValueShow);
                        Util.UnityHelper.Hide(playerCharge);
                    }
                }
            }

            /// <summary>
            /// 滑动回血
            /// </summary>
            public void RevertBlood()
            {
                // Heal: uses the same two-second charge on the shared bar as the click strike.
                if (m_open_Revert)
                {
                    if (m_cd_Revert <= 2)
                    {
                        m_cd_Revert += Time.deltaTime;
                        ChangeCdValue(m_cd_Revert / 2);
                    }
                    else
                    {
                        if (m_state != State.Die)
                        {
                            // Integer Range excludes 15, so heals are 7 to 14, capped at maximum
                            // health.
                            var value = UnityEngine.Random.Range(7, 15);
                            if (value + m_hp < m_playerValues.hp)
                            {
                                m_hp += value;
                                ShowHurtBubble(Color.green, "+" + value.ToString(), playerObj.transform.position + new Vector3(0f, 1f, 0f));
                            }
                            else
                            {
                                // For example, hp 5 of 15 with a roll of 12 gives 17, which is not
                                // below 15. The bubble then shows +10 and health is set to 15. The
                                // cast drops any fractional part of the gap.
                                value = (int)(m_playerValues.hp - m_hp);
                                ShowHurtBubble(Color.green, "+" + value.ToString(), playerObj.transform.position + new Vector3(0f, 1f, 0f));
                                m_hp = m_playerValues.hp;
                            }
                        }
                        // The charge is used up even when the player is dead, and the heal sound
                        // still plays.
                        m_cd_Revert = 0;
                        ChangeCdValue(0);
                        m_cdIn = MyCd.None;
                        m_open_Revert = false;
                        Util.UnityHelper.Hide(playerCdValueShow);
                        Util.UnityHelper.Hide(playerCharge);
                        Singleton<MusicManager>.Inst().PlaySound(bloodReturnMusic, 1f);
                    }
                }
            }

            /// <summary>
            /// 打开出击特效
            /// </summary>
            private void OpenAtkShow()
            {
                // The effect starts on the player, and MoveAtkShow then moves it toward the
                // monster.
                playerAtk_Show.position = playerObj.transform.position;
                Util.UnityHelper.Show(playerAtk_Show);
                openAtkShow = true;
                Util.UnityHelper.Show(playerTalk_Blade);
            }

            /// <summary>
            /// 移动出击特效
            /// </summary>
            /// <param name="monster"></param>
            private void MoveAtkShow(Monster monster)
            {
                // The effect moves 0.5 units per frame toward the monster and is hidden after 0.1
                // s of frame time. If the monster leaves range, the effect is only hidden.
                if (openAtkShow && BeatMonsterFight.CheckDistance(playerObj.transform.position, monster.ThisGo.transform.position) <= m_check)
                {
                    playerAtk_Show.transform.Translate(Vector3.Normalize(monster.ThisGo.transform.position - playerAtk_Show.position) * 0.5f);
                    if (AtkShowTime >= 0.1f)
                    {
                        Util.UnityHelper.Hide(playerAtk_Show);
                        openAtkShow = false;
                        AtkShowTime = 0;
                    }
                    else
                    {
                        AtkShowTime += Time.deltaTime;
                    }
                }
                else
                {
                    Util.UnityHelper.Hide(playerAtk_Show);
                }
            }
            #endregion
        }
        //怪物类
        private class Monster : GameFightValue
        {
            //血量模块
            private float m_hp;
            //cd模块
            private float m_cd;
            public float m_dieTime;
            /// <summary>
            /// Minimap id assigned at creation and passed back through MiniMapDestoryOne on death.
            /// </summary>
            public int m_mapId;
            //响应距离
            private List<float> m_ckeck = new List<float>();
            /// <summary>
            /// Set by OnAttack when the player is within the stopping distance, and used up by
            /// CheckHurt.
            /// </summary>
            private bool m_openAtk;
            //怪物物体
            private GameObject m_monsterObj;
            //怪物飞行条
            private Transform m_hurtFlyCut;
            private Transform vfx_hurt;
            private Transform vfx_hurt_special;
            private Transform monster_charge;
            private Transform monster_human;
            //血条
            private SpriteRenderer m_blood;
            //CD显示
            private SpriteRenderer m_cdShow;
            //记录出生地方
            private Vector3 vec_startPlace;
            //当前状态
            private State m_state = State.Unknown;
            //怪物的一些基础数值
            private BeatValues m_monsterValues;
            public override float Hp => m_hp;
            public override GameObject ThisGo => m_monsterObj;

            public override BeatValues ThisBeatValue => m_monsterValues;

            public override State State => m_state;

            /// <summary>
            /// 创造这个物体
            /// </summary>
            public Monster(BeatValues basics, Vector3 startPlace, string name, int mapId)
            {
                //创造物体
                m_monsterObj = Singleton<GameObjPool>.Inst().CreateObjSync(monsterPrefab);
                m_blood = m_monsterObj.transform.Find("@blood/@full").GetComponent<SpriteRenderer>();
                m_cdShow = m_monsterObj.transform.Find("@cd/@full").GetComponent<SpriteRenderer>();
                m_hurtFlyCut = m_monsterObj.transform.Find("@sword");

                vfx_hurt = m_monsterObj.transform.Find("@vfx_hurt");
                vfx_hurt_special = m_monsterObj.transform.Find("@vfx_hurt_special");
                monster_charge = m_monsterObj.transform.Find("@charge");
                monster_human = m_monsterObj.transform.Find("@human");
                vfx_hurt.GetComponent<CloseHurtShow>().SetTime(0.2f);
                vfx_hurt_special.GetComponent<CloseHurtShow>().SetTime(1);

                m_monsterObj.transform.Find("@name_text").GetComponent<TextMesh>().text = name;
                m_monsterValues = basics;
                // Reads the distance thresholds before the state machine can use them.
                GetCheck();
                m_state = State.Wait;
                m_hp = m_monsterValues.hp;
                vec_startPlace = startPlace;
                // The start place is the anchor for the aggro and leash checks in OnWait and
                // OnAttack.
                m_monsterObj.transform.position = vec_startPlace;
                m_cd = 0;
                m_dieTime = 0;
                m_mapId = mapId;
                // true draws the bar full regardless of hp.
                ChangeShowBlood(true);
                ShowValueStars();
                Util.UnityHelper.Hide(m_hurtFlyCut);
            }
            /// <summary>
            /// 范围展示
            /// </summary>
            private void ShowHurtCut()
            {
                Util.UnityHelper.ShowHide(m_hurtFlyCut, m_state == State.Attack);
            }

            /// <summary>
            /// 每帧更新怪物逻辑
            /// </summary>
            /// <param name="player"></param>   
            public void _Update(Player player)
            {
                // Death is latched here and the monster stops acting. It stays in the list until
                // the next Check removes it.
                if (m_state != State.Die && m_hp <= 0f)
                {
                    m_state = State.Die;
                }
                if (m_state == State.Die) return;
                // CheckHurt runs before the state switch, so an attack readied by OnAttack this
                // frame lands on the next frame at the earliest.
                CheckHurt(player);
                switch (m_state)
                {
                    case State.Wait:
                        OnWait(player.ThisGo.transform);
                        break;
                    case State.Attack:
                        OnAttack(player);
                        break;
                    case State.GuideReturn:
                        OnGuideReturn();
                        break;
                }
            }

            private void DoTweenMonster()
            {
                // A hop of the model: up one unit over 0.22 s, then back over 0.22 s after a 0.22
                // s delay, about 0.44 s in all.
                monster_human.DOLocalMove(new Vector3(0, 1, 0), 0.22f);
                monster_human.DOLocalMove(new Vector3(0, 0, 0), 0.22f).SetDelay(0.22f);
            }

            /// <summary>
            /// 销毁怪物物体
            /// </summary>
            public void DestoryMonster()
            {
                Singleton<GameObjPool>.Inst().DestroyObj(m_monsterObj);
            }

            #region 获取和使用怪物属性的方法
            /// <summary>
            /// 展示怪物参数
            /// </summary>
            private void ShowValueStars()
            {
                // Stars show only the random part of each stat; for example, hp 13 shows 3 stars.
                // mp has no star row.
                ChangeShowStars(m_monsterObj.transform.Find("starBar_attack"), m_monsterValues.attack - values_num[0]);
                ChangeShowStars(m_monsterObj.transform.Find("starBar_move"), m_monsterValues.move_speed - values_num[1]);
                ChangeShowStars(m_monsterObj.transform.Find("starBar_hp"), m_monsterValues.hp - values_num[2]);
            }
            //展示状态
            private void ChangeShowStars(Transform bar, int num)
            {
                // Exactly five stars are read from @stars. All are hidden first and then the first
                // num are shown, so num must not exceed 5, and values of 0 or below show none.
                List<Transform> star = new List<Transform>();
                var stars = bar.transform.Find("@stars");
                for (var i = 0; i < 5; i++)
                {
                    var child = stars.GetChild(i);
                    Util.UnityHelper.Hide(child);
                    star.Add(child);
                }

                for (var i = 0; i < num; i++)
                {
                    Util.UnityHelper.Show(star[i], true);
                }
            }

            /// <summary>
            /// 获取出怪物的触发距离
            /// </summary>
            private void GetCheck()
            {
                // The configured text is split on '|' and each part is parsed as a float. Index 0
                // is the aggro radius around the start place and also the strike range. Index 1 is
                // the distance at which the monster stops chasing. Index 2 is the leash radius;
                // with fewer than three parts, OnAttack throws.
                string[] str = CodeStr.StrValue(ClientErrorCode.BeatMonster_monsterCheckNum).Split('|');
                for (int i = 0; i < str.Length; i++)
                {
                    m_ckeck.Add(float.Parse(str[i]));
                }
            }
            #endregion
            #region 怪物动作
            //停留状态
            private void OnWait(Transform player_tran)
            {
                // Aggro is measured from the player to the start place, not to the monster's
                // current position.
                float distance = BeatMonsterFight.CheckDistance(player_tran.position, vec_startPlace);
                if (BeatMonsterFight.CheckDistance(player_tran.position, vec_startPlace) <= m_ckeck[0])
                {
                    m_state = State.Attack;
                }
            }
            //攻击状态
            private void OnAttack(Player player)
            {
                float distance = BeatMonsterFight.CheckDistance(player.ThisGo.transform.position, m_monsterObj.transform.position);
                // The leash is checked first: once the monster is farther than m_ckeck[2] from its
                // start, it turns back whatever the player's distance.
                if (BeatMonsterFight.CheckDistance(vec_startPlace, m_monsterObj.transform.position) <= m_ckeck[2])
                {
                    if (BeatMonsterFight.CheckDistance(player.ThisGo.transform.position, m_monsterObj.transform.position) <= m_ckeck[1])
                    {
                        // Within m_ckeck[1], the monster stops moving and arms a strike; otherwise
                        // it keeps chasing.
                        m_openAtk = true;
                    }
                    else
                    {
                        MoveMonster(player.ThisGo.transform.position);
                    }

                }
                else
                {
                    m_state = State.GuideReturn;
                }
            }

            /// <summary>
            /// 怪物检测自己的进攻
            /// </summary>
            /// <param name="player"></param>
            private void CheckHurt(Player player)
            {
                // A strike needs an armed attack, Attack state, a full 2 s charge and the player
                // within m_ckeck[0]. For example, if the charge reaches 2.01 s but the player is
                // outside that range, the last branch resets the charge to 0 and it starts over.
                if (m_openAtk && m_state == State.Attack && m_cd >= 2 &&
                    BeatMonsterFight.CheckDistance(player.ThisGo.transform.position, m_monsterObj.transform.position) <= m_ckeck[0])
                {
                    DoTweenMonster();
                    player.BeAttacked(m_monsterValues.attack);
                    m_cdShow.size = new Vector2(2.5f, 0.28f);
                    m_openAtk = false;
                    m_cd = 0;
                    Util.UnityHelper.Hide(monster_charge);
                }
                else if (m_state == State.Attack && m_cd < 2)
                {
                    // m_cd is exactly 0 only on the first frame of a charge, so the charge effect
                    // is shown once per charge.
                    if (m_cd == 0)
                    {
                        Util.UnityHelper.Show(monster_charge);
                    }
                    m_cd += Time.deltaTime;
                    // The bar width grows from 0 to 2.5 over the 2 s charge; 1 s gives 1.25.
                    m_cdShow.size = new Vector2(m_cd / 2 * 2.5f, 0.28f);
                }
                else
                {
                    // Outside Attack, or with a full charge that cannot land, the bar, flag and
                    // timer are all reset.
                    m_cdShow.size = new Vector2(0, 0.28f);
                    m_openAtk = false;
                    m_cd = 0;
                    Util.UnityHelper.Hide(monster_charge);
                }
            }

            /// <summary>
            /// 怪物回到原来的位置
            /// </summary>
            private void OnGuideReturn()
            {
                // Walks home until within 1 unit of the start place, then waits; the remaining gap
                // of under 1 unit is not closed.
                if (BeatMonsterFight.CheckDistance(vec_startPlace, m_monsterObj.transform.position) >= 1f)
                {
                    MoveMonster(vec_startPlace);
                }
                else
                {
                    m_state = State.Wait;
                }
            }

            /// <summary>
            /// 控制怪物移动
            /// </summary>
            /// <param name="target"></param>
            private void MoveMonster(Vector3 target)
            {
                Vector3 monsterPosition = m_monsterObj.transform.position;
                // Moves move_speed units per second toward the target. At speed 3 and 60 frames
                // per second, that is 0.05 units per frame.
                m_monsterObj.transform.Translate(Vector3.Normalize(target - monsterPosition) * m_monsterValues.move_speed * Time.deltaTime);
            }
            /// <summary>
            /// 怪物被攻击
            /// </summary>
            /// <param name="hurt"></param>
            public void BeAttacked(float hurt)
            {
                // Health is clamped at 0 here. The state changes to Die on the monster's next
                // _Update.
                m_hp -= hurt;
                if (m_hp <= 0f)
                {
                    m_hp = 0;
                }
                ChangeShowBlood(false);
                // Damage of exactly 8, the click strike's amount, selects the special effect.
                if (hurt == 8)
                {
                    Util.UnityHelper.Show(vfx_hurt_special);
                }
                else
                {
                    Util.UnityHelper.Show(vfx_hurt);
                }
            }

            /// <summary>
            /// 怪物血量表现
            /// </summary>
            /// <param name="IsReturn"></param>
            private void ChangeShowBlood(bool IsReturn)
            {
                if (IsReturn)
                {
                    m_blood.size = new Vector2(2.5f, 0.26f);
                }
                else
                {
                    if (m_hp >= 0)
                    {
                        // The bar width is the health fraction of 2.5; hp 6 of 12 gives 1.25.
                        m_blood.size = new Vector2(m_hp / m_monsterValues.hp * 2.5f, 0.26f);
                    }
                    else
                    {
                        m_blood.size = new Vector2(0f, 0.26f);
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
