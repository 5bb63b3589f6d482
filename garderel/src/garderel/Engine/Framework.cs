// The game's frame: pause flag, the 2D camera and the screen-to-UI conversions. Making it makes the other
// managers, so the start class makes only this one.
using UnityEngine;
using Util;

namespace garderel
{
    public class Framework : Singleton<Framework>
    {
        public Framework()
        {
            new TimerManager();
            new GuiManager();
            new StateManager();
            new ModuleManager();
            new MusicManager();
            new GameObjPool();
            new CameraControl();
            camera2d = new GameObject("camera2d").AddComponent<Camera>();
        }

        // While true the game waits: the frames pause on show until their start button and while a dialog is open.
        // Game time stands still as Unity pauses (Time.timeScale 0): frame time, physics, tweens and game-time waits.
        public bool pause
        {
            get { return Time.timeScale == 0; }
            set { Time.timeScale = value ? 0 : 1; }
        }

        public Camera camera2d { get; private set; }

        // The screen point in the rectangle's local space; with no rectangle, relative to the screen's centre.
        public static bool ScreenToRectangleLocal(Vector2 screen, out Vector2 local, RectTransform rect)
        {
            local = rect == null ? screen - new Vector2(Screen.width, Screen.height) * 0.5f : (Vector2)rect.InverseTransformPoint(screen);
            return true;
        }

        public static bool IsScreenInRectangle(Vector2 screen, RectTransform rect)
        {
            Vector2 local;
            ScreenToRectangleLocal(screen, out local, rect);
            return rect.rect.Contains(local);
        }
    }

    // Keeps the 2D camera's place for a game that moves it, and gives it back.
    public class CameraControl : Singleton<CameraControl>
    {
        public Camera camera2d { get { return Framework.Inst().camera2d; } }

        // The camera's place and size; camera null is camera2d.
        public TransBackUp SaveCamera(Camera camera = null)
        {
            if (camera == null) camera = camera2d;
            return new TransBackUp { position = camera.transform.position, rotation = camera.transform.rotation, size = camera.orthographicSize };
        }

        public void RestoreCamera(TransBackUp backUp, Camera camera = null)
        {
            if (camera == null) camera = camera2d;
            camera.transform.position = backUp.position;
            camera.transform.rotation = backUp.rotation;
            camera.orthographicSize = backUp.size;
        }

        public void SetPosition(Vector3 position)
        {
            camera2d.transform.position = position;
        }
    }

    public class TransBackUp
    {
        public Vector3 position;
        public Quaternion rotation;
        public float size;
    }
}
