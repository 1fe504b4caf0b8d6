using DataBinding;
using D20RulesEngine;

namespace RulesEngineCommon
{
    /// <summary>
    /// Base for objects that wrap rules engine data and hang off an owner that reaches the same
    /// builder, so Builder and SuspendDirty both delegate up the owner chain.
    /// </summary>
    public abstract class RulesEnginePropertyWrapperBase<TParentType> : BaseOwnedObject<TParentType>, IRulesEnginePropertyWrapper where TParentType : IRulesEnginePropertyWrapper
    {
        public ICharacterBuilderState Builder
        {
            get { return Owner.Builder; }
        }

        public bool SuspendDirty
        {
            get { return Owner.SuspendDirty; }
            set { Owner.SuspendDirty = value; }
        }

        public D20Workspace Workspace 
        {
            get { return Builder.Workspace; }
        }

        /// <summary>
        /// Initialization waits until an owner is attached, because Builder and Workspace are
        /// reached through Owner and would throw before then.
        /// </summary>
        protected override void OnOwnerChanged()
        {
            if (Owner != null)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Called when the object wrapper has been created and initialized
        /// </summary>
        public virtual void Initialize()
        {
            InitializeInternal();
            Update();
        }

        /// <summary>
        /// Called from Initialize to perform any one-time setup that requires a ParentType value to have be set
        /// </summary>
        public virtual void InitializeInternal()
        {
        }

        /// <summary>
        /// Updates wrapped properties from the underlying data model
        /// </summary>
        public virtual void Update()
        {
            // Dirty tracking is suspended while values are copied in from the engine so storage
            // attributes do not write them straight back; the finally clears it even if an update
            // throws.
            SuspendDirty = true;
            try
            {
                UpdateInternal();
            }
            finally
            {
                SuspendDirty = false;
            }
        }

        protected virtual void UpdateInternal()
        {
        }
    }

}
