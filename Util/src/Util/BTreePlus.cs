/*
 * An in-memory B+ tree that maps comparable keys to values. The root is always a Branch. Every
 * node's Key is the largest key in its subtree, and a Branch keeps its children sorted by those
 * keys, so a lookup descends into the first child whose Key is greater than or equal to the search
 * key. Leaves hold sorted key/value lists and are also chained in `leaves` in ascending order,
 * which range queries, the indexer and enumeration walk without touching branches. Inserts split
 * any node above NODECOUNT entries, growing a new root through MakeRoot. Removals below ORDER
 * merge with a sibling and can collapse the root through SetRoot.
 */
using System.Collections.Generic;
using System;

namespace Util
{
    public class BTreePlus<KEY, VALUE> where KEY : System.IComparable<KEY>
    {
        /// <summary>
        /// ORDER is the least a non-root node may hold, as both Remove and ValidCheck check it.
        /// NODECOUNT is the most a node holds before a split, so a split happens at 33.
        /// </summary>
        public const int ORDER = 16;
        public const int NODECOUNT = ORDER * 2;

        public enum NodeType
        {
            Unknown,
            Branch,
            Leaf,
        }

        /// <summary>
        /// Shared contract for leaves and branches. Parents route using Key, the maximum key below
        /// the node, so it must stay correct after every insert, split and merge.
        /// </summary>
        internal interface INode
        {
            NodeType nodeType { get; }
            KEY Key { get; }
            Branch parent { get; }
            void SetParent(Branch parent);

            void Insert(KeyValuePair<KEY, VALUE> kvp);
            bool Update(KEY key, VALUE value);
            VALUE Remove(KEY key);
            bool Exist(KEY key);
            VALUE Find(KEY key);

            /// <summary>
            /// Returns the leaf whose range holds the first key greater than or equal to the
            /// argument, or null when the argument exceeds every key in the subtree.
            /// </summary>
            Leaf FirstGreaterLeaf(KEY key);

            bool ValidCheck();
        }
        /// <summary>
        /// Holds entries sorted by key. listNode is this leaf's own node in the tree's leaf chain,
        /// so neighbours can be reached without going through branches.
        /// </summary>
        internal class Leaf : INode
        {
            BTreePlus<KEY, VALUE> tree;
            public NodeType nodeType { get { return NodeType.Leaf; } }
            /// <summary>
            /// Needs at least one entry; on an empty list the index -1 makes the List indexer
            /// throw.
            /// </summary>
            public KEY Key { get { return kvps[kvps.Count - 1].Key; } }
            public Branch parent { get; private set; }
            public LinkedListNode<Leaf> listNode { get; set; }
            public List<KeyValuePair<KEY, VALUE>> kvps = new List<KeyValuePair<KEY, VALUE>>();

            public void SetParent(Branch parent) { this.parent = parent; }

            public Leaf(BTreePlus<KEY, VALUE> tree, Branch parent)
            {
                this.tree = tree;
                this.parent = parent;
            }

            /// <summary>
            /// Finds this leaf among its parent's children by reference and casts the neighbour to
            /// Leaf, because siblings of a leaf are leaves too.
            /// </summary>
            Leaf GetLeftSbling()
            {
                var index = parent.children.IndexOf(this);
                if (index - 1 >= 0) return (Leaf)parent.children[index - 1];
                else return null;
            }
            Leaf GetRightSbling()
            {
                var index = parent.children.IndexOf(this);
                if (index + 1 < parent.children.Count) return (Leaf)parent.children[index + 1];
                else return null;
            }

            /// <summary>
            /// Inserts before the first entry whose key is greater than or equal, which keeps the
            /// list ascending; a duplicate key goes in front of the equal entries already present.
            /// </summary>
            public void Insert(KeyValuePair<KEY, VALUE> kvp)
            {
                int index = kvps.FindIndex(it => it.Key.CompareTo(kvp.Key) >= 0);
                if (index >= 0)
                {
                    kvps.Insert(index, kvp);
                }
                else
                {
                    kvps.Add(kvp);
                }

                // With 33 entries, rightCount is (33+1)/2 = 17 and leftCount is 16. The upper half
                // stays here, so this leaf's Key and its slot in the parent stay valid, and only
                // the new lower leaf has to be registered.
                if (kvps.Count > NODECOUNT)
                {
                    int rightCount = (kvps.Count + 1) / 2;
                    int leftCount = kvps.Count - rightCount;

                    Leaf left = new Leaf(tree, parent);
                    left.kvps = kvps.GetRange(0, leftCount);
                    kvps = kvps.GetRange(leftCount, rightCount);

                    // ActualInsert places the new leaf by its Key and may split the parent in
                    // turn.
                    parent.ActualInsert(left);
                    // The new leaf goes before this one in the chain to keep it in key order, and
                    // the node just added is this leaf's Previous.
                    tree.leaves.AddBefore(listNode, left);
                    left.listNode = listNode.Previous;
                }
            }
            /// <summary>
            /// Replaces only the first entry with an exactly equal key; returns false when none is
            /// in this leaf.
            /// </summary>
            public bool Update(KEY key, VALUE value)
            {
                int index = kvps.FindIndex(it => it.Key.CompareTo(key) == 0);
                if (index >= 0)
                {
                    kvps[index] = new KeyValuePair<KEY, VALUE>(key, value);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// On a hit, decrements the tree-wide count and, if fewer than ORDER (16) entries
            /// remain, rebalances through Merge. A miss returns default(VALUE) and leaves the count
            /// unchanged.
            /// </summary>
            public VALUE Remove(KEY key)
            {
                int index = kvps.FindIndex(it => it.Key.CompareTo(key) == 0);
                if (index >= 0)
                {
                    var kvp = kvps[index];
                    kvps.RemoveAt(index);
                    --tree.m_count;

                    if (kvps.Count < ORDER)
                    {
                        Merge();
                    }

                    return kvp.Value;
                }

                return default(VALUE);
            }
            public bool Exist(KEY key)
            {
                return kvps.Exists(it => it.Key.CompareTo(key) == 0);
            }
            /// <summary>
            /// For an absent key List.Find yields a default pair, so the result is default(VALUE)
            /// and cannot be told apart from a stored default.
            /// </summary>
            public VALUE Find(KEY key)
            {
                return kvps.Find(it => it.Key.CompareTo(key) == 0).Value;
            }
            /// <summary>
            /// The parent has already routed here, so this only checks that the leaf's maximum
            /// reaches the key.
            /// </summary>
            public Leaf FirstGreaterLeaf(KEY key)
            {
                if (Key.CompareTo(key) >= 0)
                {
                    return this;
                }
                return null;
            }

            /// <summary>
            /// Moves this leaf's entries in front of the right sibling's. If there is no right
            /// sibling, the left sibling merges into this leaf instead. A leaf with no siblings is
            /// left as is unless it is empty.
            /// </summary>
            public void Merge()
            {
                var right = GetRightSbling();
                if (right != null)
                {
                    right.kvps.InsertRange(0, kvps);

                    // Under 32 combined, e.g. 15 + 16 = 31, this leaf is dropped. Its Key is still
                    // read from its own unchanged list, which matches the parent's entry for it.
                    if (right.kvps.Count < NODECOUNT)
                    {
                        tree.leaves.Remove(listNode);
                        parent.ActualRemove(Key);
                    }
                    else
                    {
                        // At 32 or more the entries are split again, e.g. 15 + 17 = 32 gives 16
                        // here and 16 in the right sibling.
                        int rightCount = (right.kvps.Count + 1) / 2;
                        int leftCount = right.kvps.Count - rightCount;

                        kvps = right.kvps.GetRange(0, leftCount);
                        right.kvps = right.kvps.GetRange(leftCount, rightCount);
                    }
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
                        // The only leaf is empty: the chain and the parent's children are cleared
                        // and the parent becomes root, so the next Add creates a fresh first leaf.
                        if (kvps.Count <= 0)
                        {
                            tree.leaves.Clear();
                            parent.children.Clear();
                            tree.SetRoot(parent);
                        }
                    }
                }
            }

            /// <summary>
            /// Checks ascending order, and at least ORDER entries unless the parent is the root;
            /// leaves directly under the root may hold fewer.
            /// </summary>
            public bool ValidCheck()
            {
                for (int i = 0; i < kvps.Count - 1; ++i)
                {
                    if (kvps[i].Key.CompareTo(kvps[i + 1].Key) > 0)
                    {
                        return false;
                    }
                }
                if (!parent.IsRoot())
                {
                    return kvps.Count >= ORDER;
                }
                return true;
            }
        }
        /// <summary>
        /// Interior node whose children are kept sorted by Key. It becomes root when its parent is
        /// null.
        /// </summary>
        internal class Branch : INode
        {
            BTreePlus<KEY, VALUE> tree;
            public NodeType nodeType { get { return NodeType.Branch; } }
            public KEY Key { get { return children[children.Count - 1].Key; } }
            public Branch parent { get; private set; }
            public List<INode> children { get; private set; }
            public bool IsRoot() { return parent == null; }

            public void SetParent(Branch parent) { this.parent = parent; }

            public Branch(BTreePlus<KEY, VALUE> tree, Branch parent)
            {
                this.tree = tree;
                this.parent = parent;
                children = new List<INode>(NODECOUNT);
            }

            /// <summary>
            /// A key larger than every child's Key goes to the last child, which raises that
            /// child's maximum. A childless branch creates the first leaf and appends it to the
            /// chain.
            /// </summary>
            public void Insert(KeyValuePair<KEY, VALUE> kvp)
            {
                if (children.Count > 0)
                {
                    var index = children.FindIndex(it => it.Key.CompareTo(kvp.Key) >= 0);
                    if (index >= 0)
                    {
                        children[index].Insert(kvp);
                    }
                    else
                    {
                        children[children.Count - 1].Insert(kvp);
                    }
                }
                else
                {
                    var leaf = new Leaf(tree, this);
                    leaf.Insert(kvp);
                    children.Add(leaf);
                    tree.leaves.AddLast(leaf);
                    // When the chain was empty before AddLast, First is the leaf just added.
                    leaf.listNode = tree.leaves.First;
                }
            }
            /// <summary>
            /// Update, Remove, Exist and Find all route by the first child whose maximum is greater
            /// than or equal to the key. A key above the tree's maximum cannot be present, so they
            /// return false or default.
            /// </summary>
            public bool Update(KEY key, VALUE value)
            {
                int index = children.FindIndex(it => it.Key.CompareTo(key) >= 0);
                if (index >= 0)
                {
                    return children[index].Update(key, value);
                }
                return false;
            }
            public VALUE Remove(KEY key)
            {
                int index = children.FindIndex(it => it.Key.CompareTo(key) >= 0);
                if (index >= 0)
                {
                    return children[index].Remove(key);
                }

                return default(VALUE);
            }
            public bool Exist(KEY key)
            {
                var index = children.FindIndex(it => it.Key.CompareTo(key) >= 0);
                if (index >= 0)
                {
                    return children[index].Exist(key);
                }
                return false;
            }
            public VALUE Find(KEY key)
            {
                var index = children.FindIndex(it => it.Key.CompareTo(key) >= 0);
                if (index >= 0)
                {
                    return children[index].Find(key);
                }
                return default(VALUE);
            }
            public Leaf FirstGreaterLeaf(KEY key)
            {
                var index = children.FindIndex(it => it.Key.CompareTo(key) >= 0);
                if (index >= 0)
                {
                    return children[index].FirstGreaterLeaf(key);
                }
                return null;
            }

            /// <summary>
            /// Puts a child in sorted position by its Key. Above NODECOUNT children it splits: the
            /// lower half moves to a new left branch and the upper half stays here.
            /// </summary>
            internal void ActualInsert(INode pNode)
            {
                var index = children.FindIndex(it => it.Key.CompareTo(pNode.Key) >= 0);
                if (index >= 0)
                {
                    children.Insert(index, pNode);
                }
                else
                {
                    children.Add(pNode);
                }

                if (children.Count > NODECOUNT)
                {
                    // A root has nowhere to put the new sibling, so a new root is made and this
                    // branch is inserted into it first. MakeRoot also replaces the tree's root
                    // reference.
                    if (parent == null)
                    {
                        parent = tree.MakeRoot();
                        parent.ActualInsert(this);
                    }

                    int rightCount = (children.Count + 1) / 2;
                    int leftCount = children.Count - rightCount;

                    var left = new Branch(tree, parent);
                    left.children = children.GetRange(0, leftCount);
                    // Moved children must point to the new branch, or later merges and splits
                    // would act on the wrong parent.
                    for (int i = 0; i < left.children.Count; ++i)
                    {
                        left.children[i].SetParent(left);
                    }
                    children = children.GetRange(leftCount, rightCount);

                    // May cascade, since the parent can overflow and split in turn.
                    parent.ActualInsert(left);
                }
            }

            Branch GetLeftSbling()
            {
                var index = parent.children.IndexOf(this);
                if (index - 1 >= 0) return (Branch)parent.children[index - 1];
                else return null;
            }
            Branch GetRightSbling()
            {
                var index = parent.children.IndexOf(this);
                if (index + 1 < parent.children.Count) return (Branch)parent.children[index + 1];
                else return null;
            }

            /// <summary>
            /// Removes the child whose Key exactly equals the given key. A non-root branch left
            /// with fewer than ORDER children rebalances with a sibling; a root branch may
            /// underflow freely.
            /// </summary>
            internal void ActualRemove(KEY key)
            {
                var index = children.FindIndex(it => it.Key.CompareTo(key) == 0);
                if (index >= 0)
                {
                    children.RemoveAt(index);
                    if (children.Count < ORDER)
                    {
                        if (parent != null)
                        {
                            // 叶子移除了，需要合并子节点的时候，只能使用
                            // 右兄弟节点加入的方式来进行,并且需要重新设置父子关系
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
                                    // This branch was its parent's only child, so it becomes root
                                    // and the tree loses one level.
                                    parent = null;
                                    tree.SetRoot(this);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Moves this branch's children in front of the right sibling's and reparents them. If
            /// the result is under 32, this branch is removed from the parent by its unchanged Key;
            /// otherwise the children are split again between the two. ActualRemove calls it only
            /// where a right sibling exists.
            /// </summary>
            internal void Merge()
            {
                var right = GetRightSbling();
                if (right != null)
                {
                    right.children.InsertRange(0, children);
                    // Every child, including those that may move back below, is reparented to the
                    // right sibling first; the loop over this branch's new children fixes the
                    // moved-back ones.
                    for (int i = 0; i < right.children.Count; ++i)
                    {
                        right.children[i].SetParent(right);
                    }

                    if (right.children.Count < NODECOUNT)
                    {
                        parent.ActualRemove(Key);
                    }
                    else
                    {
                        int rightCount = (right.children.Count + 1) / 2;
                        int leftCount = right.children.Count - rightCount;

                        children = right.children.GetRange(0, leftCount);
                        for (int i = 0; i < children.Count; ++i)
                        {
                            children[i].SetParent(this);
                        }

                        right.children = right.children.GetRange(leftCount, rightCount);

                    }
                }
            }

            /// <summary>
            /// Checks the children's key order, validates each child recursively, and checks the
            /// ORDER minimum on non-root branches.
            /// </summary>
            public bool ValidCheck()
            {
                for (int i = 0; i < children.Count - 1; ++i)
                {
                    if (children[i].Key.CompareTo(children[i + 1].Key) > 0)
                    {
                        return false;
                    }
                }
                for (int i = 0; i < children.Count; ++i)
                {
                    if (!children[i].ValidCheck())
                    {
                        return false;
                    }
                }
                if (!IsRoot())
                {
                    return children.Count >= ORDER;
                }
                return true;
            }
        }

        public int Count { get { return m_count; } }

        public BTreePlus() { }

        /// <summary>
        /// Created on the first Add; null again after Clear.
        /// </summary>
        Branch m_root;
        /// <summary>
        /// Every leaf in ascending key order, kept in step with splits and merges.
        /// </summary>
        LinkedList<Leaf> leaves = new LinkedList<Leaf>();
        int m_count;

        /// <summary>
        /// No duplicate check: adding an existing key stores a second entry and counts it twice.
        /// </summary>
        public void Add(KEY key, VALUE value)
        {
            var kvp = new KeyValuePair<KEY, VALUE>(key, value);
            if (m_root == null)
            {
                m_root = MakeRoot();
            }
            m_root.Insert(kvp);
            ++m_count;
        }
        public VALUE Remove(KEY key)
        {
            if (m_root != null)
            {
                return m_root.Remove(key);
            }

            return default(VALUE);
        }
        public bool Update(KEY key, VALUE value)
        {
            if (m_root != null)
            {
                return m_root.Update(key, value);
            }

            return false;
        }

        /// <summary>
        /// Creates a parentless branch and installs it as root at once; used both for the first
        /// root and when a split grows the tree upward.
        /// </summary>
        Branch MakeRoot()
        {
            return m_root = new Branch(this, null);
        }
        void SetRoot(Branch root)
        {
            m_root = root;
        }

        public bool Exist(KEY key)
        {
            if (m_root != null)
            {
                return m_root.Exist(key);
            }
            return false;
        }

        public bool ValidCheck()
        {
            if (m_root != null)
            {
                return m_root.ValidCheck();
            }
            return true;
        }

        public void Clear()
        {
            m_root = null;
            m_count = 0;
            leaves.Clear();
        }

        public VALUE Find(KEY key)
        {
            if (m_root != null)
            {
                return m_root.Find(key);
            }
            return default(VALUE);
        }
        /// <summary>
        /// Returns values for keys in the half-open range [from, to). It starts at the first leaf
        /// that can hold from, skips smaller entries in it, and stops at the first key greater than
        /// or equal to to. With keys 1 to 10, from 3 to 6 gives the values of 3, 4 and 5; if to is
        /// at most from, the list is empty.
        /// </summary>
        public List<VALUE> FindBetween(KEY from, KEY to)
        {
            List<VALUE> rslt = new List<VALUE>();
            if (m_root == null) return rslt;

            var node = m_root.FirstGreaterLeaf(from);
            if(node == null) return rslt;

            for (var l = node.listNode; l != null; l = l.Next)
            {
                for (var i = 0; i < l.Value.kvps.Count; ++i)
                {
                    var kvp = l.Value.kvps[i];
                    if (kvp.Key.CompareTo(to) >= 0)
                    {
                        return rslt;
                    }
                    if (kvp.Key.CompareTo(from) >= 0)
                    {
                        rslt.Add(kvp.Value);
                    }
                }
            }

            return rslt;
        }

        /// <summary>
        /// Walks the leaf chain and adds up the counts, so the cost grows with the number of
        /// leaves. With leaves of 16 and 17 entries, index 20 falls in the second leaf at position
        /// 20 - 16 = 4.
        /// </summary>
        public KeyValuePair<KEY, VALUE> this[int index]
        {
            get
            {
                if (index >= m_count) throw new IndexOutOfRangeException();
                int start = 0;
                for (var node = leaves.First; node != null; node = node.Next)
                {
                    if (start + node.Value.kvps.Count > index)
                    {
                        return node.Value.kvps[index - start];
                    }
                    start += node.Value.kvps.Count;
                }
                return default(KeyValuePair<KEY, VALUE>);
            }
        }
        public List<KeyValuePair<KEY, VALUE>> KeyValuePairs()
        {
            // The capacity estimate assumes about ORDER entries per leaf, the minimum for a
            // non-root leaf.
            List<KeyValuePair<KEY, VALUE>> rslt = new List<KeyValuePair<KEY, VALUE>>(leaves.Count * ORDER + 2);

            for (var node = leaves.First; node != null; node = node.Next)
            {
                for (int i = 0; i < node.Value.kvps.Count; ++i)
                {
                    rslt.Add(node.Value.kvps[i]);
                }
            }

            return rslt;
        }
        public List<KEY> Keys()
        {
            List<KEY> rslt = new List<KEY>(leaves.Count * ORDER + 2);

            for (var node = leaves.First; node != null; node = node.Next)
            {
                for (int i = 0; i < node.Value.kvps.Count; ++i)
                {
                    rslt.Add(node.Value.kvps[i].Key);
                }
            }

            return rslt;
        }
        public List<VALUE> Values()
        {
            List<VALUE> rslt = new List<VALUE>(leaves.Count * ORDER + 2);

            for (var node = leaves.First; node != null; node = node.Next)
            {
                for (int i = 0; i < node.Value.kvps.Count; ++i)
                {
                    rslt.Add(node.Value.kvps[i].Value);
                }
            }

            return rslt;
        }
        /// <summary>
        /// The last leaf holds the largest key; default(KEY) when the tree is empty.
        /// </summary>
        public KEY MaxKey()
        {
            if (leaves.Count > 0)
            {
                return leaves.Last.Value.Key;
            }
            return default(KEY);
        }

        public void Foreach(Action<VALUE> action)
        {
            for (var node = leaves.First; node != null; node = node.Next)
            {
                for (int i = 0; i < node.Value.kvps.Count; ++i)
                {
                    action(node.Value.kvps[i].Value);
                }
            }
        }

        /// <summary>
        /// A false result breaks only the inner loop, so iteration resumes with the next leaf.
        /// </summary>
        public void Foreach(Func<VALUE, bool> action)
        {
            for (var node = leaves.First; node != null; node = node.Next)
            {
                for (int i = 0; i < node.Value.kvps.Count; ++i)
                {
                    if (!action(node.Value.kvps[i].Value)) break;
                }
            }
        }
    }
}
