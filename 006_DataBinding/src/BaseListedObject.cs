/*
 * Gives an owned object a typed reference to the list that holds it, updated through its data
 * source, plus the default collection view over that list.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Data;

namespace DataBinding
{
    public class BaseListedObject<TParentType, TListType> : BaseOwnedObject<TParentType>, IListedObject
        where TListType : class, IList
    {
        private TListType parentList;
        public TListType ParentList { get { return parentList; } set { this.UpdatePropertyValue<BaseListedObject<TParentType, TListType>, TListType>("ParentList", ref parentList, value); } }
        public ICollectionView ParentView { get { return CollectionViewSource.GetDefaultView(ParentList); } }
        /// <summary>
        /// A list that is not a TListType sets null here.
        /// </summary>
        IList IListedObject.ParentList { get { return ParentList; } set { ParentList = value as TListType; } }
    }
}
