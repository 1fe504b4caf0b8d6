/*
 * Root data object of the character builder. It owns the character record and the gear page data,
 * creates GearPageData once the base initialization has run, and on each update refreshes the
 * character before the gear page.
 */
using DataBinding;

namespace RulesEngineCommon
{
    public class CharacterBuilderData : RulesEnginePropertyWrapperBase<ICharacterBuilderState>
    {

        public override void InitializeInternal()
        {
            base.InitializeInternal();
            GearPageData = new GearPageData();
        }

        protected override void UpdateInternal()
        {
            CharacterInfo.Update();
            GearPageData.Update();
        }

        D20Char characterInfo;

        [OwnedObject]
        public D20Char CharacterInfo
        {
            get
            {
                // The character record is created on first read through the private setter, rather
                // than in InitializeInternal.
                if (characterInfo == null)
                {
                    CharacterInfo = new D20Char();
                }
                return characterInfo;
            }
            private set
            {
                this.UpdatePropertyValue<CharacterBuilderData, D20Char>("CharacterInfo", ref characterInfo, value);
            }
        }

        GearPageData gearPageData;

        [OwnedObject]
        public GearPageData GearPageData
        {
            get { return gearPageData; }
            set
            {
                this.UpdatePropertyValue<CharacterBuilderData, GearPageData>("GearPageData", ref gearPageData, value);
            }
        }
    }
}
