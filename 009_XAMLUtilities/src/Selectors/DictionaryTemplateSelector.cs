using System;
using System.Windows;
using System.Windows.Controls;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.Selectors
{
    public class DictionaryTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Resource keys for the null-item template and the last-resort template. Both are looked
        /// up only in Dictionary.
        /// </summary>
        public static ResourceKey NullTemplateKey = new ComponentResourceKey(typeof(DictionaryTemplateSelector), 0);
        public static ResourceKey DefaultTemplateKey = new ComponentResourceKey(typeof(DictionaryTemplateSelector), 1);

        private static Type StopSearchValue = typeof (object);

        public Uri Source { get { return Dictionary.Source; } set { Dictionary = new ResourceDictionary { Source = value }; } }

        public ResourceDictionary Dictionary { get; set; }


        /// <summary>
        /// Lookup order is null key, a ResourceKey item, the best ViewKey match, the class chain,
        /// interfaces, and finally the default.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // if it's null, return the Null template
            if (item == null)
                return Dictionary[NullTemplateKey] as DataTemplate;

            // if it's a ResourceKey, just do the look up.
            var key = item as ResourceKey;
            if (key != null)
                return Dictionary[key] as DataTemplate;

            var me = item as IViewModel;
            // if the item is an IViewModel, then check for ViewKey matches
            if (me != null && me.ViewID != null)
            {
                // look up the ViewKey
                var viewKey = new ViewKey(me);
                ViewKey usedViewKey = null;
                DataTemplate usedDataTemplate = null;
                // iterate thru the resources
                foreach (System.Collections.DictionaryEntry entry in Dictionary)
                {
                    // ViewKey.Equals decides the match. Among matches the key with more Keys wins,
                    // and on a tie the first one enumerated is kept.
                    var resourceViewKey = entry.Key as ViewKey;
                    // if the key is a ViewKey
                    if (resourceViewKey != null)
                    {
                        // does the key match the criteria
                        if (resourceViewKey.Equals(viewKey))
                        {
                            // if this the first match so far or the new key
                            // is a better match return the resource
                            if (usedViewKey == null || usedViewKey.Keys.Length < resourceViewKey.Keys.Length)
                            {
                                usedViewKey = resourceViewKey;
                                // A matching entry whose value is not a DataTemplate still becomes
                                // the chosen key, and leaves the result null.
                                usedDataTemplate = entry.Value as DataTemplate;
                            }
                        }
                        
                    }
                }
                if (usedDataTemplate != null)
                    return usedDataTemplate;
            }
            // go up the type chain until a match is found
            var type = item.GetType();
            while (type != StopSearchValue)
            {
                // Closed generic, open definition, then base type, stopping before object, the
                // same walk as DictionaryStyleSelector.
                var template = Dictionary[new DataTemplateKey(type)] as DataTemplate;
                if (template != null)
                    return template;

                if( type.IsGenericType && !type.IsGenericTypeDefinition)
                    type = type.GetGenericTypeDefinition();
                else
                    type = type.BaseType;
            }

            // check all interfaces that the item must implement
            foreach (var inter in item.GetType().GetInterfaces())
            {
                var template = Dictionary[new DataTemplateKey(inter)] as DataTemplate;
                if (template != null)
                    return template;
                // if it's a generic interface, check the generic for a match
                if (inter.IsGenericType && !inter.IsGenericTypeDefinition)
                {
                    template = Dictionary[new DataTemplateKey(inter.GetGenericTypeDefinition())] as DataTemplate;
                    if (template != null)
                        return template;
                }
            }

            // if everything failed, just return the default template
            return Dictionary[DefaultTemplateKey] as DataTemplate;
        }
    }

}
