/*
 * A minimal scene: Initialize takes the map object from the pool and places it at the local
 * origin, and UnInitialize hands that object back to the pool.
 */
using System;
using UnityEngine;
using Util;

namespace garderel 
{ 
    public class FlySword : IGameScene
    {
        private const string sfx_punch = "sfx_punch";
        private const string vfx_splash = "vfx_splash";
        private const string vfx_deadBone = "vfx_deadBone";
        private GameObject m_go;
        static string[] trunks = new string[] { "trunk_0", "trunk_1"};
        static string[] branches = new string[] { "branch_0", "branch_1" };

        public override void Initialize( string mapRes, Action<bool> callbackEnd )
        {
            m_go = Singleton<GameObjPool>.Inst().CreateObjSync(mapRes, true);
            m_go.transform.localPosition = Vector3.zero;
        }

        public override void UnInitialize()
        {
            Singleton<GameObjPool>.Inst().DestroyObj(m_go);
        }
    }
}
