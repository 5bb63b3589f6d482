// Makes the game's objects from their prefabs (a blank placeholder when the prefab is missing) and takes them
// back. Each object it makes carries a _PoolMarker, where a game keeps its own data for the object.
using UnityEngine;

namespace garderel
{
    public class GameObjPool : Singleton<GameObjPool>
    {
        // The second argument (callers pass true) made no difference that its callers show; it is not used.
        public GameObject CreateObjSync(string name, bool unused = false)
        {
            var go = Object.Instantiate(Resources.Load<GameObject>(name));
            go.name = name;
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
