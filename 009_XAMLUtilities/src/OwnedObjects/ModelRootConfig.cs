/*
 * Holds the loaders, stream sources and flags a ModelRoot reads, and builds default values lazily
 * on first access. ListLoader falls back to OriginalListLoader, which falls back to a
 * SimpleListLoader over OriginalStreamSource, a data-store source rooted at "Data" with extension
 * ".data". ImportExportListLoader defaults separately to a SimpleListLoader over a plain
 * FileStreamSource. StreamSource and DataRoot forward to those defaults.
 */
using XAMLUtilities.IO;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.OwnedObjects
{
	public class ModelRootConfig
	{
		private ListLoader originalListLoader;
		private ListLoader listLoader;
		private ListLoader importExportListLoader;
		private DataStoreFileStreamSource originalStreamSource;

		public ModelRootConfig()
		{
			// Initial data loading is on unless a caller turns it off.
			LoadInitialData = true;
		}

		public object ModelRootOwner { get; set; }

		public bool? ExportText { get; set; }
		public bool ShouldExportText(bool useOfficial)
		{
			// The useOfficial argument does not affect the result, and an unset ExportText counts
			// as false.
			return ExportText ?? false;
		}
		public bool TreatAllAsOfficial { get; set; }
		public bool LoadInitialData { get; set; }

		public ListLoader OriginalListLoader
		{
			get
			{
				if (originalListLoader == null)
				{
					OriginalListLoader = new SimpleListLoader()
					{
						StreamSource = OriginalStreamSource,
					};
				}

				return originalListLoader;
			}
			set
			{
				originalListLoader = value;
			}
		}

		public ListLoader ListLoader
		{
			get
			{
				if (listLoader == null)
				{
					// After the first read, ListLoader holds the same instance as
					// OriginalListLoader, so assigning OriginalListLoader later does not change
					// it.
					ListLoader = OriginalListLoader;
				}

				return listLoader;
			}
			set
			{
				listLoader = value;
			}
		}

		public ListLoader ImportExportListLoader
		{
			get
			{
				if (importExportListLoader == null)
				{
					ImportExportListLoader = new SimpleListLoader()
					{
						StreamSource = new FileStreamSource(),
					};					
				}
				return importExportListLoader;
			}
			set
			{
				importExportListLoader = value;
			}
		}

		public DataStoreFileStreamSource OriginalStreamSource
		{
			get
			{
				if (originalStreamSource == null)
				{
					originalStreamSource = new DataStoreFileStreamSource()
					{
						BaseFilePath = "Data",
						Extension = ".data",
					};
				}

				return originalStreamSource;
			}
		}

		public IStreamSource StreamSource
		{
			get { return OriginalListLoader.StreamSource; }
			// Replacing the loader's stream source means DataRoot, which still writes to
			// OriginalStreamSource, no longer affects where that loader reads.
			set { OriginalListLoader.StreamSource = value; }
		}

		public string DataRoot
		{
			get { return OriginalStreamSource.BaseFilePath; }
			set { OriginalStreamSource.BaseFilePath = value; }
		}
	}
}
