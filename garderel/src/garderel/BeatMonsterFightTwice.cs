/*
 * Runs one monster-hunting round on a square map spanning -45 to 45 on both axes. Initialize
 * registers a per-frame Update, loads name parts, spawns the map and a Player whose stats come
 * from GetMyBestStars; UnInitialize tears all of it down and unregisters Update. The UI hooks must
 * be supplied through GetCallback and SetPlayerCallback (the latter after Initialize, since it
 * needs the player) before CreateMonster or the first Update, which invoke them without null
 * checks. Each frame the scene makes the camera follow the player, reports hp and position, and
 * through Check hands the Player the nearest live Monster while turning dead ones into blood
 * marks. Player keeps hp, a single pending skill slot charged by the base class's store-up timer,
 * distance-based Wait/Attack switching and bounded movement.
 */
using System;
using System.Collections.Generic;
using config;
using garderel.tab;
using garderel.LSharpScript;
using UnityEngine;
using Util;
using Random = UnityEngine.Random;

namespace garderel
{
    //这个是做第二个版本,和别人的区别是设置了血池之类的东西
    class BeatMonsterFightTwice:IGameScene
    {
        private const string PlayerPrefab = "beatmonster_player";
        private const string MonsterPrefab = "beatmonster_monster";
        private const string Effect_blood_withoutGravityPrefab = "effect_blood_withoutGravity";
        private Player m_player;

        /// <summary>
        /// Map ids passed to GetMyBestStars; entry i adds to the stat built from values_num[i] in
        /// GetAttributeFormula.
        /// </summary>
        private static int[] map_nums = {3, 4, 1, 2};

        private static float mpConsume = 10;

        /// <summary>
        /// Base stats by index: attack, move_speed, hp, mp, restoreHp; restoreHp is only applied to
        /// the player.
        /// </summary>
        private static int[] values_num = { 1, 1, 10, 100, 3, 1 };

        private GameObject m_scene;
        /// <summary>
        /// x holds the lower and y the upper bound for both axes, so the map is 90 units wide;
        /// CreateMonster derives its grid from this span.
        /// </summary>
        private static Vector2 mapBig = new Vector2(-45, 45);

        private Transform m_camera;
        private Action<bool> EndCallBack;
        private Action<float,float> ChangeBloodSlider;
        private Action<Vector3> MovePlayerPlace;
        private Action<Vector3, int> CreateMiniMapMonster;
        private Action<int> DestoryMiniMapMonster;
        private Action UpdateChange;

        /// <summary>
        /// Name parts filled once by GetNames; CreateName joins one random entry from each list.
        /// </summary>
        private List<string> m_firsts=new List<string>();
        private List<string> m_lasts=new List<string>();
        private List<Monster> m_monsters=new List<Monster>();
        /// <summary>
        /// Blood-mark objects left by dead monsters, kept until UnInitialize returns them to the
        /// pool.
        /// </summary>
        private List<GameObject> m_monstersDied=new List<GameObject>();

        public override void Initialize(string mapRes, Action<bool> callbackEnd)
        {
            TimerManager.Inst().onFrameUpdate.Add(Update);
            // Must run before any CreateMonster, since CreateName indexes these lists.
            GetNames();
            m_scene = GameObjPool.Inst().CreateObjSync(mapRes);
            m_scene.transform.position = Vector3.zero;
            m_camera = Framework.Inst().camera2d.transform;
            CreatePlayer();
            EndCallBack = callbackEnd;
        }

        public override void UnInitialize()
        {
            m_player.Destory();
            // Blood marks go back to the pool from the end of the list before it is cleared.
            for (int i = m_monstersDied.Count-1; i >= 0; i--)
            {
                GameObjPool.Inst().DestroyObj(m_monstersDied[i]);
            }
            m_monstersDied.Clear();
            DestoryMonster();
            GameObjPool.Inst().DestroyObj(m_scene);
            // Resets the camera to the origin with the same -27 depth offset that MoveCamera keeps
            // during play.
            m_camera.position = new Vector3(0, 0, -27);
            TimerManager.Inst().onFrameUpdate.Rmv(Update);
        }

        /// <summary>
        /// Tries a grid first, then places the rest at random. Cell size d is chosen so num cells
        /// of d × d cover 90 × 90, and each cell takes a monster with 50% chance if it lies wholly
        /// within the first 45 units from the lower bound on both axes. Example num = 25: d =
        /// sqrt(8100 / 25) = 18; only x, y in {0, 1} pass the 45 check (18 × 3 = 54), so at most
        /// four monsters land in -45..-9 on both axes. With num = 0, d is infinite, no loop runs
        /// and nothing is created.
        /// </summary>
        public void CreateMonster(int num,string area)
        {
            int alreadyNum = 0;
            float d = (float)Math.Sqrt((mapBig.y - mapBig.x) * (mapBig.y - mapBig.x) / num);
            for (int y = 0; y < 90.0f / d; y++)
            {
                for (int x = 0; x < 90.0f / d; x++)
                {
                    // Random.Range(0, 100) returns 0..99, so the test passes half the time.
                    if (Random.Range(0, 100) < 50 && alreadyNum < num && d*(x+1)<(mapBig.y-mapBig.x)/2f && d*(y+1)<(mapBig.y-mapBig.x)/2f)
                    {
                        Vector3 place=new Vector3();
                        place.x = Random.Range(mapBig.x+d*x, mapBig.x + d * (x+1));
                        place.y = Random.Range(mapBig.x + d * y, mapBig.x + d * (y + 1));
                        place.z = 0;
                        Monster monster=new Monster(MonsterPrefab,GetAttributeFormula(),area+"·"+CreateName(), alreadyNum, place);
                        monster.GetPlayer(m_player);
                        m_monsters.Add(monster);
                        CreateMiniMapMonster(place,alreadyNum);
                        alreadyNum++;
                    }
                }
            }
            // Whatever the grid did not place is scattered uniformly over the whole map.
            if (alreadyNum < num)
            {
                int max = num - alreadyNum;
                for (int i = 1; i <= max; i++)
                {
                    Vector3 place=new Vector3();
                    place.x = Random.Range(mapBig.x, mapBig.y);
                    place.y = Random.Range(mapBig.x, mapBig.y);
                    place.z = 0;
                    // These ids run from alreadyNum + 1 up to num; the grid used 0 to alreadyNum -
                    // 1. The same id goes to the minimap so DestoryMiniMapMonster can find the
                    // entry later.
                    Monster monster=new Monster(MonsterPrefab,GetAttributeFormula(),area+"·"+CreateName(),alreadyNum+i,place);
                    monster.GetPlayer(m_player);
                    m_monsters.Add(monster);
                    CreateMiniMapMonster(place, alreadyNum + i);
                }
            }
        }

        private void DestoryMonster()
        {
            for (int i = m_monsters.Count-1; i >=0; i--)
            {
                m_monsters[i].Destory();
            }
            m_monsters.Clear();
        }

        private string CreateName() {
            // Random.Range(int,int) excludes its upper bound, so Count as the bound lets every
            // first and last name be picked; an empty list throws.
            return m_firsts[Random.Range(0, m_firsts.Count)] + m_lasts[Random.Range(0, m_lasts.Count)];
        }

        /// <summary>
        /// Per-frame driver registered in Initialize. While the player lives it runs the UI hook,
        /// camera, hp slider, target selection and minimap update in that order.
        /// </summary>
        private void Update() {
            if (m_player.GameState != State.Die) {
                UpdateChange();
                MoveCamera();
                float[] playerBlood = m_player.GetBlood();
                ChangeBloodSlider(playerBlood[0], playerBlood[1]);
                // Check also removes dead monsters, so it must run before the Count test below.
                Monster curClosedMonster = Check();
                m_player.GetMonster(curClosedMonster);
                MovePlayerPlace(m_player.go.transform.position);
            }
            else
            {
                // After death m_dieTime collects frame time; once it passes 2 seconds
                // EndCallBack(false) is called on each following frame until UnInitialize removes
                // Update.
                if (m_player.m_dieTime <= 2)
                {
                    m_player.m_dieTime += Time.deltaTime;
                }
                else
                {
                    EndCallBack(false);
                }
            }
            // When every monster has been removed, the player's charge bar and skill effects are
            // hidden.
            if (m_monsters.Count == 0) {
                m_player.EndGameClose();
            }
        }

        /// <summary>
        /// Returns the closest live monster and, in the same pass, removes dead ones, leaving a
        /// blood mark and dropping their minimap entry. Iterating backwards keeps the indices still
        /// to visit valid across RemoveAt; the closest index found so far lies above a removed one
        /// and moves down with it.
        /// </summary>
        private Monster Check()
        {
            int closest = -1;
            float minDistance = -1f;
            // Dead monsters have their distance measured too, but only live ones can become the
            // closest.
            for(int i=m_monsters.Count-1;i>=0;i--)
            { 
                float monsterDistance = m_player.GetDistance(m_monsters[i].go.transform.position);
                // minDistance = -1 means none recorded yet; the first live monster met is taken as
                // the starting closest.
                if (!(minDistance >= 0) && m_monsters[i].GameState!=State.Die)
                {
                    minDistance = monsterDistance;
                    closest = i;
                }
                else if (monsterDistance < minDistance && m_monsters[i].GameState!=State.Die) {
                    minDistance = monsterDistance;
                    closest = i;
                }
                else if (m_monsters[i].GameState == State.Die) {
                    Monster monsterDie = m_monsters[i];
                    m_monsters.RemoveAt(i);
                    if (closest > i) closest--;
                    DestoryMiniMapMonster(monsterDie.MiniMapId);
                    CreateMonsterDied(monsterDie.go.transform.position);
                    monsterDie.Destory();
                }
            }
            // The recorded index was moved down with each removal below it; the Count check is an
            // extra bound before indexing.
            if (closest >= 0&&m_monsters.Count>closest)
            {
                return m_monsters[closest];
            }
            else
            {
                return null;
            }
        }
        
        private void MoveCamera() {
            // Keeps the camera over the player at depth -27.
            m_camera.transform.position = m_player.go.transform.position + new Vector3(0, 0, -27);
        }

        //在怪兽死亡后在其位置处生成一个血迹效果
        private void CreateMonsterDied(Vector3 position) {
            var monsterDiedEffect = GameObjPool.Inst().CreateObjSync(Effect_blood_withoutGravityPrefab);
            monsterDiedEffect.transform.position = position;
            // Kept so UnInitialize can return these effects to the pool.
            m_monstersDied.Add(monsterDiedEffect);
        }

        //创建主角色
        private void CreatePlayer() {
            m_player = new Player(PlayerPrefab, GetAttributeFormula(true));
            m_player.go.transform.position = new Vector3(0f, 0f, 0f);
        }

        /// <summary>
        /// With IsRandom true (the player), each stat is its base value plus the stars for the
        /// paired map id, with no random part, and restoreHp is 3. Example: 2 stars on map 3 gives
        /// attack 1 + 2 = 3. With false (monsters), attack gets 0..3 added, move_speed, hp and mp
        /// 0..5 each, and restoreHp is not set here.
        /// </summary>
        private BeatValues GetAttributeFormula(bool IsRandom=false) {
            BeatValues beat=new BeatValues();
            if (IsRandom)
            {
                beat.attack = values_num[0] + HSingleton<PlayerModule>.Inst().GetMyBestStars(map_nums[0]);
                beat.move_speed = values_num[1] + HSingleton<PlayerModule>.Inst().GetMyBestStars(map_nums[1]);
                beat.hp = values_num[2] + HSingleton<PlayerModule>.Inst().GetMyBestStars(map_nums[2]);
                beat.mp = values_num[3] + HSingleton<PlayerModule>.Inst().GetMyBestStars(map_nums[3]);
                beat.restoreHp = values_num[4];
                return beat;
            }
            else
            {
                beat.attack = values_num[0]+RandomOneValue(true);
                beat.move_speed = values_num[1]+RandomOneValue(false);
                beat.hp = values_num[2]+RandomOneValue(false);
                beat.mp = values_num[3]+RandomOneValue(false);
                return beat;
            }
        }

        /// <summary>
        /// Random.Range with ints excludes the upper bound: 0..3 when IsDown, otherwise 0..5.
        /// </summary>
        private int RandomOneValue(bool IsDown)
        {
            if (IsDown) return  Random.Range(0, 4);
            else return Random.Range(0,6);
        }

        #region 玩家所使用的功能
        public void OpenPlayerVolAtk(bool isOpen) {
            m_player.OpenVolAtk(isOpen);
        }

        public void OpenPlayerBeatClick() {
            m_player.OpenBeatAtk();
        }

        public void OpenPlayerRevertBlood() {
            m_player.OpenRestoreBlood();
        }
        #endregion

        #region 此人物所使用的东西
        private void GetNames()
        {
            // Records with an empty first or last part are skipped for that part only, so the two
            // lists can differ in length.
            for (int i = 0; i < CSingleton<name>.Inst().RecordList.Count; i++)
            {
                cfg.name record = CSingleton<name>.Inst().RecordList[i];
                if(!string.IsNullOrEmpty(record.first))m_firsts.Add(record.first);
                if (!string.IsNullOrEmpty(record.last)) m_lasts.Add(record.last);
            }
        }

        public void PlayerMove(float x, float y) {
            m_player.PlayerMove(x, y);
        }

        #endregion

        /// <summary>
        /// Stores the hp slider, minimap position, minimap spawn and minimap removal hooks;
        /// CreateMonster and Update call them directly.
        /// </summary>
        public void GetCallback(Action<float, float> changeBloodSlider, Action<Vector3> changeMiniMap,Action<Vector3,int> miniMapMonster,Action<int> destoryMonster) {
            ChangeBloodSlider = changeBloodSlider;
            MovePlayerPlace = changeMiniMap;
            CreateMiniMapMonster = miniMapMonster;
            DestoryMiniMapMonster = destoryMonster;
        }

        #region 主要控制玩家的方法
        /// <summary>
        /// 让玩家完成动作的接口
        /// </summary>
        /// <param name="action">战斗状态的提示,目前string的值有进入战斗，脱离战斗2个</param>
        /// <param name="getMaskShow"></param>
        public void SetPlayerCallback(Action<string> action,Action<ShowLittleTime> getMaskShow,Action updateChange) {
            // Needs m_player, so it must come after Initialize.
            m_player.SetPlayerCallback(action,getMaskShow);
            UpdateChange = updateChange;
        }
        #endregion
    }

    #region Player
    /// <summary>
    /// Player-side combat actor: holds hp and the current target, switches Wait and Attack by
    /// distance, runs the charged skills and clamps movement to the map.
    /// </summary>
    public class Player:ImmortalGameParent<Monster>
    {

        /// <summary>
        /// One pending skill at a time: a click is accepted only while this is None, and the slot
        /// is cleared when the charge finishes.
        /// </summary>
        private enum ClickBtn
        {
            None,
            OpenVolAtk,
            RestoreBlood,
            AttackBtnClick,
        }

        #region 一些数据
        private const int mpConsume=10;
        private const float VolAtkTime = 2f;
        private const float VolRestoreBloodTime = 1f;

        
        private bool isClose_playerFunction=true;
        private bool isClose_PlayerMove=false;
        private bool openAtkShow;
        /// <summary>
        /// Index 0 (4.5) is the range to enter combat and hit; index 1 (8) is the range to leave
        /// it. Between them the state stays as it is.
        /// </summary>
        private readonly float[] playerDistances = new[] { 4.5f,8f};
        private readonly Vector2 mapBig = new Vector2(-45f, 45f);
        /// <summary>
        /// Public so the scene can advance the post-death timer.
        /// </summary>
        public float m_dieTime;

        //个人数值血量，魔量
        private float atkShowTime;
        private float player_mp;
        private float player_hp;

        //CdShow的对象，是用来表示技能Cd的物体
        private Transform m_cdShow;

        //外观，分别是人和死亡后的骨架
        private Transform player_human;
        private Transform player_bone;

        #region 效果需用到
        //攻击效果显示
        private Transform player_atk_show;

        //主要用来撕开显示,魔爪撕开的效果
        private Transform player_claw_enemyhit;

        //能量充能依次出现
        private Transform player_charge;
        //回血效果
        private Transform player_restoreBloodEffect;
        //火焰点击效果
        private Transform player_fireEffect;

        //字符样式
        private TextMesh textMeshOfSkill;
        #endregion
        //这个用来表示这个对象的对象
        private GameObject player_go;
        private SpriteRenderer cdFull;
        private Monster player_monster;
        private BeatValues player_beatValues;

        //行技能的判定
        private VolAtk volAtk;
        private VolAtk m_volRestoreBlood;

        //这个是回调变身栏
        private Action<string> ChangeShowUI;
        //这个是用来解除遮罩
        private Action<ShowLittleTime> ShowMaskUI;

        //这个是玩家的状态
        private State player_state;

        #endregion

        #region 所有和父类相同的判定
        public override Monster Npc {
            get
            {
                return player_monster;
            }
        }

        public override float Hp {
            get
            {
                return player_hp;
            }
        }

        public override GameObject go {
            get
            {
                return player_go;
            }
        }

        public override BeatValues beatValues
        {
            get
            {
                return player_beatValues;
            }
        }

        public override State GameState {
            get
            {
                return player_state;
            }
        }
        #endregion

        private ClickBtn player_clickBtn = ClickBtn.None;
        
        /// <summary>
        /// 构造主角最主要的元素
        /// </summary>
        /// <param name="prefabName"></param>
        /// <param name="beat"></param>
        public Player(string prefabName, BeatValues beat) {
            // Every child path must exist in the prefab; Transform.Find returns null otherwise and
            // the first use of that field throws.
            OnCreate();
            player_go = GameObjPool.Inst().CreateObjSync(prefabName);
            m_cdShow = player_go.transform.Find("@cd");
            textMeshOfSkill = m_cdShow.Find("@effectText").GetComponent<TextMesh>();
            cdFull = player_go.transform.Find("@cd/cd/@full").GetComponent<SpriteRenderer>();
            player_human = player_go.transform.Find("@human");
            player_bone = player_go.transform.Find("@bone");
            player_restoreBloodEffect = player_go.transform.Find("@restoreBloodEffect");
            player_fireEffect = player_go.transform.Find("@fireEffect");
            player_atk_show = player_go.transform.Find("@atk_show");
            player_claw_enemyhit = player_go.transform.Find("@claw_enemyhitplayer");
            player_charge = player_go.transform.Find("@charge");
            player_beatValues = beat;
            player_state = State.Wait;
            m_dieTime = 0;
            isClose_playerFunction = true;
            player_hp = player_beatValues.hp;
            player_mp = player_beatValues.mp;
            // The attack skill uses a 2 second VolAtk and the passive regeneration a 1 second one.
            volAtk =new VolAtk(1,VolAtkTime);
            m_volRestoreBlood=new VolAtk(2,VolRestoreBloodTime);
            // Starts with the charge bar and skill effects hidden and the living body shown, bone
            // hidden.
            EndGameClose();
            PlayerShow(false);
        }

        public void EndGameClose() {
            m_cdShow.Hide();
            player_restoreBloodEffect.Hide();
            player_fireEffect.Hide();
        }

        //IsDead代表主人公是否已经死亡
        public void PlayerShow(bool IsDead) {
            player_human.ShowHide(!IsDead);
            player_bone.ShowHide(IsDead);
        }
        
        /// <summary>
        /// 这个接口给播放器和相关的接口绑定,而相关的接口需要操作player的状态
        /// 这个方法给外界留出调用player的方法，达到解耦的效果
        /// </summary>
        /// <param name="changeShowUI"></param>
        /// <param name="ShowMask"></param>
        public void SetPlayerCallback(Action<string> changeShowUI, Action<ShowLittleTime> ShowMask) {
            ChangeShowUI = changeShowUI;
            ShowMaskUI = ShowMask;
        }

        /// <summary>
        /// The base update is skipped while there is no target; the hooks below read player_monster
        /// without a null check.
        /// </summary>
        protected override void _Update() {
            if (player_monster == null) {
                return;
            }
            base._Update();
        }

        public void Destory() {
            GameObjPool.Inst().DestroyObj(player_go);
            OnDestory();
        }

        #region 玩家所需的功能
        /// <summary>
        /// Only starts the 2 second charge when opening and no other skill is pending; any other
        /// call, including isOpen false, closes volAtk.
        /// </summary>
        public void OpenVolAtk(bool isOpen) {
            if (isOpen && player_clickBtn==ClickBtn.None)
            {
                SetStoreUpForceTime(VolAtkTime);
                player_clickBtn = ClickBtn.OpenVolAtk;
                m_cdShow.Show();
                textMeshOfSkill.text = "火焰刀";
            }
            else {
                volAtk.CloseVolAtk();
            }
        }

        public void OpenRestoreBlood() {
            if (player_clickBtn == ClickBtn.None)
            {
                // The heal charge takes 2 seconds.
                SetStoreUpForceTime(2f);
                player_clickBtn = ClickBtn.RestoreBlood;
                m_cdShow.Show();
                textMeshOfSkill.text = "回春术";
                player_restoreBloodEffect.Show();
            }
        }

        public void OpenBeatAtk() {
            if (player_clickBtn == ClickBtn.None)
            {
                SetStoreUpForceTime(VolAtkTime);
                player_clickBtn = ClickBtn.AttackBtnClick;
                m_cdShow.Show();
                textMeshOfSkill.text = "天罡火";
                player_fireEffect.Show();
            }
        }
        #endregion

        protected override void OnWait() {
            // Enters Attack at 4.5 units or closer and reports "进入战斗" through ChangeShowUI.
            if (GetDistance(player_monster.go.transform.position) <= playerDistances[0])
            {
                player_state = State.Attack;
                ChangeShowUI("进入战斗");
            }
            // While hp is below max, each call queues a check 3 seconds later that opens
            // regeneration if hp is still below max; at full hp regeneration is closed at once.
            if (player_hp < player_beatValues.hp) {
                ShowThings.Inst().DoThingLittleTime(()=> {
                    if (player_hp < player_beatValues.hp) {
                        m_volRestoreBlood.OpenVolAtk(false);
                    }
                },3f);
            }
            else {
                m_volRestoreBlood.CloseVolAtk();
            }
            // Each time the regeneration skill fires it queues a heal of restoreHp, 3 for the
            // player.
            m_volRestoreBlood.UseVolAtk(() => {
                InMeEffect.Add(new BeAddEffect(player_beatValues.restoreHp));
            },true);
        }

        protected override void OnAttack() {
            // Hits only while in range, the target alive and volAtk opened by a finished charge.
            if (isClose_playerFunction&&GetDistance(player_monster.go.transform.position) <= playerDistances[0] && player_monster.GameState != State.Die)
            {
                if (player_state == State.Attack&&volAtk.IsOpen) {
                    volAtk.UseVolAtk(()=>{
                        // Damage is the attack stat negated; attack 3 becomes BeAddEffect(-3).
                        int hurt = player_beatValues.attack * -1;
                        player_monster.BeAttack(new BeAddEffect(hurt));
                        ShowThings.Inst().ShowHurtSpeakBubble("火焰刀", player_go.transform.position + new Vector3(0, 1.5f, 0));
                        player_monster.ShowEffect(Effect.AttackTimes);
                        ShowThings.Inst().FlyCutHurtMusic();
                        OpenAtkShow();
                        ShowThings.Inst().ShowLittleTime(player_charge, 0.5f);
                    },true);
                }
            }
            else if (player_monster.GameState != State.Die && GetDistance(player_monster.go.transform.position) >= playerDistances[1])
            {
                // Only a live target 8 or more units away returns the player to Wait; a dead one
                // leaves the state for the scene to replace the target.
                player_state= State.Wait;
                ChangeShowUI("脱离战斗");
            }
        }

        /// <summary>
        /// Setting Die is what the scene's Update watches to start the death timer.
        /// </summary>
        protected override void OnDieHappen() {
            player_state = State.Die;
            PlayerShow(true);
            ClosePlayerMove(true);
            EndGameClose();
        }

        protected override void OnUpdateAliveHappen() {
            bool isStopMove = false;
            // Walks the effect list from the end so that, if the helpers remove the entry at i,
            // the indices still to visit stay valid.
            for (int i = InMeEffect.Count - 1; i >= 0; i--)
            {
                switch (InMeEffect[i].effect)
                {
                    case Effect.None:
                        break;
                    case Effect.RestoreBloodOnce:
                        OnceEffect(i, () => {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.AttackOnce:
                        OnceEffect(i, () => {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.ShieldTimes:
                        break;
                    case Effect.RestoreBloodTimes:
                       DoteEffect(InMeEffect[i],i, () => {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.AttackTimes:
                        DoteEffect(InMeEffect[i], i, () => {
                            ChangeOnceBlood(InMeEffect[i].HurtOrRestore);
                        });
                        break;
                    case Effect.Special_StopMove:
                        isStopMove = true;
                        BuffEffect(InMeEffect[i], i);
                        break;
                    case Effect.Special_Benumb:
                        isStopMove = true;
                        // Benumb also cancels the skill charge in progress.
                        storeUpForce = StoreUpForce.None;
                        BuffEffect(InMeEffect[i], i);
                        break;
                }
            }
            // Recomputed each call, so movement is blocked only while a stop or benumb effect is
            // in the list.
            ClosePlayerMove(isStopMove);
            // The first callback fills the charge bar to 1 - time within a 2.5 × 0.28 size; the
            // second runs once the charge completes and applies the pending skill.
            USeStoreUpForce((time)=> {
                ChangeShowBarUI(cdFull, 1 - time, new Vector2(2.5f, .28f));
            },()=> {
                m_cdShow.Hide();
                switch (player_clickBtn) {
                    case ClickBtn.None:
                        break;
                    case ClickBtn.OpenVolAtk:
                        // Finishing this charge only opens volAtk; the hits themselves come from
                        // OnAttack.
                        volAtk.OpenVolAtk(true);
                        break;
                    case ClickBtn.RestoreBlood:
                        // Int Random.Range excludes 15, so the heal is 7 to 14.
                        InMeEffect.Add(new BeAddEffect(Random.Range(7, 15)));
                        player_restoreBloodEffect.Hide();
                        ShowMaskUI(ShowLittleTime.recoverMask);
                        ShowThings.Inst().ShowHurtSpeakBubble("回春术", player_go.transform.position + new Vector3(0, 1.5f, 0));
                        ShowThings.Inst().CreateSomeThingLittleTime("vfx_receive",1.5f,player_go.transform.position);
                        break;
                    case ClickBtn.AttackBtnClick:
                        // The fixed 8 damage lands only if the target is alive and within 4.5
                        // units; the effects below play either way.
                        if (player_monster!=null&&player_monster.GameState!=State.Die&&GetDistance(player_monster.go.transform.position) <= playerDistances[0]) {
                            player_monster.BeAttack(new BeAddEffect(-8));
                        }
                        player_fireEffect.Hide();
                        player_monster.ShowEffect(Effect.AttackOnce);
                        ShowThings.Inst().FireHurtMusic();
                        ShowMaskUI(ShowLittleTime.Hurt);
                        ShowThings.Inst().ShowHurtSpeakBubble("天罡火", player_go.transform.position + new Vector3(0, 1.5f, 0));
                        break;
                }
                // Frees the slot so the next skill click is accepted.
                player_clickBtn= ClickBtn.None;
            });
            MoveAtkShow();
            DestoryEffect();
        }

        //打开一个当前在怪兽位置的一个物体
        private void OpenAtkShow() {
            // The attack visual starts at the player and is moved toward the target by
            // MoveAtkShow.
            player_atk_show.position = player_go.transform.position;
            ShowThings.Inst().ShowLittleTime(player_atk_show,0.2f);
            openAtkShow = true;
        }

        //移动攻击效果的物体
        private void MoveAtkShow() {
            // Moves 0.5 units per frame toward the target and hides after about 0.1 seconds; if
            // the target is out of range it is hidden at once.
            if (openAtkShow && GetDistance(player_monster.go.transform.position)<=playerDistances[0])
            {
                player_atk_show.transform.Translate(Vector3.Normalize(player_monster.go.transform.position - player_atk_show.position) * 0.5f);
                if (atkShowTime >= 0.1f)
                {
                    player_atk_show.Hide();
                    openAtkShow = false;
                    atkShowTime = 0;
                }
                else
                {
                    atkShowTime += Time.deltaTime;
                }
            }
            else {
                player_atk_show.Hide();
            }
        }

        private void ChangeOnceBlood(float blood) {
            // Positive amounts show a green number and the heal sound; zero or negative show a red
            // number and the claw hit.
            if (blood > 0)
            {
                ShowThings.Inst().ShowHurtBubble(Color.green, blood.ToString(), player_go.transform.position + new Vector3(0, 1, 0));
                ShowThings.Inst().RestoreBloodMusic();
                ChangePlayerBlood(blood);
            }
            else
            {
                ShowThings.Inst().ShowLittleTime(player_claw_enemyhit, 0.5f);
                ShowThings.Inst().ShowHurtBubble(Color.red, blood.ToString(), player_go.transform.position + new Vector3(0, 1, 0));
                ChangePlayerBlood(blood);
            }
        }
        /// <summary>
        /// 改变玩家的血量
        /// </summary>
        /// <param name="blood"></param>
        private void ChangePlayerBlood(float blood)
        {
            // Result is clamped to [0, max hp]. Example: max 10, hp 9, +5 gives 10; hp 2, -5 gives
            // 0.
            player_hp += blood;
            if (player_hp > player_beatValues.hp)
            {
                player_hp = player_beatValues.hp;
            }
            else if (player_hp < 0)
            {
                player_hp = 0;
            }
        }

        /// <summary>
        /// 能否移动，应用场景，当角色被怪兽眩晕时
        /// </summary>
        /// <param name="isClose"></param>
        private void ClosePlayerMove(bool isClose) {
            isClose_PlayerMove = isClose;
        }

        /// <summary>
        /// 给玩家移动
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void PlayerMove(float x, float y) {
            // Blocked while a stop or benumb effect is active or after death.
            if (isClose_PlayerMove)
            {
                return;
            }
            // Step per call is input times 2.5 + 0.1 × move_speed; move_speed 3 and x = 1 give
            // 2.8.
            float add_x = x * (2.5f + 0.1f * player_beatValues.move_speed);
            float add_y = y * (2.5f + 0.1f * player_beatValues.move_speed);
            Vector3 player_vector = player_go.transform.position + new Vector3(add_x, add_y, 0);
            // Each axis is checked on the predicted point: it moves if that point stays within
            // -45..45, or if already outside, only when the input points back inward. From 44 a
            // +2.8 step is refused, so the player stops short of the edge.
            if (player_vector.x >= mapBig.x && player_vector.x <= mapBig.y)
            {
                player_go.transform.position += new Vector3(add_x, 0, 0);
            }
            else if (player_vector.x <= mapBig.x && x > 0)
            {
                player_go.transform.position += new Vector3(add_x, 0, 0);
            }
            else if (player_vector.x >= mapBig.y && x < 0)
            {
                player_go.transform.position += new Vector3(add_x, 0, 0);
            }
            if (player_vector.y >= mapBig.x && player_vector.y <= mapBig.y)
            {
                player_go.transform.position += new Vector3(0, add_y, 0);
            }
            else if (player_vector.y <= mapBig.x && y > 0)
            {
                player_go.transform.position += new Vector3(0, add_y, 0);
            }
            else if (player_vector.y >= mapBig.y && y < 0)
            {
                player_go.transform.position += new Vector3(0, add_y, 0);
            }
        }

        /// <summary>
        /// Set every frame by the scene's Check; null when no live monster remains.
        /// </summary>
        public void GetMonster(Monster monster) {
            player_monster = monster;
        }

        #region 专门用来出来在界面得到的数据,返回值为浮点数组[0]为当前血量，[1]为最大血量
        /// <summary>
        /// Builds a new array on each call with current hp first and max hp second.
        /// </summary>
        public float[] GetBlood()
        {
            float[] bloodFloat = new float[2];
            bloodFloat[0] = player_hp;
            bloodFloat[1] = player_beatValues.hp;
            return bloodFloat;
        }
        #endregion
    }
    #endregion
}
