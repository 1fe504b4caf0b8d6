/*
 * Watches a property's value for PropertyChanged on its data source and calls a method, found by
 * name, on the declaring type. Attach registers one listener under an EventKey that holds the
 * owner and this attribute. It then calls the method straight away, and the listener reads both
 * back out of the key when the event fires. Detach removes the listener using a key built the same
 * way. MethodCacheAttributeHelpers finds the method by reflection and compiles a delegate for it
 * once, storing it in a field passed by reference.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Reflection.Emit;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.Attributes
{
	public class ListenForPropertyChangedAttribute : AttachToPropertyAttribute
	{
        /// <summary>
        /// Compiled delegate for the changed method. It is filled on the first call and reused
        /// after that, so changing MethodName afterwards has no effect.
        /// </summary>
        Action<object, PropertyChangedEventArgs> propertyChangedMethod;

        public ListenForPropertyChangedAttribute() : this(string.Empty) { }
		public ListenForPropertyChangedAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
            Weak = false;
        }
		public string PropertyName {get;set;}
		public string MethodName {get;set;}
        public bool Weak { get; set; }

        /// <summary>
        /// Registers the listener on the new value's data source first, then calls the changed
        /// method once, so the owner handles the current value as well as later changes.
        /// </summary>
        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            var newDataSource = newValue.GetDataSource();

            WeakEventHelpers.AddPropertyChangedListener(newDataSource, GetListeningKey(owner), PropertyName ?? string.Empty, GetAttachedValuePropertyChangedListener());

            InvokeChangedMethod(owner, new PropertyChangedEventArgs(PropertyName ?? string.Empty));
        }

        private static EventListenerHandler<PropertyChangedEventArgs> ev;
        private static EventListenerHandler<PropertyChangedEventArgs> GetAttachedValuePropertyChangedListener()
        {
            // The lambda captures nothing. The attribute and owner it needs travel inside the
            // event key.
            EventListenerHandler<PropertyChangedEventArgs> onValueChanged = (sender, key, e)=>
            {
                // Indexes 0 and 1 match the order (owner, this) in which GetListeningKey passes
                // its values after Weak; reordering those arguments breaks both lookups.
                var listen = key.GetValue<ListenForPropertyChangedAttribute>(1);
                var owner = GetOwnerFromKey(key);
                listen.InvokeChangedMethod(owner, e);
            };
            return onValueChanged;
        }

        private EventKey GetListeningKey(object owner)
        {
            return new EventKey(Weak, owner, this, PropertyName ?? string.Empty);
        }

        private static object GetOwnerFromKey(EventKey key)
        {
            return key.GetValue<object>(0);
        }

        private void InvokeChangedMethod(object sender, PropertyChangedEventArgs e)
        {
            // With no MethodName set, the name is built from the declaring property and the
            // watched path, with dots turned into underscores: "Model" and "Name.Length" give
            // "Model_Name_LengthChanged". The built name is kept in MethodName.
            if (MethodName == null)
            {
                MethodName = string.Format("{0}_{1}Changed", DeclaringPropertyName, PropertyName.Replace('.', '_'));
            }

            // A null parameter type makes the lookup prefer a parameterless method. The delegate
            // still takes (sender, e) and uses sender as the instance.
            var method = DeclaringType.GetMethod(null, MethodName, ref propertyChangedMethod);
            method(sender, e);
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
            var oldDataSource = oldValue.GetDataSource();
            WeakEventHelpers.RemovePropertyChangedListener(oldDataSource, GetListeningKey(owner), PropertyName);
        }
	}

    public static class MethodCacheAttributeHelpers
    {
        /// <summary>
        /// Looks for an instance method, public or not, with exactly one parameter of
        /// expectedParameterType, or no parameters when that type is null. Failing that, it takes
        /// any method with that name. Once cachedMethod is non-null no lookup happens; if nothing
        /// is found it stays null.
        /// </summary>
        public static TDelegateType GetMethod<TDelegateType>(this Type declaringType, Type expectedParameterType, string methodName, ref TDelegateType cachedMethod) where TDelegateType:class
        {
            if (cachedMethod == null)
            {
                var args = expectedParameterType != null ? new Type[] { expectedParameterType } : Type.EmptyTypes;
                var method = declaringType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy, null, args, null);
                if (method == null)
                {
                    method = declaringType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                }
                if (method != null)
                {
                    cachedMethod = GenerateMethodWrapper(method.DeclaringType, ref cachedMethod, method);
                }
            }
            return cachedMethod;
        }

        /// <summary>
        /// Builds a DynamicMethod with the delegate's Invoke signature. Argument 0 is cast to the
        /// declaring type and becomes the call target, and the remaining arguments are passed as
        /// the method's parameters.
        /// </summary>
        public static TDelegateType GenerateMethodWrapper<TDelegateType>(Type declaringType, ref TDelegateType cachedMethod, MethodInfo method) where TDelegateType:class
        {
            if (cachedMethod == null)
            {
                var invoke = typeof(TDelegateType).GetMethod("Invoke");
                var delegateParameters = invoke.GetParameters().Select(pi => pi.ParameterType).ToArray();
                var methodParameters = method.GetParameters().Select(pi => pi.ParameterType).ToArray();

                int numParams = method.GetParameters().Length + 1;

                // The final true skips visibility checks so that private and protected methods can
                // be called.
                var dynamicMethod = new DynamicMethod("stupid", invoke.ReturnType, delegateParameters, true);
                var gen = dynamicMethod.GetILGenerator();

                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Castclass, declaringType);

                for (int i = 1; i < numParams; ++i)
                {
                    gen.Emit(OpCodes.Ldarg, i);
                    // Object arguments are cast, or unboxed for a value-type parameter; value-type
                    // arguments are passed on unconverted, so their types must already match.
                    if (!delegateParameters[i].IsValueType)
                    {
                        gen.Emit(OpCodes.Unbox_Any, methodParameters[i - 1]);
                    }
                }

                gen.Emit(OpCodes.Callvirt, method);

                // A value-type result is boxed only when the delegate returns a reference type,
                // for example an int method behind Func<object, object>.
                if (!invoke.ReturnType.IsValueType && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                {

                    gen.Emit(OpCodes.Box, method.ReturnType);
                }
                gen.Emit(OpCodes.Ret);

                cachedMethod = dynamicMethod.CreateDelegate(typeof(TDelegateType)) as TDelegateType;
                return cachedMethod;
            }
            return cachedMethod;
        }
    }
}
