/*
 * Base class for game scenes: loading, unloading and the after-spawn hook are virtual no-ops, so a
 * subclass overrides only what it uses, while MapSize and Gravity are shared by all scenes.
 */
using System;
using UnityEngine;
using Util;


namespace garderel
{
    /// <summary>
    /// 游戏中场景
    /// </summary>
    public abstract class IGameScene
    {
        public static float MapSize = 12;

        public const float Gravity = 10.0f;
        //加载场景
        public virtual void Initialize(string mapRes, Action<bool> callbackEnd)
        {

        }

        /// <summary>
        /// 销毁地图
        /// </summary>
        public virtual void UnInitialize()
        {

        }

        /// <summary>
        /// 场景怪物生成之后调用
        /// </summary>
        public virtual void OnPrepared()
        {

        }
    }
}
