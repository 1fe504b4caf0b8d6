/*
 * Keeps a registry of ModelRoot instances by type and provides operations over all registered
 * roots. GetModelRoot falls back to the static Instance property of ModelRoots<type> through
 * reflection. The other methods walk the registered values to gather known types or flush every
 * cache. EnsureBackup copies a config's custom data files into a named folder under the custom
 * store root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XAMLUtilities.ViewModel.Interfaces;
using System.Collections;
using XAMLUtilities.GeneralHelpers;
using System.Windows;
using System.Reflection;
using System.Xml.XPath;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.IO;
using System.IO;
using XAMLUtilities.Attributes;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.OwnedObjects
{
	public static class ModelRoots
	{
		internal static Dictionary<Type, ModelRoot> modelRoots = new Dictionary<Type, ModelRoot>();

		public static ModelRoot GetModelRoot(Type type)
		{
			ModelRoot modelRoot;

			// On a miss the root is read from ModelRoots<type>.Instance; this method does not
			// store it in the dictionary.
			if (!modelRoots.TryGetValue(type, out modelRoot))
			{
				PropertyInfo property = typeof(ModelRoots<>).MakeGenericType(type).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
				modelRoot = (ModelRoot)property.GetValue(null, null);
			}

			return modelRoot;
		}

		public static IEnumerable<ModelRoot> GetAllModelRoots()
		{
			return modelRoots.Values;
		}

		public static IEnumerable<Type> GetAllKnownTypes()
		{
			// Flattens each registered root's GetKnownTypes list into one sequence.
			return modelRoots.Values.SelectMany(m => m.GetKnownTypes());
		}

		public static void FlushAllData()
		{
			foreach (ModelRoot root in GetAllModelRoots())
			{
				root.FlushData();
			}
		}

		public static void EnsureBackup(this ModelRootConfig config, string name)
		{
			// The backup folder is CustomStoreRoot/name.
			string directoryPath = Path.Combine(config.OriginalStreamSource.CustomStoreRoot, name);
			// Copies only when the backup folder is absent and the data folder exists, so a given
			// name is backed up once and later calls leave it as is.
			if (!Directory.Exists(directoryPath) && Directory.Exists(config.OriginalStreamSource.CustomDataRoot))
			{
				Directory.CreateDirectory(directoryPath);
				// Only top-level files are copied; subfolders of the data root are not.
				foreach (string path in Directory.GetFiles(config.OriginalStreamSource.CustomDataRoot))
				{
					File.Copy(path, Path.Combine(directoryPath, Path.GetFileName(path)));
				}
			}
		}
	}
}
