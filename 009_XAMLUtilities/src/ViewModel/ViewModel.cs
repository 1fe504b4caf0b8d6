/*
 * Turns models into view models for WPF content. The static constructor installs a coerce callback
 * on ContentControl.Content for ContentControl and ContentPresenter, so assigned content runs
 * through CreateViewModel. There a factory comes from the ownership context or from a registry
 * keyed by exact type, keeps or wraps the model, and the result gets an owner. The inherited
 * Factory property re-coerces content when it changes. SelectedView publishes a selector's
 * selected content, and HonoraryViewModel and Model keep a wrapper's Model in step with the
 * element.
 */
using System;
using System.Collections.Generic;
using XAMLUtilities.ViewModel.Interfaces;
using System.Windows;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using XAMLUtilities.State.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public static class ViewModel
    {
        /// <summary>
        /// The property is inherited, so setting it on an ancestor reaches all descendants, and
        /// FactoryChanged runs on each one whose effective value changes.
        /// </summary>
        public static readonly DependencyProperty FactoryProperty = DependencyProperty.RegisterAttached("Factory", typeof(IViewModelFactory), typeof(ViewModel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, FactoryChanged));

        /// <summary>
        /// Keyed by exact runtime type. Registering a type again replaces its creator, and entries
        /// are never removed.
        /// </summary>
        static Dictionary<Type, Func<object, IViewModelOwnershipContext, IViewModelFactory>> registeredViewModelFactories = new Dictionary<Type, Func<object, IViewModelOwnershipContext, IViewModelFactory>>();

        static readonly DependencyProperty IsInitializedProperty = DependencyProperty.RegisterAttached("IsInitialized", typeof(bool), typeof(ViewModel), new UIPropertyMetadata(false));

        /// <summary>
        /// Two-way with a PropertyChanged trigger, so each selection update reaches a bound source
        /// at once; the coerce callback is what attaches the selection handler.
        /// </summary>
        public static readonly DependencyProperty SelectedViewProperty = DependencyProperty.RegisterAttached("SelectedView", typeof(object), typeof(ViewModel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) { CoerceValueCallback = CoerceSelectedView, DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty HonoraryViewModelProperty = DependencyProperty.RegisterAttached("HonoraryViewModel", typeof(IWrapperViewModel), typeof(ViewModel), new UIPropertyMetadata(null, HonoraryViewModelChanged));

        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached("Model", typeof(object), typeof(ViewModel), new UIPropertyMetadata(null, ModelChanged));

        /// <summary>
        /// Runs before the class is first used, so content coercion is active only from then on.
        /// </summary>
        static ViewModel()
        {
            FilterPropertyForViewModel(ContentControl.ContentProperty, typeof(ContentControl));
            FilterPropertyForViewModel(ContentControl.ContentProperty, typeof(ContentPresenter));
        }

        /// <summary>
        /// WPF rejects changes to sealed metadata, so the non-public Sealed flag is cleared by
        /// reflection, the coerce callback is replaced, and the flag is restored.
        /// </summary>
        static void FilterPropertyForViewModel(DependencyProperty property, Type type)
        {
            PropertyMetadata metaData = property.GetMetadata(type);
            metaData.GetType().GetProperty("Sealed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(metaData, false, null);
                metaData.CoerceValueCallback = (d, baseValue) =>
                    {
                        return GetViewModelForModel(d, baseValue);
                    };

            metaData.GetType().GetProperty("Sealed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
    .SetValue(metaData, true, null);
        }

        /// <summary>
        /// Content on elements that are not UIElements is kept as it is. So is content for which no
        /// factory resolves, because CreateViewModel then returns null.
        /// </summary>
        static object GetViewModelForModel(DependencyObject d, object baseValue)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                return baseValue.CreateViewModel(DependencyObjectViewModelOwnershipContext.Get(element)) ?? baseValue;
            }
            return baseValue;
        }

        #region Factory

        public static IViewModelFactory GetFactory(this DependencyObject obj)
        {
            return (IViewModelFactory)obj.GetValue(FactoryProperty);
        }

        public static void SetFactory(this DependencyObject obj, IViewModelFactory value)
        {
            obj.SetValue(FactoryProperty, value);
        }

        /// <summary>
        /// CoerceValue starts again from the raw base content, not the earlier view model, so the
        /// new factory builds from the original model. Elements without content are skipped.
        /// </summary>
        private static void FactoryChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            object content = obj.GetValue(ContentControl.ContentProperty);
            if (content != null)
            {
                obj.CoerceValue(ContentControl.ContentProperty);
            }
        }

        public static void RegisterViewModelFactory(Type type, IViewModelFactory factory)
        {
            registeredViewModelFactories[type] = (a,b) => factory;
        }

        public static void RegisterViewModelFactory(Type type, Func<object, IViewModelOwnershipContext, IViewModelFactory> factoryCreator)
        {
            registeredViewModelFactories[type] = factoryCreator;
        }

        /// <summary>
        /// Lookup order is the context's own factory, then a creator registered for the context's
        /// type, then one registered for the model's type, else null.
        /// </summary>
        public static IViewModelFactory ResolveViewModelFactory(this object model, IViewModelOwnershipContext context)
        {
            IViewModelFactory factory = null;

            if (context != null)
            {
                factory = context.GetFactory();
            }

            if (factory != null)
            {
                return factory;
            }

            Func<object, IViewModelOwnershipContext , IViewModelFactory> creator;
            // The model's type is consulted only when the context is null or unregistered. Lookups
            // use exact types, so registrations for a base class or interface do not match.
            if ((context != null && registeredViewModelFactories.TryGetValue(context.GetType(), out creator)) ||
                (model != null && registeredViewModelFactories.TryGetValue(model.GetType(), out creator)))
            {
                return creator(model, context);
            }

            return null;
        }

        public static object GetDisplayObject(this object model, object view)
        {
            return model.GetDisplayObject(view, null);
        }

        /// <summary>
        /// Falls back to the model when no factory resolves. ViewID is set on any IViewModel
        /// result, including a model passed through unchanged, so the two-argument overload sets it
        /// to null.
        /// </summary>
        public static object GetDisplayObject(this object model, object view, string viewID)
        {
            object viewmodel = model.CreateViewModel(view) ?? model;
            if (viewmodel != null)
            {
                IViewModel vm = viewmodel as IViewModel;
                if (vm != null)
                {
                    vm.ViewID = viewID;
                }
            }
            return viewmodel;
        }

        /// <summary>
        /// The view doubles as the ownership context when it implements IViewModelOwnershipContext.
        /// A null result means no factory resolved, and callers then keep the model.
        /// </summary>
        public static object CreateViewModel(this object model, object view)
        {
            IViewModelOwnershipContext context = view as IViewModelOwnershipContext;

            IViewModelFactory factory = model.ResolveViewModelFactory(context);
            if (factory != null)
            {
                object viewModel = model;
                if(!factory.IsViewModel(model, context))
                {
                    viewModel = factory.CreateViewModel(model,context);
                }

                IOwnedObject owned = viewModel as IOwnedObject;
                // An existing owner is kept. Otherwise the context assigns one, or, when there is
                // no context, the view itself becomes the owner.
                if (owned != null && owned.Owner == null)
                {
                    if (context != null)
                    {
                        context.AssignOwnership(owned);
                    }
                    else
                    {
                        owned.Owner = view;
                    }
                }
                return viewModel;
            }
            return null;
        }

        #endregion


        #region SelectedView-Property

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
        /// Returns the value unchanged. Coercion runs on every set, including the handler's own
        /// SetSelectedView calls, so the IsInitialized flag keeps SelectionChanged subscribed only
        /// once.
        /// </summary>
        private static object CoerceSelectedView(DependencyObject obj, object value)
        {
            var selector = obj as Selector;

            if (!selector.GetIsInitialized())
            {
                selector.SelectionChanged += new SelectionChangedEventHandler(s_SelectionChanged);
                selector.SetIsInitialized(true);
            }

            return value;
        }

        private static void s_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Selector selector = sender as Selector;
            // A SelectedIndex of -1 means nothing is selected, so SelectedView is cleared.
            if (selector.SelectedIndex > -1)
            {
                // Reads the container's Content, so the coerced view model is published rather
                // than the raw item; the raw item is used while no container is generated.
                DependencyObject container = selector.ItemContainerGenerator.ContainerFromIndex(selector.SelectedIndex);
                selector.SetSelectedView(container != null ? container.GetValue(ContentControl.ContentProperty) : selector.SelectedItem);
            }
            else
            {
                selector.SetSelectedView(null);
            }
        }

        #endregion

        #region HonoaryViewModel

        public static IWrapperViewModel GetHonoraryViewModel(DependencyObject obj)
        {
            return (IWrapperViewModel)obj.GetValue(HonoraryViewModelProperty);
        }

        public static void SetHonoraryViewModel(DependencyObject obj, IWrapperViewModel value)
        {
            obj.SetValue(HonoraryViewModelProperty, value);
        }

        /// <summary>
        /// Runs after the new value is stored, so ModelChanged feeds the new wrapper; the old
        /// wrapper's Model is cleared first.
        /// </summary>
        private static void HonoraryViewModelChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IWrapperViewModel vm = e.OldValue as IWrapperViewModel;
            if (vm != null)
            {
                vm.Model = null;
            }
            ModelChanged(sender, e);
        }

        #endregion

        #region Model

        public static object GetModel(DependencyObject obj)
        {
            return obj.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject obj, object value)
        {
            obj.SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Passes the element's Model to its honorary wrapper, if one is set, or passes the element
        /// itself when Model is null.
        /// </summary>
        private static void ModelChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            IWrapperViewModel honoraryViewModel = GetHonoraryViewModel(obj);
            if (honoraryViewModel != null)
            {
                honoraryViewModel.Model = GetModel(obj) ?? obj;
            }
        }
        #endregion

        /// <summary>
        /// Walks the Model chain and tests only wrappers. Example: A wraps B, which wraps plain
        /// model C. From A with includeSelf false the walk starts at B, so FindModel&lt;B&gt;
        /// returns B, FindModel&lt;A&gt; returns default, and C is never returned.
        /// </summary>
        public static TModelType FindModel<TModelType>(this IWrapperViewModel owner, bool includeSelf)
        {
            if(!includeSelf)
            {
                owner = owner.Model as IWrapperViewModel;
            }
            while (owner != null)
            {
                if (owner is TModelType)
                {
                    return (TModelType)owner;
                }
                else
                {
                    owner = owner.Model as IWrapperViewModel;
                }
            }
            return default(TModelType);
        }

        /// <summary>
        /// Returns the deepest wrapper, the one whose Model is not itself a wrapper; for A wrapping
        /// B wrapping plain C, the result is B. Owner must not be null.
        /// </summary>
        public static IWrapperViewModel FindBottomModel(this IWrapperViewModel owner)
        {
            while (owner.Model is IWrapperViewModel)
            {
                owner = owner.Model as IWrapperViewModel;
            }
            return owner;
        }

        /// <summary>
        /// Follows the CurrentState links and returns the first state of the requested type, or
        /// null when the chain ends.
        /// </summary>
        public static TStateType FindCurrentState<TStateType>(this IHaveState topLevel) where TStateType : class
        {
            while (topLevel != null)
            {
                if (topLevel is TStateType)
                {
                    return topLevel as TStateType;
                }
                else
                {
                    topLevel = topLevel.CurrentState as IHaveState;
                }
            }

            return default(TStateType);
        }
    }
}
