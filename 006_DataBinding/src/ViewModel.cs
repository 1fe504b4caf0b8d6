/*
 * Replaces models with view models as they become ContentControl or ContentPresenter content. A
 * coerce callback on Content asks a factory, taken from an inherited attached property or from a
 * type registry, to wrap the value, and the result is given an owner up the visual tree. Changing
 * the factory recoerces existing content, and SelectedView mirrors a Selector's selection as its
 * container's coerced content.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DataBinding
{
    public static class ViewModel
    {
        /// <summary>
        /// Inherits down the element tree, so a factory set on a container applies to all content
        /// below it.
        /// </summary>
        public static readonly DependencyProperty FactoryProperty = DependencyProperty.RegisterAttached(
            "Factory",
            typeof(IViewModelFactory),
            typeof(ViewModel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, FactoryChanged));

        /// <summary>
        /// Maps a context or model type to a factory creator; a later registration for the same
        /// type replaces the earlier one.
        /// </summary>
        private static Dictionary<Type, Func<object, IViewModelOwnershipContext, IViewModelFactory>> registeredViewModelFactories =
            new Dictionary<Type, Func<object, IViewModelOwnershipContext, IViewModelFactory>>();

        /// <summary>
        /// Marks selectors whose SelectionChanged handler is already attached, so the handler is
        /// hooked only once.
        /// </summary>
        private static readonly DependencyProperty IsInitializedProperty =
            DependencyProperty.RegisterAttached(
                "IsInitialized", typeof(bool),
                typeof(ViewModel), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SelectedViewProperty =
            DependencyProperty.RegisterAttached("SelectedView", typeof(object), typeof(ViewModel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    CoerceValueCallback = CoerceSelectedView,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged 
                });

        /// <summary>
        /// Installs the content coercion on both element types before any member of this class is
        /// used.
        /// </summary>
        static ViewModel()
        {
            FilterPropertyForViewModel(ContentControl.ContentProperty, typeof(ContentControl));
            FilterPropertyForViewModel(ContentControl.ContentProperty, typeof(ContentPresenter));
        }

        static void FilterPropertyForViewModel(DependencyProperty property, Type type)
        {
            var metadata = property.GetMetadata(type);
            // Registered metadata is sealed, so its non-public Sealed flag is cleared through
            // reflection, the callback is set, and the flag is restored.
            metadata.GetType().GetProperty("Sealed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(metadata, false, null);
            metadata.CoerceValueCallback = (d, baseValue) => GetViewModelForModel(d, baseValue);
            metadata.GetType().GetProperty("Sealed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(metadata, true, null);
        }

        /// <summary>
        /// Non-UI elements, and values that no factory handles, pass through unchanged.
        /// </summary>
        private static object GetViewModelForModel(DependencyObject d, object baseValue)
        {
            var elem = d as UIElement;
            if (elem != null)
            {
                var viewModel = CreateViewModel(baseValue, DependencyObjectViewModelOwnershipContext.Get(elem));
                if (viewModel != null)
                    return viewModel;
            }

            return baseValue;
        }

        public static IViewModelFactory GetFactory(this DependencyObject obj)
        {
            return (IViewModelFactory)obj.GetValue(FactoryProperty);
        }

        public static void SetFactory(this DependencyObject obj, IViewModelFactory value)
        {
            obj.SetValue(FactoryProperty, value);
        }

        /// <summary>
        /// Runs on the element where the factory changes and on each descendant that inherits the
        /// new value.
        /// </summary>
        private static void FactoryChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var obj = sender as DependencyObject;
            // Coercing Content again runs the coerce callback, so the new factory takes effect.
            var content = obj.GetValue(ContentControl.ContentProperty);
            if (content != null)
                obj.CoerceValue(ContentControl.ContentProperty);
        }

        /// <summary>
        /// A fixed factory is wrapped in a creator that ignores both model and context.
        /// </summary>
        public static void RegisterViewModelFactory(Type type, IViewModelFactory factory)
        {
            registeredViewModelFactories[type] = (_, __) => factory;
        }

        public static void RegisterViewModelFactory(Type type, Func<object, IViewModelOwnershipContext, IViewModelFactory> factoryCreator)
        {
            registeredViewModelFactories[type] = factoryCreator;
        }

        /// <summary>
        /// Lookup order is the context's own factory, then a creator registered for the context's
        /// type, then one for the model's exact type; base types and interfaces are not searched.
        /// </summary>
        public static IViewModelFactory ResolveViewModelFactory(this object model, IViewModelOwnershipContext context)
        {
            // provided by the view
            var factory = default(IViewModelFactory);
            if (context != null)
                factory = context.GetFactory();
            if (factory != null)
                return factory;

            // registered factories
            Func<object, IViewModelOwnershipContext, IViewModelFactory> factoryCreator;
            // The context-type match wins because || short-circuits; when both are registered, the
            // model's creator is never called.
            if ((context != null && registeredViewModelFactories.TryGetValue(context.GetType(), out factoryCreator)) ||
                (model != null && registeredViewModelFactories.TryGetValue(model.GetType(), out factoryCreator)))
                return factoryCreator(model, context);

            return null;
        }

        /// <summary>
        /// Returns the new view model, the model itself when the factory says it already is one, or
        /// null when no factory resolves. Ownership is assigned only to owned results that have no
        /// owner yet, so an existing owner is kept.
        /// </summary>
        public static object CreateViewModel(this object model, IViewModelOwnershipContext view)
        {
            var factory = model.ResolveViewModelFactory(view);
            if (factory != null)
            {
                var result = model;
                if (!factory.IsViewModel(model, view))
                    result = factory.CreateViewModel(model, view);
                var owned = result as IOwnedObject;
                if (owned != null && owned.Owner == null)
                    view.AssignOwnership(owned);
                return result;
            }
            return null;
        }


        #region CurrentViewModel
        static bool GetIsInitialized(this Selector obj)
        {
            return (bool)obj.GetValue(IsInitializedProperty);
        }

        static void SetIsInitialized(this Selector obj, bool value)
        {
            obj.SetValue(IsInitializedProperty, value);
        }

        public static object GetSelectedView(this Selector obj)
        {
            return obj.GetValue(SelectedViewProperty);
        }

        public static void SetSelectedView(this Selector obj, object value)
        {
            obj.SetValue(SelectedViewProperty, value);
        }

        /// <summary>
        /// Coercion serves only as a hook to subscribe to SelectionChanged the first time a value
        /// is set; the value itself passes through unchanged.
        /// </summary>
        static object CoerceSelectedView(DependencyObject obj, object value)
        {
            var selector = obj as Selector;
            if (!GetIsInitialized(selector))
            {
                selector.SelectionChanged += s_SelectionChanged;
                SetIsInitialized(selector, true);
            }

            return value;
        }

        /// <summary>
        /// Because the property's default trigger is PropertyChanged, writing SelectedView pushes
        /// the selection to a two-way bound source immediately.
        /// </summary>
        static void s_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selector = sender as Selector;
            // Takes the container's Content, which holds the coerced view model, not the raw item;
            // the raw item is used while no container is generated.
            if (selector.SelectedIndex > -1)
            {
                var container = selector.ItemContainerGenerator.ContainerFromIndex(selector.SelectedIndex);
                SetSelectedView(selector, container != null ? container.GetValue(ContentControl.ContentProperty) : selector.SelectedItem);
            }
            else SetSelectedView(selector, null);
        }
        #endregion
    }
}
