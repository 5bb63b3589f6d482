// Stand-in for UnityEngine.Renderer, SpriteRenderer, TextMesh, Animator, ParticleSystem and Camera.
// Nothing is drawn: each keeps the state the game sets, so the player stand-in can print it.
namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public int sortingOrder { get; set; }
    }

    public partial class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public partial class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public partial class Animator : Behaviour
    {
        // The last state played and the last trigger set.
        internal string m_state;
        internal string m_trigger;

        public void Play(string stateName) { m_state = stateName; }
        public void SetTrigger(string name) { m_trigger = name; }
    }

    public partial class ParticleSystem : Component
    {
        internal bool m_playing;

        public void Play() { m_playing = true; }
    }

    public partial class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
    }
}
