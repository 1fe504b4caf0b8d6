/*
 * Caches observable lists of model objects by name and saves them back through the configured list
 * loader. GetData finds or creates a CachedParsingData entry for a name. That entry's list is
 * filled from official data and, for stored model objects, then from non-official data. Save
 * writes every cached entry under its key. Export, LoadObjectFromXml and Import run single-file
 * serialization sessions through the import/export loader, and Import merges the loaded object
 * into the cached list. LoadBody fills an owning indexable's body from a per-ID document on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XAMLUtilities.ViewModel;
using XAMLUtilities.ViewModel.Interfaces;
using System.Collections;
using System.ComponentModel;
using XAMLUtilities.GeneralHelpers;
using System.Windows;
using System.Reflection;
using System.Xml.XPath;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.IO;
using System.IO;
using XAMLUtilities.Attributes;
using XAMLUtilities.IO.Interfaces;
using System.Diagnostics;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.OwnedObjects
{
	public class ModelRoot : BaseOwnedObject
	{
		/// <summary>
		/// Keyed by list name, which is the element type's short Name unless a name is given;
		/// entries are created on first request and kept until FlushData.
		/// </summary>
		private Dictionary<string, ICachedParsingData> cachedData = new Dictionary<string, ICachedParsingData>();
		private ModelRootConfig config;

		public ModelRootConfig Config
		{
			get { return config; }
			set
			{
				config = value;
				// Config must not be null, and assigning one also re-parents this root to the
				// config's ModelRootOwner.
				Owner = config.ModelRootOwner;
			}
		}

		public ModelRoot()
		{
			// Every root built by this constructor shares the one static DefaultConfig instance,
			// so a change to its properties, including ModelRootOwner, reaches all of them.
			Config = DefaultConfig;
		}

		#region Save/Load Methods
		public virtual void Save()
		{
			// The array snapshot keeps the loop valid even if the dictionary changes while entries
			// save; an entry added during the loop is not saved in this pass.
			foreach (KeyValuePair<string, ICachedParsingData> dataPair in cachedData.ToArray())
			{
				dataPair.Value.SaveData(dataPair.Key);
			}
		}

		#region Cached Data
		private CachedParsingData<TElementType> GetParsingData<TElementType>()
		{
			return GetParsingData<TElementType>(typeof(TElementType).Name);
		}

		private CachedParsingData<TElementType> GetParsingData<TElementType>(string name)
		{
			// The as-cast gives null when the name was first registered for a different element
			// type, for example two types that share a short Name; Export, LoadObjectFromXml and
			// Import test for that null.
			return GetParsingData(name, typeof(TElementType)) as CachedParsingData<TElementType>;
		}

		private ICachedParsingData GetParsingData(string name, Type elementType)
		{
			ICachedParsingData data;
			if (!cachedData.TryGetValue(name, out data))
			{
				// Reflection builds CachedParsingData<elementType> through its string constructor,
				// so callers that hold only a Type can still get an entry; Owner is set next so
				// the entry can reach Config.
				cachedData.Add(name, data = Activator.CreateInstance(typeof(CachedParsingData<>).MakeGenericType(elementType), name) as ICachedParsingData);
				data.Owner = this;
			}
			return data;
		}

		/// <summary>
		/// DataRoot sets the base file path of the config's original stream source.
		/// </summary>
		public static ModelRootConfig DefaultConfig = new ModelRootConfig()
		{
			DataRoot = "Data",
		};
		#endregion

		public ObservableList<TElementType> GetData<TElementType>()
		{
			return GetData<TElementType>(typeof(TElementType).Name);
		}

		public ObservableList<TElementType> GetData<TElementType>(string name)
		{
			return GetParsingData<TElementType>(name).CachedList;
		}

		public IObservableList GetData(string name, Type elementType)
		{
			return GetParsingData(name, elementType).CachedList;
		}

		public bool Export<TTargetType>(TTargetType toexport, string filename) where TTargetType : IStoredModelObject
		{
			// The entry is fetched only to check that the type's name maps to a matching element
			// type; its list is not touched.
			CachedParsingData<TTargetType> data = GetParsingData<TTargetType>();
			if (data == null)
			{
				return false;
			}

			// Writes through the import/export loader with the official flag false. UseText is set
			// inside the delegate so it applies to the session's own current context.
			DataSerializer.ExecuteSerializationSession(this, Config.ImportExportListLoader, filename, false, SerializationMode.ExportAll, delegate
				{
					DataSerializer.CurrentContext.UseText = true;
					DataSerializer.Serialize(DataSerializer.CurrentContext, toexport, null, typeof(TTargetType));
				});
			return true;
		}

		public TTargetType LoadObjectFromXml<TTargetType>(string filename) where TTargetType : class, IStoredModelObject
		{
			CachedParsingData<TTargetType> data;
			
			TTargetType result;

			data = GetParsingData<TTargetType>();
			if (data == null)
			{
				return null;
			}

			result = null;

			DataSerializer.ExecuteSerializationSession(this, Config.ImportExportListLoader, filename, false, SerializationMode.ExportAll, delegate
			{
				DataSerializer.CurrentContext.UseText = true;

				// The document is loaded by file name through the session's loader; a null
				// navigator leaves result as null.
				XPathNavigator nav = DataSerializer.OpenForDeserialization(DataSerializer.CurrentContext.ListLoader.LoadDocument(filename));
				if (nav != null)
					result = DataSerializer.DeserializeObject(nav, null, null, typeof(TTargetType)) as TTargetType;
			});

			return result;
		}

		public TTargetType Import<TTargetType>(string filename) where TTargetType : class, IStoredModelObject, IDataItem, INamedObject
		{
			TTargetType result = LoadObjectFromXml<TTargetType>(filename);
			if (result != null)
			{
				CachedParsingData<TTargetType> data = GetParsingData<TTargetType>();
				if (data != null)
				{
					TTargetType existing = data.CachedList.FindByID(result.ID);

					// Starts as false, so when no existing item has the same ID the branch below
					// just adds the import.
					bool? doImport = false;

					if (existing != null)
					{
						doImport = PromptPopupView.ShowPrompt(string.Format("{0} Import Conflict", typeof(TTargetType).Name),
							string.Format("The {2} you are trying to import named \"{0}\" has the same ID as \"{1}\".", result.Name, existing.Name, typeof(TTargetType).Name.ToLower()),
							string.Format("Import as new custom {0}", typeof(TTargetType).Name.ToLower()),
							string.Format("Update existing {0}", typeof(TTargetType).Name.ToLower()),
							"Cancel");
					}

					// The prompt result picks the branch: null cancels and returns null, false
					// replaces the existing item, and true keeps both.
					if (doImport == null)
					{
						return null;
					}

					if (doImport != null && !(bool)doImport)
					{
						// Replacing means the existing item with the same ID leaves the list and
						// the imported object is added in its place.
						if (existing != null)
						{
							data.CachedList.Remove(existing);
						}

						data.CachedList.Add(result);
					}
					else if (doImport != null && (bool)doImport)
					{
						// Keeping both gives the import a fresh Guid string as its ID, so the two
						// IDs no longer clash in the indexed list.
						Guid newID = Guid.NewGuid();
						result.ID = newID.ToString();
						data.CachedList.Add(result);
					}
				}
			}
			return result;
		}
		#endregion

		/// <summary>
		/// Empty by default; ModelRoots.GetAllKnownTypes concatenates the results of all registered
		/// roots.
		/// </summary>
		public virtual IList<Type> GetKnownTypes()
		{
			return new List<Type>();
		}

		public void FlushData()
		{
			// Drops every cached list without saving, so call Save first to keep edits; the next
			// GetData builds a new entry.
			cachedData.Clear();
		}

		#region Nested Types
		/// <summary>
		/// Non-generic view of CachedParsingData, so entries with different element types can share
		/// one dictionary and Save can call them the same way.
		/// </summary>
		private interface ICachedParsingData : IOwnedObject, INotifyPropertyChanged
		{
			IObservableList CachedList { get; }

			void SaveData(string fileName);
		}

		private class CachedParsingData<TElementType> : BaseOwnedObject<ModelRoot>, ICachedParsingData, INamedObject
		{
			public CachedParsingData(string name)
			{
				// Name is both the cache key and the stream name handed to the list loader.
				Name = name;
			}
			private string name;
			public string Name
			{
				get { return name; }
				set
				{
					this.UpdatePropertyValue("Name", ref name, value);
				}
			}

			IObservableList ICachedParsingData.CachedList
			{
				get { return CachedList; }
			}

			public static PropertyUpdatePropertyData CachedListProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(CachedParsingData<TElementType>), "CachedList");

			private ObservableList<TElementType> _CachedList;
			[Lazy]
			[OwnedList]
			public ObservableList<TElementType> CachedList
			{
				get { return CachedListProperty.GetPropertyValue(this, ref _CachedList); }
				set { CachedListProperty.UpdatePropertyValue(this, ref _CachedList, value); }
			}

			/// <summary>
			/// Builds the list from the loader. IDataItem elements get the indexed list type, and
			/// other elements get a plain ObservableList.
			/// </summary>
			protected ObservableList<TElementType> CreateCachedList()
			{
				ObservableList<TElementType> result;

				if (typeof(IDataItem).IsAssignableFrom(typeof(TElementType)))
				{
					result = new IndexedObservableList<TElementType>();
				}
				else
				{
					result = new ObservableList<TElementType>();
				}

				var data = DeserializeList(true);

				if (data != null)
				{
					result.AddRange(data);
				}

				// Only stored model objects get a second pass. Everything loaded so far is marked
				// official, then the non-official list is appended unmarked, so IsOfficial can
				// later tell the two apart when saving.
				if (typeof(IStoredModelObject).IsAssignableFrom(typeof(TElementType)))
				{
					foreach (TElementType obj in result)
					{
						IStoredModelObject ownedObj = (IStoredModelObject)obj;
						ownedObj.IsOfficial = true;
					}

					var dev = DeserializeList(false);

					if (dev != null)
					{
						result.AddRange(dev);
					}
				}

				return result;
			}

			private IEnumerable<TElementType> DeserializeList(bool useOfficial)
			{
				if (!Owner.Config.LoadInitialData)
				{
					// With LoadInitialData off the result is an empty list and the loader is never
					// called.
					return new TElementType[0];
				}

				return Owner.Config.ListLoader.DeserializeList<TElementType>(Owner, Owner.Config.ListLoader, Name, useOfficial, SerializationMode.HandleHeader);
			}

			public void SaveData(string fileName)
			{
				IEnumerable elements = CachedList;

				// In mixed mode only non-official stored objects are written, and types that are
				// not stored objects are skipped. For example, with 5 items of which 3 are
				// official, 2 are written. Otherwise the whole list is written with
				// TreatAllAsOfficial as the official flag.
				if (!Owner.Config.TreatAllAsOfficial && Owner.Config.LoadInitialData)
				{
					if (!typeof(IStoredModelObject).IsAssignableFrom(typeof(TElementType)))
					{
						return;
					}

					elements = elements.OfType<IStoredModelObject>().Where(o => !o.IsOfficial);
				}

				DataSerializer.Serialize(Owner, Owner.Config.ListLoader, fileName, Owner.Config.TreatAllAsOfficial, elements, null, null);
			}
		}

		#endregion

		public static Stopwatch FileReadStopwatch = new Stopwatch();

		public static bool PreLoading { get; set; }

		/// <summary>
		/// Does nothing when LoadInitialData is off. It loads the body of the indexable's owning
		/// indexable once, from the document named by its ID under a stream named after its type.
		/// </summary>
		public void LoadBody(object owner)
		{
			if (!Config.LoadInitialData)
			{
				return;
			}
			IIndexable indexable = owner as IIndexable;

			IIndexable rootOwner = indexable.OwningIndexable;

			// A root owner that is not a stored model object is read as official.
			bool isOfficial = true;

			IStoredModelObject ownedObject = rootOwner as IStoredModelObject;

			if (ownedObject != null)
			{
				isOfficial = ownedObject.IsOfficial;
			}

			if (rootOwner != null && !rootOwner.IsBodyLoaded)
			{
				DataSerializer.ExecuteSerializationSession(this, Config.ListLoader, rootOwner.GetType().Name, isOfficial, SerializationMode.HandleHeader, delegate
				{
					IDataItem dataItem = rootOwner as IDataItem;
					// The document path joins the session's stream name with the item's ID; a
					// missing document leaves the owner unchanged.
					XPathNavigator nav = DataSerializer.CurrentContext.ListLoader.LoadDocument(Path.Combine(DataSerializer.CurrentContext.StreamName, dataItem.ID));
					if (nav != null)
					{
						XPathNavigator tNav = DataSerializer.OpenForDeserialization(nav);
						DataSerializer.DeserializeObject(tNav, rootOwner, null, null);
					}
				});
				// After a load, this method does not itself set IsBodyLoaded on the passed
				// indexable.
				return;
			}

			// Reached when there is no owning indexable or its body is already loaded.
			indexable.IsBodyLoaded = true;
		}
	}
}
