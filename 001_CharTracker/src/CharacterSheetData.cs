/*
 * Holds a character sheet's panel data models as one bindable list; its setter passes the backing
 * field by reference to UpdatePropertyValue, and both update hooks add nothing to the base class.
 */
using DataBinding;
using RulesEngineCommon;

namespace CharTracker
{
    public class CharacterSheetData : RulesEnginePropertyWrapperBase
    {
        private ObservableList<PanelDataModelBase> panelModels;

        protected override void UpdateInternal()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public ObservableList<PanelDataModelBase> PanelModels 
        {
            get { return this.panelModels; }
            set { this.UpdatePropertyValue<CharacterSheetData, ObservableList<PanelDataModelBase>>(o => o.PanelModels, ref panelModels, value); }
        }
    }
}
