// Small components the games put on their objects and read back.
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Util;

namespace garderel
{
    // Tells its listeners of each trigger contact of its object.
    public class CollisionWrapper : MonoBehaviour
    {
        public readonly Param2Actions<CollisionWrapper, Collider2D> onEnter = new Param2Actions<CollisionWrapper, Collider2D>();

        void OnTriggerEnter2D(Collider2D other)
        {
            onEnter.Fire(this, other);
        }
    }

    // A game's data on a collider: its width and what it belongs to.
    public class CollisionParam : MonoBehaviour
    {
        // A blank placeholder piece is taken as one unit wide, the size of a default collider.
        public float width = 1;
        public object value;
    }

    // Marks a thundercloud in LevelUp.
    public class LevelUpThunderCloud : MonoBehaviour
    {
    }

    // The debug panel of a development build.
    public class DebugWindow : MonoBehaviour
    {
    }

    // Where JumpMan's bears are born: the offset from the player and which axes follow it.
    public class FollowTarget : MonoBehaviour
    {
        public Vector3 offset;
        public bool enableX;
        public bool enableY;
        public bool enableZ;
    }

    // A bar (such as a life bar) showing value from 0 to 1.
    public class GuiBar : MonoBehaviour
    {
        public float value;
    }

    // A sprite animation; nothing is drawn here.
    public class FXSpriteAnim : MonoBehaviour
    {
        public void Play(bool fromStart)
        {
        }
    }

    // A sprite shown one frame at a time; nothing is drawn here.
    public class SingleFrameAnima : MonoBehaviour
    {
        public void PlayNext()
        {
        }
    }

    // The hurt effects' hide timer. Only BeatMonsterFight calls it, and nothing makes one, so SetTime does nothing.
    public class CloseHurtShow : MonoBehaviour
    {
        public void SetTime(float time)
        {
        }
    }

    // Effects that take themselves away after a time.
    public static class FXControl
    {
        static readonly CoroutineHelper s_coroutines = new CoroutineHelper();

        public static void CombatAutoDestroy(string name, Transform parent, float time)
        {
            var go = GameObjPool.Inst().CreateObjSync(name);
            UnityHelper.OnlyAttach(go.transform, parent, true);
            s_coroutines.StartCoroutine(DestroyAfter(go, time));
        }

        public static void CombatAutoDestroy(string name, Vector3 position, float time)
        {
            var go = GameObjPool.Inst().CreateObjSync(name);
            go.transform.position = position;
            s_coroutines.StartCoroutine(DestroyAfter(go, time));
        }

        static IEnumerator DestroyAfter(GameObject go, float time)
        {
            yield return WaitSeconds.Delay(time, TimeType.FightAnimTime);
            GameObjPool.Inst().DestroyObj(go);
        }
    }

    // Forwards the UI pointer messages of its object to message; while a finger is held, OnStationary each frame.
    public class TouchMessageFrame : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public ITouchMessage message;

        PointerEventData m_held;

        public void OnPointerClick(PointerEventData eventData) { message.OnPointerClick(eventData); }

        public void OnPointerDown(PointerEventData eventData)
        {
            m_held = eventData;
            message.OnPointerDown(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            m_held = null;
            message.OnPointerUp(eventData);
        }

        public void OnPointerExit(PointerEventData eventData) { message.OnPointerExit(eventData); }
        public void OnBeginDrag(PointerEventData eventData) { message.OnBeginDrag(eventData); }
        public void OnDrag(PointerEventData eventData) { message.OnDrag(eventData); }
        public void OnEndDrag(PointerEventData eventData) { message.OnEndDrag(eventData); }

        void Update()
        {
            if (m_held != null) message.OnStationary(m_held);
        }
    }
}
