/*
 * Small extension helpers for view models and values: resolving names and descriptions through
 * wrapper and reference interfaces, filling Name or ViewID only while empty, formatting signed
 * bonuses, cached boxed booleans, and locating a type by name along a class hierarchy. The methods
 * are independent and hold no state beyond the two boxed booleans.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.GeneralHelpers {
	public static class GeneralHelpers {

		public static readonly object True  = true;
		public static readonly object False = false;

		#region Misc

		public static Pair<TFirstType, TSecondType> CreatePair<TFirstType, TSecondType>(TFirstType first, TSecondType second) => new Pair<TFirstType, TSecondType>(first, second);

		#region ViewModel Properties

		/// <summary>
		/// Follows wrappers and references recursively until a non-null Name is found, and returns
		/// null if the chain ends without one.
		/// </summary>
		public static string GetName(this object obj) {
			var named = obj as INamedObject;
			if (named != null && named.Name != null) return named.Name;
			var wrapper = obj as IWrapperViewModel;
			if (wrapper != null) return wrapper.Model.GetName();
			var objref = obj as IObjectReference;
			if (objref != null) return objref.ReferencedObject.GetName();
			return null;
		}

		public static string GetDescription(this object obj) {
			var desc = obj as IDescribedObject;
			if (desc != null) return desc.Description;
			return obj.GetName();
		}

		/// <summary>
		/// Names are never overwritten. If Name is already set, the call falls through and fills
		/// ViewID instead when that is empty.
		/// </summary>
		public static void SetName(this object obj, string name) {
			var named = obj as INamedObject;
			if(named != null && string.IsNullOrEmpty(named.Name)) {
				named.Name = name;
				return;
			}
			var vm = obj as IViewModel;
			if(vm != null && string.IsNullOrEmpty(vm.ViewID))
				vm.ViewID = name;
		}

		public static void SetViewID(this object obj, string viewId) {
			if (obj == null) return;
			var vm = obj as IViewModel;
			if (vm != null && string.IsNullOrEmpty(vm.ViewID))
				vm.ViewID = viewId;
		}
		#endregion

		#region Integer to

		/// <summary>
		/// Non-negative values get a plus sign: 5 gives "+5", 0 gives "+0" and -3 gives "-3".
		/// </summary>
		public static string BonusFormat(this int i) => i <= -1? i.ToString() : "+" + i.ToString();

		#endregion

		public static void ActOnNotNull<TTargetType>(this object obj, Action<TTargetType> action) where TTargetType : class {
			var t = obj as TTargetType;
			if(t != null)
				action(t);
		}

		public static T GetValueOrDefault<T>(this T? value, Func<T> defaultValue) where T : struct {
			if (value != null) return value.Value;
			return defaultValue();
		}

		/// <summary>
		/// Walks from the given type toward object and returns the first match, so the most derived
		/// type wins. Generic arity is stripped, so a type named "List`1" is looked up as
		/// "nameSpace.List".
		/// </summary>
		public static Type FindExtendedInfoResourceDictionaryType(this Assembly assembly, string nameSpace, Type type) {
			while (type != typeof(object)) {
				var typename = type.Name;
				if (type.IsGenericType) typename = typename.Substring(0, typename.IndexOf('`'));
				var t = assembly.FindExtendedInfoResourceDictionaryType(nameSpace, typename);
				if (t != null) return t;
				type = type.BaseType;
			}
			return null;
		}

		public static Type FindExtendedInfoResourceDictionaryType(this Assembly assembly, string nameSpace, string typeName) {
			var inspectorName = $"{nameSpace}.{typeName}";
			return assembly.GetType(inspectorName, false);
		}

		#endregion

		/// <summary>
		/// Returns the two shared boxed instances, so no new box is allocated on each call.
		/// </summary>
		public static object Box(this bool b) => b ? True : False;

		/// <summary>
		/// Lazily follows nextGetter and stops at the first null. A null head yields an empty
		/// sequence.
		/// </summary>
		public static IEnumerable<TElementType> ToList<TElementType>(this TElementType head, Func<TElementType, TElementType> nextGetter) where TElementType : class {
			while (head != null) {
				yield return head;
				head = nextGetter(head);
			}
		}
	}
}
