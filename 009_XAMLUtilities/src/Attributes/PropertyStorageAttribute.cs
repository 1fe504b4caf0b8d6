/*
 * Defines attributes that plug behaviour into a property's get, set and invalidate handling. Each
 * attribute is bound to its declaring type and property through Initialize. After that it receives
 * UpdatePropertyValue when the value changes and InvalidateProperty when the property is
 * invalidated. When ImplementsGet is true, it also receives GetPropertyValue, which may supply or
 * replace the value being read. Many subclasses find helper methods on the declaring type by a
 * naming convention built from the property name, through MethodCacheAttributeHelpers, and keep
 * the resulting delegate in a field. The attach/detach family hooks listeners, keyed by EventKey,
 * onto the old and new values.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.IO;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.IO.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.Attributes
{
    #region class PropertyStorageAttribute
    /// <summary>
    /// AllowMultiple lets several storage behaviours stack on one property. Each derived class sets
    /// its own Priority in its constructor, which runs after this base constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public abstract class PropertyStorageAttribute : Attribute
    {
        #region constructor
        public PropertyStorageAttribute()
        {
            Priority = PropertyStoragePriority.Medium;
        }

        #endregion

        #region properties
        public PropertyStoragePriority Priority { get; set; }

        public PropertyUpdatePropertyData PropertyData { get; set; }

        public Type DeclaringType { get; set; }

        public string DeclaringPropertyName { get; set; }

        /// <summary>
        /// Binds the attribute to its property and must run before any member that reads
        /// DeclaringType, DeclaringProperty or DeclaringPropertyName, since those stay null until
        /// then. The parent argument is dereferenced, so it must not be null. The parameterless
        /// hook runs last, so overrides see all four values already set.
        /// </summary>
        public void Initialize(Type declaringType, PropertyUpdatePropertyData parent)
        {
            DeclaringType = declaringType;
            PropertyData = parent;
            DeclaringProperty = parent.Property;
            DeclaringPropertyName = parent.PropertyName;
            Initialize();
        }

        /// <summary>
        /// Subclass hook; EnsureDefaultValueAttribute uses it to look up its default-value getter
        /// once.
        /// </summary>
        protected virtual void Initialize() { }

        #endregion

        #region DeclaringProperty

        public PropertyInfo DeclaringProperty { get; set; }

        #endregion

        #region property value management

        /// <summary>
        /// By default a value change counts as an invalidation, passed on without a current-value
        /// getter.
        /// </summary>
        public virtual void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
            InvalidateProperty(owner, dataSource, null);
        }
        
        public virtual void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
        }

        /// <summary>
        /// Every subclass in this file that overrides GetPropertyValue also returns true here.
        /// </summary>
        public virtual bool ImplementsGet
        {
            get { return false; }
        }

        /// <summary>
        /// The base leaves value untouched and returns false. BaseEnsureValueAttribute returns true
        /// when it decided the value needed replacing.
        /// </summary>
        public virtual bool GetPropertyValue<T>(object owner, IDataSource dataSource, ref T value)
        {
            return false;
        }

        /// <summary>
        /// Reference equality keeps two instances with identical settings distinct.
        /// Attribute.Equals would otherwise compare their field values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        /// <summary>
        /// Equal references always give equal hash codes, so this stays consistent with the
        /// reference-based Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

    }

    #endregion

    #region class AttachToPropertyAttribute

    /// <summary>
    /// On each change, detaches from the old value and then attaches to the new one, skipping a
    /// side that is null. For example, replacing list A with null only detaches A.
    /// </summary>
    public abstract class AttachToPropertyAttribute : PropertyStorageAttribute
    {
        #region property value management

        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
            // For a non-nullable value type T both null checks always pass, so Attach and Detach
            // always run.
            if (oldValue != null)
                Detach(owner, dataSource, oldValue);
            if (newValue != null)
                Attach(owner, dataSource, newValue);
        }

        #endregion

        #region abstract Attach/Detach

        /// <summary>
        /// Called with the new, non-null value after any detach from the old value.
        /// </summary>
        protected abstract void Attach(object owner, IDataSource dataSource, object newValue);

        protected abstract void Detach(object owner, IDataSource dataSource, object oldValue);

        #endregion
    }

    #endregion

    #region AttachedListAttribute

    /// <summary>
    /// Keeps per-item hooks in step with a collection-valued property. When attached, it calls the
    /// owner's AttachTo{Property}(owner, item) for each current and later-added item, and
    /// DetachFrom{Property} for each removed item.
    /// </summary>
    public class AttachedListAttribute : AttachToPropertyAttribute
    {
        #region Weak

        public bool Weak { get; set; }

        #endregion

        #region Populated

        public bool Populated { get; set; }

        /// <summary>
        /// Lookup happens once, on first item use. Populated is set before the lookups, so a
        /// missing method is not searched for again. The delegates may stay null, which the item
        /// methods tolerate.
        /// </summary>
        private void Populate()
        {
            if (Populated)
                return;
            Populated = true;

            // For a property named Children this looks up "AttachToChildren" and, on the next
            // line, "DetachFromChildren", each with an object second parameter.
            MethodCacheAttributeHelpers.GetMethod<Action<object, object>>(DeclaringType, typeof(object), $"AttachTo{DeclaringPropertyName}",ref attachMethod);
            MethodCacheAttributeHelpers.GetMethod<Action<object, object>>(DeclaringType, typeof(object), $"DetachFrom{DeclaringPropertyName}",ref detachMethod);
        }

        #endregion

        #region Overrides of PropertyStorageAttribute

        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            // Only values raising INotifyCollectionChanged are tracked. Any other value, including
            // its items, is ignored.
            if (!(newValue is INotifyCollectionChanged asll))
                return;

            // The key holds this attribute, the owner, the collection and the weak flag in
            // positions 0–3, and CollectionChanged reads them back by those positions, so the
            // order must match there.
            asll.AddCollectionChangedListener(new EventKey(true, this, owner, asll, Weak.Box()),
                                                         CollectionChanged);

            // Existing items get the same treatment as items added later.
            var ill = newValue as System.Collections.IList;
            if (ill != null)
            foreach (var o in ill)
            {
                this.AttachToItem(o, owner, ill, Weak);
            }
        }

        /// <summary>
        /// Builds a key from the same four components as Attach, so the listener it registered can
        /// be removed, then detaches every current item.
        /// </summary>
        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
            var asll = oldValue as INotifyCollectionChanged;

            asll.RemoveCollectionChangedListener(new EventKey(true, this, owner, asll, Weak));

            var ill = oldValue as System.Collections.IList;
            if (ill != null)
            {
                foreach (var o in ill)
                {
                    this.DetachFromItem(o, owner, ill, Weak);
                }
            }
        }

        /// <summary>
        /// Static handler that takes all its context from the key. Only Add and Remove are handled,
        /// so Replace, Move and Reset leave the per-item hooks as they were.
        /// </summary>
        private static void CollectionChanged(object sender, EventKey key, NotifyCollectionChangedEventArgs e)
        {
            var func = key.GetValue<AttachedListAttribute>(0);
            var owner = key.GetValue<object>(1);
            var collection = key.GetValue<System.Collections.IList>(2);
            var weak = key.GetValue<bool>(3);

            if (e.Action == NotifyCollectionChangedAction.Remove)
                foreach (var o in e.OldItems)
                {
                    func.DetachFromItem(o, owner, collection, weak);
                }
            if (e.Action == NotifyCollectionChangedAction.Add)
                foreach (var o in e.NewItems)
                {
                    func.AttachToItem(o, owner, collection, weak);
                }

        }
        

        /// <summary>
        /// Virtual so subclasses can do their own per-item work with the collection and weak flag.
        /// The default ignores both and calls the convention method.
        /// </summary>
        protected virtual void AttachToItem(object newItem, object owner, System.Collections.IList collection, bool weak)
        {
            Populate();
            attachMethod?.Invoke(owner, newItem);
        }

        private Action<object, object> attachMethod;
        private Action<object, object> detachMethod;

        protected virtual void DetachFromItem(object oldItem, object owner, System.Collections.IList collection, bool weak)
        {
            Populate();
            detachMethod?.Invoke(owner, oldItem);
        }

        #endregion
    }

    #endregion

    #region class BaseEnsureValueAttribute

    /// <summary>
    /// Guarantees a value on read. When NeedsChange reports that the value must change (by default,
    /// when it is null), CreateValue builds one and writes it into the caller's value.
    /// </summary>
    public abstract class BaseEnsureValueAttribute : PropertyStorageAttribute
    {
        #region constructor

        public BaseEnsureValueAttribute()
        {
            Priority = PropertyStoragePriority.High;
        }

        #endregion

        #region Populated

        public bool Populated { get; set; }

        #endregion

        #region ImplementsGet

        public override bool ImplementsGet
        {
            get { return true; }
        }

        #endregion

        #region Overrides of PropertyStorageAttribute

        /// <summary>
        /// Returns true whenever NeedsChange is true, even if PopulateData left Populated false and
        /// no value was created. Otherwise it returns false with value untouched. Example: a null
        /// List&lt;int&gt; with the default behaviour yields a new List&lt;int&gt;() and true.
        /// </summary>
        public override bool GetPropertyValue<T>(object owner, IDataSource dataSource, ref T value)
        {
            if (NeedsChange(owner, dataSource, value))
            {
                if (!Populated)
                    PopulateData();
                if (Populated)
                    value = (T)CreateValue(owner);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor. It throws for
        /// interface or abstract property types.
        /// </summary>
        protected virtual object CreateValue(object owner)
        {
            return Activator.CreateInstance(DeclaringProperty.PropertyType);
        }

        protected virtual bool NeedsChange(object owner, IDataSource dataSource, object value)
        {
            return value == null;
        }

        /// <summary>
        /// Overrides must call this or set Populated themselves; otherwise GetPropertyValue never
        /// creates a value and retries population on every read.
        /// </summary>
        protected virtual void PopulateData()
        {
            Populated = true;
        }
        #endregion

    }

    #endregion

    /// <summary>
    /// When ContainsHeaderInfo is false and the owner is an IIndexable whose body is not loaded
    /// yet, asks the owning ModelRoot to load the body and then re-reads the property.
    /// </summary>
    public class BodyPropertyAttribute : PropertyStorageAttribute
    {
        #region Overrides of PropertyStorageAttribute

        public override bool ImplementsGet
        {
            get { return true; }
        }

        public bool ContainsHeaderInfo { get; set; }

        /// <summary>
        /// Always returns false, even after loading and replacing value.
        /// </summary>
        public override bool GetPropertyValue<T>(object owner, IDataSource dataSource, ref T value)
        {
            if (!ContainsHeaderInfo)
            {
                if (owner is IIndexable owi && !owi.IsBodyLoaded)
                {
                    var oo = owner as IOwnedObject;
                    if (oo.GetOwner<ModelRoot>() != null)
                        oo.GetOwner<ModelRoot>().LoadBody(owner);
                    // The property is re-read through reflection only when loading actually
                    // succeeded, so the caller gets what the load stored. Otherwise value stays as
                    // passed in.
                    if (owi.IsBodyLoaded)
                        value = (T)DeclaringProperty.GetValue(owner, null);
                }
            }

            return false;
        }

        #endregion
    }

    #region class CallMethodStorageAttribute

    /// <summary>
    /// Resolves and caches a method on the declaring type and stores the chosen name back into
    /// MethodName on first use. PassOldValue selects the shape: Action&lt;object, object&gt;, whose
    /// second parameter has the property's type, or Action&lt;object&gt;.
    /// </summary>
    public abstract class CallMethodStorageAttribute : PropertyStorageAttribute
    {
        #region MethodName

        public string MethodName { get; set; }

        #endregion

        #region PassOldValue

        public bool PassOldValue { get; set; }

        #endregion

        #region methods

        protected abstract string GetMethodName(object owner);

        /// <summary>
        /// One field caches either delegate shape. The as-casts below yield null when the cached
        /// shape does not match the requested one.
        /// </summary>
        private Delegate updateMethod;

        /// <summary>
        /// Called on every invocation. MethodName falls back to GetMethodName only while it is
        /// still null, so an explicitly set name wins.
        /// </summary>
        protected virtual Delegate GetUpdateMethod(object owner)
        {
            if (PassOldValue)
            {
                var method = updateMethod as Action<object, object>;
                MethodCacheAttributeHelpers.GetMethod<Action<object, object>>(DeclaringType, DeclaringProperty.PropertyType, MethodName ?? (MethodName = GetMethodName(owner)), ref method);
                updateMethod = method;
            }
            else
            {
                var method = updateMethod as Action<object>;
                MethodCacheAttributeHelpers.GetMethod<Action<object>>(DeclaringType, null, MethodName ?? (MethodName = GetMethodName(owner)), ref method);
                updateMethod = method;
            }
            return updateMethod;
        }

        #endregion
    }

    #endregion

    #region class CallOnChangedMethodAttribute

    /// <summary>
    /// Calls On{Property}Changed(owner) after a value change, or On{Property}Changed(owner,
    /// oldValue) when PassOldValue is set. Invalidation does nothing.
    /// </summary>
    public class CallOnChangedMethodAttribute : CallMethodStorageAttribute
    {
        #region Constructor

        public CallOnChangedMethodAttribute()
        {
            Priority = PropertyStoragePriority.Low;
        }

        #endregion

        #region Overrides of PropertyStorageAttribute

        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
            // BaseOwnedObject.Owner uses this with PassOldValue = true, which leads to
            // OnOwnerChanged(oldValue) receiving the previous owner.
            if (PassOldValue)
            {
                var method = GetUpdateMethod(owner) as Action<object, object>;
                method(owner, oldValue);
            }
            else
            {
                var method = GetUpdateMethod(owner) as Action<object>;
                method(owner);
            }
        }

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
        }

        protected override string GetMethodName(object owner)
        {
            return $"On{DeclaringPropertyName}Changed";
        }

        #endregion
    }

    #endregion

    #region class CallUpdateMethodAttribute

    /// <summary>
    /// Calls Update{Property}(owner) whenever the property is invalidated and ignores value
    /// changes, the reverse of CallOnChangedMethodAttribute.
    /// </summary>
    public class CallUpdateMethodAttribute : CallMethodStorageAttribute
    {

        #region Constructor

        public CallUpdateMethodAttribute()
        {
            Priority = PropertyStoragePriority.High;
        }

        #endregion

        #region Overrides of PropertyStorageAttribute

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            // The cast expects the one-argument shape that GetUpdateMethod produces when
            // PassOldValue is false.
            var method = (Action<object>) GetUpdateMethod(owner);
            method(owner);
        }

        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
        }

        protected override string GetMethodName(object owner)
        {
            return $"Update{DeclaringPropertyName}";
        }

        #endregion
    }

    #endregion


    #region EnsureDefaultValueAttribute

    /// <summary>
    /// On read, replaces default(T) with the result of GetDefault{Property}(owner) when the
    /// declaring type has that method, and with DefaultValue otherwise. Always returns false.
    /// </summary>
    public class EnsureDefaultValueAttribute : PropertyStorageAttribute
    {
        #region Overrides of PropertyStorageAttribute

        public override bool ImplementsGet
        {
            get { return true; }
        }

        private Func<object, object> defaultValueGetter;

        #region DefaultValue

        public object DefaultValue { get; set; }

        #endregion

        protected override void Initialize()
        {
            base.Initialize();

            // Resolved once, when the attribute is bound, unlike the lazy lookups used by other
            // attributes here.
            MethodCacheAttributeHelpers.GetMethod<Func<object, object>>(DeclaringType, null, "GetDefault" + DeclaringPropertyName, ref defaultValueGetter);
        }

        public override bool GetPropertyValue<T>(object owner, IDataSource dataSource, ref T value)
        {
            // An int property holding 0 counts as unset here, so an explicit 0 is also replaced.
            if (Equals(value, default(T)))
            {
                if (defaultValueGetter != null)
                    value = (T) defaultValueGetter.Invoke(owner);
                else
                    value = (T) DefaultValue;
            }
            return false;
        }

        #endregion
    }

    #endregion

    #region DependentPropertyAttribute

    /// <summary>
    /// Invalidating the annotated property also invalidates property Name on
    /// DependentDeclaringType, or on the owner's runtime type when that is not set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class DependentPropertyAttribute : PropertyStorageAttribute
    {
        public DependentPropertyAttribute() { }
        public DependentPropertyAttribute(string name) { Name = name; }

        #region DependentDeclaringType

        public Type DependentDeclaringType { get; set; }

        #endregion

        #region Name

        public string Name { get; set; }

        #endregion

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            // Resolved on first invalidation and cached per attribute instance. When
            // DependentDeclaringType is null, the first owner's type decides the target for all
            // later owners.
            if (dependentPropertyData == null)
                dependentPropertyData = PropertyUpdateData.GetPropertyUpdateData(DependentDeclaringType ?? owner.GetType(),
                    Name);
            dependentPropertyData.InvalidateProperty(dataSource);
        }

        private PropertyUpdatePropertyData dependentPropertyData;
    }

    #endregion

    #region class InvalidateOnPropertyChangeAttribute

    /// <summary>
    /// While the property holds an INotifyPropertyChanged value, listens for PropertyName changes
    /// on it and invalidates the declaring property for the owner each time.
    /// </summary>
    public class InvalidateOnPropertyChangeAttribute : AttachToPropertyAttribute
    {
        #region Constructor
        public InvalidateOnPropertyChangeAttribute()
        {
            Weak = false;
            PropertyName = string.Empty;
        }

        #endregion

        #region Weak

        public bool Weak { get; set; }

        #endregion

        #region PropertyName

        public string PropertyName { get; set; }

        #endregion
        
        #region Overrides of PropertyStorageAttribute

        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            var npc = newValue as INotifyPropertyChanged;
            npc.AddPropertyChangedListener(GetListenerKey(owner), PropertyName, AttachedCollectionChangedListener);
        }

        private void AttachedCollectionChangedListener(object sender, EventKey key, PropertyChangedEventArgs e)
        {
            // The data source is looked up from the owner stored in the key, not captured, so one
            // handler serves every owner.
            PropertyData.InvalidateProperty(GetDataSourceFromKey(key));
        }

        /// <summary>
        /// The key is weak when Weak is set, unless the property's OwnedAttribute exists and is
        /// strong. The owner sits in position 0, which GetDataSourceFromKey reads.
        /// </summary>
        private EventKey GetListenerKey(object owner)
        {
            var weak = Weak;
            if (PropertyData.OwnedAttribute != null && !PropertyData.OwnedAttribute.Weak)
                weak = false;
            return new EventKey(weak, owner, this, PropertyName);
        }

        private static IDataSource GetDataSourceFromKey(EventKey key)
        {
            return PropertyUpdateData.GetDataSource(key.GetValue<object>(0));
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
            var npc = oldValue as INotifyPropertyChanged;
            npc.RemovePropertyChangedListener(GetListenerKey(owner), PropertyName);
        }

        #endregion
    }

    #endregion

    #region LazyAttribute

    /// <summary>
    /// Lets the declaring type supply Create{Property}(owner) to build the value and
    /// {Property}NeedsChange(owner) to decide when to rebuild it. Custom names can override both
    /// conventions.
    /// </summary>
    public class LazyAttribute : BaseEnsureValueAttribute
    {
        #region CreateMethodName

        public string CreateMethodName { get; set; }

        #endregion

        #region NeedsChangeMethodName

        public string NeedsChangeMethodName { get; set; }

        #endregion

        private Func<object, object> createMethod;

        private Func<object, bool> needsChangeMethod;

        /// <summary>
        /// Defaults the two names only if unset, resolves both delegates, and then marks the data
        /// populated.
        /// </summary>
        protected override void PopulateData()
        {
            if (CreateMethodName == null)
                CreateMethodName = $"Create{DeclaringPropertyName}";
            MethodCacheAttributeHelpers.GetMethod<Func<object, object>>(DeclaringType, null, CreateMethodName, ref createMethod);
            if (NeedsChangeMethodName == null)
                NeedsChangeMethodName = $"{DeclaringPropertyName}NeedsChange";
            MethodCacheAttributeHelpers.GetMethod<Func<object, bool>>(DeclaringType, null,
                NeedsChangeMethodName, ref needsChangeMethod);
            base.PopulateData();
        }

        #region Overrides of EnsureValueAttribute

        /// <summary>
        /// GetPropertyValue calls NeedsChange before PopulateData, so the custom method takes
        /// effect only after a read that found the value null under the base rule.
        /// </summary>
        protected override bool NeedsChange(object owner, IDataSource dataSource, object value)
        {
            if (needsChangeMethod != null)
                return needsChangeMethod(owner);
            return base.NeedsChange(owner, dataSource, value);
        }

        protected override object CreateValue(object owner)
        {
            if (createMethod != null)
                return createMethod(owner);
            return base.CreateValue(owner);
        }

        #endregion
    }

    #endregion

    #region ListenForCollectionChangedAttribute

    /// <summary>
    /// Forwards collection changes of the property's value to the owner's method
    /// {Property}_CollectionChanged(owner, e), or to MethodName when it is set.
    /// </summary>
    public class ListenForCollectionChangedAttribute : AttachToPropertyAttribute
    {
        #region Constructor
        public ListenForCollectionChangedAttribute()
        {
            Weak = false;
        }

        #endregion

        #region Weak

        public bool Weak { get; set; }

        #endregion

        private EventKey GetListeningKey(object owner)
        {
            return new EventKey(Weak, owner, this);
        }

        private static ListenForCollectionChangedAttribute GetThisFromKey(EventKey key)
        {
            return key.GetValue<ListenForCollectionChangedAttribute>(1);
        }

        private static object GetOwnerFromKey(EventKey key)
        {
            return key.GetValue<object>(0);
        }

        #region MethodName

        public string MethodName { get; set; }

        #endregion

        private Action<object, NotifyCollectionChangedEventArgs> collectionChangedMethod;

        #region Overrides of PropertyStorageAttribute

        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            (newValue as INotifyCollectionChanged)?.AddCollectionChangedListener(
                GetListeningKey(owner), GetAttachedCollectionChangedListener(MethodName ?? (MethodName = $"{DeclaringPropertyName}_CollectionChanged")));
        }

        /// <summary>
        /// The handler finds its attribute in key position 1 and the owner in position 0. It
        /// resolves the method on the first event and caches it in that attribute's field.
        /// methodName is fixed at attach time.
        /// </summary>
        private static EventListenerHandler<NotifyCollectionChangedEventArgs> GetAttachedCollectionChangedListener(string methodName)
        {
            return (s, key, e) =>
            {
                var func = GetThisFromKey(key);

                var method = MethodCacheAttributeHelpers.GetMethod<Action<object, NotifyCollectionChangedEventArgs>>(func.DeclaringType, typeof(NotifyCollectionChangedEventArgs), methodName, ref func.collectionChangedMethod);
                method(GetOwnerFromKey(key), e);
            };
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
            (oldValue as INotifyCollectionChanged)?.RemoveCollectionChangedListener(GetListeningKey(owner));
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Plain metadata naming a model root type and list name; it carries no behaviour of its own.
    /// </summary>
    public class ModelRootAttribute : Attribute
    {
        public Type ModelRootType { get; set; }

        public string ListName { get; set; }

        public ModelRootAttribute(Type modelRootType)
        {
            ModelRootType = modelRootType;
        }
    }

    #region NameObjectAttribute

    /// <summary>
    /// Names each assigned value after Name, or after the property when Name is empty. It runs at
    /// Initialization priority and leaves the old value's name untouched on detach.
    /// </summary>
    public class NameObjectAttribute : AttachToPropertyAttribute
    {
        #region Constructor

        public NameObjectAttribute(string name)
        {
            Name = name;
            Priority = PropertyStoragePriority.Initialization;
        }

        public NameObjectAttribute() : this(string.Empty) {}

        #endregion

        #region Name

        public string Name { get; set; }

        #endregion

        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            newValue.SetName(string.IsNullOrEmpty(Name) ? DeclaringPropertyName : Name);
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
        }
    }

    #endregion

    #region OwnedObjectAttribute

    /// <summary>
    /// Makes the declaring object the owner of IOwnedObject values assigned to the property.
    /// </summary>
    public class OwnedObjectAttribute : AttachToPropertyAttribute
    {
        #region constructor

        public OwnedObjectAttribute()
        {
            Priority = PropertyStoragePriority.High;
        }

        #endregion

        #region Weak

        public bool Weak { get; set; }

        #endregion

        #region Overrides of PropertyStorageAttribute

        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            newValue.ActOnNotNull<IOwnedObject>(obj =>
            {
                // With Weak set, an existing owner is kept. For example, an object already owned
                // by A and assigned into B's property stays owned by A.
                if (Weak)
                    obj.Owner = obj.Owner == null ? owner : obj.Owner;
                else
                    obj.Owner = owner;
            });
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
            // Clears the owner only when it still points to this owner, so a value already taken
            // over by another owner keeps that new owner.
            var o = oldValue as IOwnedObject;
            if (o != null)
                if (o.Owner == owner)
                    o.Owner = null;
        }

        #endregion
    }
    #endregion

    /// <summary>
    /// On invalidation, asks the owner's parent list, if it is an IObservableList, to refresh the
    /// owner's entry.
    /// </summary>
    public class RefreshListPropertyStorageAttribute : PropertyStorageAttribute
    {
        #region Overrides of PropertyStorageAttribute

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            var ooi = owner as IListedObject;
            if (ooi != null && ooi.ParentList != null)
            {
                var oml = ooi.ParentList as IObservableList;
                oml?.RefreshItem(owner);
            }
        }

        #endregion
    }

    #region SerializeAttribute

    /// <summary>
    /// Metadata for serialization; by default both body and header modes are active.
    /// </summary>
    public class SerializeAttribute : Attribute
    {
        public SerializeAttribute()
        {
            Modes = SerializationMode.HandleBody | SerializationMode.HandleHeader;
        }

        public bool IsModeActive(SerializationMode mode)
        {
            // True when any requested bit is set. For example, asking for HandleBody |
            // HandleHeader is true even if only HandleBody is active.
            return (Modes & mode) != 0;
        }

        public SerializationMode Modes { get; set; }

        public bool CallShouldSerialize { get; set; }

        public int Order { get; set; }
    }

    #endregion

    #region SettingProperty

    /// <summary>
    /// Backs the property with an ApplicationSettingsBase entry keyed by the property name,
    /// prefixed with SettingName for ISettingsObject owners. Missing entries are created at run
    /// time, and every write saves at once.
    /// </summary>
    public class SettingProperty : TranslatorBaseAttribute
    {
        #region SettingsType

        public Type SettingsType { get; set; }


        private System.Configuration.ApplicationSettingsBase settings;

        /// <summary>
        /// Fetched from SettingsPool on first access and kept afterwards.
        /// </summary>
        public System.Configuration.ApplicationSettingsBase Settings
        {
            get
            {
                if (settings == null)
                    settings = SettingsPool.GetSettings(SettingsType);
                return settings;
            }
        }

        #endregion

        #region Overrides of PropertyStorageAttribute

        public override bool ImplementsGet
        {
            get { return true; }
        }

        /// <summary>
        /// Always overwrites the incoming value with the stored setting and returns false.
        /// </summary>
        public override bool GetPropertyValue<T>(object owner, IDataSource dataSource, ref T value)
        {
            var setting = EnsureSettingsProperty(owner);

            value = (T) Settings[setting];
            return false;
        }

        private string EnsureSettingsProperty(object owner)
        {
            var setting = DeclaringPropertyName;
            if (owner is ISettingsObject)
                setting = $"{((ISettingsObject)owner).SettingName}.{setting}";
            if (setting != null && Settings.Properties[setting] == null)
            {
                object defaultValue = null;
                // Value types default to their zero instance (for example 0 for int); reference
                // types default to null.
                if (DeclaringProperty.PropertyType.IsValueType)
                    defaultValue = Activator.CreateInstance(DeclaringProperty.PropertyType);

                // Reads the settings field directly, which is filled by the Settings getter call
                // just above, so that call must come first. First() throws
                // InvalidOperationException when the settings have no provider.
                Settings.Properties.Add(new System.Configuration.SettingsProperty(setting, DeclaringProperty.PropertyType, settings.Providers.OfType<System.Configuration.SettingsProvider>().First(), false, defaultValue, System.Configuration.SettingsSerializeAs.Xml, new System.Configuration.SettingsAttributeDictionary { { typeof(System.Configuration.UserScopedSettingAttribute), new System.Configuration.UserScopedSettingAttribute() } }, false, false));
            }
            return setting;
        }

        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
            var setting = EnsureSettingsProperty(owner);
            if (setting != null)
            {
                Settings[setting] = newValue;
                // Saving on each write persists every assignment immediately.
                Settings.Save();
            }
        }

        #endregion
    }

    #endregion

    #region SubstituteDefaultValueAttribute

    /// <summary>
    /// Turns an assigned sentinel into default(T). For example, SentinelValue = -1 on an int
    /// property stores 0 when -1 is assigned.
    /// </summary>
    public class SubstituteDefaultValueAttribute : TranslatorBaseAttribute
    {
        #region SentinelValue

        public object SentinelValue { get; set; }

        #endregion

        #region Overrides of AttachToPropertyAttribute

        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
            // Compares boxed values with Object.Equals, so a boxed int -1 does not match a long
            // -1L sentinel.
            if (Equals(newValue, SentinelValue))
                newValue = default(T);
        }

        #endregion
    }

    #endregion
}
