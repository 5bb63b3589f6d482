/*
 * Runs a mini-game in which a blade launched from the bottom of the screen cuts falling apple
 * monsters or a moving boss. Initialize builds the map, a check collider and the blade from the
 * object pool, and routes the blade's trigger hits to OnTriggerEnter2D. AddForce moves the blade
 * through its states: the first tap throws it up spinning, the second fires it forward. Hits score
 * through the callbacks from GetCallBack, so GetCallBack must run before Initialize, which already
 * calls the create callback. The caller drives CheckAppleDes and, while a boss stage is open,
 * BossMove each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util;
using static Util.UnityHelper;

namespace garderel
{
    /// <summary>
    /// Tag stored in a pooled object's _PoolMarker; OnTriggerEnter2D reads its type to tell apples,
    /// the boss and the check collider apart, and dying objects are retagged Unknown so later hits
    /// on them are ignored.
    /// </summary>
    internal class ChopMonsterObj
    {
        public Type type = Type.Unknown;
        public int param = 2;

        public enum Type
        {
            Unknown = 0,
            Monster = 1,
            Boss = 2,
            CheckCollider = 3,
        }
    }

    internal class ChopMonster : IGameScene
    {
        //砍怪物状态
        enum ChopTime
        {
            None,
            Wait,
            Flying,
            /// <summary>
            /// Fired but nothing cut yet; the first apple or boss hit switches to Shotting_Kill,
            /// and reaching the check collider while still in this state costs a life.
            /// </summary>
            Shotting_Kill,
            Shotting_noKill,
            PlayerDead,
        }

        /// <summary>
        /// Number of children under apple_dead that the Apple constructor scatters; the prefab
        /// needs at least this many, because GetChild throws past the last child.
        /// </summary>
        const int appleChildCount = 2;

        //Boss的小孩数量
        const int bossChildCount = 8;

        // 砸出去的怪物存活的时间
        const int appleAliveTime = 3;

        //开始砍的2d力大小
        const float chopRbAddForce = 15.5f;

        //开始砍的2d角速度大小
        const float chopRbAngularVelocity = 170;

        //向前飞行时的2d力大小
        const float chopRbAddRelativeForce = 30f;

        //Boss的移动速度范围
        static Vector2 BossMoveSpeed = new Vector2(7, 15);

        //Boss存活的范围
        static Vector2 bossLife = new Vector2(0, 3);

        //砍人的初始位置
        static readonly Vector3 vec_chopStartVec_y = new Vector3(0, -7.37f, 0);

        static readonly Vector2 vec_chopStartVec_x = new Vector2(-4, 4);

        //砍人的初始角度
        static readonly Vector3 vec_chopStartRot = new Vector3(0, 0, 160);

        //生成怪物随机值
        static readonly Vector2 vec_CreateHigh = new Vector2(-4.5f, 10.5f);

        static readonly Vector2 vec_CreateWide = new Vector2(-6, 6);

        //boss移动范围
        public Vector2 m_vec_FarLeftPos = new Vector2(-6, 10);
        /// <summary>
        /// The boss turns around once its x passes these limits; the y of the left limit is the
        /// height BossMove snaps the boss to.
        /// </summary>
        public Vector2 m_vec_FarRightPos = new Vector2(6, 10);

        const string chopPrefab = "chop";

        const string applePrefab = "monster_apple";

        const string bossPrefab = "monster_boss";

        const string sceneColliderPrefab = "chopMonster_collider";

        /// <summary>
        /// True only between CreateBossCustomsPass and the boss's death (or the next Initialize);
        /// m_boss is non-null whenever it is true.
        /// </summary>
        public bool m_bossOpen = false;

        /// <summary>
        /// Apples still to cut in the current stage; each hit decrements it, and reaching zero asks
        /// for the next stage.
        /// </summary>
        private int m_createAppleNum = 0;

        //添加的苹果个数
        private int m_AddAppleNum = 0;

        private Transform m_scene;

        /// <summary>
        /// The child named "dynamic" under the map; the check collider is parented here.
        /// </summary>
        private Transform m_dynamic;   //正在运行的Monster

        private Transform m_sceneCollider;

        /// <summary>
        /// Blade state that AddForce advances and OnTriggerEnter2D and Reset consume.
        /// </summary>
        ChopTime m_chopTime = ChopTime.None;

        //下落的物体（Monster）
        private List<Apple> m_apples = new List<Apple>();

        //下落消失的物体（Monster）
        private List<Apple> m_desApples = new List<Apple>();

        //回调

        private Action<bool> m_createCustoms;
        private Action m_killLifeCallback;
        private Action m_passCustoms;
        private Action m_addScore;

        private Chop m_player;

        private Boss m_boss;
        /// <summary>
        /// Order matters: the map must exist before "dynamic" is looked up, and the blade's trigger
        /// hook must be wired before the first stage is requested.
        /// </summary>
        public override void Initialize(string mapRes, Action<bool> callbackEnd = null)
        {
            m_scene = GameObjPool.Inst().CreateObjSync(mapRes).transform;
            m_scene.position = Vector3.zero;

            m_dynamic = m_scene.Find("dynamic");

            m_sceneCollider = GameObjPool.Inst().CreateObjSync(sceneColliderPrefab).transform;
            m_sceneCollider.GetComponent<_PoolMarker>().__userDefineData
                = new ChopMonsterObj { type = ChopMonsterObj.Type.CheckCollider };
            m_sceneCollider.position = Vector3.zero;
            m_sceneCollider.SetParent(m_dynamic);

            m_player = new Chop();
            // The blade prefab may lack a CollisionWrapper, so one is added; its onEnter list
            // routes trigger hits to OnTriggerEnter2D.
            CollisionWrapper wrapper = m_player.chop.GetComponent<CollisionWrapper>();
            if (wrapper == null) wrapper = m_player.chop.gameObject.AddComponent<CollisionWrapper>();
            wrapper.onEnter.Add(OnTriggerEnter2D);

            m_chopTime = ChopTime.Wait;

            m_AddAppleNum = 0;

            // Invokes the create callback set by GetCallBack with true; that callback must already
            // be assigned.
            m_createCustoms(true);

            m_bossOpen = false;
        }

        public override void UnInitialize()
        {
            // Apples and the boss are returned to the pool first, then the blade, the check
            // collider and finally the map.
            DestoryAllMonster();
            m_player.Destory();
            GameObjPool.Inst().DestroyObj(m_sceneCollider.gameObject);
            GameObjPool.Inst().DestroyObj(m_scene.gameObject);
        }

        public void PlayerDead()
        {
            m_chopTime = ChopTime.PlayerDead;
        }

        /// <summary>
        /// Objects without a pool marker are skipped. An apple or boss hit counts in any state, and
        /// only a Shotting_noKill blade is promoted to Shotting_Kill. For example, Wait → tap →
        /// Flying → tap → Shotting_noKill → apple hit → Shotting_Kill → check collider → Reset to
        /// Wait with no life lost.
        /// </summary>
        private void OnTriggerEnter2D(CollisionWrapper src, Collider2D tgt)
        {
            _PoolMarker marker = tgt.GetComponent<_PoolMarker>();
            if (marker == null) return;
            ChopMonsterObj obj = marker.__userDefineData as ChopMonsterObj;
            switch (obj.type)
            {
                case ChopMonsterObj.Type.Unknown:
                    return;
                case ChopMonsterObj.Type.Boss:
                    if (m_chopTime == ChopTime.Shotting_noKill)
                    {
                        CheckBoss();
                        m_chopTime = ChopTime.Shotting_Kill;
                    }
                    else
                    { 
                        CheckBoss();
                    }
                    break;
                case ChopMonsterObj.Type.Monster:
                    if (m_chopTime == ChopTime.Shotting_noKill)
                    {
                        DestotyApple(tgt.gameObject);
                        CheckAppleNum();
                        m_chopTime = ChopTime.Shotting_Kill;
                    }
                    else
                    {
                        DestotyApple(tgt.gameObject);
                        CheckAppleNum();
                    }
                    break;
                case ChopMonsterObj.Type.CheckCollider:
                    // Touching the check collider ends a throw: Flying and Shotting_Kill just
                    // reset, Shotting_noKill resets and calls the kill-life callback, and
                    // PlayerDead resets the blade but leaves the state unchanged so AddForce stays
                    // inert. In Wait nothing happens.
                    if (m_chopTime == ChopTime.Flying || m_chopTime == ChopTime.Shotting_Kill)
                    {
                        Reset(false);
                    }
                    else if (m_chopTime == ChopTime.Shotting_noKill)
                    {
                        Reset(false);
                        m_killLifeCallback();
                    }
                    else if (m_chopTime == ChopTime.PlayerDead)
                    {
                        Reset(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// 计算Apple的数量
        /// </summary>
        public void CheckAppleNum()
        {
            // With three apples, the third hit brings the count to 0 and calls the create callback
            // with false; each hit scores once before that check.
            m_createAppleNum--;
            m_addScore();
            if (m_createAppleNum <= 0)
            {
                m_createCustoms(false);
            }
        }

        public void ChangeCreateAppleNum(int num)
        {
            m_AddAppleNum = num;
        }

        public void CheckBoss()
        {
            m_addScore();
            // GetSurvival spends one life; starting from 3, the third hit returns true and
            // finishes the stage.
            if (m_boss.GetSurvival())
            {
                m_bossOpen = false;
                // Plays the dead visual and retags the boss Unknown, so further contact neither
                // scores nor counts.
                m_boss.DestoryAnim();
                m_createCustoms(false);
            }
        }

        /// <summary>
        /// Coroutine for a normal stage; when CreateNow is false it waits one second first. The new
        /// blade position is picked here but only applied by the Reset at the end.
        /// </summary>
        public IEnumerator CreateMonsterCustomsPass(bool CreateNow)
        {
            if (!CreateNow)
            {
                yield return WaitSeconds.Delay(1);
            }
            ChangeChopPlace(false);
            DestoryAllMonster();
            // The int overload of Random.Range excludes its max, giving 2 to 4 apples plus the
            // extra count; with m_AddAppleNum 1 that is 3 to 5.
            m_createAppleNum = UnityEngine.Random.Range(2, 5) + m_AddAppleNum;
            CreateApple(m_createAppleNum);
            m_passCustoms();
            Reset(false);
        }

        /// <summary>
        /// Coroutine for a boss stage: after a one-second wait it clears the field and centres the
        /// blade, then creates the boss and sets m_bossOpen.
        /// </summary>
        public IEnumerator CreateBossCustomsPass()
        {
            yield return WaitSeconds.Delay(1);
            DestoryAllMonster();
            ChangeChopPlace(true);
            m_boss = new Boss();
            m_passCustoms();
            m_bossOpen = true;
            Reset(false);
        }

        /// <summary>
        /// Per-frame step for the boss stage; m_boss must be non-null, which holds while m_bossOpen
        /// is true.
        /// </summary>
        public void BossMove()
        {
            m_boss.BossMove(m_vec_FarLeftPos, m_vec_FarRightPos);
        }

        /// <summary>
        /// Returns both live and dying apples and the boss to the pool and empties the lists, so a
        /// new stage starts with no leftover objects.
        /// </summary>
        private void DestoryAllMonster()
        {
            for (int i = m_apples.Count - 1; i >= 0;i--)
            {
                m_apples[i].Destory();
            }
            for (int i = m_desApples.Count - 1; i >= 0; i--)
            {
                m_desApples[i].Destory();
            }
            m_apples.Clear();
            m_desApples.Clear();
            if (m_boss != null)
            {
                m_boss.Destory();
                m_boss = null;
            }
        }

        /// <summary>
        /// Stores the four callbacks the rest of the class calls without null checks; it must run
        /// before Initialize.
        /// </summary>
        public void GetCallBack(Action killLifeCallback,Action<bool> CreateCustoms,Action PassCustoms,Action addScore)
        {
            m_killLifeCallback = killLifeCallback;
            m_createCustoms = CreateCustoms;
            m_passCustoms = PassCustoms;
            m_addScore = addScore;
        }

        //需要在update去掉已经消失的物体
        public void CheckAppleDes()
        {
            // Runs every frame: dying apples accumulate deltaTime in Time and are returned to the
            // pool once past appleAliveTime (3 seconds). Iterating backwards keeps the remaining
            // indexes valid after RemoveAt.
            for (int i = m_desApples.Count - 1; i >= 0; i--)
            {
                if (m_desApples[i].Time > appleAliveTime)
                {
                    Apple apple = m_desApples[i]; 
                    m_desApples.RemoveAt(i);
                    apple.Destory();
                }
                else
                {
                    m_desApples[i].Time += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Passes a band 1.5 units either side of the blade's current x that apples may not spawn
        /// in; with the blade at x = 2 the band is 0.5 to 3.5.
        /// </summary>
        public void CreateApple(int num)
        {
            for (int i = 0;i<num;i++)
            {
                //随机创建位置控制
                Apple apple = new Apple(new Vector2(m_player.chop.position.x - 1.5f, m_player.chop.position.x + 1.5f));
                m_apples.Add(apple);
            }
        }

		/// <summary>
		/// Moves the matching apple from the live list to the dying list and plays its dead visual;
		/// CheckAppleDes later returns it to the pool.
		/// </summary>
		public void DestotyApple(GameObject go)
		{
            for(int i = m_apples.Count-1;i>=0;i--)
            {
                if (m_apples[i].apple.gameObject == go)
                {
                    Apple apple = m_apples[i];
                    m_apples.RemoveAt(i);
                    apple.DestoryAnim();
                    m_desApples.Add(apple);
                }
            }
        }

        //开始砍
        public void AddForce()
        {
            // Two taps per throw: Wait launches the blade upward with spin, and Flying fires it
            // forward. Any other state ignores the tap.
            if (m_chopTime == ChopTime.Wait)
            {
                //砍怪物的刀开始飞
                m_player.ChopAddForce();
                //开始砍的状态
                m_chopTime = ChopTime.Flying;
            }else if (m_chopTime == ChopTime.Flying)
            {
                m_player.ChopFly();
                m_chopTime = ChopTime.Shotting_noKill;
            }
        }

        /// <summary>
        /// With IsDead true the blade is put back but the state stays PlayerDead, so no further
        /// throw can start.
        /// </summary>
        public void Reset(bool IsDead)
        {
            m_player.ResetChop();
            if (!IsDead)
            {
                m_chopTime = ChopTime.Wait;
            }
        }

        public void ChangeChopPlace(bool IsCenter)
        {
            m_player.CreateNewChopPos(IsCenter);
        }

        private class Chop
        {
            public Transform chop;  //砍怪物的刀
            private Transform chop_child;
            private Rigidbody2D chopRb;
            private Vector3 m_vec_chopPos;
            public Chop()
            {
                chop = GameObjPool.Inst().CreateObjSync(chopPrefab).transform;
                chopRb = chop.GetComponent<Rigidbody2D>();
                chop_child = chop.Find("child");
                // CreateNewChopPos must run before ResetChop, because ResetChop moves the blade to
                // the stored position.
                ShowChild(false);
                CreateNewChopPos(false);
                ResetChop();
            }
            //飞出阶段
            public void ChopFly()
            {
                //重置刚体的各种属性
                chopRb.velocity = Vector3.zero;
                // Clearing velocity and spin before the impulse makes the blade travel along its
                // current facing, since AddRelativeForce works in local space.
                chopRb.angularVelocity = 0;
                ShowChild(false);
                //给刀用向前的一个力
                chopRb.AddRelativeForce(new Vector2(0, chopRbAddRelativeForce), ForceMode2D.Impulse);
            }

            //砍怪物准备优阶段
            public void ChopAddForce()
            {
                //显示特效
                ShowChild(true);
                //重置刚体的属性
                chopRb.velocity = Vector3.zero;
                //如果是运动学属性就不能有力，否则会报错，所以改为false
                chopRb.isKinematic = false;
                //给刀向上的力
                chopRb.AddForce(new Vector3(0, chopRbAddForce, 0), ForceMode2D.Impulse);
                //给刀一个角速度
                chopRb.angularVelocity = chopRbAngularVelocity;
            }

            private void ShowChild(bool show)
            {
                chop_child.ShowHide(show);
            }

            public void CreateNewChopPos(bool IsCenter)
            {
                // For example, IsCenter false with a random x of 2.3 gives (2.3, -7.37, 0);
                // IsCenter true gives (0, -7.37, 0).
                m_vec_chopPos = vec_chopStartVec_y + (IsCenter? Vector3.zero:new Vector3(UnityEngine.Random.Range(vec_chopStartVec_x.x, vec_chopStartVec_x.y),0,0));
            }

            /// <summary>
            /// Leaves the body kinematic, so the blade holds still until ChopAddForce switches
            /// kinematic off.
            /// </summary>
            private void StopRb()
            {
                chopRb.velocity = Vector3.zero;
                chopRb.angularVelocity = 0;
                chopRb.isKinematic = true;
            }
            //初始化
            public void ResetChop()
            {
                chop.position = m_vec_chopPos;
                chop.rotation = Quaternion.Euler(vec_chopStartRot);
                ShowChild(false);
                StopRb();
            }

            public void Destory()
            {
                GameObjPool.Inst().DestroyObj(chop.gameObject);
            }
        }

        /// <summary>
        /// One falling monster; Time counts seconds since it was cut and is only advanced while it
        /// sits in the dying list.
        /// </summary>
        private class Apple
        {
            public float Time;
            public Transform apple;
            private Transform apple_alive;
            private Transform apple_dead;

            public Apple(Vector2 vec)
            {

                apple = GameObjPool.Inst().CreateObjSync(applePrefab).transform;
                apple.GetComponent<_PoolMarker>().__userDefineData = new ChopMonsterObj { type = ChopMonsterObj.Type.Monster };
                float randomX;
                // Rejection sampling: x values strictly inside the blade band are redrawn. The
                // band is 3 units wide inside the 12-unit spawn range, so the loop ends.
                do
                {
                    randomX = UnityEngine.Random.Range(vec_CreateWide.x, vec_CreateWide.y);
                }
                while (randomX < vec.y && randomX > vec.x);
                apple.position = new Vector3(randomX,
                UnityEngine.Random.Range(vec_CreateHigh.x, vec_CreateHigh.y), 0);
                apple_alive = apple.Find("apple");
                apple_dead = apple.Find("apple_dead");
                for (int i = 0;i<appleChildCount;i++)
                {
                    // Scatters each dead piece within ±0.5 units so every apple breaks apart
                    // differently.
                    apple_dead.GetChild(i).localPosition = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f),
                        UnityEngine.Random.Range(-0.5f, 0.5f), 0);
                }
                apple_alive.Show(false);
                apple_dead.Hide();
                Time = 0;
            }

            public void DestoryAnim()
            {
                apple_dead.Show(false);
                apple_alive.Hide();
                apple.GetComponent<_PoolMarker>().__userDefineData = new ChopMonsterObj { type = ChopMonsterObj.Type.Unknown };
            }

            public void Destory()
            {
                GameObjPool.Inst().DestroyObj(apple.gameObject);
            }
        }

        private class Boss
        {
            //生命值
            private int Life;

            //移动速度
            private float speed;

            //移动方向
            private bool isRight;

            private Transform boss;
            private Transform boss_alive;
            private Transform boss_dead;
            private Transform boss_life;
            /// <summary>
            /// Heart markers in index order; HideHearts uses their indexes to reflect lost lives.
            /// </summary>
            private List<Transform> hearts = new List<Transform>();
            public Boss()
            {
                boss = GameObjPool.Inst().CreateObjSync(bossPrefab).transform;
                boss.position = Vector3.zero;
                boss.GetComponent<_PoolMarker>().__userDefineData = new ChopMonsterObj { type = ChopMonsterObj.Type.Boss };
                boss_alive = boss.Find("boss");
                boss_dead = boss.Find("boss_dead");
                boss_life = boss.Find("life");
                for (int i = 0; i < bossChildCount; i++)
                {
                    boss_dead.GetChild(i).localPosition = new Vector3(UnityEngine.Random.Range(-1f,1f),
                        UnityEngine.Random.Range(-1.5f, 1.5f), 0);
                }
                boss_alive.Show(false);
                boss_dead.Hide();
                GetHearts();
                // The boss starts with bossLife.y (3) lives and dies on reaching bossLife.x (0).
                Life = (int)bossLife.y;
                speed = UnityEngine.Random.Range(BossMoveSpeed.x, BossMoveSpeed.y);
                isRight = true;
            }

            public void DestoryAnim()
            {
                boss_dead.Show(false);
                boss_alive.Hide();
                boss.GetComponent<_PoolMarker>().__userDefineData = new ChopMonsterObj { type = ChopMonsterObj.Type.Unknown };
            }

            private void HideHearts()
            {
                // Life outside 0 to 3 is ignored. Otherwise Show is called on the first bossLife.y
                // - Life markers, which GetHearts hid; for example, Life 1 shows markers 0 and 1.
                if (Life < bossLife.x || Life > bossLife.y)
                {
                    return;
                }
                for (int i = 0;i<bossLife.y - Life;i++)
                {
                    hearts[i].Show(false);
                }
            }

            private void GetHearts()
            {
                // Takes the first child of each of the first three children of "life", so that
                // object needs at least three children, each with a child of its own.
                for (int i = 0; i < bossLife.y; i++)
                {
                    Transform heart = boss_life.GetChild(i).GetChild(0);
                    heart.Hide();
                    hearts.Add(heart);
                }
            }

            //Boss的移动
            public void BossMove(Vector2 farLeft,Vector2 farRight)
            {
                // The boss is created at the origin, so the first call snaps it to (0, 10). After
                // that, its x is pushed back inside the limits, and it moves at its random speed
                // of 7 to 15 units per second.
                if (boss.position.y != farLeft.y)
                {
                    boss.position = new Vector3(0,farLeft.y,0);
                }
                if (boss.position.x < farLeft.x)
                {
                    isRight = true;
                }else if (boss.position.x > farRight.x)
                {
                    isRight = false;
                }
                boss.position = boss.position + new Vector3((isRight?1:-1) * (UnityEngine.Time.deltaTime * speed), 0, 0);
            }

            /// <summary>
            /// Spends one life and updates the hearts; it returns true once Life is 0 or below.
            /// </summary>
            public bool GetSurvival()
            {
                Life--;
                HideHearts();
                return Life <= bossLife.x ? true : false;
            }

            public void Destory()
            {
                GameObjPool.Inst().DestroyObj(boss.gameObject);
            }
        }
    }
}
