// Show/hide and attach helpers over Unity components, also as extension methods.
using UnityEngine;

namespace Util
{
    public static class UnityHelper
    {
        // The bool that callers pass after the component (true or false) made no difference that they show.
        public static void Show(this Component c, bool unused = false) { c.gameObject.SetActive(true); }
        public static void Hide(this Component c, bool unused = false) { c.gameObject.SetActive(false); }

        // A missing piece of art (a blank placeholder lacks it, so c is null) has nothing to show or hide.
        public static void ShowHide(this Component c, bool show, bool unused = false)
        {
            if (c != null) c.gameObject.SetActive(show);
        }

        public static bool IsShow(Component c) { return c.gameObject.activeSelf; }

        // Shows c under parent, at the parent's origin.
        public static void Show(Transform c, Transform parent)
        {
            OnlyAttach(c, parent, true);
            Show(c);
        }

        // Puts child under parent with its local place kept; atParent puts it at the parent's origin.
        public static void OnlyAttach(this Transform child, Transform parent, bool atParent = false)
        {
            child.SetParent(parent, false);
            if (atParent) child.localPosition = Vector3.zero;
        }

        // Destroys the object without telling its scripts to uninitialise.
        public static void DestroyGameObjectNoUnInit(GameObject go)
        {
            Object.Destroy(go);
        }
    }
}
