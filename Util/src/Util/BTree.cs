/*
 * Stores key-value pairs as leaf nodes at the bottom of a tree whose inner nodes keep their
 * children sorted by key and hold a copy of their last child's pair, so each inner node carries
 * the largest pair beneath it. Add, Remove, Update and the lookups start at the root and step into
 * the first child whose key is not less than the target. Insertion splits any node that reaches
 * five children and feeds the new left half to its parent. Removal refreshes those copied maxima
 * and merges or redistributes nodes left with fewer than two children. Nodes reach back through
 * their tree field to create or replace the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Util
{
    /// <summary>
    /// B树
    /// </summary>
    public class BTree<KEY, VALUE> where KEY : IComparable<KEY>
    {
        /// <summary>
        /// B树的度
        /// </summary>
        public const int ORDER = 2;

        /// <summary>
        /// 每个内节点挂载的子树数量（2*ORDER）
        /// </summary>
        public const int NODECOUNT = 2 * ORDER;

        /// <summary>
        /// B树根节点
        /// </summary>
        Node m_root;

        /// <summary>
        /// 增加节点（自动平衡）
        /// </summary>
        public void Add(KEY key, VALUE value)
        {
            var kvp = new KeyValuePair<KEY, VALUE>(key, value);
            if (m_root == null)
            {
                // The first pair is stored twice, as the new root's kvp and as its only leaf
                // child, which starts the rule that every inner node mirrors its last child.
                m_root = this.MakeRoot(kvp);
                m_root.children.Add(new Node(this, kvp, m_root));
            }
            else
            {
                // A duplicate key is not replaced: the new leaf is placed just before the existing
                // leaf with that key.
                m_root.Insert(kvp);
            }
        }

        /// <summary>
        /// 移除节点（自动平衡）
        /// </summary>
        public void Remove(KEY key)
        {
            if (m_root != null)
            {
                // A missing key leaves the tree unchanged.
                m_root.Remove(key);
                // Removing the last leaf empties the root, so the tree resets to empty and the
                // next Add builds a fresh root.
                if (m_root.children.Count <= 0)
                {
                    m_root = null;
                }
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public bool Update(KEY key, VALUE value)
        {
            if (m_root != null)
            {
                // True only when a leaf with the key is found; copies of that pair held by inner
                // nodes on the way down are rewritten too.
                return m_root.Update(key, value);
            }
            return false;
        }

        /// <summary>
        /// 递归所有子节点
        /// </summary>
        public void Recursive(Action<Node> act)
        {
            if (m_root != null)
            {
                // The action receives each leaf in ascending key order; inner nodes are never
                // passed to it.
                m_root.Recursive(act);
            }
        }

        /// <summary>
        /// 注册B树根节点（一般被注册的根节点只有单个内节点）
        /// </summary>
        Node MakeRoot(KeyValuePair<KEY, VALUE> kvp)
        {
            // Used both for the first pair and when the root splits; the new root starts with no
            // children, so the caller must attach them.
            m_root = new Node(this, kvp, null);
            return m_root;
        }

        /// <summary>
        /// 设置B树根节点，一般是在根节点的单个内节点进行整理后调用。整理后的根节点是另一个子节点
        /// </summary>
        void SetRoot(Node root)
        {
            // Called from ActualRemove when a node has no siblings left; the caller clears that
            // node's parent first.
            m_root = root;
        }

        /// <summary>
        /// 某个Key是否存在树中
        /// </summary>
        public bool Exist(KEY key)
        {
            if (m_root != null)
            {
                return m_root.Exist(key);
            }
            return false;
        }

        /// <summary>
        /// 树完整性检查
        /// </summary>
        public bool ValidCheck()
        {
            if (m_root != null)
            {
                // An empty tree counts as valid.
                return m_root.ValidCheck();
            }
            return true;
        }

        /// <summary>
        /// 移除所有节点
        /// </summary>
        public void Clear()
        {
            m_root = null;
        }

        /// <summary>
        /// 获取树中最大的Key
        /// </summary>
        public bool MaxKey(out KEY key)
        {
            if (m_root != null)
            {
                // The root mirrors its last child all the way down the right edge, so its kvp
                // holds the largest key.
                key = m_root.kvp.Key;
                return true;
            }
            key = default(KEY);
            return false;
        }

        /// <summary>
        /// 查找匹配Key的节点
        /// </summary>
        public VALUE Find(KEY key)
        {
            if (m_root != null)
            {
                // Returns default(VALUE) both for a missing key and for a stored default value;
                // Exist tells them apart.
                return m_root.Find(key);
            }
            return default(VALUE);
        }

        /// <summary>
        /// 查找满足pred的节点
        /// </summary>
        public VALUE Find(Predicate<KeyValuePair<KEY, VALUE>> pred)
        {
            if (m_root != null)
            {
                VALUE value;
                // Leaf pairs are tested in ascending key order and the first match wins.
                if (m_root.Find(pred, out value))
                {
                    return value;
                }
            }
            return default(VALUE);
        }

        public List<VALUE> FindAll(Predicate<KeyValuePair<KEY, VALUE>> pred)
        {
            List<VALUE> list = new List<VALUE>();
            if (m_root != null)
            {
                // Values are appended in ascending key order.
                m_root.FindAll(pred, list);
            }

            return list;
        }

        /// <summary>
        /// 查找出所有Key满足从from到to的对应节点
        /// </summary>
        public List<VALUE> FindBetween(KEY from, KEY to)
        {
            List<VALUE> result = new List<VALUE>();
            if (m_root != null)
            {
                // Gives the leftmost leaf whose key is not less than from, or null when every key
                // is smaller, leaving the result empty.
                Node first = this.m_root.FirstGreaterLeaf(from);
                if (first != null)
                {
                    Node cur = first;
                    while (cur != null)
                    {
                        // Each pass scans every leaf under cur's parent, including leaves before
                        // cur that the from test skips, and collects keys in the half-open range
                        // [from, to). Example with leaves 1, 2 under one parent and 3, 4, 5 under
                        // the next, from 2 to 4: the first pass adds 2, the second adds 3 and
                        // stops at 4.
                        for (int i = 0; i < cur.parent.children.Count; i++)
                        {
                            var node = cur.parent.children[i];
                            if (node.kvp.Key.CompareTo(from) >= 0 && node.kvp.Key.CompareTo(to) < 0)
                            {
                                result.Add(node.kvp.Value);
                            }
                            else if (node.kvp.Key.CompareTo(from) >= 0 && node.kvp.Key.CompareTo(to) >= 0)
                            {
                                // Children are sorted, so the first key at or beyond to ends this
                                // parent's scan.
                                break;
                            }
                        }
                        var last = cur.parent.children[cur.parent.children.Count - 1];
                        // If this parent's largest key already reaches to, no later leaf can be in
                        // range.
                        if (last.kvp.Key.CompareTo(to) >= 0)
                        {
                            break;
                        }
                        // From the parent's last leaf this jumps to the smallest leaf of the next
                        // subtree, or null past the end.
                        cur = last.NextLeaf();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Serves as both leaf and inner node: a leaf has an empty children list and holds a stored
        /// pair, while an inner node's kvp is a copy of its last child's pair.
        /// </summary>
        public class Node
        {
            public KeyValuePair<KEY, VALUE> kvp;
            public List<Node> children = new List<Node>(NODECOUNT);
            /// <summary>
            /// Null only for the root; split, merge and redistribution code reassigns it whenever
            /// children move to another node.
            /// </summary>
            public Node parent;

            /// <summary>
            /// Owning tree, so nodes can create or replace the root during splits and removals.
            /// </summary>
            BTree<KEY, VALUE> tree;

            public Node(BTree<KEY, VALUE> tree, KeyValuePair<KEY, VALUE> kvp, Node parent)
            {
                this.tree = tree;
                this.kvp = kvp;
                this.parent = parent;
            }

            /// <summary>
            /// 是否是叶子节点
            /// </summary>
            bool IsLeaf()
            {
                return (children == null || children.Count <= 0);
            }

            /// <summary>
            /// 是否是根节点
            /// </summary>
            bool IsRoot()
            {
                return (parent == null);
            }

            /// <summary>
            /// 查找第一个不小于key的节点的索引
            /// </summary>
            int FirstGreaterIndex(KEY key)
            {
                // Relies on children being sorted by key; -1 means every child's key is smaller,
                // so the key lies beyond this subtree's maximum.
                return children.FindIndex(it => it.kvp.Key.CompareTo(key) >= 0);
            }

            /// <summary>
            /// 查找key是否存在
            /// </summary>
            int FindIndex(KEY key)
            {
                // Returns the first equal child, so with duplicate keys the leftmost one.
                return children.FindIndex(it => it.kvp.Key.CompareTo(key) == 0);
            }

            /// <summary>
            /// 获取左兄弟节点（同级）
            /// </summary>
            Node GetLeftSbling()
            {
                if (parent == null) return null;
                // IndexOf matches by reference here because Node does not override Equals.
                int index = parent.children.IndexOf(this);
                if (index - 1 >= 0)
                {
                    return parent.children[index - 1];
                }
                return null;
            }

            /// <summary>
            /// 获取右兄弟节点（同级）
            /// </summary>
            Node GetRightSbling()
            {
                if (parent == null) return null;
                int index = parent.children.IndexOf(this);
                if (index + 1 < parent.children.Count)
                {
                    return parent.children[index + 1];
                }
                return null;
            }

            Node SmallestLeaf()
            {
                if (this.IsLeaf())
                {
                    return this;
                }
                else
                {
                    return children[0].SmallestLeaf();
                }
            }

            Node GreatestLeaf()
            {
                if (this.IsLeaf())
                {
                    return this;
                }
                else
                {
                    return children[children.Count - 1].GreatestLeaf();
                }
            }

            /// <summary>
            /// 跳转到前一个叶子节点
            /// </summary>
            public Node PrevLeaf()
            {
                // Only leaves get an answer; an inner node returns null. Without a left sibling it
                // climbs until an ancestor has one and returns that sibling's rightmost leaf, or
                // null before the first leaf.
                if (IsLeaf())
                {
                    var left = GetLeftSbling();
                    if (left != null)
                    {
                        return left;
                    }
                    else
                    {
                        for (var cur = this.parent; cur != null; cur = cur.parent)
                        {
                            var lcur = cur.GetLeftSbling();
                            if (lcur != null) return lcur.GreatestLeaf();
                        }

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// 跳转到后一个叶子节点
            /// </summary>
            public Node NextLeaf()
            {
                // Mirror of PrevLeaf: the right sibling, otherwise the leftmost leaf under the
                // nearest ancestor's right sibling; FindBetween uses it to move from one parent to
                // the next.
                if (this.IsLeaf())
                {
                    var right = this.GetRightSbling();
                    if (right != null)
                    {
                        return right;
                    }
                    else
                    {
                        for (var cur = parent; cur != null; cur = cur.parent)
                        {
                            Node rcur;
                            if ((rcur = cur.GetRightSbling()) != null) return rcur.SmallestLeaf();
                        }

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// 是否是上级节点的最后一个子节点
            /// </summary>
            bool IsLastChildOfParent()
            {
                // Compares keys rather than references and needs a non-null parent; ActualRemove
                // calls it after copying a new maximum into this node.
                return this.kvp.Key.CompareTo(parent.children[parent.children.Count - 1].kvp.Key) == 0;
            }

            public bool ValidCheck()
            {
                if (IsLeaf())
                {
                    // A leaf checks that its parent's kvp equals the parent's last child key, the
                    // copied-maximum rule.
                    return parent.kvp.Key.CompareTo(parent.children[parent.children.Count - 1].kvp.Key) == 0;
                }
                else
                {
                    // Any inner node other than the root must keep at least two children; the root
                    // may hold one.
                    if (!IsRoot() && children.Count <= 1)
                    {
                        return false;
                    }
                    else
                    {
                        // Stops at the first child whose subtree fails.
                        for (int i = 0; i < children.Count; i++)
                        {
                            if (!children[i].ValidCheck())
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }

            /// <summary>
            /// 增加节点
            /// </summary>
            public void Insert(KeyValuePair<KEY, VALUE> kvp)
            {
                // A leaf is reached only when its parent picked it as the first child not smaller
                // than the new key, so the parent's ActualInsert puts the new leaf just before it.
                if (this.IsLeaf())
                {
                    var leaf = new Node(tree, kvp, parent);
                    parent.ActualInsert(leaf);
                }
                else
                {
                    int index;
                    if ((index = FirstGreaterIndex(kvp.Key)) >= 0)
                    {
                        children[index].Insert(kvp);
                    }
                    else
                    {
                        // The new key is above everything under this node, so it becomes this
                        // node's maximum before going deeper.
                        this.kvp = kvp;
                        if (!children[children.Count - 1].IsLeaf())
                        {
                            // With this child's maximum also raised, the recursive call again
                            // finds no larger child and keeps carrying the new maximum down the
                            // right edge to the bottom inner node.
                            children[children.Count - 1].kvp = kvp;
                            children[children.Count - 1].Insert(kvp);
                        }
                        else
                        {
                            // At the bottom inner node the new leaf is appended as the last child.
                            var leaf = new Node(tree, kvp, this);
                            this.ActualInsert(leaf);
                        }
                    }
                }
            }

            /// <summary>
            /// 插入一个节点，并且保持平衡
            /// </summary>
            void ActualInsert(Node pNode)
            {
                int firstGreatIndex;
                // Keeps children sorted: the new node goes before the first child whose key is not
                // less than its own, or at the end.
                if ((firstGreatIndex = FirstGreaterIndex(pNode.kvp.Key)) >= 0)
                {
                    children.Insert(firstGreatIndex, pNode);
                }
                else
                {
                    children.Add(pNode);
                }

                //平衡树枝
                if (children.Count > NODECOUNT)
                {
                    // An overflowing root gets a new root above it, keyed with this node's maximum
                    // and holding this node as its only child; the split below gives it a second
                    // child.
                    if (parent == null)
                    {
                        parent = tree.MakeRoot(children[children.Count - 1].kvp);
                        parent.ActualInsert(this);
                    }
                    // Example with five children: rightcount = (5 + 1) / 2 = 3 and index = 5 - 3 =
                    // 2, so the new left node takes children 0 and 1 and this node keeps children
                    // 2 to 4.
                    int rightcount = (children.Count + 1) / ORDER;
                    int index = children.Count - rightcount;

                    // The left node's kvp is the largest child it takes; this node's kvp already
                    // matches its own last child and stays.
                    var firstnode = new Node(tree, children[index - 1].kvp, parent);
                    firstnode.children = children.GetRange(0, index);

                    // Moved children must point at their new parent, or later sibling lookups and
                    // removals would walk the old node.
                    for (int i = 0; i < firstnode.children.Count; i++)
                    {
                        firstnode.children[i].parent = firstnode;
                    }

                    children = children.GetRange(index, rightcount);

                    // The parent places the new node just before this one and may split in turn,
                    // as far up as the root.
                    parent.ActualInsert(firstnode);
                }
            }

            /// <summary>
            /// 更新节点
            /// </summary>
            public bool Update(KEY key, VALUE value)
            {
                if (this.IsLeaf())
                {
                    if (kvp.Key.CompareTo(key) == 0)
                    {
                        // KeyValuePair cannot be modified in place, so the whole pair is replaced.
                        this.kvp = new KeyValuePair<KEY, VALUE>(key, value);
                        return true;
                    }
                    return false;
                }
                else
                {
                    // Inner copies are rewritten because Find and Exist can answer from such a
                    // copy without reaching the leaf.
                    if (kvp.Key.CompareTo(key) == 0)
                    {
                        this.kvp = new KeyValuePair<KEY, VALUE>(key, value);
                    }

                    int index;
                    // Past this node's maximum no child can hold the key, so false is returned.
                    if ((index = FirstGreaterIndex(key)) >= 0)
                    {
                        return children[index].Update(key, value);
                    }

                    return false;
                }
            }

            /// <summary>
            /// 移除节点
            /// </summary>
            public VALUE Remove(KEY key)
            {
                if (this.IsLeaf())
                {
                    // A leaf removes itself through its parent, which looks it up by key.
                    var index = parent.FindIndex(key);
                    if (index >= 0)
                    {
                        var result = parent.children[index];
                        parent.ActualRemove(key);
                        return result.kvp.Value;
                    }

                    return default(VALUE);
                }
                else
                {
                    var index = FirstGreaterIndex(key);
                    if (index >= 0)
                    {
                        children[index].Remove(key);
                    }
                    // Inner levels return default(VALUE); only the leaf level yields the removed
                    // value, and the tree's Remove ignores it.
                    return default(VALUE);
                }
            }

            public Node FirstGreaterLeaf(KEY key)
            {
                // Returns the leftmost leaf whose key is not less than key, or null when key
                // exceeds this subtree's maximum.
                if (IsLeaf())
                {
                    if (kvp.Key.CompareTo(key) >= 0)
                    {
                        return this;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    int index;
                    if ((index = FirstGreaterIndex(key)) >= 0)
                    {
                        return children[index].FirstGreaterLeaf(key);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// 真正的移除节点
            /// </summary>
            void ActualRemove(KEY key)
            {
                int index;
                // Nothing happens when no child has the key.
                if ((index = FindIndex(key)) >= 0)
                {
                    children.RemoveAt(index);
                    // Removing the last child lowers this node's maximum: the loop copies the new
                    // last child's pair into each node and climbs while that node is its parent's
                    // last child. Example: removing 5 from a last child holding 3, 4, 5 sets that
                    // child's kvp to 4, then the root's to 4.
                    if (index == children.Count)
                    {
                        Node p = this;
                        while (p != null)
                        {
                            // An emptied node has no maximum to copy, so the walk stops there.
                            if (p.children == null || p.children.Count <= 0)
                            {
                                break;
                            }

                            p.kvp = p.children[p.children.Count - 1].kvp;
                            if (!p.IsRoot() && p.IsLastChildOfParent())
                            {
                                p = p.parent;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    // Fewer than two children triggers rebalancing; the root is exempt and may
                    // keep a single child.
                    if (this.children.Count < ORDER)
                    {
                        if (!IsRoot())
                        {
                            // With a right sibling this node's children move into it; otherwise
                            // the left sibling's children move into this node.
                            var right = GetRightSbling();
                            if (right != null)
                            {
                                Merge();
                            }
                            else
                            {
                                var left = GetLeftSbling();
                                if (left != null)
                                {
                                    left.Merge();
                                }
                                else
                                {
                                    //左右兄弟都没有，说明自己是父节点（树）下的唯一子树
                                    this.parent = null;
                                    // The sibling-less node is promoted to root, and its former
                                    // parent drops out of the tree.
                                    this.tree.SetRoot(this);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// 合并节点
            /// </summary>
            void Merge()
            {
                // Called on the left node of a pair; its children are prepended to the right
                // sibling so key order holds.
                var right = GetRightSbling();
                if (right != null)
                {
                    right.children.InsertRange(0, this.children);
                    // Every child of the sibling is reparented, the moved ones included.
                    for (int i = 0; i < right.children.Count; i++)
                    {
                        right.children[i].parent = right;
                    }
                    if (right.children.Count < NODECOUNT)
                    {
                        // Fewer than four combined children means this emptied node is removed
                        // from the parent by its key, which can rebalance the parent in turn; the
                        // sibling's kvp stays right because its last child is unchanged.
                        parent.ActualRemove(kvp.Key);
                    }
                    else
                    {
                        // Redistribution: this node gets the first leftcount children and the
                        // sibling keeps the last rightcount. With 4 children, this is 2 and 2.
                        int rightcount = (right.children.Count + 1) / ORDER;
                        // With five children, rightcount = 6 / 2 = 3, so this node takes two.
                        int leftcount = right.children.Count - rightcount;

                        this.children = right.children.GetRange(0, leftcount);
                        // This node's maximum becomes the last of its new children; the sibling's
                        // last child, and so its maximum, does not change.
                        kvp = this.children[this.children.Count - 1].kvp;

                        for (int i = 0; i < children.Count; i++)
                        {
                            children[i].parent = this;
                        }

                        right.children = right.children.GetRange(leftcount, rightcount);
                    }
                }
            }

            /// <summary>
            /// 查找节点
            /// </summary>
            public VALUE Find(KEY key)
            {
                if (IsLeaf())
                {
                    return default(VALUE);
                }
                else
                {
                    int index;
                    if ((index = FirstGreaterIndex(key)) >= 0)
                    {
                        // Because inner nodes copy their subtree's maximum, such a key is answered
                        // at the highest level holding it, without reaching the leaf.
                        if (key.CompareTo(children[index].kvp.Key) == 0)
                        {
                            return children[index].kvp.Value;
                        }
                        else
                        {
                            return children[index].Find(key);
                        }
                    }

                    return default(VALUE);
                }
            }

            /// <summary>
            /// 查找第一个满足pred的节点
            /// </summary>
            public bool Find(Predicate<KeyValuePair<KEY, VALUE>> pred, out VALUE value)
            {
                // A node whose first child is a leaf is treated as a bottom inner node and its
                // children's pairs are tested in order; higher nodes recurse child by child and
                // stop at the first hit.
                if (IsLeaf() || children[0].IsLeaf())
                {
                    for (int i = 0; i < children.Count; i++)
                    {
                        if (pred(children[i].kvp))
                        {
                            value = children[i].kvp.Value;
                            return true;
                        }
                    }

                    value = default(VALUE);
                    return false;
                }
                else
                {
                    for (int i = 0; i < children.Count; i++)
                    {
                        if (children[i].Find(pred, out value))
                        {
                            return true;
                        }
                    }

                    value = default(VALUE);
                    return false;
                }
            }

            /// <summary>
            /// 查找所有满足pred的节点
            /// </summary>
            public void FindAll(Predicate<KeyValuePair<KEY, VALUE>> pred, List<VALUE> result)
            {
                // Only leaves are tested, so a pair copied into inner nodes is never added more
                // than once.
                if (IsLeaf())
                {
                    if (pred(kvp))
                    {
                        result.Add(kvp.Value);
                    }
                }
                else
                {
                    for (int i = 0; i < children.Count; i++)
                    {
                        children[i].FindAll(pred, result);
                    }
                }
            }

            /// <summary>
            /// 对所有子树进行递归遍历
            /// </summary>
            public void Recursive(Action<Node> act)
            {
                if (this.IsLeaf())
                {
                    act(this);
                }
                else
                {
                    for (int i = 0; i < children.Count; i++)
                    {
                        children[i].Recursive(act);
                    }
                }
            }

            /// <summary>
            /// 查找是否存在Key的节点
            /// </summary>
            public bool Exist(KEY key)
            {
                if (IsLeaf())
                {
                    return false;
                }
                else
                {
                    int index;
                    if ((index = FirstGreaterIndex(key)) >= 0)
                    {
                        // An inner node's copy of the key counts as a match.
                        if (key.CompareTo(children[index].kvp.Key) == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return children[index].Exist(key);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
    }
}
