/*
 * Runs a jumping round: each accepted tap gives the player an upward impulse and a random spin,
 * the camera creeps after the player, and a wall piece is stacked each time the player climbs past
 * the current top. Through the callbacks set in Initialize, the DemoJump component on the scene
 * asks for bears and a blood effect, and a bear's game-over callback reports true to the end
 * callback. Input opens again only when the player's body has fully stopped. The bear spawn point
 * is moved after the player by hand, using FollowTarget settings read once at the start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;


namespace garderel {
    class JumpMan : IGameScene
    {
        private const string bear_roar = "jumpman_bear_roar2";
        private const string bearPrefab = "bear";
        private const string effectPrefab = "effect_bloodOnwall";
        private const string wallPrefab = "fourwall";
        private const float wallHigh = 4.92f;
        /// <summary>
        /// Upward impulse per jump; Initialize sets it to 180.
        /// </summary>
        public float force;

        private Vector3 m_offset;
        private Vector3 m_sceneHigh;
        private GameObject m_scene;
        private GameObject m_effect;
        private Transform m_createBearCube;
        private Transform m_player;
        private Transform m_camera;
        private Transform m_static;
        private Transform m_showWoff;

        private Rigidbody2D m_playerRb;

        private DemoJump m_demoJump;

        private Animator m_animator;

        private Action<bool> m_endCallBack;
        private Action m_deleAllBrarsCallBack;

        private List<GameObject> m_bears = new List<GameObject>();
        private List<GameObject> m_walls = new List<GameObject>();

        private bool m_enableX;
        private bool m_enableY;
        private bool m_enableZ;
        /// <summary>
        /// Starts false, so CheckForce must see the player at rest before the first jump is
        /// allowed.
        /// </summary>
        private bool m_openClick = false;
        public override void Initialize(string mapRes, Action<bool> callbackEnd)
        {
            m_scene = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes, true);
            m_scene.transform.position = Vector3.zero;
            m_camera = Singleton<Framework>.Inst().camera2d.transform;
            m_static = m_scene.transform.Find("dynamic/@static");
            m_showWoff = m_scene.transform.Find("@showoff");
            m_camera.transform.position = new Vector3(0, 0, -27);
            m_sceneHigh = Vector3.zero;
            m_demoJump = m_scene.GetComponent<DemoJump>();

            //设置熊产生回调
            m_demoJump.CreateBear((isleft) =>
            {
                // Hands the new bear back to DemoJump and moves the show-off marker to the side
                // that DemoJump reports.
                m_demoJump.GetNewGo(CreateBear());
                ChangeShowOffPlace(isleft);
            });

            // Creating the effect also marks the player dead (see CreateEffect), which stops later
            // bear roars.
            m_demoJump.CreateEffect(() =>
            {
                m_demoJump.GetNewEffect(CreateEffect());
                Singleton<MusicManager>.Inst().StopSound();
            });

            GetBearCreateCube();
            m_player = m_scene.transform.Find("@jumpman_player");
            m_animator = m_player.GetComponentInChildren<Animator>();
            m_playerRb = m_player.GetComponent<Rigidbody2D>();
            force = 180;
            m_endCallBack = callbackEnd;
            StartGame();
        }

        public override void UnInitialize()
        {
            // The registered cleanup runs at most once, because it is cleared after use.
            if (m_deleAllBrarsCallBack != null)
            {
                m_deleAllBrarsCallBack();
                m_deleAllBrarsCallBack = null;
            }
            Singleton<GameObjPool>.Inst().DestroyObj(m_scene);
        }

        /// <summary>
        /// 删除熊、墙和特效
        /// </summary>
        public void DeleAllBearAndEffect()
        {
            for (int i = m_bears.Count - 1; i >= 0; i--)
            {
                Singleton<GameObjPool>.Inst().DestroyObj(m_bears[i]);
            }
            m_bears.Clear();

            for (int i = m_walls.Count - 1; i >= 0; i--)
            {
                Singleton<GameObjPool>.Inst().DestroyObj(m_walls[i]);
            }
            m_walls.Clear();

            if (m_effect!= null)
            {
                Singleton<GameObjPool>.Inst().DestroyObj(m_effect);
                m_effect = null;
            }
        }

        /// <summary>
        /// 移动场景
        /// </summary>
        public void MoveScene()
        {
            // The camera rises 1 unit per second while it is below the player, so it trails a fast
            // jump rather than snapping to it.
            if (m_player.position.y > m_camera.position.y)
            {
                // 摄像机跟随玩家
                m_camera.position += new Vector3(0, Time.deltaTime, 0);
            }
            // Adds at most one wall per call: with the player at y 6, the first call adds a wall
            // at 4.92 and the next at 9.84. m_sceneHigh is compared with the player's world y but
            // applied as a local position under @static.
            if (m_player.position.y > m_sceneHigh.y)
            {
                m_sceneHigh += new Vector3(0, wallHigh, 0);
                GameObject wall = Singleton<GameObjPool>.Inst().CreateObjSync(wallPrefab, true);
                wall.transform.SetParent(m_static);
                wall.transform.localPosition = m_sceneHigh;
                m_walls.Add(wall);

            }
        }

        /// <summary>
        /// 检查是否继续按钮可以按
        /// </summary>
        public void CheckForce()
        {
            if (!m_openClick)
            {
                // Exact equality, so clicks reopen only when the body has fully stopped, not when
                // it has merely slowed.
                if(m_playerRb.velocity== Vector2.zero)
                m_openClick = true;
            }
        }

        public void GetCallBack(Action action)
        {
            m_deleAllBrarsCallBack = action;
        }

        private GameObject CreateBear()
        {
            GameObject bear = Singleton<GameObjPool>.Inst().CreateObjSync(bearPrefab, true);
            // Every bear reports game over through the end callback with true.
            bear.GetComponent<DemojumpDownSmash>().PlayerGameOver(() =>
            {
                m_endCallBack(true);
            });
            m_bears.Add(bear);
            return bear;
        }
        private GameObject CreateEffect()
        {
            m_effect = Singleton<GameObjPool>.Inst().CreateObjSync(effectPrefab, true);
            m_demoJump.m_playerDead = true;
            return m_effect;
        }

        public void PlayerAddForce()
        {
            if (m_openClick)
            {
                m_playerRb.AddForce(Vector2.up * force, ForceMode2D.Impulse);
                // Random.Range with ints excludes 3, so +220, -220 and zero torque each have a one
                // in three chance.
                switch (UnityEngine.Random.Range(0,3))
                {
                    case 0:
                        {
                            m_playerRb.AddTorque(220);
                                break;
                        }
                    case 1:
                        {
                            m_playerRb.AddTorque(-220);
                            break;
                        }
                    case 2:
                        {
                            m_playerRb.AddTorque(0);
                            break;
                        }
                }
                m_animator.SetTrigger("jump");
                // Stays closed until CheckForce sees the player at rest again.
                m_openClick = false;
            }
        }

        private void GetBearCreateCube()
        {
            // The FollowTarget settings are copied once here, and UseOffsetUpdate applies them on
            // each call.
            m_createBearCube = m_scene.transform.Find("@bearBirthPos");
            FollowTarget follow = m_createBearCube.GetComponent<FollowTarget>();
            m_offset = follow.offset;
            m_enableX = follow.enableX;
            m_enableY = follow.enableY;
            m_enableZ = follow.enableZ;
        }

        public void UseOffsetUpdate()
        {
            // Axes that are enabled follow the player at the offset and the rest keep the spawn
            // point's own value.
            float x = m_enableX ? m_player.position.x + m_offset.x : m_createBearCube.position.x;
            float y = m_enableY ? m_player.position.y + m_offset.y : m_createBearCube.position.y;
            float z = m_enableZ ? m_player.position.z + m_offset.z : m_createBearCube.position.z;

            m_createBearCube.position = new Vector3(x, y, z);
        }
        public DemoJump GetDemoJump()
        {
            return m_demoJump;
        }

        /// <summary>
        /// Shows the player and puts it back at the origin with no rotation.
        /// </summary>
        public void StartGame()
        {
            UnityHelper.Show(m_player, false);
            m_player.position = Vector3.zero;
            m_player.rotation = Quaternion.Euler(Vector3.zero);
        }

        public float GetPlayerHigh()
        {
            return m_player.position.y;
        }

        private void ChangeShowOffPlace(bool isleft)
        {
            if (isleft)
            {
                // The marker goes 7 above the player, at x 0 for the left side and x 9 for the
                // right.
                m_showWoff.position = new Vector3(0, m_player.position.y + 7, 0);


            }
            else
            {
                m_showWoff.position = new Vector3(9, m_player.position.y + 7, 0);
            }
            if (!m_demoJump.m_playerDead)
            {
                // No roar is played once the player is dead; the second argument is a random value
                // between 0.8 and 1.5.
                Singleton<MusicManager>.Inst().PlaySound(bear_roar, UnityEngine.Random.Range(0.8f, 1.5f));
            }
        }

    }
}
