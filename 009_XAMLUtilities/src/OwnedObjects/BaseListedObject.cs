/*
 * Owned object that also records the list containing it and exposes the default WPF collection
 * view over that list.
 */
using System.Collections;
using System.Windows.Data;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.OwnedObjects
{
    public class BaseListedObject<TParentType, TListType> : BaseOwnedObject<TParentType>, IListedObject
        where TParentType : class
        where TListType : class, IList
    {
        private TListType parentList;
        public TListType ParentList
        {
            get { return parentList; }
            // Goes through the change pipeline keyed by this generic base type, where ParentList
            // is declared.
            set { this.UpdatePropertyValue<BaseListedObject<TParentType, TListType>, TListType>("ParentList", ref parentList, value); }
        }
        public System.ComponentModel.ICollectionView ParentView
        {
            get
            {
                return CollectionViewSource.GetDefaultView(ParentList);
            }
        }
        IList IListedObject.ParentList
        {
            get
            {
                return ParentList;
            }
            set
            {
                // A list that is not a TListType becomes null, which clears the parent list.
                ParentList = value as TListType;
            }
        }
    }
}
