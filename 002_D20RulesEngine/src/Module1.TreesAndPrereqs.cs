/*
 * Maintains a string-keyed binary search tree with a head sentinel node, per-node color and nil
 * bytes, rotations and checked iterators, along with thin forwarding helpers for allocators,
 * pointer slots and release chains. Prerequisite trees are built from leaves (element, level or
 * ability score) joined by AND/OR nodes. They are evaluated against a character's levels and
 * searched for the elements they reference. Category lists are parsed from comma-separated text
 * into elements plus an optional number, and rendered back to text. The tree code shares one
 * container layout: the head sentinel pointer sits at offset 24, and the head's parent, left and
 * right slots hold the root, leftmost and rightmost nodes.
 */
using System.Runtime.InteropServices;
using D20RulesEngine;
using std;

using TreeNode = std.TreeNodeBlock._Node;
using ListNode = std.ListNodeTypes._Node;
using ConstIterator = std.IndexedContainer.const_iterator;
using SetIterator = std.IndexedContainer.iterator;

unsafe internal partial class Module1
{
    /// <summary>
    /// Two iterators are equal when they point at the same node. Before comparing, the left one
    /// must be valid and compatible with the right, otherwise the invalid-parameter handler runs.
    /// The node pointer is read at offset 4 of each iterator, after the iterator base.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IteratorsEqual(ConstIterator* self, ConstIterator* _Right)
    {
        if (!IteratorIsValid((_Iterator_base_aux*)self) || !IteratorEquals((_Iterator_base_aux*)self, (_Iterator_base_aux*)_Right))
        {
            _invalid_parameter_noinfo();
        }
        return *(TreeNode**)((byte*)self + 4) == *(TreeNode**)((byte*)_Right + 4);
    }

    /// <summary>
    /// Each Release helper reinterprets the pointer as the next more basic type and forwards it. A
    /// MemoryBlock ends in ReleasePointerHeader, and a MemoryChunk passes through the tree-node
    /// block and tree header down to ReleaseEntryBase.
    /// </summary>
    internal static void ReleaseMemoryBlock(MemoryBlock* self)
    {
        ReleaseHeapBlock((HeapBlock*)self);
    }

    internal static void ReleaseMemoryChunk(MemoryChunk* self)
    {
        ReleaseHeapChunk((HeapChunk*)self);
    }

    internal static void ReleaseHeapBlock(HeapBlock* self)
    {
        ReleaseNodePointerBlock((ListNodeTypes*)self);
    }

    internal static void ReleaseHeapChunk(HeapChunk* self)
    {
        ReleaseTreeNodeBlock((TreeNodeBlock*)self);
    }

    internal static void ReleaseNodePointerBlock(ListNodeTypes* self)
    {
        ReleasePointerHeader((PointerHeader*)self);
    }

    internal static void ReleaseTreeNodeBlock(TreeNodeBlock* self)
    {
        ReleaseTreeHeader((TreeHeader*)self);
    }

    internal static void ReleaseTreeHeader(TreeHeader* self)
    {
        ReleaseEntryBase((EntryBase*)self);
    }

    /// <summary>
    /// Both overloads hand back self unchanged; the second ignores its other argument.
    /// </summary>
    internal static AllocatorBase* IdentityHandle(AllocatorBase* self) => self;
    internal static AllocatorBase* IdentityHandle(AllocatorBase* self, AllocatorBase* other) => self;

    /// <summary>
    /// Tree node layout with 4-byte pointers: left child at 0, parent at 4, right child at 8, key
    /// value at 12, color byte at 16 and nil byte at 17. The nil byte is set to 1 on the head
    /// sentinel and to 0 by InitTreeNode.
    /// </summary>
    internal static sbyte*          NodeIsNilFlag(TreeNode* _Pnode) => (sbyte*)((byte*)_Pnode + 17);
    /// <summary>
    /// Returns the address of the node's stored key, since CloneStringValue hands its argument
    /// straight back.
    /// </summary>
    internal static StringTableStr* GetNodeKeyString(TreeNode* _Pnode) => CloneStringValue(NodeValueAddress(_Pnode));
    internal static TreeNode**      NodeLeftSlot(TreeNode* _Pnode) => (TreeNode**)_Pnode;
    internal static TreeNode**      NodeRightSlot(TreeNode* _Pnode) => (TreeNode**)((byte*)_Pnode + 8);

    /// <summary>
    /// Builds the begin iterator. The head's left slot holds the leftmost node, or the head itself
    /// when the tree is empty, so begin then equals end.
    /// </summary>
    internal static SetIterator* MakeHeadIterator(IndexedContainer* self, SetIterator* result)
    {
        SetIteratorNode(result, *RootLeftSlot(self), self);
        return result;
    }

    /// <summary>
    /// Positions the iterator at the first node whose key is not less than _Keyval, or at the head
    /// (end) when every key is less.
    /// </summary>
    internal static SetIterator* MakeKeyIterator(IndexedContainer* self, SetIterator* result, StringTableStr* _Keyval)
    {
        SetIteratorNode(result, FindInsertPosition(self, _Keyval), self);
        return result;
    }

    /// <summary>
    /// The root is kept in the head sentinel's parent slot, so replacing the root means writing
    /// through this slot.
    /// </summary>
    internal static TreeNode**      RootSlot(IndexedContainer* self) => NodeParentSlot(*(TreeNode**)((byte*)self + 24));
    internal static StringTableStr* CloneStringValue(StringTableStr* _Val) => _Val;

    internal static SetIterator* SetIteratorNode(SetIterator* self, TreeNode* _Pnode, IndexedContainer* _Plist)
    {
        InitIteratorAt((ConstIterator*)self, _Pnode, _Plist);
        return self;
    }

    internal static SetIterator* IncrementIterator(SetIterator* self)
    {
        IncrementConstIterator((ConstIterator*)self);
        return self;
    }

    /// <summary>
    /// Reads the current node directly, without the validity check that IteratorsEqual performs.
    /// </summary>
    internal static TreeNode*  GetIteratorNode(ConstIterator* self) => *(TreeNode**)((byte*)self + 4);
    internal static ListNode** NodePointerSlot(ListNode* _Pnode) => (ListNode**)_Pnode;
    internal static ListNode** NodePointerSlotOffset(ListNode* _Pnode) => (ListNode**)((byte*)_Pnode + 4);

    /// <summary>
    /// count is not used; the block is freed with delete whatever its size.
    /// </summary>
    internal static void DeallocateNode(ListNodeAllocator* self, ListNode* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    internal static ListNode* AllocateNodes(ListNodeAllocator* self, uint _Count)
    {
        return AllocateListNodeArray(_Count, null);
    }

    internal static void ConstructSlot(ListNodeMapping* self, ListNode** _Ptr, ListNode** _Val)
    {
        CopyConstructSlot(_Ptr, _Val);
    }

    internal static void DestroySlot(ListNodeMapping* self, ListNode** _Ptr)
    {
        DestroyPointerSlot(_Ptr);
    }

    internal static sbyte*          NodeColorByte(TreeNode* _Pnode) => (sbyte*)((byte*)_Pnode + 16);
    internal static TreeNode**      NodeParentSlot(TreeNode* _Pnode) => (TreeNode**)((byte*)_Pnode + 4);
    internal static StringTableStr* NodeValueAddress(TreeNode* _Pnode) => (StringTableStr*)((byte*)_Pnode + 12);

    /// <summary>
    /// The value comes from GetMaxSizeDk applied to the part of the container at offset 20.
    /// </summary>
    internal static uint ReadSetSize(IndexedContainer* self)
    {
        return GetMaxSizeDk((DkIterator*)((byte*)self + 20));
    }

    /// <summary>
    /// Prepares an empty tree. A new head node is marked nil and made root, leftmost and rightmost
    /// at once, so walks that stop at a nil node end on the head rather than on a null pointer. The
    /// word at offset 28 starts at zero. Other tree operations dereference the head, so this must
    /// run first.
    /// </summary>
    internal static void InitializeSetHead(IndexedContainer* self)
    {
        TreeNode** head = (TreeNode**)((byte*)self + 24);
        *head = BuyHeadNode(self);
        *NodeIsNilFlag(*head) = 1;
        *RootSlot(self) = *head;
        *RootLeftSlot(self) = *head;
        *RootRightSlot(self) = *head;
        *(uint*)((byte*)self + 28) = 0;
    }

    /// <summary>
    /// Lower-bound search using the comparator at offset 8: go right past keys less than _Keyval,
    /// otherwise remember the node and go left. With root "c" over "a" and "e", searching "b" keeps
    /// "c", moves left to "a", finds it less, moves right to a nil node and returns "c". Searching
    /// "f" never keeps a node and returns the head.
    /// </summary>
    internal static TreeNode* FindInsertPosition(IndexedContainer* self, StringTableStr* _Keyval)
    {
        TreeNode* _Wherenode = *RootSlot(self);
        TreeNode* _Lbound = *(TreeNode**)((byte*)self + 24);
        while (*NodeIsNilFlag(_Wherenode) == 0)
        {
            // Equal keys take the else branch and are remembered, so the result is the first key
            // equal to _Keyval when one exists.
            if (IsStringLess((keywordSetCompare*)((byte*)self + 8), GetNodeKeyString(_Wherenode), _Keyval))
            {
                _Wherenode = *NodeRightSlot(_Wherenode);
            }
            else
            {
                _Lbound = _Wherenode;
                _Wherenode = *NodeLeftSlot(_Wherenode);
            }
        }
        return _Lbound;
    }

    internal static TreeNode** RootLeftSlot(IndexedContainer* self) => NodeLeftSlot(*(TreeNode**)((byte*)self + 24));

    /// <summary>
    /// Left rotation: the right child, pivot, takes _Wherenode's place under its parent or as root,
    /// and _Wherenode becomes pivot's left child. Pivot's former left subtree moves to _Wherenode's
    /// right, so key order is unchanged. _Wherenode must have a real right child.
    /// </summary>
    internal static void RotateNodeLeft(IndexedContainer* self, TreeNode* _Wherenode)
    {
        TreeNode* pivot = *NodeRightSlot(_Wherenode);
        *NodeRightSlot(_Wherenode) = *NodeLeftSlot(pivot);
        // Writing a parent into a nil node is skipped, because the head sentinel is nil and keeps
        // the root in its parent slot.
        if (*NodeIsNilFlag(*NodeLeftSlot(pivot)) == 0)
        {
            *NodeParentSlot(*NodeLeftSlot(pivot)) = _Wherenode;
        }
        *NodeParentSlot(pivot) = *NodeParentSlot(_Wherenode);
        // Whichever of the root slot, the parent's left slot or the parent's right slot held
        // _Wherenode is redirected to pivot.
        if (_Wherenode == *RootSlot(self))
        {
            *RootSlot(self) = pivot;
        }
        else if (_Wherenode == *NodeLeftSlot(*NodeParentSlot(_Wherenode)))
        {
            *NodeLeftSlot(*NodeParentSlot(_Wherenode)) = pivot;
        }
        else
        {
            *NodeRightSlot(*NodeParentSlot(_Wherenode)) = pivot;
        }
        *NodeLeftSlot(pivot) = _Wherenode;
        *NodeParentSlot(_Wherenode) = pivot;
    }

    internal static TreeNode** RootRightSlot(IndexedContainer* self) => NodeRightSlot(*(TreeNode**)((byte*)self + 24));

    /// <summary>
    /// Mirror of RotateNodeLeft: the left child rises, _Wherenode becomes its right child, and
    /// pivot's former right subtree becomes _Wherenode's left.
    /// </summary>
    internal static void RotateNodeRight(IndexedContainer* self, TreeNode* _Wherenode)
    {
        TreeNode* pivot = *NodeLeftSlot(_Wherenode);
        *NodeLeftSlot(_Wherenode) = *NodeRightSlot(pivot);
        if (*NodeIsNilFlag(*NodeRightSlot(pivot)) == 0)
        {
            *NodeParentSlot(*NodeRightSlot(pivot)) = _Wherenode;
        }
        *NodeParentSlot(pivot) = *NodeParentSlot(_Wherenode);
        if (_Wherenode == *RootSlot(self))
        {
            *RootSlot(self) = pivot;
        }
        else if (_Wherenode == *NodeRightSlot(*NodeParentSlot(_Wherenode)))
        {
            *NodeRightSlot(*NodeParentSlot(_Wherenode)) = pivot;
        }
        else
        {
            *NodeLeftSlot(*NodeParentSlot(_Wherenode)) = pivot;
        }
        *NodeRightSlot(pivot) = _Wherenode;
        *NodeParentSlot(_Wherenode) = pivot;
    }

    /// <summary>
    /// count is ignored; each node is freed singly with delete.
    /// </summary>
    internal static void FreeTreeNode(TreeNodeAllocator* self, TreeNode* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    internal static void DestroyNodeSlot(PointerNodeAllocator* self, TreeNode** _Ptr)
    {
        DestroyTreeSlot(_Ptr);
    }

    /// <summary>
    /// Initializes the iterator base and stores the node before checking _Plist. A null container
    /// sends control to the invalid-parameter handler.
    /// </summary>
    internal static ConstIterator* InitIteratorAt(ConstIterator* self, TreeNode* _Pnode, IndexedContainer* _Plist)
    {
        InitIteratorCore((IteratorCore*)self);
        *(TreeNode**)((byte*)self + 4) = _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        BindIteratorToContainer((_Iterator_base_aux*)self, (_Container_base_aux*)_Plist);
        return self;
    }

    internal static ConstIterator* IncrementConstIterator(ConstIterator* self)
    {
        AdvanceToNextNode(self);
        return self;
    }

    /// <summary>
    /// Empties the tree but keeps the head. All nodes under the root are freed, then root, leftmost
    /// and rightmost point back to the head and the word at offset 28 is zeroed. This leaves the
    /// same state as InitializeSetHead.
    /// </summary>
    internal static void ClearSet(IndexedContainer* self)
    {
        DestroySubtree(self, *RootSlot(self));
        *RootSlot(self) = *(TreeNode**)((byte*)self + 24);
        *(uint*)((byte*)self + 28) = 0;
        *RootLeftSlot(self) = *(TreeNode**)((byte*)self + 24);
        *RootRightSlot(self) = *(TreeNode**)((byte*)self + 24);
    }

    internal static TreeNode* AllocateTreeNodes(TreeNodeAllocator* self, uint _Count)
    {
        return AllocateTreeNodeArray(_Count, null);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IteratorsDiffer(ConstIterator* self, ConstIterator* _Right)
    {
        // Negation of IteratorsEqual, so the same validity checks run.
        return !IteratorsEqual(self, _Right);
    }

    /// <summary>
    /// Moves to the in-order predecessor. From the head (end) it steps to the rightmost node in the
    /// head's right slot, which is nil for an empty tree and rejected. With a left subtree it goes
    /// to that subtree's maximum. Otherwise it climbs while the current node is a left child.
    /// </summary>
    internal static void RetreatToPreviousNode(ConstIterator* self)
    {
        if (!IteratorIsValid((_Iterator_base_aux*)self))
        {
            _invalid_parameter_noinfo();
        }
        TreeNode** current = (TreeNode**)((byte*)self + 4);
        if (*NodeIsNilFlag(*current) != 0)
        {
            *current = *NodeRightSlot(*current);
            if (*NodeIsNilFlag(*current) != 0)
            {
                _invalid_parameter_noinfo();
            }
        }
        else if (*NodeIsNilFlag(*NodeLeftSlot(*current)) == 0)
        {
            *current = MaximumNode(*NodeLeftSlot(*current));
        }
        else
        {
            // The loop stops at a nil parent or at the first parent of which the current node is
            // not the left child.
            TreeNode* parent;
            while (true)
            {
                parent = *NodeParentSlot(*current);
                if (*NodeIsNilFlag(parent) != 0 || *current != *NodeLeftSlot(parent))
                {
                    break;
                }
                *current = parent;
            }
            if (*NodeIsNilFlag(*current) != 0)
            {
                _invalid_parameter_noinfo();
            }
            else
            {
                *current = parent;
            }
        }
    }

    /// <summary>
    /// Fills a freshly allocated node with its links, key and color. Clearing the nil byte makes it
    /// count as a real entry. The key is stored through AssignStringTableRef rather than by plain
    /// copy.
    /// </summary>
    internal static TreeNode* InitTreeNode(TreeNode* self, TreeNode* _Larg, TreeNode* _Parg, TreeNode* _Rarg, StringTableStr* _Val, sbyte _Carg)
    {
        *NodeLeftSlot(self) = _Larg;
        *NodeParentSlot(self) = _Parg;
        *NodeRightSlot(self) = _Rarg;
        AssignStringTableRef(NodeValueAddress(self), _Val);
        *NodeColorByte(self) = _Carg;
        *NodeIsNilFlag(self) = 0;
        return self;
    }

    /// <summary>
    /// Frees every real node under _Rootnode. Recursion handles each right subtree while the loop
    /// walks down left children, so recursion depth grows only with right links. The left child is
    /// saved in node before the current node is destroyed and released through the allocator at
    /// offset 12.
    /// </summary>
    internal static void DestroySubtree(IndexedContainer* self, TreeNode* _Rootnode)
    {
        TreeNode* node = _Rootnode;
        while (*NodeIsNilFlag(node) == 0)
        {
            DestroySubtree(self, *NodeRightSlot(node));
            node = *NodeLeftSlot(node);
            ReleaseTreeNode((TreeNodeAllocator*)((byte*)self + 12), _Rootnode);
            FreeTreeNode((TreeNodeAllocator*)((byte*)self + 12), _Rootnode, 1u);
            _Rootnode = node;
        }
    }

    /// <summary>
    /// Precondition: _Pnode is a real node. Right links are followed until the next one is nil.
    /// </summary>
    internal static TreeNode* MaximumNode(TreeNode* _Pnode)
    {
        while (*NodeIsNilFlag(*NodeRightSlot(_Pnode)) == 0)
        {
            _Pnode = *NodeRightSlot(_Pnode);
        }
        return _Pnode;
    }

    /// <summary>
    /// Same as MaximumNode, following left links.
    /// </summary>
    internal static TreeNode* MinimumNode(TreeNode* _Pnode)
    {
        while (*NodeIsNilFlag(*NodeLeftSlot(_Pnode)) == 0)
        {
            _Pnode = *NodeLeftSlot(_Pnode);
        }
        return _Pnode;
    }

    internal static void ReleaseTreeNode(TreeNodeAllocator* self, TreeNode* _Ptr)
    {
        DestroyTreeNode(_Ptr);
    }

    internal static void ConstructNodeSlot(PointerNodeAllocator* self, TreeNode** _Ptr, TreeNode** _Val)
    {
        CopyConstructNodeSlot(_Ptr, _Val);
    }

    internal static ConstIterator* DecrementConstIterator(ConstIterator* self)
    {
        RetreatToPreviousNode(self);
        return self;
    }

    /// <summary>
    /// Moves to the in-order successor: into the right subtree's minimum if there is one, otherwise
    /// up while the current node is a right child. Climbing from the rightmost node ends on the nil
    /// parent above the root, so advancing from the last entry yields end.
    /// </summary>
    internal static void AdvanceToNextNode(ConstIterator* self)
    {
        if (!IteratorIsValid((_Iterator_base_aux*)self))
        {
            _invalid_parameter_noinfo();
        }
        TreeNode** current = (TreeNode**)((byte*)self + 4);
        // Stepping on from the head sentinel, the end position, is rejected.
        if (*NodeIsNilFlag(*current) != 0)
        {
            _invalid_parameter_noinfo();
        }
        else if (*NodeIsNilFlag(*NodeRightSlot(*current)) == 0)
        {
            *current = MinimumNode(*NodeRightSlot(*current));
        }
        else
        {
            TreeNode* parent;
            while (true)
            {
                parent = *NodeParentSlot(*current);
                if (*NodeIsNilFlag(parent) != 0 || *current != *NodeRightSlot(parent))
                {
                    break;
                }
                *current = parent;
            }
            *current = parent;
        }
    }

    internal static ListNodeMapping* PointerAllocatorSelf(ListNodeMapping* self, AllocatorBase* other) => self;

    /// <summary>
    /// Constructs a pointer in raw storage. PlacementNew places the 4 bytes of one pointer at _Ptr,
    /// and the value is copied only when the returned address is non-null.
    /// </summary>
    internal static void CopyConstructSlot(ListNode** _Ptr, ListNode** _Val)
    {
        ListNode** slot = (ListNode**)PlacementNew(4u, (void*)_Ptr);
        if (slot != null)
        {
            *slot = *_Val;
        }
    }

    /// <summary>
    /// Pointer slots own nothing, so destroying one does nothing.
    /// </summary>
    internal static void DestroyPointerSlot(ListNode** _Ptr) { }
    internal static void DestroyTreeSlot(TreeNode** _Ptr) { }

    internal static ListNodeAllocator* NodeAllocatorSelf(ListNodeAllocator* self, AllocatorBase* other) => self;

    /// <summary>
    /// Swapping a byte with itself is skipped.
    /// </summary>
    internal static void SwapBytes(sbyte* _Left, sbyte* _Right)
    {
        if (_Left != _Right)
        {
            sbyte held = *_Left;
            *_Left = *_Right;
            *_Right = held;
        }
    }

    internal static PointerNodeAllocator* RebindAllocatorSelf(PointerNodeAllocator* self, DkIterator* other) => self;
    internal static ListIterator*         StreamFacetSelf(ListIterator* self, AllocatorBase* other) => self;
    internal static TreeNodeAllocator*    TreeAllocatorSelf(TreeNodeAllocator* self, DkIterator* other) => self;

    internal static void DestroyTreeNode(TreeNode* _Ptr) { }

    /// <summary>
    /// Same as CopyConstructSlot, for tree-node pointers.
    /// </summary>
    internal static void CopyConstructNodeSlot(TreeNode** _Ptr, TreeNode** _Val)
    {
        TreeNode** slot = (TreeNode**)PlacementNew(4u, (void*)_Ptr);
        if (slot != null)
        {
            *slot = *_Val;
        }
    }

    /// <summary>
    /// Starts an empty group linked to prev, so groups form a chain back through prev.
    /// </summary>
    internal static PrereqBlock* InitPrereqGroup(PrereqBlock* self, PrereqBlock* prev)
    {
        self->count = 0;
        self->prev = prev;
        return self;
    }

    internal static Prereq* CreatePrereqNode(RulesDB* db, Prereq* left, Prereq* right, [MarshalAs(UnmanagedType.U1)] bool @and)
    {
        Prereq* res = NewPrereq(db);
        res->left = left;
        res->right = right;
        res->and = (byte)(@and ? 1 : 0);
        return res;
    }

    /// <summary>
    /// Same as the next overload, with the length taken from wcslen, so input must be
    /// null-terminated.
    /// </summary>
    internal static LineParse* ParseLine(LineParse* p, char* input, [MarshalAs(UnmanagedType.U2)] char sep)
    {
        InitLineParse(p, input, wcslen(input), sep);
        return p;
    }

    internal static LineParse* ParseLine(LineParse* p, char* input, uint len, [MarshalAs(UnmanagedType.U2)] char sep)
    {
        InitLineParse(p, input, len, sep);
        return p;
    }

    /// <summary>
    /// Wraps elem in a non-negated leaf and OR-joins it with thisItem, the new leaf on the right.
    /// If the leaf cannot be allocated, thisItem is returned unchanged.
    /// </summary>
    internal static Prereq* AppendElementPrereq(RulesDB* db, Prereq* thisItem, RulesElement* elem)
    {
        var res = NewPrereq(db);
        if (res == null) return thisItem;

        res->element = elem;
        res->negate = 0;
        thisItem = CreatePrereqNode(db, thisItem, res, false);
        return thisItem;
    }

    /// <summary>
    /// Adds a leaf requiring at least the given level. With no previous tree the leaf is returned
    /// alone, otherwise it is OR-joined with previous. elem is not used.
    /// </summary>
    internal static Prereq* AddLevelPrereq(RulesDB* db, RulesElement* elem, Prereq* previous, uint level)
    {
        Prereq* res = NewPrereq(db);
        res->levelMin = level;
        return previous == null ? res : CreatePrereqNode(db, previous, res, false);
    }

    /// <summary>
    /// Leaf requiring the ability score at index to be at least min. CheckPrereqLeaf reads it only
    /// when the leaf's element is null and levelMin is zero. elem is not used.
    /// </summary>
    internal static Prereq* CreateAbilityPrereq(RulesDB* db, RulesElement* elem, uint index, uint min)
    {
        Prereq* res = NewPrereq(db);
        res->ability = (int)index;
        res->ability_min = min;
        return res;
    }

    /// <summary>
    /// Splits text at its first space: "ab cde" gives a first token of length 2 and a second token
    /// "cde". Everything after the first space, further spaces included, is the second token. Both
    /// tokens must pass their checks; then each is built into a prerequisite and the two are
    /// AND-joined. Text with no space, or a failed check, yields null.
    /// </summary>
    internal static Prereq* ParsePrereqPair(D20Workspace ws, RulesElement* elem, char* text)
    {
        char* space = FindCharInString(text, ' ');
        if (space == null) return null;
        uint firstLength = (uint)(int)(space - text);
        char* second = space + 1;
        if (CheckFirstPrereqToken(ws, text, firstLength) &&
            CheckSecondPrereqToken(ws, second, wcslen(second)))
        {
            return CreatePrereqNode(ws.db, BuildPrereqFromText(ws, elem, text, firstLength, 0), BuildPrereqFromText(ws, elem, second, wcslen(second), 0), true);
        }
        return null;
    }

    /// <summary>
    /// Case-insensitive prefix match: only the first wcslen(str) characters of each name are
    /// compared, so a short str matches every feat whose name begins with it. Each match is added
    /// to res through AddElementPrereq, and null comes back when nothing matches.
    /// </summary>
    internal static Prereq* FindElementsByName(D20Workspace ws, char* str)
    {
        RulesElement *elem = null;
        Prereq *res = null;

        var len = wcslen(str);
        // Only elements of the database's feat type are scanned.
        while ((elem = ws.IterateRulesElements(elem, ws.db->type_feat)) != null)
        {
            if (_wcsnicmp(GetStringTableText(&elem->name), str, len) != 0)
            {
                continue;
            }
            res = AddElementPrereq(ws, elem, false, res, 0);
        }
        return res;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CheckPrereqLeaf(D20Workspace ws, CharLevel* level, RulesElement* elem, Prereq* prereq)
    {
        // The prerequisite node's fields: left and right children, the AND flag and, for a leaf,
        // element, negate, ability (the score index), ability_min and levelMin.
        bool res;
        RulesElement* required = prereq->element;
        uint minLevel = prereq->levelMin;
        int index = prereq->ability;
        uint min = prereq->ability_min;
        // Leaf kinds are tried in order: an element test wins over a level test, which wins over
        // the ability test, so one test runs per leaf.
        if (required != null)
        {
            var b = CanTakeElementAtLevel(ws.character, required, level);
            // negate inverts the result, so a leaf can require that an element
            // cannot be taken.
            if (prereq->negate != 0)
            {
                res = (b == false);
            }
            else
            {
                res = b;
            }
        }
        else if (minLevel != 0)
        {
            if (level == null)
            {
                // With no level given, the character's current level_num is compared
                // instead of the level record's.
                res = ((uint)ws.character->level_num >= minLevel);
            }
            else
            {
                res = ((uint)level->level_num >= minLevel);
            }
        }
        else if (level == null)
        {
            // Without a level record, index reads the first row of level_scores directly, so index
            // 2 reads entry 2.
            res = ((uint)ws.character->level_scores[index] >= min);
        }
        else
        {
            // Each level row holds six scores, so level 3 and index 2 read entry 3*6 + 2 = 20.
            res = ((uint)ws.character->level_scores[level->level_num * 6 + index] >= min);
        }
        return res;
    }

    /// <summary>
    /// Evaluates with short-circuit. An empty tree passes, a node with a left child is an AND/OR
    /// node, and any other node is a leaf. The right side runs only when the left result equals the
    /// AND flag: under AND a true left goes on and a false left ends false; under OR a false left
    /// goes on and a true left ends true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CheckPrereqTree(D20Workspace ws, CharLevel* level, RulesElement* elem, Prereq* list)
    {
        bool res;
        if (list == null) res = true;
        else if (list->left != null)
        {
            res = CheckPrereqTree(ws, level, elem, list->left);
            if (res == (list->and != 0))
                res = CheckPrereqTree(ws, level, elem, list->right);
        }
        else
            res = CheckPrereqLeaf(ws, level, elem, list);
        return res;
    }

    /// <summary>
    /// The return value is true in every case; the verdict goes to *legal, and an element without
    /// prerequisites is legal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EvaluateLegality(D20Workspace ws, CharLevel* level, RulesElement* elem, bool* legal)
    {
        *legal = CheckPrereqTree(ws, level, elem, elem->internal_prereqs);
        return true;
    }

    /// <summary>
    /// Depth-first search of a character-element tree. It returns true when parent itself or any
    /// descendant has child as its rules element.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDescendantElement(CharElement* parent, RulesElement* child)
    {
        if (GetCharElementRules(parent) == child)
        {
            return true;
        }
        // Children form a singly linked list that starts at children; each entry's sibling
        // points to the next one.
        for (CharElement* current = parent->children; current != null; current = current->sibling)
        {
            if (IsDescendantElement(current, child))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches every node, interior ones included, for an element field equal to prereq.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PrereqReferencesElement(Prereq* p, RulesElement* prereq)
    {
        if (p == null) return false;
        if (p->element == prereq) return true;
        Prereq* left = p->left;
        if (left != null && PrereqReferencesElement(left, prereq)) return true;
        Prereq* right = p->right;
        if (right != null && PrereqReferencesElement(right, prereq)) return true;
        return false;
    }

    /// <summary>
    /// Only elem's own prerequisite tree is searched; prerequisites of the elements it names are
    /// not followed. ws is unused.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ElementDependsOn(D20Workspace ws, RulesElement* elem, RulesElement* prereq)
    {
        return PrereqReferencesElement(elem->internal_prereqs, prereq);
    }

    internal static RulesElement* FindChildOfType(RulesElement* parent, D20Type* type)
    {
        RulesElement* res = FindPrereqElementOfType(parent->internal_prereqs, type);
        return res;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AuthenticateUser(string username, string password)
    {
        bool res = true;
        return res;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DefaultRightsGranted()
    {
        bool res = false;
        return res;
    }

    internal static void SetRights([MarshalAs(UnmanagedType.U1)] bool rights)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetRights([MarshalAs(UnmanagedType.U1)] bool rights)
    {
        bool res = rights;
        return res;
    }

    internal static char* FindSubstring(char* _Str, char* _SubStr)
    {
        /* find first occurrence of substring */
        return SearchSubstring(_Str, _SubStr);
    }

    /// <summary>
    /// Renders items by ID rather than by name.
    /// </summary>
    internal static void AppendCategoryText(Category* p, GrowingString* result)
    {
        BuildCategoryString(p, result, false);
    }

    /// <summary>
    /// Resets count, number and plus before parsing, so src alone decides the contents; items and
    /// flags past count are left as they were.
    /// </summary>
    internal static void InitCategory(Category* p, StringTableStruct* table, RulesDB* db, char* src)
    {
        p->count = 0;
        p->number = 0;
        p->plus = 0;
        ParseCategoryList(p, table, db, src);
    }

    internal static void ReleasePrereqGroup(PrereqBlock* p)
    {
    }

    internal static int  GetChoiceOffset(D20Choice* p) => p->index;
    internal static void AdjustChoiceOffset(D20Choice* p, int offset)
    {
        p->index = p->index + offset;
    }

    /// <summary>
    /// Writes items in order. Bit 2 of an item's flags puts '!' before it, and bit 1 makes the
    /// separator after it '|' instead of ','. A nonzero number follows, preceded by ',' when there
    /// are items. For example, A with flags 1, B with flags 2, number 3 and plus set give
    /// "A|!B,3+".
    /// </summary>
    internal static void BuildCategoryString(Category* p, GrowingString* result, [MarshalAs(UnmanagedType.U1)] bool useNames)
    {
        for (uint i = 0; i < (uint)p->count; ++i)
        {
            int flags = p->flags[i];
            if ((flags & 2) != 0)
            {
                AppendCharToGrowingString(result, '!');
            }
            RulesElement* element = (RulesElement*)p->items[i];
            // useNames chooses the name, otherwise the ID.
            AppendToGrowingString(result, GetStringTableText(useNames ? &element->name : &element->MR_ID));
            // The last item gets no separator.
            if (i + 1 < (uint)p->count)
            {
                if ((flags & 1) != 0)
                {
                    AppendCharToGrowingString(result, '|');
                }
                else
                {
                    AppendCharToGrowingString(result, ',');
                }
            }
        }

        if (p->number != 0)
        {
            if ((uint)p->count > 0) AppendCharToGrowingString(result, ',');
            AppendNumberToGrowingString(result, p->number);
            // A set plus adds '+' after the number.
            if (p->plus != 0)
            {
                AppendCharToGrowingString(result, '+');
            }
        }
    }

    internal static void AddCategoryElement(Category* p, RulesDB* db, RulesElement* elem, int flags)
    {
        // An element of the database's number type, type_level, is not stored as an item. Its
        // name is parsed as the category's numeric value, and a later one replaces an earlier one.
        if (elem->type == db->type_level)
        {
            p->number = _wtoi(GetStringTableText(&elem->name));
            return;
        }

        // An element already present is ignored, and its first flags are kept.
        for (uint i = 0; i < (uint)p->count; i = i + 1)
        {
            if ((RulesElement*)p->items[i] == elem)
            {
                return;
            }
        }

        int count = p->count;
        // At most 64 elements fit, each with its flags; further elements
        // are dropped without an error.
        if ((uint)count >= Category.MaxItems)
        {
            return;
        }
        p->items[count] = (ulong)elem;
        p->flags[count] = flags;
        p->count = count + 1;
    }

    /// <summary>
    /// Splits src at commas, trims whitespace on both sides of each entry, and passes the range
    /// from start up to last (exclusive) to AddCategoryItem. For example, " a , b" gives "a" and
    /// "b". An empty entry between two commas is passed as an empty range, and a null src adds
    /// nothing.
    /// </summary>
    internal static void ParseCategoryList(Category* p, StringTableStruct* table, RulesDB* db, char* src)
    {
        if (src == null) return;
        for (;;)
        {
            while (iswspace(*src) != 0) { src++; }
            if (*src == 0) break;
            char* start = src;
            while (*src != 0 && *src != ',') { src++; }
            char* last = src;
            // The comma is consumed after last is recorded, so it never falls inside the range.
            if (*src == ',') src++;
            while (last > start && iswspace(*(last - 1)) != 0) { last--; }
            AddCategoryItem(p, table, db, start, last);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ContainsNameExact(Category* p, char* name)
    {
        for (uint i = 0; i < (uint)p->count; ++i)
        {
            // Matching is case-insensitive and compares the element's whole name.
            if (_wcsicmp(name, GetStringTableText(&((RulesElement*)p->items[i])->name)) == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Case-insensitive search for name anywhere inside each element name; returns true at the
    /// first hit.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ContainsNameSubstring(Category* p, char* name)
    {
        for (uint i = 0; i < (uint)p->count; ++i)
        {
            if (stristr(GetStringTableText(&((RulesElement*)p->items[i])->name), name) != null)
            {
                return true;
            }
        }
        return false;
    }
}
