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
    /// parameter if the iterator was not valid before the move. It also reports one if the move
    /// lands on the value at offset 20 of the container, so stepping onto that end position counts
    /// as an error.
    /// </summary>
    internal unsafe static std.df.dg* AdvanceIterator(std.df.dg* self)
    {
        if (!IteratorIsValid((std._Iterator_base_aux*)self))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)((byte*)self + 4) = *(int*)dgt(*(int*)((byte*)self + 4));
        if (*(int*)((byte*)self + 4) == *(int*)((byte*)dae((std._Iterator_base_aux*)self) + 20))
        {
            _invalid_parameter_noinfo();
        }
        std.df.dg* result = self;
        return result;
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
    /// Empties a category by zeroing its count at 512, the int at 516 and the flag at 520. The
    /// array contents are left in place; because CopyCategory reads only up to the count, they are
    /// no longer used.
    /// </summary>
    internal unsafe static void ClearCategory(D20RulesEngine.Category* category)
    {
        *(int*)((byte*)category + 512) = 0;
        *(int*)((byte*)category + 516) = 0;
        *(sbyte*)((byte*)category + 520) = 0;
    }

    /// <summary>
    /// Makes dest an element-wise copy of src: both parallel arrays up to src's count, then the int
    /// at 516 and the byte at 520. Entries in dest past src's count keep their old values but fall
    /// outside the new count.
    /// </summary>
    internal unsafe static void CopyCategory(D20RulesEngine.Category* dest, D20RulesEngine.Category* src)
    {
        int* count = (int*)((byte*)dest + 512);
        *count = 0;
        // Copies the first src count entries of two parallel int arrays, one at offset 0 and one
        // at offset 256, using dest's own count field as the loop index. When the loop ends,
        // dest's count equals src's count. A src count of 0 copies no entries and leaves dest
        // count at 0.
        while ((uint)*count < (uint)*(int*)((byte*)src + 512))
        {
            ((int*)dest)[*count] = ((int*)src)[*count];
            ((int*)((byte*)dest + 256))[*count] = ((int*)((byte*)src + 256))[*count];
            *count = *count + 1;
        }
        *(int*)((byte*)dest + 516) = *(int*)((byte*)src + 516);
        *(byte*)((byte*)dest + 520) = *(byte*)((byte*)src + 520);
    }

    internal unsafe static void AppendCategoryMatch(D20RulesEngine.CategoryMatch* match, GrowingString* result)
    {
        dkv(match, result, false);
    }

    /// <summary>
    /// Zeroes the five match flags at 524..528, then clears the embedded category. This relies on a
    /// CategoryMatch starting with a Category layout, so the cast at 393 addresses the same count
    /// and flags.
    /// </summary>
    internal unsafe static void ResetCategoryMatch(D20RulesEngine.CategoryMatch* match)
    {
        *(sbyte*)((byte*)match + 524) = 0;
        *(sbyte*)((byte*)match + 525) = 0;
        *(sbyte*)((byte*)match + 526) = 0;
        *(sbyte*)((byte*)match + 527) = 0;
        *(sbyte*)((byte*)match + 528) = 0;
        ClearCategory((D20RulesEngine.Category*)match);
    }

    /// <summary>
    /// Fills the category part of the match from one rules element. The last argument is always 0
    /// here.
    /// </summary>
    internal unsafe static void InitCategoryMatch(D20RulesEngine.CategoryMatch* match, D20RulesEngine.RulesDB* db, D20RulesEngine.RulesElement* elem)
    {
        AddCategoryElement((D20RulesEngine.Category*)match, db, elem, 0);
    }

    /// <summary>
    /// Copies the five match flags first, then the category part. Together with ResetCategoryMatch,
    /// this treats bytes 524..528 as the only match state beyond the category.
    /// </summary>
    internal unsafe static void CopyCategoryMatch(D20RulesEngine.CategoryMatch* match, D20RulesEngine.CategoryMatch* src)
    {
        *(byte*)((byte*)match + 524) = *(byte*)((byte*)src + 524);
        *(byte*)((byte*)match + 525) = *(byte*)((byte*)src + 525);
        *(byte*)((byte*)match + 526) = *(byte*)((byte*)src + 526);
        *(byte*)((byte*)match + 527) = *(byte*)((byte*)src + 527);
        *(byte*)((byte*)match + 528) = *(byte*)((byte*)src + 528);
        CopyCategory((D20RulesEngine.Category*)match, (D20RulesEngine.Category*)src);
    }

    internal unsafe static bool HasPrimaryString(D20RulesEngine.InternalRule* rule)
    {
        bool hasText;
        hasText = GetStringTableText((D20RulesEngine.StringTableStr*)((byte*)rule + 632)) != null;
        return hasText;
    }

    internal unsafe static bool HasSecondaryString(D20RulesEngine.InternalRule* rule)
    {
        bool hasText;
        hasText = GetStringTableText((D20RulesEngine.StringTableStr*)((byte*)rule + 1168)) != null;
        return hasText;
    }

    /// <summary>
    /// An element counts as takeable when it has a nonzero level at offset 12 and, if a level is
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
            if ((*(int*)((byte*)elem + 12) == 0))
            {
                result = false;
            }
            else
            {
                if ((level != null))
                {
                    bool reached;
                    reached = (uint)*(int*)((byte*)level + 12) >= (uint)*(int*)((byte*)elem + 12);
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
        *(sbyte*)((byte*)character + 592) = 1;
    }

    /// <summary>
    /// Frees the elements held by a loot entry, then the entry itself. The second element is
    /// checked against both the raw field and null, so a zero field skips it either way. daz is
    /// called with flag 1 on each element before the free.
    /// </summary>
    internal unsafe static void FreeCharLoot(D20RulesEngine.CharLoot* loot)
    {
        D20RulesEngine.CharElement* second;
        D20RulesEngine.CharElement* first = *(D20RulesEngine.CharElement**)((byte*)loot + 12);
        if ((first != null))
        {
            daz(first, 1u);
        }
        if ((*(int*)((byte*)loot + 16) != 0))
        {
            second = *(D20RulesEngine.CharElement**)((byte*)loot + 16);
            if ((second != null))
            {
                daz(second, 1u);
            }
        }
        free((void*)loot);
    }

    /// <summary>
    /// Walks the level list from its head, following next links at offset 4, and returns the first
    /// level whose number matches. Returns null when no level matches or the list is empty.
    /// </summary>
    internal unsafe static D20RulesEngine.CharLevel* FindLevelByNumber(D20RulesEngine.D20Character* character, int levelNum)
    {
        D20RulesEngine.CharLevel* level = *(D20RulesEngine.CharLevel**)((byte*)character + 12);
        while (level != null)
        {
            if ((*(int*)((byte*)level + 12) == levelNum))
            {
                return level;
            }
            level = *(D20RulesEngine.CharLevel**)((byte*)level + 4);
        }
        return null;
    }

    /// <summary>
    /// Zeroes every field, then sets the owning character, the parent level and the flag at 40 to
    /// 1. Rules are attached last through SetCharElementRules, so the fields are already in a known
    /// state when that call runs.
    /// </summary>
    internal unsafe static D20RulesEngine.CharElement* InitCharElement(D20RulesEngine.CharElement* element, D20RulesEngine.D20Character* ch, D20RulesEngine.RulesElement* elem, D20RulesEngine.CharLevel* parent)
    {
        *(int*)element = 0;
        *(int*)((byte*)element + 4) = 0;
        *(int*)((byte*)element + 8) = 0;
        *(sbyte*)((byte*)element + 12) = 0;
        *(int*)((byte*)element + 16) = 0;
        *(sbyte*)((byte*)element + 20) = 0;
        *(D20RulesEngine.D20Character**)((byte*)element + 24) = ch;
        *(D20RulesEngine.CharLevel**)((byte*)element + 28) = parent;
        *(int*)((byte*)element + 32) = 0;
        *(int*)((byte*)element + 36) = 0;
        *(sbyte*)((byte*)element + 40) = 1;
        *(int*)((byte*)element + 44) = 0;
        *(int*)((byte*)element + 48) = 0;
        *(int*)((byte*)element + 52) = 0;
        *(int*)((byte*)element + 56) = 0;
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
        void* result = (void*)choice;
        return result;
    }

    /// <summary>
    /// Removes the element from every level's two element lists, stopping at the end marker at
    /// character+16. The character's extra list at 576 is searched once, on the first level. An
    /// empty range does no work, and in that case the list at 576 is not searched.
    /// </summary>
    internal unsafe static void RemoveElementFromLevels(D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* lose)
    {
        D20RulesEngine.CharLevel* level = *(D20RulesEngine.CharLevel**)((byte*)character + 12);
        while (level != *(D20RulesEngine.CharLevel**)((byte*)character + 16))
        {
            if (level == *(D20RulesEngine.CharLevel**)((byte*)character + 12))
            {
                dls(*(D20RulesEngine.CharElement**)((byte*)character + 576), lose);
            }
            dls(*(D20RulesEngine.CharElement**)((byte*)level + 24), lose);
            dls(*(D20RulesEngine.CharElement**)((byte*)level + 20), lose);
            level = *(D20RulesEngine.CharLevel**)((byte*)level + 4);
        }
    }

    /// <summary>
    /// Detaches rules first, then removes the element from the level lists, choices and the
    /// character's main element list, and finally calls dlu. The unlink searches for the element by
    /// pointer identity and splices it out using the element's next link. If the element is not in
    /// the list, the list is left unchanged.
    /// </summary>
    internal unsafe static void UnlinkCharElement(D20RulesEngine.CharElement* element)
    {
        SetCharElementRules(element, null);
        RemoveElementFromLevels(*(D20RulesEngine.D20Character**)((byte*)element + 24), element);
        dlv(element);
        dlq(element, (D20RulesEngine.D20Choice**)((byte*)element + 52));
        D20RulesEngine.CharElement** link = (D20RulesEngine.CharElement**)((byte*)*(D20RulesEngine.D20Character**)((byte*)element + 24) + 24);
        while (*link != null)
        {
            if (*link == element)
            {
                *link = *(D20RulesEngine.CharElement**)((byte*)element + 4);
                break;
            }
            link = (D20RulesEngine.CharElement**)((byte*)*link + 4);
        }
        dlu(*(D20RulesEngine.D20Character**)((byte*)element + 24), element);
    }

    /// <summary>
    /// Clears the field at offset 24 of the string table entry before freeing the text buffer and
    /// the string object. A buffer at +12 is freed even if it is null.
    /// </summary>
    internal unsafe static void FreeCharString(D20RulesEngine.CharString* str)
    {
        *(int*)((byte*)GetStringTableEntry((D20RulesEngine.StringTableStr*)((byte*)str + 8)) + 24) = 0;
        free(*(void**)((byte*)str + 12));
        free((void*)str);
    }

    internal unsafe static void* DestroyD20Stat(D20RulesEngine.D20Stat* stat, uint flags)
    {
        ejd(stat);
        if ((flags & 1u) != 0u)
        {
            delete((void*)stat);
        }
        void* result = (void*)stat;
        return result;
    }

    internal unsafe static void* DestroyHhObject(std.MapBase* self, uint flags)
    {
        dol(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        void* result = (void*)self;
        return result;
    }

    internal unsafe static void* DestroyHeObject(std.ListBase* self, uint flags)
    {
        dop(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        void* result = (void*)self;
        return result;
    }

    internal unsafe static void* DestroyHbObject(std.SetBase* self, uint flags)
    {
        don(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*)self);
        }
        void* result = (void*)self;
        return result;
    }

    /// <summary>
    /// Matches by shared rules element, not by element pointer. Two distinct CharElements with the
    /// same rules count as the same.
    /// </summary>
    internal unsafe static bool ContainsElement(D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* elem)
    {
        D20RulesEngine.CharElement** link = (D20RulesEngine.CharElement**)((byte*)character + 24);
        while (*link != null)
        {
            if ((void*)GetCharElementRules(*link) == (void*)GetCharElementRules(elem))
            {
                return true;
            }
            link = (D20RulesEngine.CharElement**)((byte*)*link + 4);
        }
        return false;
    }

    /// <summary>
    /// Returns false without adding when an element with the same rules is already present, so each
    /// rules element appears at most once. Otherwise the element is appended at the tail with its
    /// next link cleared. If the rules level at offset 12 is 0 or later than the level dli
    /// computes, it is lowered to that level. For example, a stored level of 5 with a computed
    /// level of 3 becomes 3, while a stored level of 2 stays 2.
    /// </summary>
    internal unsafe static bool TryAddElement(D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* elem)
    {
        D20RulesEngine.CharElement** link = (D20RulesEngine.CharElement**)((byte*)character + 24);
        while (*link != null)
        {
            if ((void*)GetCharElementRules(*link) == (void*)GetCharElementRules(elem))
            {
                return false;
            }
            link = (D20RulesEngine.CharElement**)((byte*)*link + 4);
        }
        dlu(character, elem);
        *link = elem;
        *(int*)((byte*)elem + 4) = 0;
        if ((GetCharElementRules(elem) != null))
        {
            uint level = dli(character, elem);
            if (((*(int*)((byte*)GetCharElementRules(elem) + 12) == 0) || ((uint)*(int*)((byte*)GetCharElementRules(elem) + 12) > level)))
            {
                *(int*)((byte*)GetCharElementRules(elem) + 12) = (int)level;
            }
        }
        return true;
    }

    /// <summary>
    /// Clears the flag at offset 12 on this element and, recursively, on all its children. The
    /// depth of recursion equals the depth of the tree.
    /// </summary>
    internal unsafe static void ClearElementTree(D20RulesEngine.CharElement* elem)
    {
        *(sbyte*)((byte*)elem + 12) = 0;
        D20RulesEngine.CharElement* child = *(D20RulesEngine.CharElement**)((byte*)elem + 44);
        while (child != null)
        {
            ClearElementTree(child);
            child = *(D20RulesEngine.CharElement**)child;
        }
    }

    internal unsafe static void ClearAllElements(D20RulesEngine.D20Character* character)
    {
        D20RulesEngine.CharLevel* level = *(D20RulesEngine.CharLevel**)((byte*)character + 12);
        while (level != *(D20RulesEngine.CharLevel**)((byte*)character + 16))
        {
            if (level == *(D20RulesEngine.CharLevel**)((byte*)character + 12))
            {
                ClearElementTree(*(D20RulesEngine.CharElement**)((byte*)character + 576));
            }
            ClearElementTree(*(D20RulesEngine.CharElement**)((byte*)level + 24));
            ClearElementTree(*(D20RulesEngine.CharElement**)((byte*)level + 20));
            level = *(D20RulesEngine.CharLevel**)((byte*)level + 4);
        }
    }

    /// <summary>
    /// Runs dng over the same lists that ClearAllElements visits, in the same order. Always returns
    /// true.
    /// </summary>
    internal unsafe static bool ProcessAllElements(D20RulesEngine.D20Workspace ws)
    {
        D20RulesEngine.CharLevel* level = *(D20RulesEngine.CharLevel**)((byte*)ws.character + 12);
        while (level != *(D20RulesEngine.CharLevel**)((byte*)ws.character + 16))
        {
            if (level == *(D20RulesEngine.CharLevel**)((byte*)ws.character + 12))
            {
                dng(ws, *(D20RulesEngine.CharElement**)((byte*)ws.character + 576));
            }
            dng(ws, *(D20RulesEngine.CharElement**)((byte*)level + 24));
            dng(ws, *(D20RulesEngine.CharElement**)((byte*)level + 20));
            level = *(D20RulesEngine.CharLevel**)((byte*)level + 4);
        }
        bool result = true;
        return result;
    }

    /// <summary>
    /// Calls dni on each type database in the chain, then on the separate one at offset 12 if it is
    /// set.
    /// </summary>
    internal unsafe static void DestroyRulesDB(D20RulesEngine.RulesDB* db)
    {
        D20RulesEngine.RulesTypeDB* typeDb = *(D20RulesEngine.RulesTypeDB**)((byte*)db + 8);
        while (typeDb != null)
        {
            dni(typeDb);
            typeDb = *(D20RulesEngine.RulesTypeDB**)typeDb;
        }
        if ((*(int*)((byte*)db + 12) != 0))
        {
            dni(*(D20RulesEngine.RulesTypeDB**)((byte*)db + 12));
        }
    }

    internal unsafe static void FreeChoiceBuffers(D20RulesEngine.D20Choice* choice)
    {
        if ((*(int*)((byte*)choice + 36) != 0))
        {
            free(*(void**)((byte*)choice + 36));
        }
        if ((*(int*)((byte*)choice + 40) != 0))
        {
            free(*(void**)((byte*)choice + 40));
        }
        if ((*(int*)((byte*)choice + 44) != 0))
        {
            free(*(void**)((byte*)choice + 44));
        }
    }

    /// <summary>
    /// Appends the choice to the tail of the character's doubly linked choice list, or makes it the
    /// head when the list is empty. The index at 28 starts at -1, meaning nothing is chosen.
    /// Buffers start as zero, so FreeChoiceBuffers skips them until they are set.
    /// </summary>
    internal unsafe static D20RulesEngine.D20Choice* InitChoice(D20RulesEngine.D20Choice* choice, D20RulesEngine.D20Character* character, D20RulesEngine.CharElement* _ch_elem, D20RulesEngine.CharElement* _parent, D20RulesEngine.InternalRule* _rule, bool _optional)
    {
        ClearStringTableRef((D20RulesEngine.StringTableStr*)((byte*)choice + 8));
        ClearStringTableRef((D20RulesEngine.StringTableStr*)((byte*)choice + 592));
        *(int*)((byte*)choice + 4) = 0;
        *(int*)choice = 0;
        if ((*(int*)((byte*)character + 552) != 0))
        {
            D20RulesEngine.D20Choice* last = *(D20RulesEngine.D20Choice**)((byte*)character + 552);
            while (*(int*)((byte*)last + 4) != 0)
            {
                last = *(D20RulesEngine.D20Choice**)((byte*)last + 4);
            }
            *(D20RulesEngine.D20Choice**)choice = last;
            *(D20RulesEngine.D20Choice**)((byte*)last + 4) = choice;
        }
        else
        {
            *(D20RulesEngine.D20Choice**)((byte*)character + 552) = choice;
        }
        *(D20RulesEngine.CharElement**)((byte*)choice + 12) = _parent;
        *(bool*)((byte*)choice + 16) = _optional;
        *(byte*)((byte*)choice + 24) = *(byte*)((byte*)_rule + 1729);
        CopyStringTableRef((D20RulesEngine.StringTableStr*)((byte*)choice + 8), (D20RulesEngine.StringTableStr*)((byte*)_rule + 12));
        *(int*)((byte*)choice + 20) = 0;
        *(int*)((byte*)choice + 36) = 0;
        *(int*)((byte*)choice + 40) = 0;
        *(int*)((byte*)choice + 28) = -1;
        *(int*)((byte*)choice + 32) = 0;
        *(int*)((byte*)choice + 44) = 0;
        *(int*)((byte*)choice + 48) = 0;
        *(int*)((byte*)choice + 52) = 0;
        *(int*)((byte*)choice + 56) = 0;
        ResetCategoryMatch((D20RulesEngine.CategoryMatch*)((byte*)choice + 60));
        *(D20RulesEngine.CharElement**)((byte*)choice + 596) = _ch_elem;
        *(D20RulesEngine.InternalRule**)((byte*)choice + 600) = _rule;
        return choice;
    }

    internal unsafe static bool IsChoiceInCharacter(D20RulesEngine.D20Choice* choice, D20RulesEngine.D20Character* character)
    {
        bool found;
        found = (void*)dno(choice, character) == (void*)choice;
        return found;
    }

    /// <summary>
    /// With no selection (index -1) there is nothing to check. Levels are scanned from the first
    /// one up to and including the choice's own level. If the chosen element, or its resolved form
    /// when that differs, fails the dnn test at any of those levels, the selection is cleared and
    /// the character is marked dirty.
    /// </summary>
    internal unsafe static void RefreshChoice(D20RulesEngine.D20Choice* choice, D20RulesEngine.D20Workspace ws)
    {
        if ((*(int*)((byte*)choice + 28) == -1))
        {
            return;
        }
        D20RulesEngine.CharLevel* level;
        D20RulesEngine.RulesElement* chosen = cxy(choice);
        D20RulesEngine.CharLevel* choiceLevel;
        D20RulesEngine.RulesElement* resolved = dna(ws, chosen);
        choiceLevel = cxz(choice);
        level = *(D20RulesEngine.CharLevel**)((byte*)ws.character + 12);
        while (level != null)
        {
            if (dnn(ws, (uint)*(int*)((byte*)level + 12), *(D20RulesEngine.CharElement**)((byte*)level + 24), *(D20RulesEngine.CharElement**)((byte*)choice + 596), chosen))
            {
                SetChoiceIndex(choice, -1);
                MarkCharacterDirty(ws.character);
                break;
            }
            if (((void*)chosen != (void*)resolved) && dnn(ws, (uint)*(int*)((byte*)choiceLevel + 12), *(D20RulesEngine.CharElement**)((byte*)level + 24), *(D20RulesEngine.CharElement**)((byte*)choice + 596), resolved))
            {
                SetChoiceIndex(choice, -1);
                MarkCharacterDirty(ws.character);
                break;
            }
            if (((void*)level == (void*)choiceLevel))
            {
                break;
            }
            level = *(D20RulesEngine.CharLevel**)((byte*)level + 4);
        }
    }

    /// <summary>
    /// When isCurrent is true, returns elem unchanged. Otherwise it is mapped through dna.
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
            result = dna(ws, elem);
        }
        return result;
    }

    /// <summary>
    /// Saves the element's level at offset 12 and resets it to 0. Also saves the levels of up to 6
    /// children that have rules. A child's level is reset only when its field at 64 differs from
    /// db+68. Children without rules are skipped and do not use a slot. Children past the sixth are
    /// neither saved nor reset.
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
        *(int*)info = *(int*)((byte*)rules + 12);
        *(int*)((byte*)rules + 12) = 0;
        count = 0;
        child = *(D20RulesEngine.CharElement**)((byte*)ch_elem + 44);
        while (child != null && count != 6)
        {
            childRules = GetCharElementRules(child);
            if ((childRules != null))
            {
                ((int*)((byte*)info + 4))[count] = *(int*)((byte*)childRules + 12);
                count = count + 1;
                if ((*(int*)((byte*)childRules + 64) != *(int*)((byte*)ws.db + 68)))
                {
                    *(int*)((byte*)childRules + 12) = 0;
                }
            }
            child = *(D20RulesEngine.CharElement**)child;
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
        *(int*)((byte*)rules + 12) = *(int*)info;
        count = 0;
        child = *(D20RulesEngine.CharElement**)((byte*)ch_elem + 44);
        while (child != null && count != 6)
        {
            childRules = GetCharElementRules(child);
            if ((childRules != null))
            {
                *(int*)((byte*)childRules + 12) = ((int*)((byte*)info + 4))[count];
                count = count + 1;
            }
            child = *(D20RulesEngine.CharElement**)child;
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
