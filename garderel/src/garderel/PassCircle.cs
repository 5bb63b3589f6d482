/*
 * Runs a jump minigame: the player is launched from a start point along a fixed direction with a
 * force that grows with hold time, and apples launched along the same arc preview where the jump
 * would go. Each Scene is a pair of blocks centred on the peak of a randomly chosen arc; landing
 * on ground past the upper block scores and slides the next Scene in, while touching a block ends
 * the run. Outside code drives the timing through the public methods, and pool markers carry a
 * PassCircleObj tag so collision handlers can tell objects apart.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Util;

namespace garderel
{
    /// <summary>
    /// Tag stored in a pooled object's marker data; the trigger handlers switch on its type to tell
    /// blocks (Mountain), scene ground (Ground) and apples (Unknown) apart.
    /// </summary>
    internal class PassCircleObj : System.Object
    {
        public enum Type
        {
            Unknown,
            Mountain,
            Ground
        }

        public Type type = Type.Unknown;
        public int param = 2;
    }

    internal class PassCircle : IGameScene
    {
        /// <summary>
        /// A preview apple: launched at createTime with a force, it moves along the jump arc from
        /// the player's current start until appleExistenceTime passes.
        /// </summary>
        class Apple
        {
            public Transform appleTran = null;
            public float force;
            public float createTime;
            
            public Apple(float appleForce, float createAppleTime)
            {
                appleTran = Singleton<GameObjPool>.Inst().CreateObjSync(applePrefab, true).transform;
                // Tagged Unknown so the player's trigger takes no action on apples.
                appleTran.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj { type = PassCircleObj.Type.Unknown };
                appleTran.SetParent(m_dynamic);
                force = appleForce;
                createTime = createAppleTime;
            }

            public void Destroy()
            {
                Singleton<GameObjPool>.Inst().DestroyObj(appleTran.gameObject);
            }

        }

        private UnityEngine.Vector2 m_vecPlayerNow;
        /// <summary>
        /// Vertical offset added beyond the gap half-size when placing each block's centre.
        /// </summary>
        private const float HalfHighOfBlock = 8.64f;
        GameObject m_sceneGo;
        Scene m_sceneNow, m_sceneNext;

        /// <summary>
        /// Static so the nested Scene and Apple constructors can parent their objects under it; it
        /// holds the dynamic root of the most recently initialized PassCircle.
        /// </summary>
        static Transform m_dynamic;
        Transform m_player;
        Rigidbody2D m_playerRb;
        private static string applePrefab = "apple";
        private static string blockPrefab = "block";
        private static string passCircleScenePrefab = "passCircleScene";
        private const string sfx_say = "sfx_passcircle_frog_say";
        private const string sfx_dead = "sfx_passcircle_spring_bounce_heavy";
        
        class Scene
        {
            public Transform sceneTran = null;
            public GameObject blockUp = null;
            public GameObject blockDown = null;

            /// <summary>
            /// Places the upper block centre at peak.y + size + 8.64 and the lower at peak.y − size
            /// − 8.64; both are parented first, so moving sceneTran later moves them too.
            /// </summary>
            public Scene(float size, Vector2 peekPlace)
            {
                sceneTran = Singleton<GameObjPool>.Inst().CreateObjSync(passCircleScenePrefab, true).transform;
                sceneTran.SetParent(m_dynamic);
                sceneTran.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj
                {
                    type = PassCircleObj.Type.Ground,
                };
                sceneTran.transform.position = Vector3.zero;

                blockUp = Singleton<GameObjPool>.Inst().CreateObjSync(blockPrefab, true);
                blockDown = Singleton<GameObjPool>.Inst().CreateObjSync(blockPrefab, true);
                blockUp.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj { type = PassCircleObj.Type.Mountain };
                blockDown.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj { type = PassCircleObj.Type.Mountain };
                blockUp.transform.parent = sceneTran;
                blockDown.transform.parent = sceneTran;
                blockUp.transform.position = new Vector2(peekPlace.x, peekPlace.y + size + HalfHighOfBlock);
                blockDown.transform.position = new Vector2(peekPlace.x, peekPlace.y - size - HalfHighOfBlock);
            }

            public void Destroy()
            {
                Singleton<GameObjPool>.Inst().DestroyObj(blockUp);
                Singleton<GameObjPool>.Inst().DestroyObj(blockDown);
                Singleton<GameObjPool>.Inst().DestroyObj(sceneTran.gameObject);
            }
        }
        
        Action<bool> m_combatEnd;
        public float intervalCreateApple = 0.3f;//创建苹果间隔
        public float appleExistenceTime = 5f;//苹果存在时间
        /// <summary>
        /// Fixed launch point; a landing that does not clear a scene keeps the landing x but
        /// returns y to this height.
        /// </summary>
        private UnityEngine.Vector2 m_vecPlayerBegin = new UnityEngine.Vector2(-4.41f, -4.11f);

        /// <summary>
        /// Unit launch direction, about (0.371, 0.928) since |(1, 2.5)| ≈ 2.693.
        /// </summary>
        private UnityEngine.Vector2 TheForceDirection = new UnityEngine.Vector2(1f, 2.5f).normalized;
        private float m_lastCreateTime;
        Action m_openOperation;
        Action m_closeBoolStartGame;
        Action m_changeScene;
        Action<bool> m_addScore;

        List<Apple> m_apples = new List<Apple>();

        /// <summary>
        /// Range for a Scene's size, the half-gap between its blocks.
        /// </summary>
        public float  minIntervalHigh = 2.37f;

        public float maxIntervalHigh = 3.3f;

        /// <summary>
        /// Range of hold times fed to GetForce when picking a peak, giving forces from 9 to 16.8.
        /// </summary>
        public float numOfMinApple =0.5f;

        public float  numOfMaxApple = 1.8f;

        /// <summary>
        /// Apples that hit a block or the ground; they stop moving but stay until their lifetime
        /// ends.
        /// </summary>
        List<Apple> m_applesEffects = new List<Apple>();
        
        public override void Initialize(string mapRes, Action<bool> callbackEnd)
        {
            m_sceneGo = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes, true);
            m_dynamic = m_sceneGo.transform.Find("dynamic");
            m_player = m_dynamic.Find("@player");
            m_playerRb = m_player.GetComponent<Rigidbody2D>();
           
            // The next scene starts 14 units right; later ones are created at 28, and
            // ChangeSceneAnimation slides the current one to −28 and the next to 0.
            m_sceneNow = new Scene(UnityEngine.Random.Range(minIntervalHigh, maxIntervalHigh),PeekPlace());
            m_sceneNext = new Scene(UnityEngine.Random.Range(minIntervalHigh, maxIntervalHigh), PeekPlace());
            m_sceneNext.sceneTran.position = new Vector2(14f, 0f);
            m_vecPlayerNow = m_vecPlayerBegin;
            PlayerReset(m_vecPlayerBegin);
            m_lastCreateTime = 0.0f;
            m_addScore(false);
            m_openOperation();
            PlayerClose();
            var wrapper = m_player.GetComponent<CollisionWrapper>();
            if (wrapper == null)
            {
                wrapper = m_player.gameObject.AddComponent<CollisionWrapper>();
            }
            wrapper.onEnter.Add(OnTriggerEnter2D);
            m_combatEnd = callbackEnd;
        }

        public override void UnInitialize()
        {
            // Leaving a game that has not ended takes its scene away; the end (and its results) is left out.
            if (m_combatEnd != null)
            {
                EndGame();
                m_combatEnd = null;
            }
        }

        public void FrogSpeak()
        {
            Singleton<MusicManager>.Inst().PlaySound(sfx_say, UnityEngine.Random.Range(0.8f, 1.5f));
        }
        
        /// <summary>
        /// Stores the outside callbacks; this must run before Initialize, which calls
        /// m_addScore(false) and m_openOperation.
        /// </summary>
        public void ExtraInit(Action<bool> addGetScore, Action action, Action openOperation, Action changeScene)
        {
            m_addScore = addGetScore;
            m_closeBoolStartGame = action;
            m_openOperation = openOperation;
            m_changeScene = changeScene;
        }

        /// <summary>
        /// An apple hitting a block or the ground moves from m_apples to m_applesEffects, which
        /// stops its motion; hits on other apples are ignored. The backward search keeps RemoveAt
        /// from skipping entries.
        /// </summary>
        void AppleOnTriggerEnter2D(CollisionWrapper src, UnityEngine.Collider2D tgt)
        {
            var marker = tgt.GetComponent<_PoolMarker>();
            if (marker == null) return;

            var data = marker.__userDefineData as PassCircleObj;
            switch (data.type)
            {
                case PassCircleObj.Type.Unknown:
                    break;
                case PassCircleObj.Type.Mountain:
                    for (var i = m_apples.Count - 1; i >= 0; --i)
                    {
                        if (m_apples[i].appleTran == src.transform)
                        {
                            m_applesEffects.Add(m_apples[i]);
                            m_apples.RemoveAt(i);
                        }
                    }
                    break;
                case PassCircleObj.Type.Ground:
                    for (var i = m_apples.Count - 1; i >= 0; --i)
                    {
                        if (m_apples[i].appleTran == src.transform)
                        {
                            m_applesEffects.Add(m_apples[i]);
                            m_apples.RemoveAt(i);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// m_openOperation runs on every trigger, before the tag check. A block ends the run once,
        /// since m_combatEnd is cleared after the call. Ground compares the player's x with the
        /// current upper block: past it, the jump cleared the gap.
        /// </summary>
        void OnTriggerEnter2D(CollisionWrapper src, UnityEngine.Collider2D tgt)
        {
            m_openOperation();
            var marker = tgt.GetComponent<_PoolMarker>();
            if (marker == null) return;

            var data = marker.__userDefineData as PassCircleObj;
            switch (data.type)
            {
                case PassCircleObj.Type.Unknown:
                    break;
                case PassCircleObj.Type.Mountain:
                    Singleton<MusicManager>.Inst().PlaySound(sfx_dead, UnityEngine.Random.Range(0.8f, 1.5f));
                    if (m_combatEnd != null)
                    {
                        m_combatEnd(true);
                        m_combatEnd = null;
                    }
                    break;
                case PassCircleObj.Type.Ground:
                    // The next jump starts from the landing x at the start height.
                    m_vecPlayerNow = new UnityEngine.Vector2(m_player.position.x, m_vecPlayerBegin.y);
                    if (m_sceneNow.blockUp.transform.position.x < m_player.position.x)
                    {
                        m_vecPlayerNow = m_vecPlayerBegin;
                        m_addScore(true);
                        m_closeBoolStartGame();
                        m_changeScene();
                        ChangeSceneAnimation();
                    }
                    else
                    {
                        m_closeBoolStartGame();
                        PlayerReset(m_vecPlayerNow);
                    }
                    break;
            }
        }

        /// <summary>
        /// Force grows linearly from 6 at time 0 to 18 at time 2 and stays there; negative times
        /// give 6. Example: 1 second gives 6 + 6 = 12.
        /// </summary>
        public float GetForce(float time)
        {
            if (time < 0)
            { 
                return 6;
            }
            else if (time >= 0 && time <= 2)
            {
                return 6 + time * 6;
            }
            else
            {
                return 18;
            }
        }
        
        /// <summary>
        /// Projectile position with gravity 10: start + dir × force × t − (0, 5t²). Example: force
        /// 12 gives a launch velocity of about (4.46, 11.14).
        /// </summary>
        public UnityEngine.Vector2 GetPos(UnityEngine.Vector2 start, float t, float force)
        {
            return start + TheForceDirection * force * t - new UnityEngine.Vector2(0, 10) * 0.5f * t * t;
        }

        /// <summary>
        /// Creates at most one apple per intervalCreateApple; its force comes from the time since
        /// startTime, so later apples trace arcs of greater force until it caps at 18.
        /// </summary>
        public void CreateApple(float startTime, float nowTime)
        {
            if (nowTime - m_lastCreateTime > intervalCreateApple)
            {
                var apple = new Apple(GetForce(nowTime - startTime), nowTime);
                var wrapper = apple.appleTran.GetComponent<CollisionWrapper>();
                if (wrapper == null)
                {
                    wrapper = apple.appleTran.gameObject.AddComponent<CollisionWrapper>();
                }
                wrapper.onEnter.Add(AppleOnTriggerEnter2D);
                m_apples.Add(apple);
                m_lastCreateTime = nowTime;
            }
        }

        /// <summary>
        /// Removes the apple from m_apples, if present, and returns it to the pool.
        /// </summary>
        void DestoryApple(Apple apple)
        {
                m_apples.Remove(apple);
                apple.Destroy();
        }

        /// <summary>
        /// Both lists are walked backwards so removal does not skip entries; live apples are placed
        /// on their arc each call, while m_applesEffects entries are only checked for expiry.
        /// </summary>
        public void AllAppleParabolicMotion(float nowTime)
        {
            for (var i = m_apples.Count - 1; i >= 0; --i)
            {
                if (nowTime - m_apples[i].createTime >= appleExistenceTime)
                {
                    var apple = m_apples[i];
                    m_apples.RemoveAt(i);
                    DestoryApple(apple);
                }
                else
                {
                    OneAppleParabolic(m_apples[i], m_player.position, nowTime);
                }
                
            }

            for (var i = m_applesEffects.Count - 1; i >= 0; --i)
            {
                if (nowTime - m_applesEffects[i].createTime >= appleExistenceTime)
                {
                    var apple = m_applesEffects[i];
                    m_applesEffects.RemoveAt(i);
                    DestoryApple(apple);
                }
            }
        }

        void OneAppleParabolic(Apple apple, Vector2 playerPlace, float now)
        {
            // Time since the apple's creation is the arc parameter and the start is the player's
            // current launch point, so apples preview the arc from wherever the player now stands.
            apple.appleTran.position = GetPos(m_vecPlayerNow, now - apple.createTime, apple.force);
        }

        /// <summary>
        /// Kinematic with zero velocity: physics no longer moves the player, so PlayerMove and the
        /// tweens set its position.
        /// </summary>
        void PlayerClose()
        {
            m_playerRb.velocity = Vector3.zero;
            m_playerRb.angularVelocity = 0f;
            m_playerRb.isKinematic = true;
        }

        void PlayerReset(UnityEngine.Vector2 vec)
        {
            m_player.position = vec;
            m_player.rotation = Quaternion.Euler(Vector3.zero);
        }

        /// <summary>
        /// nowTime is used directly as the arc parameter from m_vecPlayerNow.
        /// </summary>
        public void PlayerMove(float nowTime, float force)
        {
            m_player.position = GetPos(m_vecPlayerNow, nowTime, force);
        }

        /// <summary>
        /// Peak of a random arc from the start, reached at t = vy / 10. Example: force 12 gives vy
        /// ≈ 11.14, t ≈ 1.114, and a peak near (0.56, 2.10).
        /// </summary>
        Vector2 PeekPlace()
        {
            var force = GetForce(UnityEngine.Random.Range(numOfMinApple, numOfMaxApple));
            var velocity = TheForceDirection * force;
            return GetPos(m_vecPlayerBegin, velocity.y / 10, force);
        }

        public void DestoryListApple()
        {
            for (var i = m_apples.Count - 1; i >= 0; --i)
            {
                DestoryApple(m_apples[i]);
            }
            m_apples.Clear();
            for (var i = m_applesEffects.Count - 1; i >= 0; --i)
            {
                DestoryApple(m_applesEffects[i]);
            }
            m_applesEffects.Clear();
        }

        /// <summary>
        /// The player drops to the start height in 0.3 s and returns to start x in 0.7 s, while the
        /// current scene slides to −28 and the next to 0 over the same 0.7 s.
        /// </summary>
        void ChangeSceneAnimation()
        {
            m_player.DOMoveY(m_vecPlayerBegin.y, 0.3f);
            m_player.DOMoveX(m_vecPlayerBegin.x, 0.7f);
            m_sceneNow.sceneTran.DOMoveX(-28f ,0.7f);
            m_sceneNext.sceneTran.DOMoveX(0f, 0.7f);
        }

        /// <summary>
        /// Returns false once the slide has brought the next scene to x 0 or below, true while it
        /// is still on its way.
        /// </summary>
        public bool DetectionChangeScene()
        {
            if (m_sceneNext.sceneTran.position.x <= 0)
            {
                return false;
            }
            return true;
        }
        
        public void EndPlayerAnimation()
        {
            m_player.DOMoveY(-4f, 0.5f);
        }

        /// <summary>
        /// Promotes the next scene, creates a new one 28 units right, and returns the old one, by
        /// then at −28, to the pool.
        /// </summary>
        public void ChangeScene()
        {
            var oldScene = m_sceneNow;
            m_sceneNow = m_sceneNext;
            m_sceneNext = new Scene(UnityEngine.Random.Range(minIntervalHigh, maxIntervalHigh),
                PeekPlace());
            m_sceneNext.sceneTran.position = new Vector2(28f, 0f);
            oldScene.Destroy();
        }

        /// <summary>
        /// Returns both scenes, the apples in m_apples and the map root to the pool.
        /// </summary>
        public void EndGame()
        {
            m_sceneNow.Destroy();
            m_sceneNext.Destroy();
            for (var index = 0; index < m_apples.Count; ++index)
            {
                m_apples[index].Destroy();
            }
            m_apples.Clear();
            Singleton<GameObjPool>.Inst().DestroyObj(m_sceneGo);
        }
    }
}
