/*
 * Exposes a model's summary as a list of flow-document blocks that a WPF Section can show.
 * SummaryComponents holds the blocks, and CreateSummaryComponents builds them from the model and
 * the current SummaryOptions. A new model, new options, or a SummaryComponents change reported by
 * the model each clear the stored blocks to null so they can be produced again. GetSummarySection
 * builds a Section with this holder as its DataContext and binds its block contents to
 * SummaryComponents. It also registers a listener that invalidates that binding whenever
 * SummaryComponents changes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

using XAMLUtilities.Attributes;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.IO.Interfaces;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.UIHelpers.Interfaces;
using XAMLUtilities.ViewModel;
using XAMLUtilities.WeakReferenceUtilities;

#endregion

namespace XAMLUtilities.UIHelpers
{
    public class SummaryBlockHolder : ViewModelBase<ICreateSummary>
    {
        #region Construction

        static SummaryBlockHolder()
        {
            // The static constructor caches update metadata for the two notifying properties
            // before any instance exists; each string must match its property name exactly.
            SummaryOptionsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(SummaryBlockHolder), "SummaryOptions");
            SummaryComponentsProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(SummaryBlockHolder), "SummaryComponents");

            // Listens for SummaryComponents changes on whichever model is assigned; the listener
            // is held weakly.
            ModelProperty.AddPropertyStores(typeof(SummaryBlockHolder), new ListenForPropertyChangedAttribute("SummaryComponents"){Weak = true});
        }

        public SummaryBlockHolder()
        {
            // Default options keep CreateSummary from being handed null options when this
            // constructor is used; Model stays unset.
            SummaryOptions = new SummaryOptions();
        }

        public SummaryBlockHolder(ICreateSummary model , SummaryOptions options)
        {
            // Options are assigned before Model, so the reset done by OnModelChanged already sees
            // the caller's options.
            SummaryOptions = options;

            Model = model;
        }

#endregion

#region Protected Methods

        /// <summary>
        /// Returns null when there is no model. ToList materializes the blocks once, so repeated
        /// enumeration by bindings does not call CreateSummary again.
        /// </summary>
        protected IEnumerable<Block> CreateSummaryComponents()
        {
            // A local copy makes the null check and the call use the same model reference.
            var model = Model;

            if(model != null)
            {
                return model.CreateSummary(SummaryOptions).ToList();
            }
            
            return null;
        }

        /// <summary>
        /// Dropping the stored blocks means the next read of SummaryComponents no longer returns
        /// the old model summary.
        /// </summary>
        protected void Model_SummaryComponentsChanged()
        {
            SummaryComponents = null;
        }

        protected void OnSummaryOptionsChanged()
        {
            SummaryComponents = null;
        }

        /// <summary>
        /// Besides clearing the blocks, an IIndexable model whose body is not loaded yet has its
        /// body loaded through its owning ModelRoot.
        /// </summary>
        protected override void OnModelChanged(ICreateSummary oldValue)
        {
            var model = Model;

            SummaryComponents = null;

            var preview = model as IIndexable;
            if(preview != null && !preview.IsBodyLoaded)
            {
                model.GetOwner<ModelRoot>().LoadBody(model);
            }
        }

#endregion

#region Public Methods

        /// <summary>
        /// Each call creates a new Section and registers another listener, so every returned
        /// section is refreshed independently.
        /// </summary>
        public Section GetSummarySection()
        {
            var section = new Section {DataContext = this};

            // If the model supports asking it to initialize the host object, then allow this.
            var initObject = Model as IInitializeTextHost;
            if(initObject != null)
            {
                // InitializeHost may substitute a different section; a null result keeps the one
                // created here.
                section = initObject.InitializeHost(section , SummaryOptions) ?? section;
            }

            section.SetBinding(FormattingHelpers.BlockContentsProperty , "SummaryComponents");

			// The key stores this holder at index 0 and the section at index 1; the static handler
			// reads the section back from index 1.
			this.AddPropertyChangedListener(new EventKey(true , new object[] { this, section }) , "SummaryComponents" , Section_SummaryComponentsChanged);

			return section;
        }

        #endregion

		/// <summary>
		/// Invalidating BlockContentsProperty makes the section re-evaluate its binding to
		/// SummaryComponents.
		/// </summary>
		private static void Section_SummaryComponentsChanged(object sender, EventKey key, PropertyChangedEventArgs e)
		{
			var section = key.GetValue<Section>(1);

			section.InvalidateProperty(FormattingHelpers.BlockContentsProperty);
		}
		#region Properties

		public static PropertyUpdatePropertyData SummaryOptionsProperty;
        private SummaryOptions _SummaryOptions;
        /// <summary>
        /// Changing the options also reports SummaryComponents as changed, and CallOnChangedMethod
        /// requests the OnSummaryOptionsChanged call.
        /// </summary>
        [DependentProperty("SummaryComponents")]
        [CallOnChangedMethod]
        public SummaryOptions SummaryOptions
        {
            get { return SummaryOptionsProperty.GetPropertyValue(this, ref _SummaryOptions); }
            set { SummaryOptionsProperty.UpdatePropertyValue(this, ref _SummaryOptions, value); }
        }

        public static PropertyUpdatePropertyData SummaryComponentsProperty;

        private IEnumerable<Block> _SummaryComponents;
        [Lazy]
        public IEnumerable<Block> SummaryComponents
        {
            get { return SummaryComponentsProperty.GetPropertyValue(this, ref _SummaryComponents); }
            set { SummaryComponentsProperty.UpdatePropertyValue(this, ref _SummaryComponents, value); }
        }

        #endregion
    }
}
