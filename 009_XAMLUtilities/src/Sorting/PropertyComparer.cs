/*
 * Compares objects by the value of one public property, with DirectionalComparer applying the sort
 * direction. The property is chosen by ElementType and then PropertyName. Setting ElementType
 * clears PropertyName, and setting PropertyName looks the property up and drops the cached getter,
 * so ElementType must be set first. SetParameters copies all three settings from a collection
 * view. The generic form also acts as an equality comparer on the same property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;

namespace XAMLUtilities.Sorting
{
    public class PropertyComparer : DirectionalComparer
    {
        private Type elementType;
        public Type ElementType
        {
            get { return elementType; }
            set
            {
                // An unchanged value returns early, so PropertyName and the cached getter are
                // kept.
                if (elementType == value)
                    return;
                elementType = value;
                // The old name may not exist on the new type, so it is cleared, which also clears
                // property and method.
                PropertyName = null;
            }
        }

        private PropertyInfo property;
        private Func<object, object> method;
        private string propertyName;
        public string PropertyName
        {
            get { return propertyName; }
            set
            {
                if (propertyName == value)
                    return;
                propertyName = value;
                // A name not found on ElementType leaves property null, just as clearing the name
                // does. CompareInternal then returns 0.
                if (propertyName != null)
                    property = ElementType.GetProperty(value);
                else
                    property = null;
                // clean out getter method
                method = null;
            }
        }

        protected Func<object, object> Method
        {
            get
            {
                if (property == null)
                    return null;
                // The method field is passed by ref, so the helper can store the wrapper it builds
                // there.
                return MethodCacheAttributeHelpers.GenerateMethodWrapper(
                    ElementType,
                    ref method,
                    property.GetGetMethod());
            }
        }

        protected override int CompareInternal(object x, object y)
        {
            // With no property selected, every pair compares as equal.
            if (Method == null)
                return 0;
            // get the result of the member method for each object
            var lhs = method(x);
            var rhs = method(y);
            // compare the results using default IComparer
            return Comparer.Default.Compare(lhs, rhs);
        }

        public bool SetParameters(ICollectionView view, ListSortDirection? direction, string sortProperty)
        {
            var viewElementType = view.SourceCollection.GetElementType();
            // The three settings are reassigned only when at least one of them differs, and the
            // return value reports whether that happened.
            if (ElementType != viewElementType || PropertyName != sortProperty || SortDirection != direction)
            {
                // ElementType is assigned before PropertyName because its setter clears
                // PropertyName.
                ElementType = view.SourceCollection.GetElementType();
                PropertyName = sortProperty;
                SortDirection = direction;
                return true;
            }
            return false;
        }
    }

    public class PropertyComparer<TElementType> : PropertyComparer, IEqualityComparer<TElementType>
    {
        public PropertyComparer()
        {
            // The element type is fixed from the type argument, leaving only PropertyName to be
            // set.
            ElementType = typeof(TElementType);
        }

        bool IEqualityComparer<TElementType>.Equals(TElementType x, TElementType y)
        {
            // Compares the selected property values; without a selected property this falls back
            // to object.Equals(x, y).
            if (Method == null)
                return Equals(x, y);
            // Two null property values count as equal, because static object.Equals treats null
            // and null as equal.
            return Equals(Method(x), Method(y));
        }

        int IEqualityComparer<TElementType>.GetHashCode(TElementType obj)
        {
            // Without a selected property the object itself is hashed, matching Equals. A null
            // value hashes to 0.
            var value = Method == null ? obj : Method(obj);
            return value == null ? 0 : value.GetHashCode();
        }
    }
}
