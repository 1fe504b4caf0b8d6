/*
 * Extension helpers for non-generic and generic lists, sequences and bools. They cover bulk adding
 * and removing on IList, lazy concatenation, per-item actions and type-filtered iteration. They
 * also switch off BindingList change notifications while an action runs. RemoveWhere builds on
 * RemoveAll, and the params AddRange forwards to the IEnumerable overload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections;

namespace AlviVik.Magicka
{
    public static class ListHelpers
    {
        public static void AddRange(this IList list, params object[] items)
        {
            // The cast to IEnumerable selects the other overload, so this call does not recurse
            // into itself.
            list.AddRange((IEnumerable)items);
        }

        public static void AddRange(this IList list, IEnumerable items)
        {
            // A null sequence adds nothing instead of throwing.
            if (items == null)
            {
                return;
            }
            
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static void RemoveWhere(this IList list, Func<object, bool> removeWhereTrue)
        {
            if (removeWhereTrue == null)
            {
                return;
            }
            // ToList takes a snapshot of the matches first, so items are not removed while the
            // list is still being enumerated. Each match, duplicates included, is then removed
            // once by value.
            list.RemoveAll((IEnumerable<object>)list.Cast<object>().Where(removeWhereTrue).ToList());
        }

        public static void RemoveAll(this IList list, IEnumerable elementsToRemove)
        {
            if (elementsToRemove == null)
            {
                return;
            }

            foreach (var itemToRemove in elementsToRemove)
            {
                // IList.Remove drops only the first equal element, so an item listed twice in
                // elementsToRemove removes two copies.
                list.Remove(itemToRemove);
            }
        }

        
        public static bool IfTrue(this bool b, Action action)
        {
            if (b)
            {
                action();
            }
            // Returning b unchanged lets the caller keep using the condition after the action.
            return b;
        }

        /// <summary>
        /// Runs lazily and yields list's items before next's, so {1,2}.Then(3) gives 1, 2, 3.
        /// </summary>
        public static IEnumerable<T> Then<T>(this IEnumerable<T> list, params T[] next)
        {
            foreach (var item in list)
            {
                yield return item;
            }
            foreach (var item in next)
            {
                yield return item;
            }
        }

        public static void AddAll<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var item in list)
            {
                 action(item);
            }
        }

        public static bool Any<T>(this T[] list, Func<T, bool> condition)
        {
            foreach (var item in list)
            {
                if (condition(item))
                {
                    return true;
                }
            }
            return false;
        }

        public static void DoWhileIgnoringListChanges<ItemType>(this IBindingList list, Func<bool> action)
        {
            var blist = list as BindingList<ItemType>;
            blist.RaiseListChangedEvents = false;
            // Notifications stay off while the action runs. A true result then raises one reset,
            // so bound views refresh once instead of once per change.
            var resetListBindings = action();
            blist.RaiseListChangedEvents = true;
            if (resetListBindings)
            {
                blist.ResetBindings();
            }
        }

        public static void ResetBindings<T>(this IBindingList list)
        {
            ((BindingList<T>)list).ResetBindings();
        }

        public static void ProcessElementsOfType<T>(this IEnumerable list, Action<T> action) where T : class
        {
            foreach (var item in list)
            {
                // The as cast skips nulls and elements of other types.
                var castItem = item as T;
                if (castItem != null)
                {
                    action(castItem);
                }
            }
        }
    }
}
