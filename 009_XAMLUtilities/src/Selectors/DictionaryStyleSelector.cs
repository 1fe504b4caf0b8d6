/*
 * Picks a style from a resource dictionary keyed by Type. A null item uses NullTemplateKey.
 * Otherwise the item's type is tried first, then its base types, stopping before object. No match
 * returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace XAMLUtilities.Selectors
{
    public class DictionaryStyleSelector : StyleSelector
    {
        public static ResourceKey NullTemplateKey = new ComponentResourceKey(typeof(DictionaryStyleSelector), 0);

        private static Type StopSearchValue = typeof (object);


        /// <summary>
        /// Setting Source replaces Dictionary with a new dictionary loaded from that Uri, while the
        /// getter reads the current Dictionary's Source.
        /// </summary>
        public Uri Source { get { return Dictionary.Source; } set { Dictionary = new ResourceDictionary { Source = value }; } }

        public ResourceDictionary Dictionary { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item == null)
                return Dictionary[NullTemplateKey] as Style;

            // go up the type chain until a match is found
            var type = item.GetType();
            while (type != StopSearchValue)
            {
                var template = Dictionary[type] as Style;
                if (template != null)
                    return template;

                // A closed generic type is next tried as its open definition before moving to its
                // base type. For List<int> the lookups are List<int>, then List<>, then the loop
                // stops at object.
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                    type = type.GetGenericTypeDefinition();
                else
                    type = type.BaseType;
            }

            return null;
        }
    }
}
