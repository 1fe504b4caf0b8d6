/*
 * Wraps a model that has state and exposes it as an enumerable list. List is the ListViewModel
 * found through the model, and it is cleared when a new model attaches so the lookup runs again.
 * CurrentState is copied from the model when the model's state changes and written back to the
 * model when this wrapper's state changes. A ListView change on the model is re-raised as this
 * wrapper's own ListView change. Enumeration reads from List and yields nothing when there is
 * none.
 */
using System.Collections;
using System.Collections.Generic;

using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.State;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.ViewModel
{
	public class ListViewModelWrapper : BaseHaveState , IEnumerable<object>
	{
		#region Construction

		static ListViewModelWrapper()
		{
			ListProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ListViewModelWrapper), "List");

			// List depends on the model; CurrentState and ListView on the model are listened to
			// with strong references.
			ModelProperty.AddPropertyStores(typeof(ListViewModelWrapper), 
						new DependentPropertyAttribute("List"){},
						new ListenForPropertyChangedAttribute("CurrentState"){Weak = false},
						new ListenForPropertyChangedAttribute("ListView"){Weak = false});
		}

		public ListViewModelWrapper() {}

		public ListViewModelWrapper(string name , IEnumerable list) : this(new ListViewModel(name , list)) { }

		public ListViewModelWrapper(object model) : base(model) { }

		#endregion

		#region Protected Methods

		protected ListViewModel CreateList()
		{
			return ViewModel.FindModel<ListViewModel>(this , false);
		}

		/// <summary>
		/// Copies the model's state into this wrapper; OnCurrentStateChanged copies it the other
		/// way.
		/// </summary>
		protected void Model_CurrentStateChanged()
		{
			var haveState = ViewModel.FindModel<IHaveState>( this , false );
			if (haveState != null)
			{
				CurrentState = haveState.CurrentState;
			}
		}

		protected void Model_ListViewChanged()
		{
			// Re-raises the model's ListView change on this wrapper so bindings to ListView here
			// update.
			OnPropertyChanged("ListView");
		}

		protected override void OnCurrentStateChanged()
		{
			var haveState = ViewModel.FindModel<IHaveState>(this, false);
			if (haveState != null)
			{
				haveState.CurrentState = CurrentState;
			}
		}

		#endregion

		#region Overrides

		protected override void AttachToModel()
		{
			base.AttachToModel();

			// Clearing List after attaching means the next read finds the ListViewModel belonging
			// to the new model.
			List = null;
		}

		#endregion

		#region Properties

		public static PropertyUpdatePropertyData ListProperty;
		private ListViewModel _List;
		[Lazy]
		[NameObject]
		public ListViewModel List
		{
			get { return ListProperty.GetPropertyValue(this, ref _List); }
			set { ListProperty.UpdatePropertyValue(this, ref _List, value); }
		}

		#endregion
		
		#region Implementation of IEnumerable<object>

		public IEnumerator<object> GetEnumerator()
		{
			if (List != null)
			{
				// With no list, an empty enumerator is returned below.
				return List.GetEnumerator();
			}

			return ((IEnumerable<object>)new object[0]).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
