/*
 * Runs a side-scrolling flapping scene: the player flies right while the camera and "@static"
 * layer follow, towers are added ahead and dropped behind, and ground layers scroll for parallax.
 * Each tower has a scoring collider tagged Ground and a deadly one tagged Mountain, stored in the
 * pool marker's user data; the floor check is also Mountain. OnTriggerEnter2D reads the tag and
 * reports through the callbacks set by GetAction, because Initialize does not keep callbackEnd.
 * Physics stays off until StartGame's move-in finishes. EndGame does the teardown, since
 * UnInitialize is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Util;

namespace garderel{
    class FlappyMan : IGameScene {
        /// <summary>
        /// The height above a tower's origin that the player must exceed for a pass to score.
        /// </summary>
        const float towerHighNum = 6.39f;
        /// <summary>
        /// Horizontal gap between towers, and also the distance behind the player at which a tower
        /// is dropped.
        /// </summary>
        const float towerSpace = 12f;
        const float playerSpeed = 7f;
        const float frontSpeed = 10f;
        const float backSpeed = 2f;
        /// <summary>
        /// Largest height change allowed between one tower and the next.
        /// </summary>
        const float towerCreateHigh = 3.7f;

        const string musicOfWow = "countDown_wow";
        const string musicOfPlayer = "flappyman_player_Qstyle";
        const string towerPrefab = "flappyman_tower";
        const string passColliderPrefab = "passCollider";
        const string notPassColliderPrefab = "notPassCollider";
        const string colliderCheckPrefab = "colliderCheck";

        /// <summary>
        /// x and y are the lower and upper bounds of a tower's height.
        /// </summary>
        static Vector2 towerHigh = new Vector2( -7.6f , 0 );
        static Vector2 playerStartPlace = new Vector2(-6.1f , 11.63f);
        static Vector2 towerStartPlace = new Vector2( 12 , 0  );

        class Tower {
            public Transform tower;
            Transform passCheck;
            Transform notPassCheck;

            /// <summary>
            /// Both check colliders sit at the tower's origin, with shapes from their prefabs. The
            /// type stored in each marker is what OnTriggerEnter2D branches on.
            /// </summary>
            public Tower(Transform parent , Vector2 vec) {
                tower = Singleton<GameObjPool>.Inst().CreateObjSync(towerPrefab).transform;
                passCheck = Singleton<GameObjPool>.Inst().CreateObjSync(passColliderPrefab).transform;
                passCheck.SetParent(tower);
                passCheck.localPosition = Vector3.zero;
                passCheck.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj(){
                    type = PassCircleObj.Type.Ground
                };

                notPassCheck = Singleton<GameObjPool>.Inst().CreateObjSync(notPassColliderPrefab).transform;
                notPassCheck.SetParent(tower);
                notPassCheck.localPosition = Vector3.zero;
                notPassCheck.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj(){
                    type = PassCircleObj.Type.Mountain
                };

                tower.position = vec;
                tower.SetParent(parent);
            }

            public void Destory() {
                Singleton<GameObjPool>.Inst().DestroyObj(passCheck.gameObject);
                Singleton<GameObjPool>.Inst().DestroyObj(notPassCheck.gameObject);
                Singleton<GameObjPool>.Inst().DestroyObj(tower.gameObject);
            }
        }

        GameObject m_scene;
        Transform m_dynamic;
        Transform m_player;
        Transform m_towersParent;
        Transform m_static;
        Transform m_playerBefore;
        Transform m_playerUI;
        Transform m_floorColliderCheck;

        Transform m_front_1;
        Transform m_front_2;
        Transform m_back_1;
        Transform m_back_2;

        /// <summary>
        /// The sequence of the current tilt, so its rotation tweens play one after another. A sequence
        /// takes no tweens once it plays, so each tilt kills the last one and starts a new sequence:
        /// tilts never overlap.
        /// </summary>
        DG.Tweening.Sequence m_dotweenSe = DG.Tweening.DOTween.Sequence();

        Rigidbody2D m_playerRb;

        /// <summary>
        /// Position of the next tower; CreateTower uses its x and then advances it by towerSpace.
        /// </summary>
        Vector2 m_vecRemember;

        bool m_addScore = false;
        /// <summary>
        /// While true, AddForce does nothing. PlayerDead sets it and StartGame clears it.
        /// </summary>
        bool m_stopPlay = false;
        bool m_isDead = false;

        /// <summary>
        /// Guards BeforeStartGame so its hint tweens are not started again while a cycle is still
        /// running.
        /// </summary>
        bool m_openUILoops = true;

        List<Tower> m_towers = new List<Tower>();

        //创建塔的特性
        float m_lastHigh;

        Action<bool> m_passAddScore;
        Action<bool> CoroutineEnd;

        public override void Initialize(string mapRes, Action<bool> callbackEnd) {

            m_scene = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes);
            m_scene.transform.localPosition = Vector3.zero;
            m_dynamic = m_scene.transform.Find("dynamic");
            m_player = m_dynamic.Find("@player");
            m_towersParent = m_dynamic.Find("@towers");
            m_static = m_dynamic.Find("@static");
            m_playerBefore = m_dynamic.Find("@boat/boat/@playerIdle");
            m_playerUI = m_playerBefore.Find("@Square");
            m_floorColliderCheck = Singleton<GameObjPool>.Inst().CreateObjSync(colliderCheckPrefab).transform;
            m_floorColliderCheck.SetParent(m_static);
            m_floorColliderCheck.localPosition = Vector3.zero;

            m_lastHigh = -5f;

            m_floorColliderCheck.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj(){
                type = PassCircleObj.Type.Mountain
            };

            m_playerRb = m_player.GetComponent<Rigidbody2D>();

            var playerColl = m_player.GetComponent<CollisionWrapper>();
            if ( playerColl == null ) {
                playerColl = m_player.gameObject.AddComponent<CollisionWrapper>();
            }
            playerColl.onEnter.Add( OnTriggerEnter2D );

            GetLoopsTrans();
            PlayerClose();

            // Towers start at x 12 and then follow at 24 and 36.
            m_vecRemember = towerStartPlace;
            CreateTower();
            CreateTower();
            CreateTower();
            
            m_isDead = false;
            m_openUILoops = true;

            // Shrinks the hint to zero at once, so it stays hidden until BeforeStartGame shows it.
            m_playerUI.DOScale(new Vector3(0,0,0),0.01f);

            ReturnZero();
            Util.UnityHelper.Hide(m_player);
            Util.UnityHelper.Show(m_playerBefore);

            // The camera starts 4 units ahead of the player; MoveScene later keeps it 2 ahead.
            Singleton<Framework>.Inst().camera2d.transform.position = new Vector3(m_player.position.x + 4 , 0 , -27f);
        }

        public override void UnInitialize() {
        }

        public void BeforeStartGame() {
             m_player.position = m_playerBefore.position + new Vector3(0,2f,0);

            // After 2 s the hint grows and after 4 s it shrinks. The flag is cleared now and set
            // again only when the shrink ends, so calling this every frame runs one cycle at a
            // time.
            if (m_openUILoops) {
                m_playerUI.DOScale(new Vector3(1.28f,1.28f,1f),0.2f).SetDelay(2);
                m_playerUI.DOScale(new Vector3(0,0,0),0.2f).SetDelay(4f).OnComplete(()=>{
                    m_openUILoops = true;
                });
                m_openUILoops = false;
            }
        }

        public void StartGame() {
            Util.UnityHelper.Show(m_player);
            Util.UnityHelper.Hide(m_playerBefore);
            // The player slides to x 0 over 0.3 s; only then is physics enabled and input
            // accepted.
            m_player.DOMoveX(0 , 0.3f).OnComplete(()=> {
                PlayerOpen();
                m_stopPlay = false;
            });
        }

        //关闭玩家物理组件
        void PlayerClose() {
            m_playerRb.velocity = Vector3.zero;
            m_playerRb.angularVelocity = 0;
            m_playerRb.isKinematic = true;
        }

        //打开玩家物理碰撞
        void PlayerOpen() {
            m_playerRb.isKinematic = false;
        }

        //停止游戏
        public void EndGame() {

            Singleton<Framework>.Inst().camera2d.transform.position = new Vector3( 0 , 0 , -27 );

            // Walking backward keeps RemoveAt from skipping an entry. Each tower returns its two
            // checks and itself to the pool.
            for (int i = m_towers.Count - 1; i >= 0; i--) {
                m_towers[i].Destory();
                m_towers.RemoveAt( i );
            }
            m_towers.Clear();
            Singleton<GameObjPool>.Inst().DestroyObj(m_floorColliderCheck.gameObject);
            Singleton<GameObjPool>.Inst().DestroyObj(m_scene);
        }

        //获取动态场景中的背景坐标
        void GetLoopsTrans() {

            m_front_1 = m_static.Find("Ground/@front/@foreground1");
            m_front_2 = m_static.Find("Ground/@front/@foreground2");
            m_back_1 = m_static.Find("Ground/@back/@background1");
            m_back_2 = m_static.Find("Ground/@back/@background2");

            
        }

        //背景移动
        public void MoveLoops() {
            #region 前置背景移动
            // Two tiles per layer leapfrog: a tile that has scrolled past x -18 jumps to 17, ahead
            // of its partner. The else-if recycles at most one tile per layer per call.
            if (m_front_1.localPosition.x < -18) {
                m_front_1.localPosition = new Vector3( 17f , -9.4f , 0);
            }else if (m_front_2.localPosition.x < -18) {
                m_front_2.localPosition = new Vector3( 17f , -9.4f , 0);
            }

            if (m_back_1.localPosition.x < -18) {
                m_back_1.localPosition = new Vector3( 17f , -7.1f , 0f);
            }else if (m_back_2.localPosition.x < - 18) {
                m_back_2.localPosition = new Vector3(17f , -7.1f , 0f);
            }

            // The back layer moves at 2 and the front at 10 units per second, so the front looks
            // nearer.
            Vector3 backSpeedsV3 = new Vector3(Time.deltaTime * backSpeed , 0 , 0);
            m_back_1.localPosition -= backSpeedsV3;
            m_back_2.localPosition -= backSpeedsV3;

            Vector3 frontSpeedsV3 = new Vector3(Time.deltaTime * frontSpeed , 0 , 0);
            m_front_1.localPosition -= frontSpeedsV3;
            m_front_2.localPosition -= frontSpeedsV3;
            
            #endregion
        }

        //给予力
        public void AddForce() {
            if (!m_stopPlay) {
                // Zeroing velocity first makes every flap give the same lift, however fast the
                // player was falling.
                m_playerRb.velocity = UnityEngine.Vector2.zero;
                m_playerRb.AddForce(new Vector2(0 , 310000));

                m_dotweenSe.Kill();
                m_dotweenSe = DG.Tweening.DOTween.Sequence();
                // rotation.z is the quaternion component, negative for the nose-down tilt set by
                // CheckForce or CheckHigh. In that case the body snaps level before tilting up to
                // 60 degrees over 0.5 s.
                if (m_player.rotation.z < 0) {
                    m_dotweenSe.Append( m_player.DORotate( new Vector3( 0 , 0 , 0 ) , 0.01f ) );
                }

                m_dotweenSe.Append(m_player.DORotate(new Vector3(0,0,60f),0.5f));

                Singleton<MusicManager>.Inst().PlaySound(musicOfPlayer , UnityEngine.Random.Range(0.6f , 0.8f));
            }
        }

        //检查玩家的倾斜角度
        public bool CheckForce() {
            // Once upward speed drops to 1 or below, the fall is set to 5 units per second down.
            // The player tilts level, pauses 0.1 s, then tilts to -60 degrees, and true reports
            // that this happened.
            if (m_playerRb.velocity.y <= 1) {
                m_playerRb.velocity = UnityEngine.Vector2.down * 5 ;
                m_dotweenSe.Kill();
                m_dotweenSe = DG.Tweening.DOTween.Sequence();
                m_dotweenSe.Append(m_player.DORotate(new Vector3(0,0,0),0.2f));
                m_dotweenSe.AppendInterval(0.1f);
                m_dotweenSe.Append(m_player.DORotate(new Vector3(0,0,-60f),0.5f));

                return true;
            }
            return false;
        }

        //检查玩家是否飞过高度
        public void CheckHigh() {
            // A ceiling at y 13 forces the same fall and tilt as CheckForce.
            if (m_player.position.y >= 13) {
                 m_playerRb.velocity = UnityEngine.Vector2.down * 5 ;
                m_dotweenSe.Kill();
                m_dotweenSe = DG.Tweening.DOTween.Sequence();
                m_dotweenSe.Append(m_player.DORotate(new Vector3(0,0,0),0.2f));
                m_dotweenSe.AppendInterval(0.1f);
                m_dotweenSe.Append(m_player.DORotate(new Vector3(0,0,-60f),0.5f));
            }
        }

        //移动场景
        public void MoveScene() {

            m_player.position += new Vector3(Time.deltaTime * playerSpeed , 0 , 0);
            var cameraTran = Singleton<Framework>.Inst().camera2d.transform;
            // The camera and the static layer, which holds the floor check and ground tiles, both
            // stay 2 units ahead of the player.
            cameraTran.position = new Vector3( m_player.position.x + 2 , 0 , -27f );
            m_static.position = new Vector3( m_player.position.x + 2 , 0 , 0 );

            #region 检查和销毁塔
            for (int i = m_towers.Count - 1; i >= 0 ; i--) {
                // A tower more than towerSpace behind the player is returned to the pool;
                // CreateScene then tops the count back up to three.
                if (m_towers[i].tower.position.x < m_player.position.x - towerSpace) {
                   m_towers[i].Destory();
                   m_towers.RemoveAt( i );
                }
            }
            #endregion
        }

        //重置玩家位置
        public void ReturnZero() {
            m_player.position = playerStartPlace;
            m_player.rotation = Quaternion.Euler(Vector3.zero);
            m_static.position = Vector2.zero;
            Singleton<Framework>.Inst().camera2d.transform.position = new Vector3(0 , 0 ,-27f);
        }

        //场景创建
        public void CreateScene() {
            if (m_towers.Count < 3) {
                CreateTower();
            }
        }

        //创建新的塔
        void CreateTower() {
            float high = 0;

            // Heights are redrawn until one lies within 3.7 of the last; after -5, a draw of -0.5
            // is above -1.3 and is drawn again. The window always overlaps -7.6 to 0, because the
            // last height came from that range.
            do {
                high = UnityEngine.Random.Range( towerHigh.x , towerHigh.y );
            }while (high > m_lastHigh + towerCreateHigh || high < m_lastHigh - towerCreateHigh);

            Tower tower = new Tower( m_towersParent , new Vector2( m_vecRemember.x , high ) );
            m_lastHigh = high;
            m_towers.Add( tower );
            m_vecRemember.x += towerSpace;
        }

        void OnTriggerEnter2D(CollisionWrapper src , Collider2D tgt) {

            var marker = tgt.GetComponent<_PoolMarker>();
            // Colliders without a pool marker are ignored.
            if ( marker == null ) return;

            var passCheck = marker.__userDefineData as PassCircleObj;
            switch ( passCheck.type ) {
                case PassCircleObj.Type.Mountain: {
                    // One crash ends the run once, whatever the falling player touches after it.
                    if (m_isDead) {
                        return;
                    }
                    CoroutineEnd(false);
                    m_isDead = true;
                }
                break;

                case PassCircleObj.Type.Ground: {
                    if (m_isDead) { 
                        return; 
                    }
                    // The check uses the position of the tower, the pass collider's parent: for a
                    // tower at y -3, the player must be above 3.39.
                    m_addScore = m_player.position.y > tgt.transform.parent.position.y + towerHighNum;

                    if (m_addScore) {
                        Singleton<MusicManager>.Inst().PlaySound(musicOfWow , UnityEngine.Random.Range(0.6f , 0.8f));
                    }
                    // True (the "wow" pass) scores a point, false costs one.
                    m_passAddScore( m_addScore );
                }
                break;
            }
            
        }

        public void PlayerDead() {
            // The player drops to y -5 over one second and then returns to its start position.
            // Setting m_stopPlay blocks further flaps at once.
            m_player.DOMoveY(-5.0f , 1f).OnComplete(()=>{
                m_player.DOKill();
                m_player.position = playerStartPlace;
            });
            m_stopPlay = true;
        }

        /// <summary>
        /// Must be called before the player can touch a tower or the floor, since the trigger
        /// handler invokes these callbacks directly.
        /// </summary>
        public void GetAction(Action<bool> action , Action<bool> getCoroutine) {
            m_passAddScore = action;
            CoroutineEnd = getCoroutine;
        }
    }
    
}
