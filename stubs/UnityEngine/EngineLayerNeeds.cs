// stand-in for UnityEngine: members the engine layer needs
// Screen: the size of the screen in pixels, a portrait phone screen (there is no display).
namespace UnityEngine
{
    public static partial class Screen
    {
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
    }
}
