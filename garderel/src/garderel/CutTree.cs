/*
 * Runs a tree-chopping scene: a stack of Count segments is kept under the "@start" node, and the
 * player stands at a left or right punch point. Each segment is a plain trunk or a branch on one
 * side. Punch removes the bottom segment, refills and restacks the list, moves the player to the
 * punched side, and returns whether the new bottom segment misses the player. Segment choice is
 * random but never stacks two branches, and forces a branch after more than two trunks in a row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

namespace garderel {
    public class CutTree : IGameScene {
        class Tag {
            public bool isLeft;
            public BType btype;
            public BoxCollider2D coll;
            public SpriteRenderer render;
        }

        enum BType { None, Trunk, Branch }

        static string[] trunks = new string[] { "trunk_0", "trunk_1" };
        static string[] branches = new string[] { "branch_0", "branch_1" };

        const string sfx_punch = "sfx_punch";
        const string vfx_splash = "vfx_splash";
        const string vfx_deadBone = "vfx_deadBone";

        /// <summary>
        /// Count is the stack height Create keeps; Rate gives a one-in-Rate chance of a branch.
        /// </summary>
        public int Count = 10;
        public int Rate = 5;

        GameObject m_go;

        List<Tag> m_caches = new List<Tag>();

        Transform sceneRoot;
        Transform punchPosLeft;
        Transform punchPosRight;

        SingleFrameAnima player_anima;
        FXSpriteAnim player;

        /// <summary>
        /// Counts trunks in a row since the last branch; a trunk past the max of 2 is forced to a
        /// branch.
        /// </summary>
        RangeValue m_reserveCounter = new RangeValue(0, 2);
        /// <summary>
        /// Picks the side of forced branches. It flips on each forced branch and on each
        /// Initialize, so forced branches alternate sides.
        /// </summary>
        bool m_reserveDir;

        public override void Initialize(string mapRes , Action<bool> callbackEnd) {

            m_go = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes);
            m_go.transform.localPosition = Vector3.zero;

            sceneRoot = m_go.transform.Find("dynamic/@start");
            punchPosLeft = m_go.transform.Find("dynamic/@punchLeft");
            punchPosRight = m_go.transform.Find("dynamic/@punchRight");
            player = m_go.transform.GetComponentInChildren<FXSpriteAnim>( true );
            player_anima = m_go.transform.GetComponentInChildren<SingleFrameAnima>( true );

            m_reserveCounter.current = 0;
            m_reserveDir = !m_reserveDir;

            // Fills the empty list to Count segments before PlacePlayer reads the bottom one.
            Create( BType.None );
            PlacePlayer();

        }

        public override void UnInitialize() {

            for (int i = 0; i < m_caches.Count; i++) {
                var tag = m_caches[i];
                // Each segment goes back to the pool through the object that holds its collider.
                Singleton<GameObjPool>.Inst().DestroyObj(tag.coll.gameObject);
            }
            m_caches.Clear();

            Singleton<GameObjPool>.Inst().DestroyObj(m_go);
        }

        void Create(BType btype) {

            while (m_caches.Count < Count) {

                Tag tag = null;

                //2.1 指定类型
                if (btype != BType.None) {
                    tag = CreateTrunk(btype);
                }
                else {
                    //上一节是branch
                    if (m_caches.Count > 0 && m_caches[m_caches.Count - 1].btype == BType.Branch) {
                        // A branch is always followed by a trunk.
                        tag = CreateTrunk( BType.Trunk );
                    }
                    else {
                        // The int range 0..Rate-1 hits 0 once in Rate draws, so 1 in 5 by default.
                        tag = CreateTrunk( (UnityEngine.Random.Range(0 , Rate)==0) ? BType.Branch : BType.Trunk );
                    }
                }


                m_caches.Add( tag );

            }

            float offset = 0;
            // Restack from the bottom up: each segment sits on the one before it by collider
            // height, so heights of 1.2 give 0, 1.2 and 2.4. Sorting order rises with height, so
            // upper pieces draw over lower ones.
            for (int i = 0; i < m_caches.Count; i++) {
                var tag = m_caches[i];
                tag.render.sortingOrder = i + 1;
                tag.coll.transform.localPosition = new Vector3(0 , offset , 0);
                offset += tag.coll.size.y;
            }


        }

        void PlacePlayer() {
            // The player starts on the side opposite the bottom segment's isLeft value.
            var node = m_caches[0].isLeft ? this.punchPosRight : this.punchPosLeft;
            Util.UnityHelper.OnlyAttach(player.transform, node, true);
        }

        Tag CreateTrunk( BType btype ) {
            var reserve = false;
            if (btype == BType.Branch) {
                m_reserveCounter.current = 0;
            }
            else {
                m_reserveCounter.current++;
            }

            // Example: two trunks put the counter at 2. A third makes it 3, above the max of 2, so
            // that segment becomes a branch and the counter restarts.
            if (m_reserveCounter.current > m_reserveCounter.max) {
                reserve = true;
                m_reserveCounter.current = 0;
                btype = BType.Branch;
                m_reserveDir = !m_reserveDir;
            }

            var array = (btype == BType.Trunk) ? trunks : branches;
            // Forced branches take index 0 or 1 from m_reserveDir, and other segments take a
            // random index. Index 0 is what marks a segment as left.
            var index = reserve ? (m_reserveDir ? 0 : 1) : UnityEngine.Random.Range(0, array.Length);
            var go = Singleton<GameObjPool>.Inst().CreateObjSync( array[index] );
            Util.UnityHelper.OnlyAttach( go.transform, sceneRoot, true );

            return new Tag() {
                btype = btype,
                render = go.GetComponentInChildren<SpriteRenderer>( false ),
                coll = go.GetComponentInChildren<BoxCollider2D>( false ),
                isLeft = (index == 0)
            };
        }

        public bool Punch(bool isLeft) {

            Singleton<MusicManager>.Inst().PlaySound( sfx_punch, UnityEngine.Random.Range( 0.8f, 1.5f ) );

            var tag = m_caches[0];
            m_caches.RemoveAt( 0 );
            Util.UnityHelper.DestroyGameObjectNoUnInit( tag.coll.gameObject );
            // Refill before m_caches[0] is read below, so the new bottom segment is the one that
            // was second.
            Create( BType.None );

            var punchNode = isLeft ? punchPosLeft : punchPosRight;
            FXControl.CombatAutoDestroy( vfx_splash, punchNode, 0 );

            Util.UnityHelper.OnlyAttach(player.transform, punchNode, true);
            player.Play(true);
            player_anima.PlayNext();

            // True when the new bottom is a trunk or its branch hangs on the other side; false
            // means a branch has come down on the player's side.
            return (m_caches[0].btype == BType.Trunk) || (m_caches[0].isLeft != isLeft);
        }

        public void PlayerDie() {
            FXControl.CombatAutoDestroy( vfx_deadBone, player.transform.position , 0 );
            // Moves the player far off screen after the bone effect is spawned where it stood.
            player.transform.localPosition = new Vector3(int.MaxValue , 0 , 0);
        }
    }

}
