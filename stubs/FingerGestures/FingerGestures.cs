// Stand-in for the FingerGestures plug-in: the static OnFingerEvent / OnGestureEvent events, GlobalTouchFilter,
// and the FingerEvent, FingerDownEvent, FingerUpEvent and Gesture classes.
// There is no touch screen: the host (stubs/UnityPlayer) reports touches with RaiseFingerDown / RaiseFingerUp,
// which raise OnFingerEvent unless GlobalTouchFilter turns the touch away.
using UnityEngine;

public partial class FingerEvent
{
    public int FingerIndex { get; internal set; }
    public Vector2 Position { get; internal set; }
}

public partial class FingerDownEvent : FingerEvent
{
}

public partial class FingerUpEvent : FingerEvent
{
}

public partial class Gesture
{
}

public partial class FingerGestures
{
    public delegate void FingerEventHandler(FingerEvent eventData);
    public delegate void GestureEventHandler(Gesture gesture);
    public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);

    public static event FingerEventHandler OnFingerEvent;
    // Gestures are not recognised here, so this is never raised.
#pragma warning disable 67
    public static event GestureEventHandler OnGestureEvent;
#pragma warning restore 67

    // Asked for each touch; false drops it.
    public static GlobalTouchFilterDelegate GlobalTouchFilter { get; set; }

    // Host entry: finger fingerIndex touches the screen at position (pixels, origin bottom-left).
    public static void RaiseFingerDown(int fingerIndex, Vector2 position)
    {
        Raise(new FingerDownEvent { FingerIndex = fingerIndex, Position = position });
    }

    // Host entry: finger fingerIndex leaves the screen at position.
    public static void RaiseFingerUp(int fingerIndex, Vector2 position)
    {
        Raise(new FingerUpEvent { FingerIndex = fingerIndex, Position = position });
    }

    static void Raise(FingerEvent e)
    {
        var filter = GlobalTouchFilter;
        if (filter != null && !filter(e.FingerIndex, e.Position)) return;
        var handler = OnFingerEvent;
        if (handler != null) handler(e);
    }
}
