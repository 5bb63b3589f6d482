// Stand-in for the Unity player, the host program that runs the game. It puts the game's start class on a
// GameObject, runs the frame loop of the UnityEngine stand-in, and takes typed commands on standard input so a
// person (or a test) can use the game without a screen. Each command answers with its output and then "ok"
// (or "error: ..."). Commands:
//   wait <seconds>                advance time, in frames of 1/30 s
//   click <path>                  click the Button at a path ("Frame/@a/@b"; the first name is a scene root;
//                                 "name[i]" is the i-th object of that name among its siblings, from 0)
//   down <x> <y> | move <x> <y> | up <x> <y>
//                                 a finger pressed, dragged, released at a screen position (pixels, origin
//                                 bottom-left), through FingerGestures and the UI pointer/drag handlers
//   type <path> <text>            set the text of the InputField at a path
//   slide <path> <value>          set the value of the Slider at a path
//   trigger <pathA> <pathB> [exit] a trigger contact (enter, or exit) between two objects
//   rest <path>                   the body at a path lands on the ground under it and stays until pushed up
//   screens                       the open screens with their texts (and a text's colour when not white),
//                                 inputs, sliders and shown buttons
//   tree <path>                   the active objects under a path with their world positions
//   quit
// Settings (environment): GARDEREL_RESOURCES (the assets folder), GARDEREL_PREFS (the PlayerPrefs folder),
// GARDEREL_RANK_URL (the rank server).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    const float FrameTime = 1f / 30f;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static bool s_dragging;
    static Vector2 s_last;

    static int Main()
    {
        // As a Unity player, Application.Quit ends the program.
        Application.quitting += () => Environment.Exit(0);
        var go = new GameObject("GameMain");
        go.AddComponent<garderel.GameMain>();
        Advance(FrameTime);
        Console.WriteLine("ready");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            if (line == "quit") break;
            try
            {
                Run(line.Split(' '));
                Console.WriteLine("ok");
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }

    static void Advance(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f; t += FrameTime)
        {
            try { EngineLoop.Step(FrameTime); }
            catch (Exception e) { Console.WriteLine("frame error: " + e); }
        }
    }

    static void Run(string[] a)
    {
        switch (a[0])
        {
            case "wait": Advance(float.Parse(a[1], Inv)); break;
            case "click": Get<Button>(a[1]).onClick.Invoke(); Advance(FrameTime); break;
            case "down": Finger(0, Pos(a)); break;
            case "move": Finger(1, Pos(a)); break;
            case "up": Finger(2, Pos(a)); break;
            case "type": Get<InputField>(a[1]).text = string.Join(" ", a.Skip(2)); Advance(FrameTime); break;
            case "slide": Get<Slider>(a[1]).value = float.Parse(a[2], Inv); Advance(FrameTime); break;
            case "trigger": EngineLoop.Trigger(Find(a[1]).gameObject, Find(a[2]).gameObject, a.Length < 4 || a[3] != "exit"); Advance(FrameTime); break;
            case "rest": EngineLoop.Rest(Find(a[1]).gameObject); Advance(FrameTime); break;
            case "screens": foreach (var root in Roots()) Screen(root); break;
            case "tree": Tree(Find(a[1]), a[1]); break;
            default: throw new ArgumentException("unknown command " + a[0]);
        }
    }

    static Vector2 Pos(string[] a) { return new Vector2(float.Parse(a[1], Inv), float.Parse(a[2], Inv)); }

    static IEnumerable<Transform> Roots()
    {
        return SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeSelf).Select(g => g.transform);
    }

    // Looks a path up without making children: the first name is a scene root, or any root holds the path.
    // A name "name[i]" is the i-th (from 0) shown object of that name among its siblings.
    static Transform Find(string path)
    {
        var names = path.Split('/');
        var top = Pick(Roots(), names[0]);
        var t = top != null ? Child(top, names.Skip(1)) : null;
        foreach (var root in Roots())
            if (t == null) t = Child(root, names);
        if (t == null) throw new ArgumentException("no object at " + path);
        return t;
    }

    static Transform Child(Transform t, IEnumerable<string> names)
    {
        foreach (var name in names)
        {
            var children = new List<Transform>();
            for (int i = 0; i < t.childCount; ++i) children.Add(t.GetChild(i));
            t = Pick(children, name);
            if (t == null) return null;
        }
        return t;
    }

    static Transform Pick(IEnumerable<Transform> all, string name)
    {
        int skip = 0, at = name.EndsWith("]") ? name.LastIndexOf('[') : -1;
        if (at > 0)
        {
            skip = int.Parse(name.Substring(at + 1, name.Length - at - 2), Inv);
            name = name.Substring(0, at);
        }
        return all.Where(x => x.name == name && x.gameObject.activeSelf).Skip(skip).FirstOrDefault();
    }

    // The shown component of a type on the object at a path (never adding one to a placeholder).
    static T Get<T>(string path) where T : Component
    {
        var t = Find(path);
        var c = t.GetComponentsInChildren<T>(false).FirstOrDefault(x => x.transform == t);
        if (c == null) throw new ArgumentException("no shown " + typeof(T).Name + " at " + path);
        return c;
    }

    // 0 down, 1 move, 2 up: FingerGestures gets down/up; the UI handlers get down, drag and up (or click).
    static void Finger(int phase, Vector2 pos)
    {
        var data = new PointerEventData(EventSystem.current) { position = pos, delta = pos - s_last };
        s_last = pos;
        if (phase == 0) FingerGestures.RaiseFingerDown(0, pos);
        if (phase == 2) FingerGestures.RaiseFingerUp(0, pos);
        foreach (var c in Handlers())
        {
            if (phase == 0 && c is IPointerDownHandler) ((IPointerDownHandler)c).OnPointerDown(data);
            if (phase == 1 && !s_dragging && c is IBeginDragHandler) ((IBeginDragHandler)c).OnBeginDrag(data);
            if (phase == 1 && c is IDragHandler) ((IDragHandler)c).OnDrag(data);
            if (phase == 2 && s_dragging && c is IEndDragHandler) ((IEndDragHandler)c).OnEndDrag(data);
            if (phase == 2 && c is IPointerUpHandler) ((IPointerUpHandler)c).OnPointerUp(data);
            if (phase == 2 && !s_dragging && c is IPointerClickHandler) ((IPointerClickHandler)c).OnPointerClick(data);
        }
        s_dragging = phase == 1;
        Advance(FrameTime);
    }

    // The shown UI handlers under a position; nothing is laid out here, so each handler covers the screen.
    static List<Component> Handlers()
    {
        var found = new List<Component>();
        foreach (var root in Roots())
            foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(false))
                if (c is IEventSystemHandler && c.isActiveAndEnabled) found.Add(c);
        return found;
    }

    static void Screen(Transform root)
    {
        Console.WriteLine("screen " + root.name);
        foreach (var c in root.GetComponentsInChildren<Component>(false))
        {
            if (c is Text) Console.WriteLine("  text " + PathOf(c.transform) + " = " + ((Text)c).text);
            if (c is Text && ((Text)c).color != Color.white) Console.WriteLine("  color " + PathOf(c.transform) + " = " + ((Text)c).color);
            if (c is TextMesh) Console.WriteLine("  text " + PathOf(c.transform) + " = " + ((TextMesh)c).text);
            if (c is InputField) Console.WriteLine("  input " + PathOf(c.transform) + " = " + ((InputField)c).text);
            if (c is Slider) Console.WriteLine("  slider " + PathOf(c.transform) + " = " + ((Slider)c).value.ToString(Inv));
            if (c is Button) Console.WriteLine("  button " + PathOf(c.transform));
        }
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    static void Tree(Transform top, string name)
    {
        Walk(top, name, (t, path) =>
        {
            var p = t.position;
            Console.WriteLine(string.Format(Inv, "  {0} ({1:0.###}, {2:0.###}, {3:0.###})", path, p.x, p.y, p.z));
        });
    }

    static void Walk(Transform t, string path, Action<Transform, string> visit)
    {
        visit(t, path);
        for (int i = 0; i < t.childCount; ++i)
        {
            var c = t.GetChild(i);
            if (c.gameObject.activeSelf) Walk(c, path + "/" + c.name, visit);
        }
    }
}
