/*
 * Abstract read-only view of a fighter: hit points, game object, stat values and current state.
 */
using UnityEngine;

namespace garderel {
    public abstract class GameFightValue {
        public abstract float Hp { get; }
        public abstract GameObject ThisGo { get; }
        public abstract BeatValues ThisBeatValue { get; }
        public abstract State State { get; }
    }
}
