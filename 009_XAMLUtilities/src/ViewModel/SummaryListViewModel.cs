/*
 * A ListViewModel that produces summary blocks from its Model and ties a host section's visibility
 * to the list's item count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XAMLUtilities.UIHelpers;
using System.Windows.Documents;
using XAMLUtilities.UIHelpers.Interfaces;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.GeneralHelpers;
using System.ComponentModel;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.ViewModel
{
	public class SummaryListViewModel : ListViewModel,
		ICreateSummary,
		IOwnedObject,
		INotifyPropertyChanged,
		IInitializeTextHost
	{
		public SummaryListViewModel(string name, IEnumerable list)
			: base(name, list)
		{
		}
		public SummaryListViewModel(IEnumerable items)
			: base(items)
		{
		}

		/// <summary>
		/// Yields lazily. If Model is an IObservableList, its own block comes first. Then, if Model
		/// is enumerable, each item that implements ICreateSummary contributes one block, in order,
		/// and other items are skipped. A null or non-enumerable Model yields nothing.
		/// </summary>
		public IEnumerable<Block> CreateSummary(SummaryOptions options)
		{
			System.Collections.IEnumerable childrenList = Model as System.Collections.IEnumerable;
			IObservableList transformedList = Model as IObservableList;
			if (transformedList != null)
				yield return transformedList.GetSummaryBlock(options);
			if (childrenList != null)
			{
				foreach (var child in from c in childrenList.OfType<ICreateSummary>() select c.GetSummaryBlock(options))
					yield return child;
			}
		}

		/// <summary>
		/// Binds the host's visibility to "Model.ListView.Count" and returns the same section it
		/// was given.
		/// </summary>
		public Section InitializeHost(Section host, SummaryOptions options)
		{
			FormattingHelpers.BindIsVisible(host, null, "Model.ListView.Count");
			return host;
		}
	}
}
