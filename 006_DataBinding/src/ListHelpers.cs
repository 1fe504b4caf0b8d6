using System;
using System.Collections.Generic;
using System.Linq;

namespace DataBinding
{
    public static class ListHelpers
    {
        /// <summary>
        /// Adds items one at a time, so a notifying list raises one change per item.
        /// </summary>
        public static void AddRange<TElementType>(this IList<TElementType> list, IEnumerable<TElementType> items)
        {
            foreach (TElementType item in items)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Enumerates the elements that follow startElement and then the elements that
        /// precede it, optionally yielding startElement itself first.
        /// </summary>
        public static IEnumerable<TElementType> EnumerateFromAndWrap<TElementType>(this IEnumerable<TElementType> items, TElementType startElement, bool returnStartElement)
            where TElementType : class
        {
            // startElement is yielded even when items does not contain it.
            if (returnStartElement)
            {
                yield return startElement;
            }

            // Example: [a,b,c,d] started at c yields d, a, b. A missing start yields nothing here
            // and every item in the next loop. With duplicates, the first match decides where the
            // sequence splits, and items is enumerated twice.
            foreach (TElementType afterStart in items.SkipWhile(e => !object.Equals(e, startElement)).Skip(1))
            {
                yield return afterStart;
            }

            foreach (TElementType untilEnd in items.TakeWhile(e => !object.Equals(e, startElement)))
            {
                yield return untilEnd;
            }
        }

        public static IEnumerable<TElementType> MaybeReverse<TElementType>(this IEnumerable<TElementType> items, bool reverse)
        {
            return reverse ? items.Reverse() : items;
        }

        public static IEnumerable<TElementType> Except<TElementType>(this IEnumerable<TElementType> items, params TElementType[] exclude)
        {
            // Uses set semantics, so duplicates in items are dropped too: [1,1,2] except 2 gives
            // [1].
            return Enumerable.Except(items, exclude);
        }

        /// <summary>
        /// Takes a list and a zero-based index. If the index is greater than the items in current
        /// list, pads the list with default values to allow an element to be inserted at the index.
        /// </summary>
        public static void PadAndInsert<TElementType>(this IList<TElementType> items, int index, TElementType element)
        {
            // The element overwrites whatever is at index rather than shifting items. Index 3 on
            // [x,y] gives [x,y,default,element], and a negative index throws.
            while (items.Count <= index)
                items.Add(default(TElementType));

            items[index] = element;
        }
    }
}
