/*
 * Runs a side-scrolling jump minigame in which a physics-driven player moves right at constant
 * speed while road pieces are laid ahead of it and removed behind it. Initialize loads the map,
 * builds the player and fills road ahead. OnUpdate is registered as a per-frame callback: it moves
 * the player, trims and extends the roads, and drags the camera and NPC to the furthest x reached.
 * Until openGame is set, the player body is frozen every frame. Touching a trap road calls the end
 * callback with true, and landings after jumps change the score and the NPC's text.
 */
using System.Collections.Generic;

namespace garderel {
    public class TripleJump : IGameScene {
        private const string running = "running";
        private const string jump = "rising";
        private const string floating = "inair";
        private const string falldown = "falling";
        /// <summary>
        /// Jump does nothing once m_counter reaches this cap, and a landing resets the counter to
        /// 0.
        /// </summary>
        private const int TRIPLE = 3; // 跳跃次数

        private UnityEngine.GameObject m_go;
        private UnityEngine.Transform m_sceneRoot;
        private UnityEngine.Transform m_sceneArt;
        private UnityEngine.Transform m_front_1;
        private UnityEngine.Transform m_front_2;
        private UnityEngine.Transform m_back_1;
        private UnityEngine.Transform m_back_2;

        private Player m_player;
        /// <summary>
        /// Roads in left-to-right order: PlaceRoad appends at the right, and DestroyLeft removes
        /// from the front only.
        /// </summary>
        private LinkedList<IRoad> m_roads = new LinkedList<IRoad>();
        /// <summary>
        /// Largest player x seen so far; the camera, NPC and scene art follow this value, so they
        /// never move back left when the player does.
        /// </summary>
        private float m_xFurthest = 0f;

        public IPlayer player => m_player;
        /// <summary>
        /// Local x span covered by live roads: max is where the next road is centred, and min
        /// advances by each removed road's width.
        /// </summary>
        private Size m_displaySize;
        private float m_xNextTrapAt; // 下一个trap开始处x

        private System.Action<bool> m_callbackEnd;
        private TransBackUp m_transBackUp;

        private UnityEngine.Transform m_npc;
        private UnityEngine.TextMesh m_talkMesh;
        private static string roadBase = "tiling_road_base";
        private static string roadRoof = "tiling_road_roof";

        private const int TrapGroup = 3; // trap发出频率组

        /// <summary>
        /// Trap prefab names: index 0 is used only by RoadTrapSpec, and indexes 1 to 4 by
        /// RoadTrapNorm. The length 5 also sets the one-in-five odds of a special trap in
        /// CreateRight.
        /// </summary>
        private static string[] traps = "trap_0|trap_1|trap_2|trap_3|trap_4".Split('|');
        private static UnityEngine.Vector2 playerPos = new UnityEngine.Vector2(6f, 2f);
        private static float xPlayerVelocity = 8f;

        private static float yPlayerVelocity = 28f;
        private static float yGround = 0.1f;
        private static float yFloating = 2f;

        private const float frontSpeed = 3;
        private const float backSpeed = 1;

        /// <summary>
        /// Range for the random gap that CreateTrapAt adds to m_xNextTrapAt after each trap run;
        /// Random.Range on floats can return either end.
        /// </summary>
        private static float[] trapInterval = new float[] { 27f, 46f };

        /// <summary>
        /// Lower bound on the dot product of the player's up vector with world up for a landing to
        /// count as upright; 0.1 allows a tilt of up to about 84 degrees.
        /// </summary>
        private static float ValidStand = 0.1f;

        public bool openGame = false; // 是否打开游戏

        public override void Initialize(string mapRes, System.Action<bool> callbackEnd) {
            // The camera state saved here is restored in UnInitialize, and its y and z are reused
            // by OnUpdate for every camera position.
            m_transBackUp = CameraControl.Inst().SaveCamera();
            CameraControl.Inst().camera2d.orthographicSize = 13f;

            Util.TimerManager.Inst().onFrameUpdate.Add(OnUpdate);

            m_go = GameObjPool.Inst().CreateObjSync(mapRes);
            m_go.transform.localPosition = UnityEngine.Vector3.zero;
            m_sceneRoot = m_go.transform.Find("dynamic/@start");
            m_sceneArt = m_go.transform.Find("dynamic/@sceneArt");
            m_front_1 = m_sceneArt.Find("@front/@1");
            m_front_2 = m_sceneArt.Find("@front/@2");
            m_back_1 = m_sceneArt.Find("@back/@1");
            m_back_2 = m_sceneArt.Find("@back/@2");


            m_callbackEnd = callbackEnd;

            m_displaySize = new Size();
            m_player = new TripleJump.Player(this, m_go.transform.Find("dynamic/@player"), OnCollision);

            m_npc = m_go.transform.Find("dynamic/@followCamera");
            m_talkMesh = m_npc.GetComponentInChildren<UnityEngine.TextMesh>();

            // No trap can start before x = 2 * MapSize, so the opening stretch is plain road.
            m_xNextTrapAt = 2 * MapSize;
            CreateRight(2 * MapSize);
            m_sceneArt.position = new UnityEngine.Vector3(m_player.x, -8.46f, 0);
            // Set after setup so that the first OnUpdate takes the player's x as the furthest
            // point.
            m_xFurthest = System.Single.MinValue;
        }

        public override void UnInitialize() {
            foreach(var road in m_roads) {
                road.Destroy();
            }
            m_roads.Clear();

            Util.TimerManager.Inst().onFrameUpdate.Rmv(OnUpdate);
            CameraControl.Inst().RestoreCamera(m_transBackUp);
            GameObjPool.Inst().DestroyObj(m_go);
        }

        private void OnCollision(CollisionWrapper wrapper, UnityEngine.Collider2D target) {
            var param = target.GetComponent<CollisionParam>();
            // Only colliders carrying a CollisionParam whose value is a trap road end the game;
            // plain roads and other colliders are ignored.
            if (param) {
                var roadTrap = param.value as IRoadTrap;
                if (roadTrap != null) { // 撞到障碍物
                    m_callbackEnd(true);
                }
            }
        }

        private float CreateTrapAt() => UnityEngine.Random.Range(trapInterval[0], trapInterval[1]);

        private void DestroyLeft() {
            var now = m_roads.First;
            while (now != null) {
                var road = now.Value;
                // Right edge of the front road, computed from the span as min plus the road's
                // width; for example, min 0 and width 4 give 4. That edge becomes the new min when
                // the road is removed.
                float xMax = m_displaySize.min + (road.xMax - road.xMin);
                // A road is removed only once its edge lies more than 0.6 * MapSize behind the
                // player. The loop stops at the first road still in range.
                if (xMax < m_player.x - MapSize * 0.6f) {
                    road.Destroy();
                    m_roads.RemoveFirst();
                    m_displaySize.min = xMax;
                } else {
                    break;
                }
                now = m_roads.First;
            }
        }

        private void PlaceRoad(IRoad road) {
            m_roads.AddLast(road);
            // The road is centred at the current max, and max then grows by the road's width.
            road.Create(m_sceneRoot, m_displaySize.max);
            m_displaySize.max += (road.xMax - road.xMin);
        }

        private void CreateRight(float xMax) {
            // Keeps adding roads until the laid span reaches more than xMax past the player. Each
            // pass adds one plain road, one special trap or a group of normal traps.
            while (m_displaySize.max - m_player.x <= xMax) {
                if (m_displaySize.max < m_xNextTrapAt) { // 创建正常的
                    PlaceRoad(new RoadNorm());
                    continue;
                }
                // A trap run starts here, so the next one is scheduled a random 27 to 46 units
                // further on.
                m_xNextTrapAt += CreateTrapAt();

                // Range(0, 5) returns 0 to 4, so one run in five is a single special trap.
                if (UnityEngine.Random.Range(0, traps.Length) == 0) {
                    PlaceRoad(new RoadTrapSpec());
                    continue;
                }

                // Random.Range(0, 3) gives 0 to 2, so i starts at 1 to 3 and counts down to 0,
                // making a run of 2 to 4 normal traps; for example, a draw of 2 gives i = 3, 2, 1,
                // 0.
                for (int i = 1 + UnityEngine.Random.Range(0, TrapGroup); i >= 0; -- i) {
                    PlaceRoad(new RoadTrapNorm());
                }
            }
        }

        private void OnUpdate() {
            if (openGame) { // 打开游戏
                // The player moves first, so DestroyLeft and CreateRight work from this frame's x.
                m_player.Update(UnityEngine.Time.deltaTime);
                DestroyLeft();
                CreateRight(2 * MapSize);
            }
            else { // 还未开始游戏
                // Keeps the body still and kinematic every frame until openGame is set;
                // OpenPlayerRb makes it dynamic again.
                m_player.StopRb();
            }

            if (m_player.x > m_xFurthest) {
                m_xFurthest = m_player.x;
            }

            // The camera sits 3 units right of the furthest x and keeps its saved y and z; the NPC
            // copies only that x.
            var pos = new UnityEngine.Vector3(m_xFurthest + 3, m_transBackUp.position.y, m_transBackUp.position.z);
            CameraControl.Inst().SetPosition(pos);
            m_npc.position = new UnityEngine.Vector3(pos.x, m_npc.position.y, m_npc.position.z);
        }

        public void Jump() {
            m_player.Jump();
            MusicManager.Inst().PlaySound("tripleJump_player_click");
        }

        public void OpenPlayerRb() {
            m_player.OpenRb();
        }

        public void PlayerDie() {

        }

        /// <summary>
        /// Parallax for the background art: each call moves the back pair left by 1 unit and the
        /// front pair by 3 units per second of deltaTime, e.g. 0.05 and 0.15 for a 0.05 s frame. A
        /// tile that passes its left limit is moved back to the right, and the else branches let at
        /// most one tile per layer move in a call.
        /// </summary>
        public void MoveScene() {
            if (m_back_1.localPosition.x < -34) { // 中景
                m_back_1.localPosition = new UnityEngine.Vector3(24, -1, 0);
            }
            else if (m_back_2.localPosition.x < -60) {
                m_back_2.localPosition = new UnityEngine.Vector3(-4, -1, 0);
            }

            if (m_front_1.localPosition.x < -30) { // 前景
                m_front_1.localPosition = new UnityEngine.Vector3(22, 0, 0);
            }
            else if(m_front_2.localPosition.x < -59) {
                m_front_2.localPosition = new UnityEngine.Vector3(-8, 0, 0);
            }

            // The art root follows the furthest x, so the layer offsets stay relative to the
            // camera's forward progress.
            m_sceneArt.position = new UnityEngine.Vector3(m_xFurthest, -8.46f, 0);

            var pos = new UnityEngine.Vector3(UnityEngine.Time.deltaTime * -backSpeed, 0, 0);
            m_back_1.localPosition += pos;
            m_back_2.localPosition += pos;

            pos = new UnityEngine.Vector3(UnityEngine.Time.deltaTime * -frontSpeed, 0, 0);
            m_front_1.localPosition += pos;
            m_front_2.localPosition += pos;
        }

        // ---------------------------------------classes---------------------------------
        private abstract class IRoad {
            /// <summary>
            /// Every road keeps its CollisionParam, whose gameObject is the pooled object released
            /// in Destroy.
            /// </summary>
            private CollisionParam m_param;
            /// <summary>
            /// Centre x and width in scene-root local space; xMin and xMax are derived from them.
            /// </summary>
            private float m_x;
            private float m_w;

            public abstract void Create(UnityEngine.Transform root, float x);

            public float x => m_x;
            public float xMin => m_x - m_w * 0.5f;
            public float xMax => m_x + m_w * 0.5f;

            public virtual void Destroy() {
                GameObjPool.Inst().DestroyObj(m_param.gameObject);
            }

            /// <summary>
            /// Shared setup for every road: takes the prefab from the pool, adds a CollisionParam
            /// of width 0.1 if the prefab has none, and points its value at this road so that
            /// OnCollision can tell traps from plain roads. It then places the object at local (x,
            /// 0) under root.
            /// </summary>
            protected void DoCreate(string objRes, UnityEngine.Transform root, float x) {
                var obj = GameObjPool.Inst().CreateObjSync(objRes);
                m_param = obj.GetComponent<CollisionParam>();
                if (m_param == null) {
                    m_param = obj.AddComponent<CollisionParam>();
                    m_param.width = 0.1f;
                }
                m_param.value = this;
                m_x = x;
                m_w = m_param.width;
                Util.UnityHelper.OnlyAttach(obj.transform, root);
                obj.transform.localPosition = new UnityEngine.Vector3(m_x, 0, 0);
            }
        }

        private class RoadNorm : IRoad {
            private UnityEngine.GameObject roof;
            private bool m_touched;

            public override void Create(UnityEngine.Transform root, float x) {
                // m_touched is cleared at creation: an untouched roof goes back to the pool in
                // Destroy, a touched one is destroyed.
                m_touched = false;
                DoCreate(roadBase, root, x);
                // The roof is a second pooled object at the same x; m_param does not track it, so
                // Destroy releases it separately.
                roof = GameObjPool.Inst().CreateObjSync(roadRoof);
                Util.UnityHelper.OnlyAttach(roof.transform, root);
                roof.transform.localPosition = new UnityEngine.Vector3(x, 0, 0);
            }

            public override void Destroy() {
                base.Destroy();
                if (m_touched == false) {
                    GameObjPool.Inst().DestroyObj(roof);
                }
                else {
                    Util.UnityHelper.DestroyGameObjectNoUnInit(roof);
                }
            }

            public void TouchRoof(Player player) {
                m_touched = true;
            }
        }

        /// <summary>
        /// Marker base type: OnCollision ends the game for any road derived from it.
        /// </summary>
        private abstract class IRoadTrap : IRoad {
        }

        private class RoadTrapNorm : IRoadTrap {
            public override void Create(UnityEngine.Transform root, float x) {
                DoCreate(traps[UnityEngine.Random.Range(1, traps.Length)], root, x);
            }
        }

        private class RoadTrapSpec : IRoadTrap {
            public override void Create(UnityEngine.Transform root, float x) {
                DoCreate(traps[0], root, x);
            }
        }

        private class Size {
            public float min;
            public float max;
        }

        public interface IPlayer {
            int score { get; }
        }

        private class Player : IPlayer {
            public float x => m_p.x;
            public float y => m_p.y;
            public UnityEngine.Vector2 velocity => m_v;
            public int score => m_score;

            private TripleJump m_scene;
            private UnityEngine.Transform m_root;
            private FXSpriteAnim m_running;
            private FXSpriteAnim m_jumping;
            private FXSpriteAnim m_floating;
            private FXSpriteAnim m_falldown;
            private UnityEngine.Rigidbody2D m_rigidbody2D;

            private UnityEngine.Vector3 m_p;
            private UnityEngine.Vector3 m_v;
            private int m_counter;
            private string[] m_talks;
            private float m_dotHpTime;
            private int m_score;

            /// <summary>
            /// Starts at (6, 2) moving right at 8 units per second, with no pending jumps and a
            /// zero score. It hooks onCollision to the root's CollisionWrapper, adding one if
            /// missing, and picks the four animations from its children, inactive ones included, by
            /// exact name.
            /// </summary>
            public Player(TripleJump scene, UnityEngine.Transform root, System.Action<CollisionWrapper, UnityEngine.Collider2D> onCollision) {
                m_scene = scene;
                m_root = root;
                m_p = playerPos;
                m_v = new UnityEngine.Vector3(xPlayerVelocity, 0);
                m_counter = 0;
                m_score = 0;
                m_root.localPosition = m_p;
                m_root.rotation = UnityEngine.Quaternion.Euler(0, 0, 0);
                // Talk lines from the split text: indexes 0 to 2 are shown after landing from 1, 2
                // or 3 jumps, and lines from index 3 on are picked at random for a tilted landing.
                m_talks = CodeStr.StrValue(ClientErrorCode.TripleJump_Score).Split('|');

                var wrapper = root.GetComponent<CollisionWrapper>();
                if (wrapper == null) {
                    wrapper = root.gameObject.AddComponent<CollisionWrapper>();
                }
                wrapper.onEnter.Add(onCollision);
                var fxs = root.GetComponentsInChildren<FXSpriteAnim>(true);
                for (int i = 0; i < fxs.Length; ++i) {
                    switch(fxs[i].name) {
                    case running:
                        m_running = fxs[i];
                        break;
                    case jump:
                        m_jumping = fxs[i];
                        break;
                    case floating:
                        m_floating = fxs[i];
                        break;
                    case falldown:
                        m_falldown = fxs[i];
                        break;
                    }
                }
                m_rigidbody2D = m_root.GetComponent<UnityEngine.Rigidbody2D>();
                Display();
            }

            public void Jump() {
                // Each accepted jump clears the body's velocity, then applies an upward impulse of
                // 28 and a torque impulse of -4, so more jumps before landing add more spin.
                if (m_counter < TRIPLE) {
                    m_counter += 1;
                    m_rigidbody2D.velocity = UnityEngine.Vector2.zero;
                    m_rigidbody2D.AddForce(new UnityEngine.Vector2(0, yPlayerVelocity), UnityEngine.ForceMode2D.Impulse);
                    m_rigidbody2D.AddTorque(-4f, UnityEngine.ForceMode2D.Impulse);
                }
            }

            public void StopRb() {
                m_rigidbody2D.velocity = UnityEngine.Vector3.zero;
                m_rigidbody2D.angularVelocity = 0;
                m_rigidbody2D.isKinematic = true;
            }

            public void OpenRb() {
                m_rigidbody2D.isKinematic = false;
            }

            public void Update(float dt) {
                // The physics body sets y through the transform; x is advanced here by hand at 8
                // units per second, e.g. 0.4 for a dt of 0.05, and written back.
                m_p = m_root.localPosition;
                if (dt > 0) {
                    m_p.x += m_v.x * dt;
                    m_root.localPosition = m_p;
                    m_v.y = m_rigidbody2D.velocity.y;
                }

                // A landing is any frame in which the player is at or below y 0.1 while still
                // moving down.
                if (m_p.y <= yGround && m_v.y < 0) { 
                    var dot = UnityEngine.Vector3.Dot(m_rigidbody2D.transform.up, UnityEngine.Vector3.up);
                    // With jumps pending, an upright landing adds the jump count to the score, so
                    // 1, 2 or 3 jumps give 1, 2 or 3 points. A tilted landing scores nothing and
                    // shows a random line. The counter then resets.
                    if (m_counter > 0) {
                        if (dot > ValidStand) {
                            switch(m_counter) {
                            case 1:
                                m_scene.m_talkMesh.text = m_talks[0];
                                m_score += m_counter;
                                break;
                            case 2:
                                m_scene.m_talkMesh.text = m_talks[1];
                                m_score += m_counter;
                                break;
                            case 3:
                                m_scene.m_talkMesh.text = m_talks[2];
                                m_score += m_counter;
                                break;
                            default:
                                m_scene.m_talkMesh.text = m_talks[UnityEngine.Random.Range(3, m_talks.Length)];
                                break;
                            }
                        }
                        else {
                            m_scene.m_talkMesh.text = m_talks[UnityEngine.Random.Range(3, m_talks.Length)];
                        }
                        m_counter = 0;
                        MusicManager.Inst().PlaySound("player_smashOnRoof");
                    }
                    else { // dot Hp
                        // Lying tilted on the ground with no pending jump costs one point, at most
                        // once per second of game time.
                        if (UnityEngine.Time.time > m_dotHpTime + 1f && dot <= ValidStand) {
                            m_dotHpTime = UnityEngine.Time.time;
                            m_score -= 1;
                        }
                    }
                }

                Display();
            }

            /// <summary>
            /// Chooses the animation from height and vertical speed: running below 0.1, floating at
            /// 2 or above, and in between rising when v.y is positive and falling otherwise.
            /// </summary>
            private void Display() {
                Util.UnityHelper.ShowHide(m_running, m_p.y < yGround);
                Util.UnityHelper.ShowHide(m_floating, m_p.y >= yFloating);
                var rising = m_v.y > 0;
                Util.UnityHelper.ShowHide(m_jumping, m_p.y >= yGround && m_p.y < yFloating && rising);
                Util.UnityHelper.ShowHide(m_falldown, m_p.y >= yGround && m_p.y < yFloating && !rising);
            }
        }
    }
}
