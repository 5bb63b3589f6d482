/*
 * Runs a blade-throwing round: a circle spins with blades stuck on it, and each accepted throw
 * takes the front waiting blade (a head), flies it up until it reaches the circle and attaches a
 * new blade there. Initialize builds the scene, a circle with six blades and six heads; MoveScene
 * spins the circle on each call; OpenClick gates input; and AddCut, run as a coroutine, carries
 * out one throw. A new blade landing within 0.3 of an existing one sets the state to PlayerDead
 * and passes both objects to the callback given through GetCallback. Using up the heads moves the
 * circle out and back, resets its blades and spawns more heads for the next level.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util;

namespace garderel
{
    class FlyCutter : IGameScene
    {
        /// <summary>
        /// Drives MoveScene and OpenClick: None and PlayerDead stop the spin, InRotation spins and
        /// allows throws, and Changing spins but blocks throws during the level change.
        /// </summary>
        private RotationTimes m_rotationTimes = RotationTimes.None;

        /// <summary>
        /// The cut positions pair with the circle positions: blades sit 2.5 below the circle centre
        /// both at rest (5 - 2.5) and at the raised place (20 - 17.5).
        /// </summary>
        private static Vector3 vec_CircleStartPlace = new Vector3(0, 5, 0);
        private static Vector3 vec_CircleNextPlace = new Vector3(0, 20, 0);
        private static Vector3 vec_CutsStartPlace = new Vector3(0, 2.5f, 0);
        private static Vector3 vec_CutNextPlace = new Vector3(0, 17.5f, 0);
        /// <summary>
        /// Heads queue downward from here in steps of HeadSpace; a new level spawns them 4.5 lower,
        /// at -10, and tweens them up into this column.
        /// </summary>
        private static Vector3 vec_HeadStartPlace = new Vector3(0, -5.5f, 0);
        private static Vector3 vec_HeadNextPlace = new Vector3(0, -10.0f, 0);

        /// <summary>
        /// Waiting heads; index 0 is the front one, highest on screen, and the next to be thrown.
        /// </summary>
        private List<Transform> m_heads = new List<Transform>();
        private const int StartCutsNum = 6;
        private const string flyCutPrefab = "flyCut";
        private const string flyCutHeadPrefab = "flyCut_head";
        private const string rotationCirclePrefab = "RotationCircle";
        /// <summary>
        /// Used both as the collision radius between blades and as a time in seconds, for the pause
        /// between throws and for the head tweens.
        /// </summary>
        private const float FlyCutDistanceMin = 0.3f;
        private const float HalfOfMoveTime = 0.5f;
        private const float HeadSpace = 1.2f;

        private const float FlyCutLength = 4.35f;
        private const float RotationSpeed = 120;
        private const float HeadAddDistance = 30;

        /// <summary>
        /// Cleared during a throw and during the level change; OpenClick also requires InRotation.
        /// </summary>
        public bool m_openClick = false;
        private int m_score;

        private GameObject m_scene;
        private RotationCircle m_rotationCirlce;
        private Action<Transform, GameObject> m_callback;

        public override void Initialize(string mapRes, Action<bool> callbackEnd)
        {
            m_scene = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes, true);
            m_scene.transform.position = Vector3.zero;
            m_rotationCirlce = new RotationCircle();
            m_rotationCirlce.ResetCuts(vec_CutsStartPlace);
            m_rotationTimes = RotationTimes.InRotation;
            CreateHeads(StartCutsNum, vec_HeadStartPlace);

            m_openClick = true;
            m_score = 0;
        }

        public override void UnInitialize()
        {
            for (int i = m_heads.Count - 1; i >= 0; i--)
            {
                Singleton<GameObjPool>.Inst().DestroyObj(m_heads[i].gameObject);
            }
            m_heads.Clear();
            m_rotationCirlce.DestoryAll();
            Singleton<GameObjPool>.Inst().DestroyObj(m_scene);
        }
        public int GetScore()
        {
            return m_score;
        }
        public void MoveScene()
        {
            switch (m_rotationTimes)
            {
                case RotationTimes.None: break;
                // InRotation and Changing both spin the circle, so it keeps turning while it moves
                // to and from the next level.
                case RotationTimes.InRotation:
                    {
                        m_rotationCirlce.ChangeRotation();
                        break;
                    }
                case RotationTimes.Changing:
                    {
                        m_rotationCirlce.ChangeRotation();
                        break;
                    }
                case RotationTimes.PlayerDead: break;
            }
        }
        /// <summary>
        /// Must be set before any throw can collide, because the collision handler in AddCut
        /// invokes it directly.
        /// </summary>
        public void GetCallback(Action<Transform, GameObject> action)
        {
            m_callback = action;
        }
        public bool OpenClick()
        {
            if (m_rotationTimes == RotationTimes.InRotation && m_openClick)
                return true;
            return false;
        }

        /// <summary>
        /// One throw; num is the current level's extra head count, so a cleared level refills num +
        /// 6 heads and shows num + 1. Nothing happens if no heads remain or input is closed.
        /// </summary>
        public IEnumerator AddCut(int num, Action AddScore, Action action)
        {
            if (m_heads.Count > 0 && m_openClick == true)
            {
                // WaitUntil polls GetDistance each frame, and each poll moves the front head
                // upward, so this both animates the flight and waits for its arrival.
                yield return new WaitUntil(GetDistance);
                m_openClick = false;
                Transform head = m_heads[0];
                m_heads.RemoveAt(0);
                Singleton<GameObjPool>.Inst().DestroyObj(head.gameObject);
                // The remaining heads shift up one slot (1.2) over 0.5 s so the next head takes
                // the front place; e.g. a head at -6.7 moves to -5.5.
                for (int i = 0; i < m_heads.Count; i++)
                {
                    m_heads[i].DOMoveY(m_heads[i].position.y + HeadSpace, HalfOfMoveTime);
                }
                // RotationCircle.AddCut runs the collision handler synchronously, so the
                // PlayerDead check just below already sees this throw's result.
                m_rotationCirlce.AddCut(vec_CutsStartPlace, (first, next) =>
                {
                    m_rotationTimes = RotationTimes.PlayerDead;
                    m_callback(first, next);
                });
                if (m_rotationTimes != RotationTimes.PlayerDead)
                {
                    m_score++;
                    // This pause is the minimum gap between throws.
                    yield return new WaitForSeconds(FlyCutDistanceMin);
                    m_openClick = true;

                    if (m_heads.Count <= 0)
                    {
                        // Changing keeps OpenClick false even after m_openClick is set again
                        // below, until the tween's end handler restores InRotation.
                        m_rotationTimes = RotationTimes.Changing;
                        m_openClick = false;
                        yield return new WaitForSeconds(FlyCutDistanceMin);
                        // The first handler runs when the circle reaches its raised place, right
                        // after its blades are reset; the second runs once it is back at rest.
                        m_rotationCirlce.DoMoveOfRotation(vec_CircleNextPlace, vec_CutNextPlace, () => 
                        {
                            CreateHeads(num + StartCutsNum, vec_HeadNextPlace);
                            m_rotationCirlce.ChangeText(num + 1);
                        }, () => 
                        {
                            m_rotationTimes = RotationTimes.InRotation;
                        });
                        // action is called as soon as the tween starts, not when it finishes.
                        action();
                        m_openClick = true;
                    }
                }
            }
        }
        /// <summary>
        /// Blinks the two colliding blades: ten cycles of hide, wait 0.1, show, wait 0.1.
        /// </summary>
        public IEnumerator GameOverAnim(Transform first, GameObject next)
        {
            for (int i = 0; i < 10; i++)
            {
                UnityHelper.Hide(first, true);
                UnityHelper.Hide(next.transform, true);
                yield return WaitSeconds.Delay(0.1f);
                UnityHelper.Show(first, true);
                UnityHelper.Show(next.transform, true);
                yield return WaitSeconds.Delay(0.1f);
            }
        }

        /// <summary>
        /// A WaitUntil predicate with a side effect: each call moves the front head up by 30 units
        /// per second times deltaTime (0.5 at a 1/60 s frame) and returns true once the circle's
        /// inner transform is at most 4.35 above that head; returns false when there are no heads.
        /// </summary>
        public bool GetDistance()
        {
            if (m_heads.Count <= 0)
                return false;
            Transform head = m_heads[0];
            head.position = head.position + new Vector3(0, HeadAddDistance * Time.deltaTime, 0);
            if (m_rotationCirlce.m_rotation.position.y <= head.position.y + FlyCutLength)
                return true;
            else return false;
        }

        /// <summary>
        /// Puts head i at vec shifted down i * 1.2 and tweens it to the same slot in the start
        /// column over 0.3 s; from the start place the tween leaves it still, and from -10 it rises
        /// 4.5.
        /// </summary>
        private void CreateHeads(int num, Vector3 vec)
        {
            for (int i = 0; i < num; i++)
            {
                Transform head = Singleton<GameObjPool>.Inst().CreateObjSync(flyCutHeadPrefab, true).transform; 
                head.position = vec - new Vector3(0, i * HeadSpace, 0);
                head.DOMoveY(vec_HeadStartPlace.y - i * HeadSpace, FlyCutDistanceMin);
                m_heads.Add(head);
            }
        }

        /// <summary>
        /// Owns the spinning circle prefab, its level text and the blades parented to its inner
        /// transform.
        /// </summary>
        private class RotationCircle
        {
            private List<GameObject> m_FlyCuts = new List<GameObject>();
            private TextMesh m_text;
            private Transform m_rota;
            /// <summary>
            /// The inner transform that spins and holds the blades; GetDistance reads its height.
            /// </summary>
            public Transform m_rotation;
            private bool IsRight;

            public RotationCircle()
            {
                m_rota = Singleton<GameObjPool>.Inst().CreateObjSync(rotationCirclePrefab, true).transform;
                m_rota.position = vec_CircleStartPlace;
                m_text = m_rota.Find("Text").GetComponent<TextMesh>();
                m_rotation = m_rota.Find("Text/TheCircle");
                m_text.text = "1";
            }
            public void ResetCuts(Vector3 vec)
            {
                DestoryCuts();
                // Random.Range with ints excludes 100, so 51 to 99 give true, a 49 in 100 chance.
                IsRight = UnityEngine.Random.Range(0, 100) > 50;
                for (int i = 0; i < StartCutsNum; i++)
                {
                    // Every blade is placed at the same world point while the parent is turned i *
                    // 60 degrees, and SetParent keeps the world position, so the six blades end up
                    // spread 60 degrees apart (0, 60, ... 300).
                    m_rotation.rotation = Quaternion.Euler(new Vector3(0, 0, i * StartCutsNum * 10));
                    Transform blade = Singleton<GameObjPool>.Inst().CreateObjSync(flyCutPrefab, true).transform;
                    blade.rotation = Quaternion.Euler(new Vector3(0, 0, 270));
                    blade.position = vec;
                    blade.SetParent(m_rotation);
                    m_FlyCuts.Add(blade.gameObject);
                }
            }

            public void ChangeRotation()
            {
                switch (IsRight)
                {
                    case true:
                        // Turns 120 degrees per second; IsRight picks the sign.
                        m_rotation.Rotate(Vector3.forward * Time.deltaTime * RotationSpeed);
                        break;
                    case false:
                        m_rotation.Rotate(Vector3.forward * Time.deltaTime * -RotationSpeed);
                        break;
                }
            }

            public void DestoryAll()
            {
                for (int i = m_FlyCuts.Count - 1; i >= 0; i--)
                {
                    Singleton<GameObjPool>.Inst().DestroyObj(m_FlyCuts[i]);
                }
                m_FlyCuts.Clear();
                Singleton<GameObjPool>.Inst().DestroyObj(m_rota.gameObject);
            }
            private void DestoryCuts()
            {
                for (int i = m_FlyCuts.Count - 1; i >= 0; i--)
                {
                    Singleton<GameObjPool>.Inst().DestroyObj(m_FlyCuts[i]);
                }
                m_FlyCuts.Clear();
            }

            /// <summary>
            /// The new blade is put at the same world point as every throw and compared with the
            /// current world positions of the turning blades; only the first blade within 0.3 is
            /// reported, and the new blade is attached either way.
            /// </summary>
            public void AddCut(Vector3 vec, Action<Transform, GameObject> action)
            {
                Transform blade = Singleton<GameObjPool>.Inst().CreateObjSync(flyCutPrefab, true).transform;
                blade.rotation = Quaternion.Euler(new Vector3(0, 0, 270));
                blade.position = vec;
                for (int i = 0; i < m_FlyCuts.Count; i++)
                {
                    Vector3 Distance = blade.position - m_FlyCuts[i].transform.position;
                    if (Distance.magnitude <= FlyCutDistanceMin)
                    {
                        action(blade, m_FlyCuts[i]);
                        break;
                    }

                }
                blade.SetParent(m_rotation);
                m_FlyCuts.Add(blade.gameObject);
            }

            public void DoMoveOfRotation(Vector3 vec_rotationTo, Vector3 vec_CreateFlyCut, Action CreateHead, Action action)
            {
                // The move out is inserted at 0.2 s and lasts 0.5 s, and Append places the return
                // after it, from 0.7 s to 1.2 s. Blades reset at 17.5 while the circle is at 20
                // are carried back down to 2.5 by the return.
                Sequence mySequence = DOTween.Sequence();
                mySequence.Insert(0.2f, m_rota.DOMove(vec_rotationTo, HalfOfMoveTime).OnComplete(
                    delegate ()
                    {
                        ResetCuts(vec_CreateFlyCut);
                        CreateHead();
                    }));
                mySequence.Append(m_rota.DOMove(vec_CircleStartPlace, HalfOfMoveTime).OnComplete(
                   delegate ()
                   {
                       action();
                   }));
            }

            public void ChangeText(int num)
            {
                m_text.text = num.ToString();
            }

        }

        public enum RotationTimes
        {
            None,
            InRotation,
            Changing,
            PlayerDead
        }

    }
}
