using System.Runtime.CompilerServices;

internal partial class Module1
{
    internal unsafe static void AssignCharElemLinks(std.TreeHandle* self, D20RulesEngine.CharElemLink** _Ptr, D20RulesEngine.CharElemLink** _Val)
    {
        CopyCharElemLinkPointer(_Ptr, _Val);
    }

    internal unsafe static void DeallocateHyNodes(std.SetNodeList* self, std.hk._Node* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    internal unsafe static std.hk._Node* AllocateHyNodes(std.SetNodeList* self, uint _Count)
    {
        std.hk._Node* nodes = dke(_Count, 0);
        return nodes;
    }

    internal unsafe static void AssignHzNodes(std.SetIterator* self, std.hk._Node** _Ptr, std.hk._Node** _Val)
    {
        CopyHkNodePointer(_Ptr, _Val);
    }

    internal unsafe static void ReleaseHzNodes(std.SetIterator* self, std.hk._Node** _Ptr)
    {
        DestroyHkNodePointer(_Ptr);
    }

    internal unsafe static uint GetHeCapacity(std.ListBase* self)
    {
        uint capacity = GetMaxSizeIa((std.NodeCursor*)((byte*)self + 16));
        return capacity;
    }

    internal unsafe static void AssignCharStatLinks(std.NodeCursor* self, D20RulesEngine.CharStatLink** _Ptr, D20RulesEngine.CharStatLink** _Val)
    {
        CopyCharStatLinkPointer(_Ptr, _Val);
    }

    internal unsafe static void DeallocateHlNodes(std.ListNodeList* self, std.hl._Node* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    internal unsafe static std.hl._Node* AllocateHlNodes(std.ListNodeList* self, uint _Count)
    {
        std.hl._Node* nodes = dki(_Count, 0);
        return nodes;
    }

    internal unsafe static void AssignHiiNodes(std.MapIterator* self, std.hl._Node** _Ptr, std.hl._Node** _Val)
    {
        CopyHlNodePointer(_Ptr, _Val);
    }

    internal unsafe static void ReleaseHiiNodes(std.MapIterator* self, std.hl._Node** _Ptr)
    {
        DestroyHlNodePointer(_Ptr);
    }

    internal unsafe static uint GetHhCapacity(std.MapBase* self)
    {
        uint capacity = GetMaxSizeIj((std.NodeHandle*)((byte*)self + 16));
        return capacity;
    }

    internal unsafe static void AssignD20Stats(std.NodeHandle* self, D20RulesEngine.D20Stat** _Ptr, D20RulesEngine.D20Stat** _Val)
    {
        CopyD20StatPointer(_Ptr, _Val);
    }

    internal unsafe static void DeallocateHmNodes(std.MapNodeList* self, std.hm._Node* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    internal unsafe static std.hm._Node* AllocateHmNodes(std.MapNodeList* self, uint _Count)
    {
        std.hm._Node* nodes = dkm(_Count, 0);
        return nodes;
    }

    internal unsafe static void AssignHmNodes(std.ForwardIterator* self, std.hm._Node** _Ptr, std.hm._Node** _Val)
    {
        CopyHmNodePointer(_Ptr, _Val);
    }

    internal unsafe static void ReleaseHmNodes(std.ForwardIterator* self, std.hm._Node** _Ptr)
    {
        DestroyHmNodePointer(_Ptr);
    }

    /// <summary>
    /// Moves the iterator to its next node and returns the same iterator. It reports an invalid
    /// parameter if the iterator is not valid, or if it already stands on the end position, the
    /// head at offset 20 of the container; stepping from the last element onto the end is legal.
    /// </summary>
    internal unsafe static std.df.dg* AdvanceIterator(std.df.dg* self)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)self))
        {
            _invalid_parameter_noinfo();
        }
        if (*(int*)((byte*)self + 4) == *(int*)((byte*)dae((std._Iterator_base_aux*)self) + 20))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)((byte*)self + 4) = *(int*)dgt(*(int*)((byte*)self + 4));
        return self;
    }

    /// <summary>
    /// Largest element count the allocator accepts, 1073741823 (0x3FFFFFFF), which keeps count * 4
    /// bytes within 32 bits. The 0 &lt; max test always holds, so the fallback of 1 is never taken.
    /// The GetMaxSize* methods below follow the same pattern.
    /// </summary>
    internal unsafe static uint GetMaxSizeDr(std.DrIterator* self)
    {
        uint maxCount = 1073741823u;
        uint result;
        if ((0u < maxCount))
        {
            result = maxCount;
        }
        else
        {
            result = 1u;
        }
        return result;
    }

    internal unsafe static std.dz._Node* GetIteratorNode(std.ListState.dd* self)
    {
        std.dz._Node* node = *(std.dz._Node**)((byte*)self + 4);
        return node;
    }

    internal unsafe static uint GetMaxSizeHt(std.TreeHandle* self)
    {
        uint maxCount = 1073741823u;
        uint result;
        if ((0u < maxCount))
        {
            result = maxCount;
        }
        else
        {
            result = 1u;
        }
        return result;
    }

    internal unsafe static uint GetMaxSizeIa(std.NodeCursor* self)
    {
        uint maxCount = 1073741823u;
        uint result;
        if ((0u < maxCount))
        {
            result = maxCount;
        }
        else
        {
            result = 1u;
        }
        return result;
    }

    internal unsafe static uint GetMaxSizeIj(std.NodeHandle* self)
    {
        uint maxCount = 1073741823u;
        uint result;
        if ((0u < maxCount))
        {
            result = maxCount;
        }
        else
        {
            result = 1u;
        }
        return result;
    }

    internal unsafe static uint GetCapacityDc(std.ListState* self)
    {
        uint capacity = GetMaxSizeDk((std.DkIterator*)((byte*)self + 16));
        return capacity;
    }

    internal unsafe static void AssignStringTableStrs(std.DkIterator* self, D20RulesEngine.StringTableStr* _Ptr, D20RulesEngine.StringTableStr* _Val)
    {
        dkr(_Ptr, _Val);
    }

    internal unsafe static std._Aux_cont* AllocateAuxCont(std.ListIterator* self, uint _Count)
    {
        std._Aux_cont* container = dks(_Count, 0);
        return container;
    }

    internal unsafe static uint GetMaxSizeDk(std.DkIterator* self)
    {
        uint maxCount = 1073741823u;
        uint result;
        if ((0u < maxCount))
        {
            result = maxCount;
        }
        else
        {
            result = 1u;
        }
        return result;
    }

    internal unsafe static std.eh* AsEhPointer(std.eh* self, std.DkIterator* other)
    {
        return self;
    }

    /// <summary>
    /// Stores *_Val into the slot at _Ptr via placement new. The null check covers a placement that
    /// returns null.
    /// </summary>
    internal unsafe static void CopyNodePointer(std.dz._Node** _Ptr, std.dz._Node** _Val)
    {
        void* place = (void*)_Ptr;
        std.dz._Node** target = (std.dz._Node**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void DestroyNodePointer(std.dz._Node** _Ptr)
    {
    }

    internal unsafe static std.ej* AsEjPointer(std.ej* self, std.DrIterator* other)
    {
        return self;
    }

    internal unsafe static void CopyEaNodePointer(std.ea._Node** _Ptr, std.ea._Node** _Val)
    {
        void* place = (void*)_Ptr;
        std.ea._Node** target = (std.ea._Node**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void DestroyEaNodePointer(std.ea._Node** _Ptr)
    {
    }

    internal unsafe static std.eg* AsEgPointer(std.eg* self, std.DkIterator* other)
    {
        return self;
    }

    internal unsafe static void DestroyNode(std.dz._Node* _Ptr)
    {
    }

    internal unsafe static std.ei* AsEiPointer(std.ei* self, std.DrIterator* other)
    {
        return self;
    }

    internal unsafe static void CopyD20StatAddPointer(D20RulesEngine.D20StatAdd** _Ptr, D20RulesEngine.D20StatAdd** _Val)
    {
        void* place = (void*)_Ptr;
        D20RulesEngine.D20StatAdd** target = (D20RulesEngine.D20StatAdd**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void DestroyEaNode(std.ea._Node* _Ptr)
    {
    }

    internal unsafe static void CopyCharElemLinkPointer(D20RulesEngine.CharElemLink** _Ptr, D20RulesEngine.CharElemLink** _Val)
    {
        void* place = (void*)_Ptr;
        D20RulesEngine.CharElemLink** target = (D20RulesEngine.CharElemLink**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void CopyHkNodePointer(std.hk._Node** _Ptr, std.hk._Node** _Val)
    {
        void* place = (void*)_Ptr;
        std.hk._Node** target = (std.hk._Node**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void DestroyHkNodePointer(std.hk._Node** _Ptr)
    {
    }

    internal unsafe static void CopyCharStatLinkPointer(D20RulesEngine.CharStatLink** _Ptr, D20RulesEngine.CharStatLink** _Val)
    {
        void* place = (void*)_Ptr;
        D20RulesEngine.CharStatLink** target = (D20RulesEngine.CharStatLink**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void CopyHlNodePointer(std.hl._Node** _Ptr, std.hl._Node** _Val)
    {
        void* place = (void*)_Ptr;
        std.hl._Node** target = (std.hl._Node**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void DestroyHlNodePointer(std.hl._Node** _Ptr)
    {
    }

    internal unsafe static void CopyD20StatPointer(D20RulesEngine.D20Stat** _Ptr, D20RulesEngine.D20Stat** _Val)
    {
        void* place = (void*)_Ptr;
        D20RulesEngine.D20Stat** target = (D20RulesEngine.D20Stat**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void CopyHmNodePointer(std.hm._Node** _Ptr, std.hm._Node** _Val)
    {
        void* place = (void*)_Ptr;
        std.hm._Node** target = (std.hm._Node**)PlacementNew(4u, place);
        if ((void*)target != null)
        {
            *target = *_Val;
        }
    }

    internal unsafe static void DestroyHmNodePointer(std.hm._Node** _Ptr)
    {
    }

    internal unsafe static std.ListIterator* AsEfPointer(std.ListIterator* self, std.DkIterator* other)
    {
        return self;
    }

    internal unsafe static std.ListIterator* AsEfPointerFromDr(std.ListIterator* self, std.DrIterator* other)
    {
        return self;
    }

    /// <summary>
    /// Empties a category by zeroing its count, its number and its plus flag. The
    /// array contents are left in place; because CopyCategory reads only up to the count, they are
    /// no longer used.
    /// </summary>
    internal unsafe static void ClearCategory(D20RulesEngine.Category* category)
    {
        category->count = 0;
        category->number = 0;
        category->plus = 0;
    }

    /// <summary>
    /// Makes dest an element-wise copy of src: both parallel arrays up to src's count, then number
    /// and plus. Entries in dest past src's count keep their old values but fall
    /// outside the new count.
    /// </summary>
    internal unsafe static void CopyCategory(D20RulesEngine.Category* dest, D20RulesEngine.Category* src)
    {
        int* count = &dest->count;
        *count = 0;
        // Copies the first src count entries of the two parallel arrays (items and flags), using dest's own count field as the loop index. When the loop ends,
        // dest's count equals src's count. A src count of 0 copies no entries and leaves dest
        // count at 0.
        while ((uint)*count < (uint)src->count)
        {
            dest->items[*count] = src->items[*count];
            dest->flags[*count] = src->flags[*count];
            *count = *count + 1;
        }
        dest->number = src->number;
        dest->plus = src->plus;
    }

    internal unsafe static void AppendCategoryMatch(D20RulesEngine.CategoryMatch* match, GrowingString* result)
    {
        BuildCategoryMatchString(match, result, false);
    }

    /// <summary>
    /// Zeroes the five match flags, then clears the embedded category.
    /// </summary>
    internal unsafe static void ResetCategoryMatch(D20RulesEngine.CategoryMatch* match)
    {
        match->flags[0] = 0;
        match->flags[1] = 0;
        match->flags[2] = 0;
        match->flags[3] = 0;
        match->flags[4] = 0;
        ClearCategory(&match->category);
    }

    /// <summary>
    /// Fills the category part of the match from one rules element. The last argument is always 0
    /// here.
    /// </summary>
    internal unsafe static void InitCategoryMatch(D20RulesEngine.CategoryMatch* match, D20RulesEngine.RulesDB* db, D20RulesEngine.RulesElement* elem)
    {
        AddCategoryElement(&match->category, db, elem, 0);
    }

    /// <summary>
    /// Copies the five match flags first, then the category part. Together with ResetCategoryMatch,
    /// this treats the five flags as the only match state beyond the category.
    /// </summary>
    internal unsafe static void CopyCategoryMatch(D20RulesEngine.CategoryMatch* match, D20RulesEngine.CategoryMatch* src)
    {
        match->flags[0] = src->flags[0];
        match->flags[1] = src->flags[1];
        match->flags[2] = src->flags[2];
        match->flags[3] = src->flags[3];
        match->flags[4] = src->flags[4];
        CopyCategory(&match->category, &src->category);
    }

    internal unsafe static bool HasPrimaryString(D20RulesEngine.InternalRule* rule)
    {
        bool hasText;
        hasText = GetStringTableText(&rule->primary) != null;
        return hasText;
    }

    internal unsafe static bool HasSecondaryString(D20RulesEngine.InternalRule* rule)
    {
        bool hasText;
        hasText = GetStringTableText(&rule->secondary) != null;
        return hasText;
    }

    /// <summary>
    /// An element counts as takeable when it has a nonzero level and, if a level is
    /// given, that level's number is at least the element's level. The comparison is unsigned. A
    /// null element or a level of 0 always gives false. A null level gives true for any element
    /// whose level is nonzero.
    /// </summary>
    internal unsafe static bool CanTakeElementAtLevel(D20RulesEngine.D20Character* character, D20RulesEngine.RulesElement* elem, D20RulesEngine.CharLevel* level)
    {
        bool result;
        if ((elem == null))
        {
            result = false;
        }
        else
        {
            if ((elem->level == 0))
            {
                result = false;
            }
            else
            {
                if ((level != null))
                {
                    bool reached;
                    reached = (uint)level->level_num >= (uint)elem->level;
                    result = reached;
                }
                else
                {
                    result = true;
                }
            }
        }
        return result;
    }

    internal unsafe static void MarkCharacterDirty(D20RulesEngine.D20Character* character)
    {
        character->dirty = 1;
    }

    /// <summary>
    /// Frees the elements held by a loot entry, then the entry itself. The second element is
    /// checked against both the raw field and null, so a zero field skips it either way. DestroyCharElement is
    /// called with flag 1 on each element before the free.
    /// </summary>
    internal unsafe static void FreeCharLoot(D20RulesEngine.CharLoot* loot)
    {
        D20RulesEngine.CharElement* second;
        D20RulesEngine.CharElement* first = loot->base_elem;
        if ((first != null))
        {
            DestroyCharElement(first, 1u);
        }
        if ((loot->enchant_elem != null))
        {
            second = loot->enchant_elem;
            if ((second != null))
            {
                DestroyCharElement(second, 1u);
            }
        }
        free((void*)loot);
    }

    /// <summary>
    /// Walks the level list from its head, following next links, and returns the first
    /// level whose number matches. Returns null when no level matches or the list is empty.
    /// </summary>
    internal unsafe static D20RulesEngine.CharLevel* FindLevelByNumber(D20RulesEngine.D20Character* character, int levelNum)
    {
        D20RulesEngine.CharLevel* level = character->levels;
        while (level != null)
        {
            if ((level->level_num == levelNum))
            {
                return level;
            }
            level = level->next;
        }
        return null;
    }

    /// <summary>
    /// Zeroes every field, then sets the owning character, the parent level and the correct flag
    /// to 1. Rules are attached last through SetCharElementRules, so the fields are already in a
    /// known state when that call runs.
    /// </summary>
    internal unsafe static D20RulesEngine.CharElement* InitCharElement(D20RulesEngine.CharElement* element, D20RulesEngine.D20Character* ch, D20RulesEngine.RulesElement* elem, D20RulesEngine.CharLevel* parent)
    {
        element->sibling = null;
        element->next = null;
        element->parent = null;
        element->replaced = 0;
        element->reserved16 = 0;
        element->reserved20 = 0;
        element->owner = ch;
        element->level = parent;
        element->reserved32 = 0;
        element->reserved36 = 0;
        element->correct = 1;
        element->children = null;
        element->reserved48 = 0;
        element->choice = null;
        element->rules = null;
        SetCharElementRules(element, elem);
        return element;
    }

    /// <summary>
    /// Frees the choice's own buffers. When bit 0 of flags is set, the choice object is deleted
    /// too, and the returned pointer is then no longer valid to use. Without bit 0, the object
    /// stays allocated and only its buffers are released.
    /// </summary>
    internal unsafe static void* DestroyChoice(D20RulesEngine.D20Choice* choice, uint flags)
    {
        FreeChoiceBuffers(choice);
        if ((flags & 1u) != 0u)
        {
            delete((void*)choice);
        }
        return (void*)choice;
    }

    /// <summary>
    /// Removes the element from every level's two element lists, stopping at the end marker
    /// current_level. The character's grabbag is searched once, on the first level. An
    /// empty range does no work, and in that case the grabbag is not searched.
    /// </summary>
    internal unsafe static void RemoveElementFromLevels(D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* lose)
    {
        D20RulesEngine.CharLevel* level = character->levels;
        while (level != character->current_level)
        {
            if (level == character->levels)
            {
                RemoveFromElementTree(character->grabbag, lose);
            }
            RemoveFromElementTree(level->skill_points, lose);
            RemoveFromElementTree(level->hit_die, lose);
            level = level->next;
        }
    }

    /// <summary>
    /// Detaches rules first, then removes the element from the level lists, choices and the
    /// character's main element list, and finally calls SetRulesBackPointer. The unlink searches for the element by
    /// pointer identity and splices it out using the element's next link. If the element is not in
    /// the list, the list is left unchanged.
    /// </summary>
    internal unsafe static void UnlinkCharElement(D20RulesEngine.CharElement* element)
    {
        SetCharElementRules(element, null);
        RemoveElementFromLevels(element->owner, element);
        FreeElementChildren(element);
        ReleaseElementChoice(element, &element->choice);
        D20RulesEngine.CharElement** link = &element->owner->elements;
        while (*link != null)
        {
            if (*link == element)
            {
                *link = element->next;
                break;
            }
            link = &(*link)->next;
        }
        SetRulesBackPointer(element->owner, element);
    }

    /// <summary>
    /// Clears the string table entry's text_string before freeing the text buffer and
    /// the string object. The text is freed even if it is null.
    /// </summary>
    internal unsafe static void FreeCharString(D20RulesEngine.CharString* str)
    {
        GetStringTableEntry(&str->key)->text_string = null;
        free(str->text);
        free((void*)str);
    }

    internal unsafe static void* DestroyD20Stat(D20RulesEngine.D20Stat* stat, uint flags)
    {
        ejd(stat);
        if ((flags & 1u) != 0u)
        {
            delete((void*)stat);
        }
        return (void*)stat;
    }

    internal unsafe static void* DestroyHhObject(std.MapBase* self, uint flags)
    {
        dol(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal unsafe static void* DestroyHeObject(std.ListBase* self, uint flags)
    {
        dop(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    internal unsafe static void* DestroyHbObject(std.SetBase* self, uint flags)
    {
        don(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        return (void*)self;
    }

    /// <summary>
    /// Matches by shared rules element, not by element pointer. Two distinct CharElements with the
    /// same rules count as the same.
    /// </summary>
    internal unsafe static bool ContainsElement(D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* elem)
    {
        D20RulesEngine.CharElement** link = &character->elements;
        while (*link != null)
        {
            if ((void*)GetCharElementRules(*link) == (void*)GetCharElementRules(elem))
            {
                return true;
            }
            link = &(*link)->next;
        }
        return false;
    }

    /// <summary>
    /// Returns false without adding when an element with the same rules is already present, so each
    /// rules element appears at most once. Otherwise the element is appended at the tail with its
    /// next link cleared. If the rules element's level is 0 or later than the level GetElementTakenLevel
    /// computes, it is lowered to that level. For example, a stored level of 5 with a computed
    /// level of 3 becomes 3, while a stored level of 2 stays 2.
    /// </summary>
    internal unsafe static bool TryAddElement(D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* elem)
    {
        D20RulesEngine.CharElement** link = &character->elements;
        while (*link != null)
        {
            if ((void*)GetCharElementRules(*link) == (void*)GetCharElementRules(elem))
            {
                return false;
            }
            link = &(*link)->next;
        }
        SetRulesBackPointer(character, elem);
        *link = elem;
        elem->next = null;
        if ((GetCharElementRules(elem) != null))
        {
            uint level = GetElementTakenLevel(character, elem);
            if (((GetCharElementRules(elem)->level == 0) || ((uint)GetCharElementRules(elem)->level > level)))
            {
                GetCharElementRules(elem)->level = (int)level;
            }
        }
        return true;
    }

    /// <summary>
    /// Clears the replaced flag on this element and, recursively, on all its children. The
    /// depth of recursion equals the depth of the tree.
    /// </summary>
    internal unsafe static void ClearElementTree(D20RulesEngine.CharElement* elem)
    {
        elem->replaced = 0;
        D20RulesEngine.CharElement* child = elem->children;
        while (child != null)
        {
            ClearElementTree(child);
            child = child->sibling;
        }
    }

    internal unsafe static void ClearAllElements(D20RulesEngine.D20Character* character)
    {
        D20RulesEngine.CharLevel* level = character->levels;
        while (level != character->current_level)
        {
            if (level == character->levels)
            {
                ClearElementTree(character->grabbag);
            }
            ClearElementTree(level->skill_points);
            ClearElementTree(level->hit_die);
            level = level->next;
        }
    }

    /// <summary>
    /// Runs MarkElementTreeCorrect over the same lists that ClearAllElements visits, in the same order. Always returns
    /// true.
    /// </summary>
    internal unsafe static bool ProcessAllElements(D20RulesEngine.D20Workspace ws)
    {
        D20RulesEngine.CharLevel* level = ws.character->levels;
        while (level != ws.character->current_level)
        {
            if (level == ws.character->levels)
            {
                MarkElementTreeCorrect(ws, ws.character->grabbag);
            }
            MarkElementTreeCorrect(ws, level->skill_points);
            MarkElementTreeCorrect(ws, level->hit_die);
            level = level->next;
        }
        return true;
    }

    /// <summary>
    /// Calls MarkTypeDbElementsUntaken on each type database in the chain, then on the separate extra_types if it is
    /// set.
    /// </summary>
    internal unsafe static void MarkRulesDbElementsUntaken(D20RulesEngine.RulesDB* db)
    {
        D20RulesEngine.RulesTypeDB* typeDb = db->types;
        while (typeDb != null)
        {
            MarkTypeDbElementsUntaken(typeDb);
            typeDb = typeDb->next;
        }
        if ((db->extra_types != null))
        {
            MarkTypeDbElementsUntaken(db->extra_types);
        }
    }

    internal unsafe static void FreeChoiceBuffers(D20RulesEngine.D20Choice* choice)
    {
        if ((choice->buffer1 != null))
        {
            free(choice->buffer1);
        }
        if ((choice->buffer2 != null))
        {
            free(choice->buffer2);
        }
        if ((choice->buffer3 != null))
        {
            free(choice->buffer3);
        }
    }

    /// <summary>
    /// Appends the choice to the tail of the character's doubly linked choice list, or makes it the
    /// head when the list is empty. The index starts at -1, meaning nothing is chosen.
    /// Buffers start as zero, so FreeChoiceBuffers skips them until they are set.
    /// </summary>
    internal unsafe static D20RulesEngine.D20Choice* InitChoice(D20RulesEngine.D20Choice* choice, D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* _ch_elem, D20RulesEngine.CharElement* _parent, D20RulesEngine.InternalRule* _rule, bool _optional)
    {
        ClearStringTableRef(&choice->name);
        ClearStringTableRef(&choice->category);
        choice->next = null;
        choice->prev = null;
        if ((character->choices != null))
        {
            D20RulesEngine.D20Choice* last = character->choices;
            while (last->next != null)
            {
                last = last->next;
            }
            choice->prev = last;
            last->next = choice;
        }
        else
        {
            character->choices = choice;
        }
        choice->parent = _parent;
        choice->optional = _optional;
        choice->existing = _rule->existing;
        CopyStringTableRef(&choice->name, &_rule->name);
        choice->type_db = null;
        choice->buffer1 = null;
        choice->buffer2 = null;
        choice->index = -1;
        choice->element = null;
        choice->buffer3 = null;
        choice->lose_count = 0;
        choice->chosen = 0;
        choice->lose = null;
        ResetCategoryMatch(&choice->match);
        choice->chelem = _ch_elem;
        choice->rule = _rule;
        return choice;
    }

    internal unsafe static bool IsChoiceInCharacter(D20RulesEngine.D20Choice* choice, D20RulesEngine.D20Character* character)
    {
        bool found;
        found = (void*)FindChoiceInCharacter(choice, character) == (void*)choice;
        return found;
    }

    /// <summary>
    /// With no selection (index -1) there is nothing to check. Levels are scanned from the first
    /// one up to and including the choice's own level. If the chosen element, or its resolved form
    /// when that differs, fails the IsElementTakenByOther test at any of those levels, the selection is cleared and
    /// the character is marked dirty.
    /// </summary>
    internal unsafe static void RefreshChoice(D20RulesEngine.D20Choice* choice, D20RulesEngine.D20Workspace ws)
    {
        if ((choice->index == -1))
        {
            return;
        }
        D20RulesEngine.CharLevel* level;
        D20RulesEngine.RulesElement* chosen = ResolveChosenElement(choice);
        D20RulesEngine.CharLevel* choiceLevel;
        D20RulesEngine.RulesElement* resolved = GetResolvedElement(ws, chosen);
        choiceLevel = GetChoiceSlotLevel(choice);
        level = ws.character->levels;
        while (level != null)
        {
            if (IsElementTakenByOther(ws, (uint)level->level_num, level->skill_points, choice->chelem, chosen))
            {
                SetChoiceIndex(choice, -1);
                MarkCharacterDirty(ws.character);
                break;
            }
            if (((void*)chosen != (void*)resolved) && IsElementTakenByOther(ws, (uint)choiceLevel->level_num, level->skill_points, choice->chelem, resolved))
            {
                SetChoiceIndex(choice, -1);
                MarkCharacterDirty(ws.character);
                break;
            }
            if (((void*)level == (void*)choiceLevel))
            {
                break;
            }
            level = level->next;
        }
    }

    /// <summary>
    /// When isCurrent is true, returns elem unchanged. Otherwise it is mapped through GetResolvedElement.
    /// </summary>
    internal unsafe static D20RulesEngine.RulesElement* ResolveRulesElement(D20RulesEngine.D20Workspace ws, D20RulesEngine.D20Choice* ch, D20RulesEngine.RulesElement* elem, bool isCurrent)
    {
        D20RulesEngine.RulesElement* result;
        if (isCurrent)
        {
            result = elem;
        }
        else
        {
            result = GetResolvedElement(ws, elem);
        }
        return result;
    }

    /// <summary>
    /// Saves the element's level and resets it to 0. Also saves the levels of up to 6 children
    /// that have rules. A child's level is reset only when its type differs from the db's
    /// type_hybridclass. Children without rules are skipped and do not use a slot. Children past
    /// the sixth are neither saved nor reset.
    /// </summary>
    internal unsafe static void SavePreserveInfo(D20RulesEngine.D20Workspace ws, D20RulesEngine.CharElement* ch_elem, D20RulesEngine.PreserveInfo* info)
    {
        D20RulesEngine.RulesElement* childRules;
        D20RulesEngine.CharElement* child;
        int count;
        D20RulesEngine.RulesElement* rules = GetCharElementRules(ch_elem);
        if ((rules == null))
        {
            return;
        }
        info->level = rules->level;
        rules->level = 0;
        count = 0;
        child = ch_elem->children;
        while (child != null && count != 6)
        {
            childRules = GetCharElementRules(child);
            if ((childRules != null))
            {
                info->child_levels[count] = childRules->level;
                count = count + 1;
                if ((childRules->type != ws.db->type_hybridclass))
                {
                    childRules->level = 0;
                }
            }
            child = child->sibling;
        }
    }

    /// <summary>
    /// Counterpart to SavePreserveInfo. It walks the children in the same order with the same cap
    /// of 6, so each slot goes back to the child it came from, provided the children have not
    /// changed in between.
    /// </summary>
    internal unsafe static void RestorePreserveInfo(D20RulesEngine.CharElement* ch_elem, D20RulesEngine.PreserveInfo* info)
    {
        D20RulesEngine.CharElement* child;
        int count;
        D20RulesEngine.RulesElement* childRules;
        D20RulesEngine.RulesElement* rules = GetCharElementRules(ch_elem);
        if ((rules == null))
        {
            return;
        }
        rules->level = info->level;
        count = 0;
        child = ch_elem->children;
        while (child != null && count != 6)
        {
            childRules = GetCharElementRules(child);
            if ((childRules != null))
            {
                childRules->level = info->child_levels[count];
                count = count + 1;
            }
            child = child->sibling;
        }
    }

    internal unsafe static void ClearChoiceState(D20RulesEngine.D20Choice* choice, D20RulesEngine.D20Workspace ws)
    {
    }

    internal unsafe static void DisposeIvStorage(std.iv* self)
    {
        DisposeIyStorage((std.iy*)self);
    }

    internal unsafe static void DisposeIwStorage(std.iw* self)
    {
        DisposeIzStorage((std.iz*)self);
    }

    internal unsafe static void DisposeIxStorage(std.ix* self)
    {
        DisposeJaStorage((std.ja*)self);
    }

    internal unsafe static void DisposeIyStorage(std.iy* self)
    {
        DisposeHmStorage((std.hm*)self);
    }

    internal unsafe static void DisposeIzStorage(std.iz* self)
    {
        DisposeHkStorage((std.hk*)self);
    }

    internal unsafe static void DisposeJaStorage(std.ja* self)
    {
        DisposeHlStorage((std.hl*)self);
    }

    internal unsafe static void DisposeHmStorage(std.hm* self)
    {
        dpb((std.jb*)self);
    }

    internal unsafe static void DisposeHkStorage(std.hk* self)
    {
        dpf((std.jc*)self);
    }

    internal unsafe static void DisposeHlStorage(std.hl* self)
    {
        dpj((std.jd*)self);
    }

    /// <summary>
    /// Clears all nodes, releases the head node's two link slots, frees the head node, and nulls
    /// the head pointer so a repeat dispose does not free it again. The same steps are used by
    /// DisposeHbContainer and DisposeHeContainer.
    /// </summary>
    internal unsafe static void DisposeHhStorage(std.MapBase* self)
    {
        ClearMapNodes(self);
        ReleaseHmNodes((std.ForwardIterator*)((byte*)self + 12), dfr(*(std.hm._Node**)((byte*)self + 20)));
        ReleaseHmNodes((std.ForwardIterator*)((byte*)self + 12), dhq(*(std.hm._Node**)((byte*)self + 20)));
        DeallocateHmNodes((std.MapNodeList*)((byte*)self + 8), *(std.hm._Node**)((byte*)self + 20), 1u);
        *(std.hm._Node**)((byte*)self + 20) = null;
    }

    internal unsafe static std.NodeHandle* AddressOfIj(std.NodeHandle* self)
    {
        return self;
    }

    [SpecialName]
    internal unsafe static std.NodeHandle* CopyIjSelf(std.NodeHandle* self, std.NodeHandle* other)
    {
        return self;
    }

    internal unsafe static void DisposeHbContainer(std.SetBase* self)
    {
        ClearSetNodes(self);
        ReleaseHzNodes((std.SetIterator*)((byte*)self + 12), dfh(*(std.hk._Node**)((byte*)self + 20)));
        ReleaseHzNodes((std.SetIterator*)((byte*)self + 12), dhe(*(std.hk._Node**)((byte*)self + 20)));
        DeallocateHyNodes((std.SetNodeList*)((byte*)self + 8), *(std.hk._Node**)((byte*)self + 20), 1u);
        *(std.hk._Node**)((byte*)self + 20) = null;
    }

    internal unsafe static std.TreeHandle* AddressOfHt(std.TreeHandle* self)
    {
        return self;
    }

    [SpecialName]
    internal unsafe static std.TreeHandle* CopyHtSelf(std.TreeHandle* self, std.TreeHandle* other)
    {
        return self;
    }

    internal unsafe static void DisposeHeContainer(std.ListBase* self)
    {
        ClearListNodes(self);
        ReleaseHiiNodes((std.MapIterator*)((byte*)self + 12), dfm(*(std.hl._Node**)((byte*)self + 20)));
        ReleaseHiiNodes((std.MapIterator*)((byte*)self + 12), dhk(*(std.hl._Node**)((byte*)self + 20)));
        DeallocateHlNodes((std.ListNodeList*)((byte*)self + 8), *(std.hl._Node**)((byte*)self + 20), 1u);
        *(std.hl._Node**)((byte*)self + 20) = null;
    }

    internal unsafe static std.NodeCursor* AddressOfIa(std.NodeCursor* self)
    {
        return self;
    }

    [SpecialName]
    internal unsafe static std.NodeCursor* CopyIaSelf(std.NodeCursor* self, std.NodeCursor* other)
    {
        return self;
    }
}
