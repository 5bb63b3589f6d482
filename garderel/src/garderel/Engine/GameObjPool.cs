// Makes the game's objects from their prefabs (a blank placeholder when the prefab is missing) and takes them
// back. Each object it makes carries a _PoolMarker, where a game keeps its own data for the object.
using System.Collections.Generic;
using UnityEngine;

namespace garderel
{
    public class GameObjPool : Singleton<GameObjPool>
    {
        // The prefabs are blank placeholders here, so the children a frame or scene counts (rather than finds by
        // name) are made from this table: prefab, path, count. The result screen has a star for each drop tier; the
        // rank hero scene has a panel for each map.
        static readonly Dictionary<string, KeyValuePair<string, int>> s_counted = new Dictionary<string, KeyValuePair<string, int>>
        {
            { "ResultFrame", new KeyValuePair<string, int>("@result/@stars", 3) },
            { "rankHero", new KeyValuePair<string, int>("dynamic", 10) },
        };

        // The bodies' masses, which the games' pushes are written for: prefab, path, mass. FlappyMan's tap (a force of
        // 310000 over one 0.02 s step) lifts the player about 2 units, climbing for 0.5 s as its tilt does; JumpMan's
        // jump (an impulse of 180) lifts the man about 4 units, less than a wall segment (4.92).
        static readonly Dictionary<string, KeyValuePair<string, float>> s_masses = new Dictionary<string, KeyValuePair<string, float>>
        {
            { "FlappyMan", new KeyValuePair<string, float>("dynamic/@player", 1000) },
            { "JumpMan", new KeyValuePair<string, float>("@jumpman_player", 20) },
        };

        // A copy of the prefab, named like it.
        public static GameObject Instantiate(string name)
        {
            var go = Object.Instantiate(Resources.Load<GameObject>(name));
            go.name = name;
            KeyValuePair<string, int> counted;
            if (s_counted.TryGetValue(name, out counted))
                for (int i = 0; i < counted.Value; ++i) go.transform.Find(counted.Key).GetChild(i);
            KeyValuePair<string, float> body;
            if (s_masses.TryGetValue(name, out body)) go.transform.Find(body.Key).GetComponent<Rigidbody2D>().mass = body.Value;
            return go;
        }

        // The second argument (callers pass true) made no difference that its callers show; it is not used.
        public GameObject CreateObjSync(string name, bool unused = false)
        {
            var go = Instantiate(name);
            if (go.GetComponent<_PoolMarker>() == null) go.AddComponent<_PoolMarker>();
            return go;
        }

        // Takes the object out of the game at once; Unity frees it at the end of the frame.
        public void DestroyObj(GameObject go)
        {
            go.SetActive(false);
            Object.Destroy(go);
        }
    }

    public class _PoolMarker : MonoBehaviour
    {
        public object __userDefineData;
    }
}
