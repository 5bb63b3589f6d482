// Stand-in for UnityEngine.Renderer, SpriteRenderer, TextMesh, Animator, ParticleSystem and Camera.
// Nothing is drawn or animated: Renderer, SpriteRenderer, TextMesh and Camera keep the state the game sets, so the
// player stand-in can print it; Animator and ParticleSystem keep nothing.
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
        public void Play(string stateName) { }
        public void SetTrigger(string name) { }
    }

    public partial class ParticleSystem : Component
    {
        public void Play() { }
    }

    public partial class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
    }
}
