/*
 * Extension helpers for sequences and lists, plus a reflection-driven copy chain for view-model
 * objects. The enumeration helpers are lazy iterators, so their callbacks run only while the
 * result is being enumerated. The copy path is layered: CopyProperties reads each writable
 * property through PropertyUpdateData and passes the value to Clone, giving the target's current
 * value as the copy destination. Clone tries a fixed sequence of routes and may recurse into list
 * items, so nested lists are copied deeply. ForceClone detects when Clone handed back the same
 * reference and falls back to a new instance filled by CopyProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using XAMLUtilities.Controls;
using XAMLUtilities.IO;
using XAMLUtilities.IO.Interfaces;
using System.Linq;
using System.Reflection;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.GeneralHelpers
{
    public static class ListHelpers
    {
        /// <summary>
        /// Yields exactly one element, the type's default value (null for reference types).
        /// </summary>
        public static IEnumerable<TElementType> Default<TElementType>()
        {
            yield return default(TElementType);
        }

        public static void AddRange<TElementType>(this IList<TElementType> list, IEnumerable<TElementType> items)
        {
            foreach (TElementType obj in items)
                list.Add(obj);
        }

        /// <summary>
        /// IList.Remove drops only the first equal match for each item, and items that are absent
        /// are ignored.
        /// </summary>
        public static void RemoveRange<TElementType>(this IList<TElementType> list, IEnumerable<TElementType> items)
        {
            foreach (TElementType obj in items)
                list.Remove(obj);
        }

        /// <summary>
        /// Puts obj before the smallest element whose key is not less than its own, so it lands
        /// ahead of existing equal keys; for keys [1,3,5], inserting 4 finds 5 at index 2 and gives
        /// [1,3,4,5], while inserting 6 finds nothing and appends.
        /// </summary>
        public static void Insert<TElementType>(this IList<TElementType> list, TElementType obj, Func<TElementType, IComparable> OrderBy)
        {
            // Pick out the first element, in sort order, that is not less than the insert element.
            var greaterElements =
                 (from t in list where OrderBy(t).CompareTo(OrderBy(obj)) >= 0 orderby OrderBy(t) select t).Take(1).ToList();

            if (greaterElements.Count > 0)
            {
                // IndexOf returns the first element equal to the chosen one, so equal duplicates
                // resolve to the earliest position.
                var index = list.IndexOf(greaterElements[0]);
                list.Insert(index, obj);
            }

            else
                list.Add(obj);
        }

        /// <summary>
        /// The action runs once per element on each enumeration of the result, and not at all if
        /// the result is never enumerated.
        /// </summary>
        public static IEnumerable<TElementType> ForEach<TElementType>(this IEnumerable<TElementType> list, Action<TElementType> action)
        {
            foreach (var item in list)
            {
                action(item);
                yield return item;
            }
        }

        public static IEnumerable<TElementType> NonNull<TElementType>(this IEnumerable<TElementType> list)
            where TElementType : class
        {
            return list.Where(e => e != null);
        }

        /// <summary>
        /// Returns default when the sequence is empty or its first element is null; otherwise folds
        /// left to right, so ["a","b","c"] with string concatenation gives "abc".
        /// </summary>
        public static TSource AggregateOrDefault<TSource>(this IEnumerable<TSource> list, Func<TSource, TSource, TSource> func)
        {
            if (list.FirstOrDefault() == null)
                return default(TSource);

            else
                return list.Aggregate(func);
        }

        /// <summary>
        /// Keeps the elements whose projected value is non-null, rather than testing the elements
        /// themselves.
        /// </summary>
        public static IEnumerable<TElementType> NonNull<TElementType,TPredicateType>(this IEnumerable<TElementType> list, Func<TElementType, TPredicateType> predicate)
            where TPredicateType : class
        {
            return list.Where(e => predicate(e) != null);
        }

        public static IEnumerable<TElementType> Concat<TElementType>(this IEnumerable<TElementType> list, params TElementType[] second)
        {
            // The cast selects the LINQ Enumerable.Concat overload instead of recursing into this
            // params overload.
            return list.Concat((IEnumerable<TElementType>)second);
        }

        /// <summary>
        /// For [A,B,C,D] with start C this yields (C,) D, A, B; when start is absent, the first
        /// loop yields nothing and the second yields every item. Items is enumerated twice.
        /// </summary>
        public static IEnumerable<TElementType> EnumerateFromAndWrap<TElementType>(this IEnumerable<TElementType> items, TElementType startElement, bool returnStartElement)
            where TElementType : class
        {
            if (returnStartElement)
                yield return startElement;

            // Skip elements until we've gone past the start element.
            foreach (var e in items.SkipWhile(e => !object.Equals(e, startElement)).Skip(1))
                yield return e;

            // Then return the beginning of items, up to the point where we started.
            foreach (var e in items.TakeWhile(e => !object.Equals(e, startElement)))
                yield return e;
        }

        public static IEnumerable<TElementType> MaybeReverse<TElementType>(this IEnumerable<TElementType> items, bool reverse)
        {
            if (reverse)
                return items.Reverse();

            else
                return items;
        }

        /// <summary>
        /// The cast routes to LINQ Except, which also removes duplicates from the result.
        /// </summary>
        public static IEnumerable<TElementType> Except<TElementType>(this IEnumerable<TElementType> items, params TElementType[] exclude)
        {
            return items.Except((IEnumerable<TElementType>)exclude);
        }

        public static bool Contains<TElementType>(this IEnumerable<TElementType> items, Func<TElementType, bool> where)
        {
            return items.Any(where);
        }

        /// <summary>
        /// Overwrites rather than shifts: with Count 2 and index 4, three defaults are added
        /// (indices 2 to 4), then index 4 is set.
        /// </summary>
        public static void PadAndInsert<TElementType>(this IList<TElementType> items, int index, TElementType element)
        {
            while (items.Count <= index)
                items.Add(default(TElementType));

            items[index] = element;
        }

        /// <summary>
        /// Pads with null until Count equals index, then appends. If a different reference already
        /// sits at index it inserts and shifts; if the same reference is there, nothing changes.
        /// Count 1 with index 3 gives nulls at 1 and 2, then element at 3.
        /// </summary>
        public static void PadAndInsert(this IList items, int index, object element)
        {
            while (items.Count <= (index - 1))
                items.Add(null);

            if (items.Count == index)
                items.Add(element);

            else if (items[index] != element)
                items.Insert(index, element);
        }

        /// <summary>
        /// An IndexedObservableList uses its own lookup; any other sequence gets a linear scan with
        /// ordinal ID comparison.
        /// </summary>
        public static TElementType FindByID<TElementType>(this IEnumerable<TElementType> list, string id)
            where TElementType : XAMLUtilities.ViewModel.Interfaces.IDataItem
        {
            var lst = list as IndexedObservableList<TElementType>;

            if (lst != null)
                return lst.FindByID(id);

            else
                return list.FirstOrDefault(i => string.Equals(i.ID, id));
        }

        /// <summary>
        /// Compares Name, not an ID, case-insensitively with the invariant culture.
        /// </summary>
        public static TElementType FindByName<TElementType>(this IEnumerable<TElementType> list, string id)
            where TElementType : XAMLUtilities.ViewModel.Interfaces.INamedObject
        {
            return list.FirstOrDefault(i => i.Name.EqualsInvariant(id));
        }

        /// <summary>
        /// A null name returns null; a newly created object is not added to the list.
        /// </summary>
        public static TListElementType GetOrCreateByName<TReturnObjectType,TListElementType>(this IEnumerable<TListElementType> list, string s)
            where TReturnObjectType : class, TListElementType, new()
            where TListElementType : class, XAMLUtilities.ViewModel.Interfaces.INamedObject
        {
            if (s == null)
                return (TListElementType)null;

            var ret = FindByName<TListElementType>(list, s);

            // If there isn't an existing element with the given name, create one and set its name.
            if (ret == null)
            {
                ret = new TReturnObjectType();
                ret.Name = s;
            }

            return ret;
        }

        public static TElementType GetOrCreateByName<TElementType>(this IEnumerable<TElementType> list, string s)
            where TElementType : class, XAMLUtilities.ViewModel.Interfaces.INamedObject, new()
        {
            return list.GetOrCreateByName<TElementType, TElementType>(s);
        }

        /// <summary>
        /// Puts an alternator() result between consecutive elements only: [a,b,c] gives a, x, b, x,
        /// c, and an empty list gives nothing.
        /// </summary>
        public static IEnumerable<TElementType> Alternate<TElementType>(this IEnumerable<TElementType> list, Func<TElementType> alternator)
        {
            var enumerator = list.GetEnumerator();

            if (enumerator.MoveNext())
            {
                do
                {
                    yield return enumerator.Current;

                    if (enumerator.MoveNext())
                        yield return alternator();

                    else
                        break;
                }

                while (true);
            }
        }

        /// <summary>
        /// A separator surrounds every element, with default marking the start and the end: [a,b]
        /// yields sep(default,a), conv(a), sep(a,b), conv(b), sep(b,default). An empty list yields
        /// a single sep(default,default).
        /// </summary>
        public static IEnumerable<TResultType> FillBlanks<TElementType,TResultType>(this IEnumerable<TElementType> list, Func<TElementType, TResultType> converter, Func<TElementType,TElementType,TResultType> separator)
        {
            TElementType last = default(TElementType);

            foreach (var e in list)
            {
                yield return separator(last, e);
                last = e;
                yield return converter(e);
            }

            yield return separator(last, default(TElementType));
        }

        /// <summary>
        /// exceptProperties applies only on the fallback path, which requires a parameterless
        /// constructor on obj's runtime type.
        /// </summary>
        public static object ForceClone(this object obj, params string[] exceptProperties)
        {
            var result = obj.Clone(null);

            if (result == obj)
            {
                result = Activator.CreateInstance(obj.GetType());

                result.CopyProperties(obj, exceptProperties);
            }

            return result;
        }

        public static object Clone(this object obj, object targetInstance = null)
        {
            {
                // An ICopyable target absorbs obj whatever obj's type is, and the target itself is
                // returned.
                var c = targetInstance as ICopyable;
                if (c != null)
                {
                    c.Copy(obj);
                    return targetInstance;
                }
            }

            var cloneableObj = obj as ICloneable;
            if (cloneableObj != null)
                return cloneableObj.Clone();

            var copyableObj = obj as ICopyable;
            if (copyableObj != null)
            {
                // A fresh instance of obj's runtime type receives the copy, so no target is
                // involved on this route.
                var cp = Activator.CreateInstance(obj.GetType()) as ICopyable;
                cp.Copy(obj);
                return cp;
            }
            // This route writes into targetInstance when it is an ITransformedList; otherwise obj
            // itself is returned. Its Count bounds the loop.
            var t = obj as ITransformedList;
            if (t != null)
            {
                var tl = targetInstance as ITransformedList;
                if (tl == null)
                    return obj;

                // Indices run over the target's Count, and each element is cloned without a
                // target.
                for (int i = 0; i < tl.Count; i++)
                    ((IList)tl)[i] = t[i].Clone(null);

                return tl;
            }

            var e = obj as IList;
            if (e != null)
            {
                // Reuses the target when it is given; otherwise a new list of the same runtime
                // type is created. Clearing it discards the old contents before the cloned items
                // are added.
                IList l = (targetInstance ?? Activator.CreateInstance(obj.GetType())) as IList;

                l.Clear();

                foreach (var item in e.Cast<object>().ToArray())
                    l.Add(item.Clone(null));

                return l;
            }

            // When no route applies, the same reference comes back; ForceClone relies on this
            // reference check.
            return obj;
        }

        public static void CopyProperties(this object target, object source, params string[] exceptProperties)
        {
            // If the source doesn't have its body loaded, only copy the properties handled with the header.
            bool headerLoadSourceOnly = false;

            // For an IIndexable whose body is not loaded, only properties with no serialize
            // attribute or with HandleHeader mode are copied.
            var iSerializable = source as IIndexable;
            if (iSerializable != null)
                headerLoadSourceOnly = !iSerializable.IsBodyLoaded;

            // Properties come from the source's type and are then read and written on target, so
            // target must declare them. Owner and DataSourceOwner are always excluded.
            foreach (var p in PropertyUpdateData.GetTypeData(source.GetType()).AllProperties.Where(p => 
                Array.IndexOf(exceptProperties, p.PropertyName) == -1 &&
                p.PropertyName != "Owner" &&
                p.PropertyName != "DataSourceOwner"))

                if (!headerLoadSourceOnly || p.SerializeAttribute == null || p.SerializeAttribute.IsModeActive(SerializationMode.HandleHeader))
                    if (p.Property.CanWrite)
                    {
                        var val = p.Property.GetValue(source, null);
                        var tval = p.Property.GetValue(target, null);

                        // A null source value clears the target property.
                        if (val == null)
                        {
                            p.Property.SetValue(target, null, null);
                            continue;
                        }

                        // Passing tval lets an ICopyable or list target be filled in place, and
                        // the setter runs only when Clone produced a different object.
                        var usage = val.Clone(tval);

                        if (!object.ReferenceEquals(tval, usage))
                            p.Property.SetValue(target, usage, null);
                    }
        }

        /// <summary>
        /// An IList owner yields an instance of the prototype's type or else its element type, which
        /// is object for a non-generic list. An IWrapperViewModel owner's CreateNewModel result
        /// takes precedence. A wrapper result gets its Model through recursion. Any other owner
        /// yields null.
        /// </summary>
        public static object CreateNewObject(this object owner, object prototypeObject)
        {
            object o = null;
            var l = owner as IList;
            if (l != null)
            {
                // With a null prototype, a List<int> owner gives int, which Activator turns into
                // 0.
                var t = prototypeObject == null ? GetElementType(l) ?? typeof(object) : prototypeObject.GetType();

                // Strings have no parameterless constructor, so an empty string is used instead.
                if (t == typeof(string))
                    o = string.Empty;

                else
                    o = Activator.CreateInstance(t);
            }

            var om = owner as IWrapperViewModel;
            if (om != null)
                o = om.CreateNewModel();
            
            var wrapper = o as IWrapperViewModel;

            if (wrapper != null)
                wrapper.Model = wrapper.CreateNewObject(null);

            return o;
        }

        public static Type GetElementType(this IEnumerable list)
        {
            return GetElementType(list.GetType());
        }

        public static Type GetElementType(Type listType)
        {
            // Finds IEnumerable<T> by name; non-generic lists such as ArrayList yield null.
            var ienumerable = listType.GetInterface(typeof(IEnumerable<>).FullName);

            if (ienumerable != null)
                return ienumerable.GetGenericArguments()[0];

            else
                return null;
        }

        /// <summary>
        /// The resulting list starts with value and is followed by items.
        /// </summary>
        public static ConcatenatedList<TElementType> AddUnspecifiedValue<TElementType>(TElementType value, IEnumerable<TElementType> items)
        {
            return new ConcatenatedList<TElementType>(new IEnumerable<TElementType>[] { new[] { value }, items });
        }
    }
}
