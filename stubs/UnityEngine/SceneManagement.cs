// Stand-in for UnityEngine.SceneManagement: the one scene and its root GameObjects.
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public GameObject[] GetRootGameObjects() { return EngineLoop.Roots(); }
    }

    public static partial class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(); }
    }
}
