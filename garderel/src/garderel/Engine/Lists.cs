// The list components: each makes one item per value from its item template, initialises the item's script and
// hands it its value through the script's SetValue (a private SetValue too).
using System.Collections.Generic;
using UnityEngine;

namespace garderel
{
    public interface IGuiList<T>
    {
        void SetValues(T[] values);
    }

    public class GuiBasicListSuper<TItem, TPanel, TValue> : BehaviorWrapper, IGuiList<TValue> where TItem : LSharpItemPanel
    {
        // The item template (a prefab's component).
        public TItem listItem;

        readonly List<TItem> m_items = new List<TItem>();

        public override void OnUnInitialize() { Clear(); }

        public override void OnShow()
        {
            foreach (var item in m_items) item.OnShow();
        }

        public override void OnHide()
        {
            foreach (var item in m_items) item.OnHide();
        }

        public void SetValues(TValue[] values)
        {
            Clear();
            for (int i = 0; i < values.Length; ++i)
            {
                var item = Instantiate(listItem, transform);
                item.index = i;
                m_items.Add(item);
                item.OnInitialize();
                item.Call("SetValue", values[i]);
            }
        }

        void Clear()
        {
            foreach (var item in m_items)
            {
                item.OnUnInitialize();
                Destroy(item.gameObject);
            }
            m_items.Clear();
        }
    }

    // A scrolling list; its frame sets listItem in code.
    public class LSharpListSuper : GuiBasicListSuper<LSharpItemPanel, LSharpItemPanel, object>
    {
    }

    // A plain container list; its item template is part of its frame's prefab.
    public class LSharpListContainer : GuiBasicListSuper<LSharpItemPanel, LSharpItemPanel, object>
    {
        // The item panel each container's prefab holds, by the container's name. The frame prefabs are blank
        // placeholders here, so their containers take the panel from this table.
        static readonly Dictionary<string, string> s_panels = new Dictionary<string, string>
        {
            { "@game", "GameItemPanel" },
            { "@activity", "ActivityItemPanel" },
            { "@beatmonster", "BeatmonsterItemPanel" },
        };

        public override void OnInitialize()
        {
            if (!listItem) listItem = ILSharpWrapper.load(s_panels[name]);
        }
    }
}
