/*
 * A virtual joystick that keeps a child knob inside a circle whose radius is half the parent's
 * width and turns the knob toward the drag point. While the knob is active in the hierarchy,
 * FixedUpdate passes it to the move callback on each physics step. Ending a drag recenters the
 * knob and invokes the end callback. Start must run before any drag, since it caches the parent
 * and the radius.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Util;
namespace garderel
{
    public class Joystick : MonoBehaviour
    {
        private float mRadius;
        private RectTransform m_parent;
        public RectTransform content;
        public Action<RectTransform> JoystickMoveHandle;
        public Action<RectTransform> JoystickEndHandle;
        void Start()
        {
            m_parent = GetComponent<RectTransform>();
            mRadius = m_parent.sizeDelta.x * 0.5f;
            content.gameObject.SetActive(false);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            UnityHelper.Show(content, false);
            content.anchoredPosition = Vector2.zero;
        }

        public void OnDrag(PointerEventData eventData)
        {
            UnityHelper.Show(content, false);
            Vector2 pos;
            Framework.ScreenToRectangleLocal(eventData.position, out pos, m_parent);
            // Clamp to the circle: with radius 100, a point at (300,400) becomes (60,80).
            if (pos.magnitude > mRadius)
            {
                pos = pos.normalized * mRadius;
            }
            content.anchoredPosition = pos;
            // Skipped when y is 0, because dividing by |y| would give NaN, so a purely horizontal
            // drag keeps the previous rotation.
            if (content.anchoredPosition.y != 0)
            {
                // The angle from the right axis takes the sign of y, then 90 is subtracted so the
                // knob's up axis points at the drag: (0,50) gives 0 and (0,-50) gives -180.
                content.eulerAngles = new Vector3(0, 0, Vector3.Angle(Vector3.right, content.anchoredPosition) * content.anchoredPosition.y / Mathf.Abs(content.anchoredPosition.y) - 90);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            UnityHelper.Hide(content, false);
            content.anchoredPosition = Vector2.zero;
            if (JoystickEndHandle != null)
            {
                JoystickEndHandle(content);
            }
        }

        private void FixedUpdate()
        {
            if (content.gameObject.activeInHierarchy)
            {
                if (JoystickMoveHandle != null)
                {
                    JoystickMoveHandle(content);
                }
            }
        }
    }
}
