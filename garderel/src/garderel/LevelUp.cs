/*
 * Runs a vertical flight minigame in which a Player spends coins to climb, while trap sections are
 * streamed in above and below it as it moves. Each OnUpdate first advances the Player, then adds
 * Road sections until at least 3×MapSize of track lies on each side of its height, drops sections
 * left behind in the direction of travel, and centres the camera on it. The Player is a small
 * state machine: None until OnPrepared, Flying while coins last, Morphing above the first YWin
 * height and Succeed above the second, with Failed when coins run out. Initialize saves the camera
 * that UnInitialize restores, so the two must be paired.
 */
using UnityEngine;
using config;
using Util;
using System;
using System.Collections.Generic;

namespace garderel
{
    public class LevelUp : IGameScene
    {
        /// <summary>
        /// Animator state names passed to Animator.Play; each must match a state in the player
        /// prefab's controller.
        /// </summary>
        private const string idle = @"humanAvatar_idle";
        private const string fly = @"humanAvatar_fly";
        private const string fail = @"humanAvatar_fail";
        private const string win = @"humanAvatar_win";
        private const string morph = @"humanAvatar_morph";
        private const string thunder = @"thunder";
        /// <summary>
        /// Sound and effect names for a thunder hit; OnCollision checks each for emptiness before
        /// playing, so setting one to an empty string silences it.
        /// </summary>
        private const string hurtFx = @"hurt_thunder";
        private const string hurtAudio = @"spankface";
        private const string hurtAudio1 = @"hurt_male";
        /// <summary>
        /// Scales the per-second spend: Update takes deltaCoin × dt × coinSpeed coins, so deltaCoin
        /// 0.5 at dt 0.02 costs exactly 1 coin.
        /// </summary>
        private const int coinSpeed = 100;
        /// <summary>
        /// Turns the spend rate into upward acceleration; against the fixed pull of 10, a deltaCoin
        /// above 0.4 (0.4 × 25 = 10) is needed to gain speed from rest.
        /// </summary>
        private const float coinYSpeedFactor = 25f;
        private const float xSpeedFactor = 5f;
        private const float rotateFactor = 3f;
        /// <summary>
        /// Coins added to the pending spend on each thunder hit and taken on the next Flying
        /// update.
        /// </summary>
        private const int thunderDamage = 1000;
        /// <summary>
        /// Coefficient of the cubic drag term 0.001 × yV³; with deltaCoin 1 the net pull 25 − 10 =
        /// 15 balances drag near yV ≈ 24.7, since 24.7³ ≈ 15000.
        /// </summary>
        private const float fraction = 0.001f;

        /// <summary>
        /// Serves both as the coin count above which the talk bubble is shown and as the 0–100
        /// scale of the percentage used to pick its text.
        /// </summary>
        private const int ShouldTalkCoin = 100;

        /// <summary>
        /// Trap prefabs per Road: the first five are picked at random for the middle stretch, and
        /// the last two are fixed for the morph and win stretches, so their order matters.
        /// </summary>
        static string[] traps = {
            @"levelup_0",
            @"levelup_1",
            @"levelup_2",
            @"levelup_3",
            @"levelup_4",
            @"levelup_morph",
            @"levelup_win",
        };
        /// <summary>
        /// One of these is played at a random pitch per hit; OnCollision draws the index from 0..2,
        /// so adding entries also needs that range widened.
        /// </summary>
        static string[] hurtElectic = {
            @"hurt_electric0",
            @"hurt_electric1",
            @"hurt_electric2",
        };
        /// <summary>
        /// Heights at which Flying turns into Morphing and Morphing into Succeed; Road.Create also
        /// uses them to choose each section's trap stretch.
        /// </summary>
        static float[] YWin = { 300f, 400f };
        /// <summary>
        /// Horizontal bounds the player position is clamped to on every update.
        /// </summary>
        static float xMin = -5f, xMax = 5f;

        GameObject m_go;
        Transform m_sceneRoot;
        /// <summary>
        /// Loaded sections ordered from bottom (First) to top (Last); m_displaySize holds the
        /// lowest and highest edge they cover.
        /// </summary>
        LinkedList<Road> m_roads = new LinkedList<Road>();
        Player m_player;
        Size m_displaySize;
        /// <summary>
        /// Runs the Player's hit-flash coroutine.
        /// </summary>
        CoroutineHelper m_cor = new CoroutineHelper();
        /// <summary>
        /// Invoked by Player.Update: false when coins run out, true after passing the second YWin
        /// height.
        /// </summary>
        Action<bool> m_callbackEnd;

        public enum Direction
        {
            None = 0,
            Left,
            Right,
        }

        /// <summary>
        /// Read-only view of the player for outside code: its remaining coin range and its height.
        /// </summary>
        public interface IPlayer
        {
            RangeValue coin { get; }
            float y { get; }
        }

        public IPlayer player { get { return m_player; } }

        private TransBackUp m_transBackUp;

        /// <summary>
        /// Loads the map, finds the trap root and player under fixed child paths, and calls
        /// OnUpdate(0) so sections around the start exist before the first frame; the Player is
        /// still in state None then, so it does not move.
        /// </summary>
        public override void Initialize(string mapRes, Action<bool> callbackEnd)
        {
            m_transBackUp = Singleton<CameraControl>.Inst().SaveCamera(null);
            m_go = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes, true);
            m_go.transform.localPosition = Vector3.zero;
            m_callbackEnd = callbackEnd;
            // Both edges start at 0, the player's starting height, so the first OnUpdate builds
            // outward from there.
            m_displaySize = new Size();
            m_sceneRoot = m_go.transform.Find(@"dynamic/@start/@traps");
            m_player = new Player(m_go.transform.Find(@"dynamic/@start/@player"), this);

            OnUpdate(0f);
        }

        /// <summary>
        /// Restores sprite colours, returns every loaded section and the map to the pool, and puts
        /// back the camera saved in Initialize.
        /// </summary>
        public override void UnInitialize()
        {
            m_player.Reset();
            for (var it = m_roads.First; it != null; it = it.Next)
            {
                it.Value.Destroy();
            }
            m_roads.Clear();
            Singleton<CameraControl>.Inst().RestoreCamera(m_transBackUp, null);
            Singleton<GameObjPool>.Inst().DestroyObj(m_go);
        }

        /// <summary>
        /// Switches the Player to Flying; before this call Update leaves it at rest.
        /// </summary>
        public override void OnPrepared()
        {
            m_player.SetPrepare();
        }

        /// <summary>
        /// Trace from the start: with both edges and the player at 0, the first loop adds a section
        /// centred on 0; being below 4×MapSize it loads no trap and keeps height 4×MapSize, so min
        /// drops to −4×MapSize and the loop ends.
        /// </summary>
        public void OnUpdate(float dt)
        {
            m_player.Update(dt);
            while (m_player.y - m_displaySize.min < MapSize * 3f)
            {
                // Each new section is centred on the current edge, and the edge then moves by its
                // full height, which is its CollisionParam width once a trap is loaded.
                var first = new Road();
                m_roads.AddFirst(first);
                first.Create(m_sceneRoot, m_displaySize.min);
                m_displaySize.min -= first.yMax - first.yMin;
            }
            while (m_displaySize.max - m_player.y < MapSize * 3f)
            {
                var last = new Road();
                m_roads.AddLast(last);
                last.Create(m_sceneRoot, m_displaySize.max);
                m_displaySize.max += last.yMax - last.yMin;
            }

            // Sections are removed only on the side the player is leaving: more than 6×MapSize
            // below when rising, more than 4×MapSize above when falling; at zero vertical speed
            // nothing is removed.
            if (m_player.yV > 0f)
            {
                var it = m_roads.First;
                while (it != null)
                {
                    // The next node is read before Remove so the walk survives it; the test does
                    // not depend on the node and only shrinks as min rises, so sections go from
                    // the bottom until the gap is 6×MapSize or less.
                    var todel = it;
                    it = it.Next;
                    if (m_player.y - m_displaySize.min > MapSize * 6f)
                    {
                        var r = todel.Value;
                        m_displaySize.min += r.yMax - r.yMin;
                        r.Destroy();
                        m_roads.Remove(todel);
                    }
                }
            }
            else if (m_player.yV < 0f)
            {
                var it = m_roads.Last;
                while (it != null)
                {
                    var todel = it;
                    it = it.Previous;
                    if (m_displaySize.max - m_player.y > MapSize * 4f)
                    {
                        var r = todel.Value;
                        m_displaySize.max -= r.yMax - r.yMin;
                        r.Destroy();
                        m_roads.Remove(todel);
                    }
                }
            }

            // The camera follows only the player's height; x stays 0 and z is the one saved in
            // Initialize.
            Singleton<CameraControl>.Inst().SetPosition(new Vector3(0f, m_player.y, m_transBackUp.position.z));
        }

        public void Doggle(Direction dir)
        {
            m_player.SetDir(dir);
        }

        public void SetCoin(float deltaCoin)
        {
            m_player.SetCoin(deltaCoin);
        }

        public void PlayerDie()
        {
        }

        /// <summary>
        /// One vertical section of track, centred at y with height m_h.
        /// </summary>
        class Road
        {
            GameObject go;
            float m_y;
            float m_h;

            public float y { get { return m_y; } }
            public float yMin { get { return m_y - m_h * 0.5f; } }
            public float yMax { get { return m_y + m_h * 0.5f; } }

            /// <summary>
            /// Chooses the trap by centre height: below m_h none; below YWin[0] − m_h a random one
            /// of traps[0..4], since integer Random.Range excludes its upper bound; below YWin[1] −
            /// m_h the morph trap; else the win trap. With m_h taken as 40, a centre at 200 gets a
            /// random trap, 300 the morph trap, 380 the win trap.
            /// </summary>
            public void Create(Transform root, float y)
            {
                m_h = IGameScene.MapSize * 4f;
                m_y = y;
                string path = string.Empty;
                if (y < m_h)
                {
                }
                else if (y < YWin[0] - m_h)
                {
                    path = traps[UnityEngine.Random.Range(0, traps.Length - 2)];
                }
                else if (y < YWin[1] - m_h)
                {
                    path = traps[traps.Length - 2];
                }
                else
                {
                    path = traps[traps.Length - 1];
                }
                if (!string.IsNullOrEmpty(path))
                {
                    go = Singleton<GameObjPool>.Inst().CreateObjSync(path, true);
                    go.transform.OnlyAttach(root);
                    go.transform.localPosition = new Vector3(0f, m_y, 0f);
                    // The loaded prefab's CollisionParam width replaces the default height, so
                    // OnUpdate's edge bookkeeping follows the actual trap size.
                    m_h = go.GetComponent<CollisionParam>().width;
                }
            }

            /// <summary>
            /// Returns the trap to the pool if one was loaded; empty sections have nothing to
            /// release.
            /// </summary>
            public virtual void Destroy()
            {
                if (go != null)
                {
                    Singleton<GameObjPool>.Inst().DestroyObj(go);
                    go = null;
                }
            }
        }

        class Size
        {
            public float min;
            public float max;
        }
        
        class Player : IPlayer
        {
            class TV
            {
                /// <summary>
                /// One talk-bubble entry: the text to show once the remaining-coin percentage
                /// reaches pvalue.
                /// </summary>
                public int pvalue;
                public string txt;
            }
            
            Transform m_root;
            LevelUp m_map;
            Direction m_direction;
            /// <summary>
            /// Spend rate set through SetCoin; it drives both the coin cost and the upward thrust.
            /// </summary>
            float m_deltaCoin;
            /// <summary>
            /// Coins owed from thunder hits, added to the spend on the next Flying update and then
            /// cleared.
            /// </summary>
            int m_thunderDamage;
            RangeValue m_coinTotal;
            /// <summary>
            /// Fractional spend carried between updates so slow rates still cost whole coins over
            /// time; only its floor is taken from the total.
            /// </summary>
            float m_accumCoin;
            
            Animator m_animator;
            SpriteRenderer[] m_sprites;
            Color[] m_defaultColors;
            Transform m_succeed;
            Transform m_holy;
            Transform m_talkHp;
            TV[] m_hpValues;

            enum State
            {
                None,
                Failed,
                Flying,
                Morphing,
                Succeed,
            }

            State m_state;

            float m_xV;
            float m_yV;

            public float x { get { return m_root.localPosition.x; } }
            public float y { get { return m_root.localPosition.y; } }
            public float xV { get { return m_xV; } }
            public float yV { get { return m_yV; } }

            public RangeValue coin { get { return m_coinTotal; } }

            TextMesh m_talkTxt;

            public Player(Transform root, LevelUp map)
            {
                m_root = root;
                m_map = map;
                m_direction = Direction.None;
                m_deltaCoin = 0f;
                m_thunderDamage = 0;
                m_accumCoin = 0f;
                // Current and max both start at the player's coin count, so the talk percentage
                // starts at 100.
                m_coinTotal = new RangeValue(HSingleton<PlayerModule>.Inst().coin, HSingleton<PlayerModule>.Inst().coin);
                m_state = State.None;
                m_root.localPosition = Vector3.zero;
                m_root.localRotation = Quaternion.identity;
                m_xV = 0f;
                m_yV = 0f;

                // Collisions arrive through CollisionWrapper.onEnter; the component is added when
                // the prefab lacks it.
                var wrapper = root.GetComponent<CollisionWrapper>();
                if (wrapper == null)
                {
                    wrapper = root.gameObject.AddComponent<CollisionWrapper>();
                }
                wrapper.onEnter.Add(OnCollision);

                m_animator = root.GetComponentInChildren<Animator>(true);
                m_succeed = root.Find("@succeed");
                m_holy = root.Find("@holy");
                m_talkHp = root.Find("@talkHp");
                m_talkTxt = m_talkHp.GetComponentInChildren<TextMesh>(true);
                // Talk texts are parsed from a configured string; Update takes the first entry in
                // array order whose pvalue does not exceed the percentage, so order decides which
                // text wins when several match.
                m_hpValues = (TV[])UserDefineFormatParser.ConvertToArray(typeof(TV[]), CodeStr.StrValue(ClientErrorCode.LevelUp_TalkHp));

                // Starting colours are kept per sprite so Reset can undo the thunder flash.
                m_sprites = root.GetComponentsInChildren<SpriteRenderer>(true);
                m_defaultColors = new UnityEngine.Color[m_sprites.Length];
                for (var i = 0; i < m_defaultColors.Length; ++i)
                {
                    m_defaultColors[i] = m_sprites[i].color;
                }

                m_animator.Play(idle);

                // The bubble appears only for players with more than ShouldTalkCoin coins.
                m_talkHp.ShowHide(m_coinTotal.max > ShouldTalkCoin);
                m_succeed.Hide();
                m_holy.Show();

                Reset();
            }

            public void Reset()
            {
                for(var i = 0; i < m_sprites.Length; ++i)
                {
                    m_sprites[i].color = m_defaultColors[i];
                }
            }

            public void SetPrepare()
            {
                m_state = State.Flying;
                m_animator.Play(fly);
            }

            public void SetDir(Direction dir)
            {
                m_direction = dir;
            }

            public void SetCoin(float deltaCoin)
            {
                m_deltaCoin = deltaCoin;
            }

            /// <summary>
            /// Only colliders under a LevelUpThunderCloud count; the damage is not spent here but
            /// added to m_thunderDamage for the next Flying update.
            /// </summary>
            void OnCollision(CollisionWrapper wrapper, Collider2D target)
            {
                var thunder = target.GetComponentInParent<LevelUpThunderCloud>();
                if (thunder)
                {
                    m_thunderDamage += thunderDamage;
                    if (!string.IsNullOrEmpty(hurtAudio)) Singleton<MusicManager>.Inst().PlaySound(hurtAudio, 1f);
                    if (!string.IsNullOrEmpty(hurtAudio1)) Singleton<MusicManager>.Inst().PlaySound(hurtAudio1, 1f);
                    {
                        int i = UnityEngine.Random.Range(0, 3);
                        float pitch = UnityEngine.Random.Range(1f, 1.5f);
                        if (!string.IsNullOrEmpty(hurtElectic[i])) Singleton<MusicManager>.Inst().PlaySound(hurtElectic[i], pitch);
                    }
                    if (!string.IsNullOrEmpty(hurtFx)) FXControl.CombatAutoDestroy(hurtFx, target.transform.position, 1f);
                    m_map.m_cor.StartCoroutine(ThunderHurt());
                    
                }
            }

            /// <summary>
            /// Drops each RGB channel by 1 with alpha unchanged, turning sprites with channels in
            /// 0..1 black for one second before Reset restores the saved colours.
            /// </summary>
            System.Collections.IEnumerator ThunderHurt()
            {
                for (var i = 0; i < m_sprites.Length; ++i)
                {
                    m_sprites[i].color = m_defaultColors[i] - new Color(1f, 1f, 1f, 0f);
                }

                yield return WaitSeconds.Delay(1f);

                Reset();
            }

            /// <summary>
            /// The first switch sets velocity from the state, then the position is moved and
            /// clamped, and the second switch checks for crossing a YWin height using the heights
            /// before and after the step; None and Succeed return before any movement.
            /// </summary>
            public void Update(float dt)
            {
                switch(m_state)
                {
                    case State.None:
                    case State.Succeed:
                        return;
                    case State.Flying:
                        // Example: deltaCoin 0.3 at dt 0.02 adds 0.6, so nothing is taken; the
                        // next frame brings it to 1.2, so 1 coin is taken and 0.2 carried.
                        m_accumCoin += m_deltaCoin * dt * coinSpeed + m_thunderDamage;
                        m_thunderDamage = 0;
                        var delta = Mathf.FloorToInt(m_accumCoin);
                        m_coinTotal.current -= delta;
                        m_accumCoin -= delta;
                        // Thrust is 25 × deltaCoin against 10 plus cubic drag; xV is reset each
                        // frame, so steering lasts only while a direction is set.
                        if(m_coinTotal.current > 0)
                        {
                            m_yV += (m_deltaCoin * coinYSpeedFactor - (10f + fraction * m_yV * m_yV * m_yV)) * dt;
                            m_xV = 0f;
                            switch (m_direction)
                            {
                                case Direction.Left:
                                    m_xV = -xSpeedFactor;
                                    break;
                                case Direction.Right:
                                    m_xV = xSpeedFactor;
                                    break;
                            }
                        }
                        else
                        {
                            // Coins exhausted: the state change to Failed keeps this branch and
                            // its callback from running again.
                            m_yV += -(10f + fraction * m_yV * m_yV * m_yV) * dt;
                            m_state = State.Failed;
                            m_animator.Play(fail);
                            if (m_map.m_callbackEnd != null)
                            {
                                m_map.m_callbackEnd(false);
                            }
                        }
                        break;
                    // Both speeds are left as they were, so the player coasts at the speed it had
                    // when it crossed YWin[0].
                    case State.Morphing:
                        break;
                    case State.Failed:
                        // A failed player falls under the pull of 10; with negative yV the cubic
                        // drag pushes up and caps the fall near 21.5, since 21.5³ ≈ 10000.
                        m_yV += -(10f + fraction * m_yV * m_yV * m_yV) * dt;
                        m_xV = 0f;
                        break;
                }
                var vec = new Vector3(m_xV, m_yV, 0f);
                var pos = m_root.localPosition;
                var vecNext = pos + vec * dt;
                if (vecNext.x < xMin) vecNext.x = xMin;
                if (vecNext.x > xMax) vecNext.x = xMax;
                // y is clamped at 0, so a falling player stops at the starting height.
                if (vecNext.y < 0f) vecNext.y = 0f;
                
                // Eases the player's up axis toward the direction of travel at rotateFactor per
                // second.
                m_root.up = Vector3.Lerp(m_root.up, vec.normalized, dt * rotateFactor);
                m_root.localPosition = vecNext;

                switch (m_state)
                {
                    case State.None:
                    case State.Succeed:
                        return;
                    case State.Flying:
                        // Crossing is tested between the old and new height, so each threshold
                        // triggers once even if a large step jumps past it.
                        if (pos.y < YWin[0] && vecNext.y >= YWin[0])
                        {
                            m_state = State.Morphing;
                            m_animator.Play(morph);
                            m_succeed.Show();
                        }
                        break;
                    case State.Morphing:
                        if (pos.y < YWin[1] && vecNext.y >= YWin[1])
                        {
                            m_state = State.Succeed;
                            m_animator.Play(win);
                            m_succeed.Hide();
                            m_holy.Hide();
                            if (m_map.m_callbackEnd != null)
                            {
                                m_map.m_callbackEnd(true);
                            }
                        }
                        break;
                    case State.Failed:
                        break;
                }

                if(m_coinTotal.max > ShouldTalkCoin)
                {
                    // Example: current 30 of max 200 gives p = 100 × 30 / 200 = 15.
                    var p = ShouldTalkCoin * m_coinTotal.current / m_coinTotal.max;
                    var r = Array.Find(m_hpValues, it => p >= it.pvalue);
                    if(r != null)
                    {
                        m_talkTxt.text = r.txt;
                    }
                }
            }
        }
    }
}
