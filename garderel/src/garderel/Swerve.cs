/*
 * Runs a diagonal runner game: the player moves up and to one side, switches sides on command, and
 * must stay inside a corridor of walls. The course is built from Way segments that alternate
 * between horizontal and vertical. Each segment is a pair of pooled "way" walls tagged Mountain,
 * and vertical segments also get rows of trees and stones. CreateWays moves a shared end point
 * forward, shifts a three-slot window of corridor widths, and queues the distance until the next
 * turn, which CheckLength uses up. Touching a wall plays a sound and calls the end action.
 * CrashDeath spins the player, stops the game and reports the end after one second. EndGame
 * unsubscribes and returns every pooled object.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Util;

namespace garderel
{
  internal class Swerve : IGameScene
  {
    const string sfx_click = "flappyman_player_Qstyle";
    const string sfx_dead = "sfx_swerve_death";
    const string wayPrefab = "way";
    const string playerPrefab = "swerve_player";
    const string floorPrefab = "floor";
    /// <summary>
    /// CreateOneRow picks one of these at random; the integer Random.Range(0, 3) excludes 3, so
    /// indices stay within 0 to 2.
    /// </summary>
    static string[] oneRowPrefab = { "oneRow_1","oneRow_2","oneRow_3"};
    private const int treeLayer = 5003;
    private const int stoneLayer = 100;

    static Vector3 startCamera = new Vector3(-3, -5, -27);
    static Vector2 startPlcae = new Vector2(-18.35f, -7.241f);
    static Vector2 startPlayer = new Vector2(-3.5f, -9.4f);
    
    /// <summary>
    /// The float Random.Range draws widths from 3 to 6 and lengths from 5 to 17.
    /// </summary>
    static Vector2 vecWide = new Vector2(3, 6);
    static Vector2 vecLength = new Vector2(5, 17);

    private const float width = 1;

    public float moveSpeed = 15;

    private Transform m_dynamic;
    private Transform m_player;
    private Transform m_playerWait;
    private Transform m_playerAlive;
    private Transform m_playerDead;
    private Transform m_floor;
    private GameObject m_sceneGo;
    private Rigidbody2D m_playerRb;

    /// <summary>
    /// Static, so the nested Way class, which has no reference to the outer instance, can parent
    /// its walls and rows here.
    /// </summary>
    static Transform m_waysParent;
    private List<Way> m_ways = new List<Way>();
    /// <summary>
    /// One entry per non-first CreateWays, holding length + 1: the distance the player must travel
    /// after a turn before the next turn.
    /// </summary>
    private Queue<float> m_queue = new Queue<float>();
    /// <summary>
    /// The course end point, moved forward by each CreateWays and used as the origin of the next
    /// Way.
    /// </summary>
    static Vector2 m_vecLastWay = new Vector2();
    /// <summary>
    /// Where the player last turned; CheckLength measures distance from this point.
    /// </summary>
    private Vector2 m_playerSwerve;

    /// <summary>
    /// A sliding window of widths: the previous, current and next corridor widths given to each
    /// Way.
    /// </summary>
    private float m_lastWayWide;
    private float m_nowWayWide;
    private float m_nextWayWide;
    private float m_turnDistance;

    private System.Action<bool> m_deadCallBack;
    private System.Action m_endDes;
    private System.Action m_stopGame;

    /// <summary>
    /// The death spin's sequence, made at the death (a sequence takes no tweens once it plays) and
    /// killed with the game.
    /// </summary>
    private Sequence m_dotweenSe = DOTween.Sequence();

    private CollisionWrapper m_playerColl;
    public override void Initialize(string mapRes, System.Action<bool> callbackEnd) {
      m_sceneGo = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes,true);
      m_dynamic = m_sceneGo.transform.Find("dynamic");

      m_waysParent = m_dynamic.Find("@ways");
      m_waysParent.transform.position = Vector3.zero;

      m_player = Singleton<GameObjPool>.Inst().CreateObjSync(playerPrefab,true).transform;
      // Faces +45 degrees here; AliveTortoise later resets the rotation to zero for the waiting
      // pose.
      m_player.rotation = Quaternion.Euler(new Vector3(0,0, 45));
      m_playerWait = m_player.Find("@wait");
      m_playerAlive = m_player.Find("@vfx_dust");
      m_playerDead = m_player.Find("@playerDead");

      m_floor = Singleton<GameObjPool>.Inst().CreateObjSync(floorPrefab,true).transform;
      m_floor.SetParent(m_player);
      m_floor.localPosition = new Vector3(0, 0, 0);

      m_playerRb = m_player.GetComponent<Rigidbody2D>();
      m_playerColl = m_player.GetComponent<CollisionWrapper>();
      if(m_playerColl == null) {
        m_playerColl = m_player.gameObject.AddComponent<CollisionWrapper>();
      }
      // Registered here and removed in EndGame; the same handler is added again on the next
      // Initialize.
      m_playerColl.onEnter.Add(OnTriggerEnter2D);

      Singleton<Framework>.Inst().camera2d.transform.position = startCamera;

      PlayerInitialize();
      ChangeFace(true);
      // All three window slots start at 6, so the first segment's geometry does not depend on any
      // random width.
      m_vecLastWay = startPlcae;
      m_lastWayWide = 6;
      m_nowWayWide = 6;
      m_nextWayWide = 6;
      // Four alternating segments are built. The first is 30 long, sets the first turn at distance
      // 10 and is not queued, so the queue holds three entries afterwards.
      CreateWays(true,true);
      CreateWays(false,false);
      CreateWays(true,false);
      CreateWays(false,false);
      AliveTortoise();
      m_deadCallBack = callbackEnd;
    }


    public override void UnInitialize() {
      EndGame();
    }

    /// <summary>
    /// The end point moves along the segment axis. For example, horizontal with length 10 and next
    /// width 6 adds 16 to x; vertical adds length plus the previous width to y.
    /// </summary>
    public void CreateWays(bool horizontal,bool FirstCreate = false) {
      float wide = Random.Range(vecWide.x,vecWide.y);
      float length = Random.Range(vecLength.x,vecLength.y);
      if(FirstCreate) {
        length = 30;
        m_turnDistance = 10;
      } else {
        m_queue.Enqueue(length + 1);
      }
      Way way = new Way(horizontal,length,m_lastWayWide,m_nowWayWide,m_nextWayWide,m_vecLastWay);
      if(horizontal) {
        m_vecLastWay.x += length + m_nextWayWide;
      } else {
        m_vecLastWay.y += length + m_lastWayWide;
      }
      // Shifts the width window; the random width from this call only enters as the next width for
      // later segments.
      m_lastWayWide = m_nowWayWide;
      m_nowWayWide = m_nextWayWide;
      m_nextWayWide = wide;
      m_ways.Add(way);
    }

    /// <summary>
    /// Must be called before any wall hit or CrashDeath, since both invoke these actions without
    /// checking for null.
    /// </summary>
    public void GetCallBack(System.Action inAction,System.Action stopGame) {
      m_endDes = inAction;
      m_stopGame = stopGame;
    }

    /// <summary>
    /// Both axes advance at the same speed, and x takes its sign from change. At 15 units per
    /// second and 1/60 s per frame, the step is (±0.25, 0.25). Moving the camera by the same vector
    /// keeps the player fixed on screen.
    /// </summary>
    public void MovePlayer(bool change) {
      Vector3 vec3 = new Vector3(Time.deltaTime * moveSpeed * (change ? 1 : -1),
        Time.deltaTime * moveSpeed,0);
      m_player.position += vec3;
      Singleton<Framework>.Inst().camera2d.transform.position += vec3;
    }

    /// <summary>
    /// true turns the player to +45 degrees and false to -45 degrees; the click plays with a random
    /// second argument between 0.8 and 1.5.
    /// </summary>
    public void ChangeFace(bool back) {
      Singleton<MusicManager>.Inst().PlaySound(sfx_click, Random.Range(0.8f, 1.5f));
      if(back) {
        m_player.rotation = Quaternion.Euler(new Vector3(0,0, 45));
      } else {
        m_player.rotation = Quaternion.Euler(new Vector3(0,0,-45));
      }
    }

    /// <summary>
    /// Straight-line distance from the last turn point. For example, moving from the start (-3.5,
    /// -9.4) to (3.5, -2.4) gives sqrt(98), about 9.9, which is below the first threshold of 10, so
    /// the result is false. Each true result uses up one queued length, so there must be a created
    /// segment for every turn or Dequeue throws on an empty queue.
    /// </summary>
    public bool CheckLength() {
      double distance = System.Math.Sqrt((
        m_player.position.x - m_playerSwerve.x) * (m_player.position.x - m_playerSwerve.x) +
        (m_player.position.y - m_playerSwerve.y) * (m_player.position.y - m_playerSwerve.y));
      if(System.Math.Abs(distance) >= m_turnDistance) {
        m_turnDistance = m_queue.Dequeue();
        m_playerSwerve = m_player.position;
        return true;
      } else {
        return false;
      }
    }
    
    /// <summary>
    /// Only colliders whose pool marker carries a PassCircleObj matter; Mountain ends the run,
    /// while Unknown and Ground are ignored.
    /// </summary>
    private void OnTriggerEnter2D(CollisionWrapper src, Collider2D tgt) {
      _PoolMarker marker = tgt.GetComponent<_PoolMarker>();
      if(marker == null) return;
      PassCircleObj pass = marker.__userDefineData as PassCircleObj;
      if(pass == null) return;

      switch(pass.type) {
        case PassCircleObj.Type.Unknown:
          break;
        case PassCircleObj.Type.Mountain:
          Singleton<MusicManager>.Inst().PlaySound(sfx_dead, Random.Range(0.8f, 1.5f));
          m_endDes.Invoke();
          break;
        case PassCircleObj.Type.Ground:
          break;
      }
    }

    

    /// <summary>
    /// Kinematic, so physics never moves the body; position changes only through MovePlayer.
    /// </summary>
    private void PlayerInitialize() {
      m_playerRb.velocity = Vector3.zero;
      m_playerRb.angularVelocity = 0;
      m_playerRb.isKinematic = true;
      m_player.SetParent(m_dynamic);
      m_player.position = startPlayer;
      // The first turn distance is measured from the start position.
      m_playerSwerve = startPlayer;
    }

    public void StartGame() {
      UnityHelper.Hide(m_playerWait, true);
      UnityHelper.Show(m_playerAlive, true);

    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not skip entries, and drops segments whose right wall
    /// is more than 50 units below the player.
    /// </summary>
    public void DestroyWays() {
      for(int i = m_ways.Count - 1; i >= 0; i--) {
        if(m_ways[i].right.position.y < m_player.position.y - 50) {
          Way way = m_ways[i];
          m_ways.RemoveAt(i);
          way.Destroy();
        }
      }
    }

    /// <summary>
    /// Unsubscribes before the player object goes back to the pool, then resets the camera to (0,
    /// 0, -27).
    /// </summary>
    public void EndGame() {

      m_queue.Clear();
      m_playerColl.onEnter.Rmv(OnTriggerEnter2D);
      Singleton<Framework>.Inst().camera2d.transform.position = new Vector3(0, 0, -27);
      for(int i = m_ways.Count - 1; i >= 0; i--) {
        m_ways[i].Destroy();
      }
      m_ways.Clear();
      m_dotweenSe.Kill();
      Singleton<GameObjPool>.Inst().DestroyObj(m_player.gameObject);
      Singleton<GameObjPool>.Inst().DestroyObj(m_floor.gameObject);
      Singleton<GameObjPool>.Inst().DestroyObj(m_sceneGo);
    }

    /// <summary>
    /// Spins the player, stops the game, waits 1 second, then reports the end with true.
    /// </summary>
    public IEnumerator CrashDeath() {
      DeadTortoise();
      m_stopGame.Invoke();
      yield return WaitSeconds.Delay(1f, default(TimeType));
      m_deadCallBack.Invoke(true);
    }

    private void AliveTortoise() {
      m_player.rotation = Quaternion.Euler(Vector3.zero);
      UnityHelper.Show(m_playerWait, true);
      UnityHelper.Hide(m_playerAlive, true);
      UnityHelper.Hide(m_playerDead, true);
    }

    public void DeadTortoise() {
      m_playerDead.Find("@vfx_deadDust").GetComponent<ParticleSystem>().Play();
      UnityHelper.Hide(m_playerAlive, true);
      UnityHelper.Show(m_playerDead, true);
      m_dotweenSe = DOTween.Sequence();
      // Three loops of 0.5 seconds each give a 1.5-second spin, which outlasts CrashDeath's
      // 1-second wait.
      m_dotweenSe.Append(
        m_player.DOLocalRotate(new Vector3(0,0,360),0.5f,RotateMode.FastBeyond360).SetLoops(3));
    }

    private class Way {
      public Transform left;
      public Transform right;
      /// <summary>
      /// Keeps every tree and stone row so that Destroy can return them to the pool.
      /// </summary>
      private List<GameObject> RemberTreeAndStone = new List<GameObject>(512);

      /// <summary>
      /// A horizontal example from the start point, with length 30 and all widths 6: the right wall
      /// is centred 18 along x and scaled to 36. The left wall is centred (30 - 6) / 2 = 12 along
      /// x, raised by width 6, and also scaled to 36.
      /// </summary>
      public Way(bool horizontal,float length,float lastWayWide,float wide,float nextWide,Vector2 vecLastWay) {
        right = Singleton<GameObjPool>.Inst().CreateObjSync(wayPrefab,true).transform;
        right.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj() { type = PassCircleObj.Type.Mountain };
        left = Singleton<GameObjPool>.Inst().CreateObjSync(wayPrefab,true).transform;
        left.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj() { type = PassCircleObj.Type.Mountain };
        right.SetParent(m_waysParent);
        left.SetParent(m_waysParent);
        if(horizontal) {
          right.localPosition = vecLastWay + new Vector2((length + nextWide) / 2,0);
          left.localPosition = vecLastWay + new Vector2((length - lastWayWide) / 2,wide);
          right.localScale = new Vector3(length + nextWide,1,1);
          left.localScale = new Vector3(length + lastWayWide,1,1);
          right.localRotation = Quaternion.Euler(Vector3.zero);
          left.localRotation = Quaternion.Euler(Vector3.zero);
        } else {
          right.localPosition = vecLastWay + new Vector2(0,(length + lastWayWide) / 2);
          right.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj() { type = PassCircleObj.Type.Mountain };
          left.localPosition = vecLastWay + new Vector2(-wide,((length + nextWide) / 2) + lastWayWide);
          left.GetComponent<_PoolMarker>().__userDefineData = new PassCircleObj() { type = PassCircleObj.Type.Mountain };
          right.localScale = new Vector3(length + lastWayWide,1,1);
          left.localScale = new Vector3(length + nextWide,1,1);
          right.localRotation = Quaternion.Euler(new Vector3(0,0,90));
          left.localRotation = Quaternion.Euler(new Vector3(0,0,90));
          // Rows are placed every 2 units down the right wall. With length 10 and previous width
          // 4, i runs 14, 12, down to 0, which gives 8 rows.
          for(float i = length + lastWayWide; i >= 0; i -= 2) {
            RemberTreeAndStone.Add(CreateOneRow(vecLastWay + new Vector2(1, i-1)));
          }
          Vector2 leftStart = vecLastWay + new Vector2(-wide,lastWayWide);
          for(float i = 0;i < length + nextWide;i += 2) {
            // Left-side rows start at the left wall's base and sit 29.7 units further out along x.
            RemberTreeAndStone.Add(CreateOneRow(leftStart + new Vector2(-29.7f,i+1.2f)));
          }

        }
      }

      private GameObject CreateOneRow(Vector2 vec) {
        GameObject row = Singleton<GameObjPool>.Inst().CreateObjSync(oneRowPrefab[Random.Range(0, 3)],true);
        row.transform.SetParent(m_waysParent);
        row.transform.localRotation = Quaternion.Euler(Vector3.zero);
        row.transform.localPosition = vec;
        return row;
      }

      /// <summary>
      /// Returns both walls and every recorded row to the pool; the Way itself is not reused
      /// afterwards.
      /// </summary>
      public void Destroy() {
        Singleton<GameObjPool>.Inst().DestroyObj(left.gameObject);
        Singleton<GameObjPool>.Inst().DestroyObj(right.gameObject);
        for(int i = RemberTreeAndStone.Count - 1; i >= 0; i--) {
          Singleton<GameObjPool>.Inst().DestroyObj(RemberTreeAndStone[i]);
        }
      }
    }

  }
}
