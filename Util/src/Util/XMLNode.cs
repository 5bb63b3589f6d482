/*
 * Minimal in-memory XML tree node with a fixed name, free Text, an ordered child list and a string
 * attribute map. Children are added and removed at the end like a stack through Push and Pop, read
 * by index, or found by a slash path that SelectSingleNode splits and GetNode walks one level per
 * segment.
 */
using System.Collections.Generic;

namespace Util
{
    public class XMLNode
    {
        private string m_name;
        private List<XMLNode> m_children = new List<XMLNode>();
        private Dictionary<string, string> m_attributes = new Dictionary<string, string>();

        public string Text;

        public string Name
        {
            get
            {
                return m_name;
            }
        }
        public XMLNode(string name = "")
        {
            m_name = name;
        }

        /// <summary>
        /// Returns the child count after the add, so the first push returns 1; null and duplicate
        /// nodes are accepted.
        /// </summary>
        public int Push(XMLNode item)
        {
            m_children.Add(item);
            return m_children.Count;
        }

        public XMLNode Pop()
        {
            // An empty child list throws here, because the index becomes -1.
            var node = m_children[m_children.Count - 1];
            m_children.RemoveAt(m_children.Count - 1);
            return node;
        }

        /// <summary>
        /// (example:"/PAGE/root")
        /// </summary>
        /// <param name="path">path</param>
        /// <returns>node</returns>
        public XMLNode SelectSingleNode(string path)
        {
            // Leading slashes are trimmed, so "/PAGE/root" and "PAGE/root" both give segments PAGE
            // and root, matched from this node's children and not against this node itself.
            string[] splits = path.TrimStart('/').Split('/');
            return GetNode(splits, 0);
        }

        public void AddAttribute(string attrName, string attrValue)
        {
            // Null, empty and repeated names are ignored, so the first value given for a name is
            // kept.
            if (!string.IsNullOrEmpty(attrName) && !m_attributes.ContainsKey(attrName))
            {
                m_attributes.Add(attrName, attrValue);
            }
        }

        public string GetAttribute(string attr)
        {
            string val = null;
            // A missing name returns null.
            m_attributes.TryGetValue(attr, out val);
            return val;
        }

        public int count
        {
            get
            {
                return m_children.Count;
            }
        }
        public XMLNode GetChild(int index)
        {
            return m_children[index];
        }

        private XMLNode GetNode(IList<string> path, int at)
        {
            int size = m_children.Count;
            XMLNode node;
            for (int i = 0; i < size; ++i)
            {
                node = m_children[i];
                // The first child with a matching name is followed, and later siblings with the
                // same name are never searched, so a path that exists only under them returns
                // null.
                if (node.Name == path[at])
                {
                    if (at == path.Count - 1)
                        return node;
                    else
                        return node.GetNode(path, at + 1);
                }
            }

            return null;
        }
    }

}
