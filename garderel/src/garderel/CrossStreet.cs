/*
 * Runs a lane-crossing scene in which the player's car and the camera move toward negative y while
 * traffic lanes are built below and recycled above. Initialize loads the map, parents the player
 * under its "dynamic" node and builds five lane groups. Each frame a caller drives two methods:
 * MoveCar advances the player and camera by the current CarStatus, and MoveScene moves the
 * traffic, drops groups far above the player and tops the list back up. The nested Way and Car
 * classes share the static WaysPlace cursor and m_dynamic parent, so Initialize must set both
 * before any lane is built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

namespace garderel {
    class CrossStreet : IGameScene {
        static string[] CarsPrefab = { "Car_Obstacle1", "Car_Obstacle2", "Car_Obstacle3" };

        //最小车道数量 |最大车道数量
        public static Vector2 WayNum = new Vector2( 2 , 6 );
        //行车道移动速度 |免费加速移动速度
        public static Vector2 SpeedSection = new Vector2( 1 , 8 );

        const string PlayerPrefab = "Car";
        const string StreetWayPrefab = "StreetWay";
        //玩家起始坐标
        public static Vector2 PlayerStartPlace = new Vector2(0 , 9);
        //车道起始坐标
        public static Vector2 WaysStartPlace = new Vector2( 0 , 7 );
        //每车道的长
        const float WayWeight = 2.6f;
        //车辆起始的x坐标
        const float CarStartWay = 8.6f;
        //回收车道的距离
        const float OutWay = 10f;
        //车道生成数
        const int WaysCount = 5;
        const int ScoreAdd = 9;

        Transform m_camera;

        GameObject m_scene;
        Transform m_player;
        /// <summary>
        /// Static so the nested Way and Car constructors can parent their pooled objects here
        /// without a reference to the scene.
        /// </summary>
        static Transform m_dynamic;

        /// <summary>
        /// x is the slow speed and y the fast speed, in units per second toward negative y; at 60
        /// frames a second the fast speed moves about 0.17 units a frame.
        /// </summary>
        Vector2 m_carSpeed = new Vector2( 0.3f , 10f );

        Rigidbody2D m_playerRb;

        public CarStatus m_carStatus = CarStatus.None;

        /// <summary>
        /// Write cursor for the next lane strip, shared with Way. Each strip moves it down by
        /// WayWeight, and each finished group adds a further gap of WayWeight * 1.8 (4.68).
        /// </summary>
        static Vector2 WaysPlace;

        List<Way> m_ways = new List<Way>();

        Action<bool> m_endCallback;

        public override void Initialize(string mapRes , Action<bool> callbackEnd) {

            m_scene = Singleton<GameObjPool>.Inst().CreateObjSync( mapRes );
            m_scene.transform.position = Vector3.zero;
            m_dynamic = m_scene.transform.Find("dynamic");

            m_player = Singleton<GameObjPool>.Inst().CreateObjSync( PlayerPrefab ).transform;
            m_player.SetParent( m_dynamic );
            m_player.position = PlayerStartPlace;

            var playerColl = m_player.GetComponent<CollisionWrapper>();
            if ( playerColl == null ) {
                playerColl = m_player.gameObject.AddComponent<CollisionWrapper>();
            }
            // Every trigger the player's collider enters goes to OnTriggerEnter2D, so any obstacle
            // collider counts as a crash.
            playerColl.onEnter.Add( OnTriggerEnter2D );

            m_playerRb = m_player.GetComponent<Rigidbody2D>();
            // While kinematic and at rest, the player body moves only through MoveCar's transform
            // changes, not through physics.
            ClosePlayerRb();

            // Reset each run, because the cursor is static and would otherwise carry on from the
            // previous run's last group.
            WaysPlace = WaysStartPlace;
            StartCreateWay();
           
            m_carStatus = CarStatus.None;

            m_camera = Singleton<Framework>.Inst().camera2d.transform;

            m_endCallback = callbackEnd;
        }

        public override void UnInitialize() {
            for (int i = m_ways.Count - 1; i >= 0; i--) {
                // Each group returns its strips and cars to the pool before the list is cleared,
                // and the camera then goes back to the origin.
                m_ways[i].Destory();
            }
            m_ways.Clear();
            Singleton<GameObjPool>.Inst().DestroyObj(m_scene);
            Singleton<GameObjPool>.Inst().DestroyObj(m_player.gameObject);
            m_camera.position = new Vector3( 0, 0, -27f );
        }

        void OnTriggerEnter2D(CollisionWrapper src , Collider2D tgt) {
            // The callback runs before the status changes, so it still sees the old status if it
            // reads it. A contact after the crash ends nothing more.
            if ( m_carStatus == CarStatus.Dead ) return;
            m_endCallback(false);
            m_carStatus = CarStatus.Dead;
        }

        //获取距离起始到的距离
        public int GetPlayerNum() {
            // The y is truncated toward zero before 9 is subtracted, so y 9 scores 0 and y -3.5
            // gives |-3 - 9| = 12.
            return Math.Abs( (int)m_player.position.y - ScoreAdd );
        }

        //开始创建车道
        void StartCreateWay() {
            // The first group always has two lanes; the other four are random.
            CreateWay(true);
            CreateWay(false);
            CreateWay(false);
            CreateWay(false);
            CreateWay(false);
        }

        //关闭玩家物理组件
        void ClosePlayerRb() {
            m_playerRb.velocity = Vector3.zero;
            m_playerRb.angularVelocity = 0;
            m_playerRb.isKinematic = true;
        }

        //创建新一条车道
        void CreateWay(bool IsFirst) {
            // Float range from 2 to 6, truncated by the int cast below, so a draw of 4.7 gives
            // four lanes.
            var num = UnityEngine.Random.Range( WayNum.x , WayNum.y );
            if ( IsFirst ) {
                num = 2;
            }
            Way way = new Way( (int)num );
            m_ways.Add( way );
            // Gap between groups. From y 7, a two-lane group puts strips at 7, 4.4 and 1.8, and
            // this line moves the cursor to 1.8 - 4.68 = -2.88.
            WaysPlace.y -= WayWeight * 1.8f;
        }

        //移动场景
        public void MoveScene(bool Close) {

            // With Close false, traffic stands still and nothing is recycled; only the top-up
            // below still runs.
            if ( Close ) {
                for ( int i = m_ways.Count - 1 ; i >= 0 ; i-- ) {
                    m_ways[i].Movement();

                    // A group whose lowest strip is more than 10 units above the player is behind
                    // it and goes back to the pool. Walking the list backward keeps RemoveAt from
                    // skipping an entry.
                    if ( m_ways[i].WayTran.position.y > m_player.position.y + OutWay) {
                        m_ways[i].Destory();
                        m_ways.RemoveAt( i );
                    }

                }
            }        

            // At most one group is added per call, so after several are removed the count climbs
            // back to five over several frames.
            if ( m_ways.Count < WaysCount) {
                CreateWay(false);
            }
        }

        //移动车辆
        public void MoveCar() {
            Vector3 moveResult;
            switch ( m_carStatus ) {
                case CarStatus.None: break;

                case CarStatus.DrivingQuick: {
                        moveResult = new Vector3(0 , Time.deltaTime * m_carSpeed.y ,0);
                        m_player.position -= moveResult;
                        m_camera.position -= moveResult;
                    }
                    break;
                case CarStatus.DrivingSlow: {
                        moveResult = new Vector3(0 , Time.deltaTime * m_carSpeed.x , 0);
                        m_player.position -= moveResult;
                        m_camera.position -= moveResult;
                    }
                    break;
                case CarStatus.Dead: break;
            }
        }

        public void PlayerDead() {
            Debug.Log("死亡动画");
        }

        public enum CarStatus {
            None,
            DrivingQuick,
            DrivingSlow,
            Dead
        }

        class Way {
            public Transform WayTran;
            List<Transform> ways = new List<Transform>();
            List<Car> cars = new List<Car>();

            public Way(int num) {

                // The top strip sits at the cursor with no car; each of the num lanes below it
                // gets one strip and one car.
                var topStrip = Singleton<GameObjPool>.Inst().CreateObjSync( StreetWayPrefab ).transform;
                topStrip.position = WaysPlace;
                topStrip.SetParent( m_dynamic );
                ways.Add( topStrip );

                for (int i = 0; i < num; i++) {

                    WaysPlace.y -= WayWeight;

                    var strip = Singleton<GameObjPool>.Inst().CreateObjSync(StreetWayPrefab).transform;
                    strip.position = WaysPlace;
                    strip.SetParent(m_dynamic);
                    ways.Add(strip);

                    // Speed is drawn from 1 to 8 units per second and the car sits half a lane
                    // above its strip. The int range 0..99 gives an even chance of starting on the
                    // right.
                    var car = new Car( UnityEngine.Random.Range(SpeedSection.x , SpeedSection.y) ,
                                       WaysPlace.y + WayWeight / 2,
                                      (UnityEngine.Random.Range(0, 100) >= 50) );
                    cars.Add( car );

                    // WayTran is the lowest strip, the one MoveScene compares with the player to
                    // decide recycling.
                    if (i == num - 1) {
                        WayTran = strip;
                    }

                }
            }

            public void Destory() {
                for (int i = ways.Count - 1; i >= 0; i--) {
                    Singleton<GameObjPool>.Inst().DestroyObj(ways[i].gameObject);
                }
                for (int i = cars.Count - 1; i >= 0; i--) {
                    cars[i].Destory();
                }
                ways.Clear();
                cars.Clear();
            }

            public void Movement() {
                for (int i = 0 ; i < cars.Count ; i++) {
                    cars[i].MoveCar();
                }
            }

        }

        class Car {
            Transform CarTran;
            float Speed;
            bool IsRight;

            public Car(float Car_Speed , float Car_Place_y , bool Car_IsRight) {

                // The int overload excludes 3, so any of the three prefabs can be chosen.
                CarTran = Singleton<GameObjPool>.Inst().CreateObjSync( CarsPrefab[UnityEngine.Random.Range(0 , 3)]).transform;
                CarTran.SetParent( m_dynamic );
                Speed = Car_Speed;
                IsRight = Car_IsRight;
                CarTran.position = new Vector3((Car_IsRight? 1 : -1) * CarStartWay, Car_Place_y , 0);
            }

            public void Destory() {
                Singleton<GameObjPool>.Inst().DestroyObj(CarTran.gameObject);

            }

            public void MoveCar() {
                           
                // Past ±9.1 the car wraps back to its start side at ±8.6, so it loops across its
                // lane without end.
                if (CarTran.position.x > 9.1f || CarTran.position.x < -9.1f) {
                    CarTran.position = new Vector3((IsRight? 1 : -1) * CarStartWay , CarTran.position.y , 0);
                } 

                // A car that starts on the right moves toward negative x, and one that starts on
                // the left moves toward positive x, at Speed units per second.
                CarTran.position += new Vector3((IsRight ? -1 : 1) * Time.deltaTime * Speed , 0 , 0);
                
            }
        }
    }
}
