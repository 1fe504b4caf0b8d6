/*
 * Edits a reference to one named object chosen from a shared object list, by offering a single
 * choice field bound to the reference's ReferencedObject. The choices are the model's candidates
 * narrowed to TObjectType and to whatever the Filter event accepts. DefaultToFirst fills an empty
 * reference, and a newly created one, with the first matching object of the shared list.
 * AllowCustom lets the user type a name, which becomes a new object. Two shorter generic forms fix
 * the reference type, and also the list type, for common use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using XAMLUtilities.Attributes;
using XAMLUtilities.Editing;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ViewModel.Interfaces;

namespace XAMLUtilities.ViewModel
{
    public class ObjectReferenceView<TObjectType, TListType, TReferenceType>
        : EditableViewModel<TReferenceType>
        where TObjectType: class, TListType
        where TListType: class, INamedObject, IDataItem
        where TReferenceType: ObjectReference<TObjectType,TListType>, new()
    {
        bool _AllowCustom;

        [CallOnChangedMethod]
        public bool DefaultToFirst
        {
            get { return DefaultToFirstProperty.GetPropertyValue(this, ref _DefaultToFirst); }
            set { DefaultToFirstProperty.UpdatePropertyValue(this, ref _DefaultToFirst, value); }
        }
        bool _DefaultToFirst;

        /// <summary>
        /// Every constructor turns AllowEditObject on, so a new view offers its choice editor
        /// unless a caller switches it off.
        /// </summary>
        public ObjectReferenceView(string name, TReferenceType reference) : base(name, reference)
        {
            AllowEditObject = true;
        }

        public ObjectReferenceView(TReferenceType reference) : base(reference)
        {
            AllowEditObject = true;
        }

        public ObjectReferenceView()
        {
            AllowEditObject = true;
        }

        public bool AllowCustom
        {
            get { return AllowCustomProperty.GetPropertyValue(this, ref _AllowCustom); }
            set { AllowCustomProperty.UpdatePropertyValue(this, ref _AllowCustom, value); }
        }

        /// <summary>
        /// Turning DefaultToFirst on fills an empty reference with the first TObjectType item of
        /// the shared list. Turning it off, or a reference that is already set, leaves the model
        /// alone. The list must hold at least one such item, since First throws on an empty
        /// sequence.
        /// </summary>
        protected void OnDefaultToFirstChanged()
        {
            if (this.DefaultToFirst)
            {
                if (this.Model.ReferencedObject == null)
                {
                    this.Model.ReferencedObject = ObjectReference<TObjectType, TListType>
                        .GetObjectList()
                        .OfType<TObjectType>()
                        .First()
                        ;
                }
            }
        }

        static public PropertyUpdatePropertyData AllowCustomProperty
            = PropertyUpdateData.GetPropertyUpdateData(typeof(ObjectReferenceView<TObjectType,TListType>), "AllowCustom");

        static public PropertyUpdatePropertyData DefaultToFirstProperty
            = PropertyUpdateData.GetPropertyUpdateData(typeof(ObjectReferenceView<TObjectType,TListType>), "DefaultToFirst");

        public bool AllowEditObject
        {
            get { return AllowEditObjectProperty.GetPropertyValue(this, ref _AllowEditObject); }
            set { AllowEditObjectProperty.UpdatePropertyValue(this, ref _AllowEditObject, value); }
        }
        bool _AllowEditObject;

        /// <summary>
        /// Yields one ChoiceEditField bound to the model's ReferencedObject when AllowEditObject is
        /// set, and nothing otherwise. AllowCustom makes the field editable as text. Typed text is
        /// turned into a new object by ConvertStringToObject, and objects are shown by name through
        /// ConvertObjectToString.
        /// </summary>
        protected override IEnumerable<object> CreateEditableComponents()
        {
            if (this.AllowEditObject)
            {
               ChoiceEditField edit = new ChoiceEditField(Model, "ReferencedObject");
               edit.IsEditable = AllowCustom;
               // Choices is a deferred query that reads Filter each time it is enumerated, so
               // handlers attached after this line still affect it.
               edit.Choices = Choices;
               edit.DisplayMemberPath = "Name";
               edit.StringToObject = ConvertStringToObject;
               edit.ObjectToString = ConvertObjectToString;

               yield return edit;
            }
        }

        /// <summary>
        /// When null, every choice passes. With several handlers attached, only the last handler's
        /// result decides, as for any multicast delegate returning a value.
        /// </summary>
        public event Predicate<TObjectType> Filter;

        public IEnumerable<TObjectType> Choices
        {
            // Keeps only the model's choices that are TObjectType and pass Filter. Items of
            // another TListType subtype are dropped.
            get { return Model.Choices.OfType<TObjectType>().Where(o => Filter == null || Filter(o)); }
        }

        /// <summary>
        /// Builds a fresh reference for the model. With DefaultToFirst set, it points at the first
        /// TObjectType item of the shared list; otherwise it stays empty.
        /// </summary>
        protected override TReferenceType CreateNewModel()
        {
            var result = new TReferenceType();

            if (DefaultToFirst)
            {
                result.ReferencedObject = ObjectReference<TObjectType, TListType>
                    .GetObjectList()
                    .OfType<TObjectType>()
                    .First()
                    ;
            }

            return result;
        }

        /// <summary>
        /// Turns text typed into the editable choice field into a new TObjectType whose Name is
        /// that text. The object is not added to the shared list here.
        /// </summary>
        private object ConvertStringToObject(string s)
        {
            TObjectType result = Activator.CreateInstance<TObjectType>();

            result.Name = s;

            return result;
        }

        /// <summary>
        /// Returns the Name of a TObjectType, and null for anything else, including null.
        /// </summary>
        private string ConvertObjectToString(object o)
        {
            if (o is TObjectType)
            {
                return (o as TObjectType).Name;
            }

            return null;
        }

        private ObservableListView CreateChoiceCollectionView()
        {
            var result = new ObservableListView(ObjectReference<TObjectType, TListType>.GetObjectList())
            {
                SortDescriptions = { new SortDescription("Name", ListSortDirection.Ascending) }
            };

            if (Filter != null)
            {
                result.Filter += delegate(object o)
                {
                    return Filter(o as TObjectType);
                }
                ;
            }

            return result;
        }

        public static PropertyUpdatePropertyData AllowEditObjectProperty
             = PropertyUpdateData.GetPropertyUpdateData(typeof(ObjectReferenceView<TObjectType, TListType, TReferenceType>), "AllowEditObject");
    }

    /// <summary>
    /// Shorthand with the reference type fixed to ObjectReference&lt;TObjectType,TListType&gt;.
    /// </summary>
    public class ObjectReferenceView<TObjectType,TListType>: ObjectReferenceView<TObjectType,TListType, ObjectReference<TObjectType,TListType>>
        where TObjectType : class, TListType
        where TListType : class, INamedObject, IDataItem
    {
        public ObjectReferenceView(string name, ObjectReference<TObjectType,TListType> reference) : base(name, reference)
        {
        }

        public ObjectReferenceView(ObjectReference<TObjectType, TListType> reference) : base(reference)
        {
        }

        public ObjectReferenceView()
        {
        }
    }

    /// <summary>
    /// Shorthand where the object type is also the list type.
    /// </summary>
    public class ObjectReferenceView<TObjectType>: ObjectReferenceView<TObjectType, TObjectType, ObjectReference<TObjectType>>
        where TObjectType : class, INamedObject, IDataItem
    {
        public ObjectReferenceView(string name, ObjectReference<TObjectType> reference) : base(name, reference)
        {
        }

        public ObjectReferenceView(ObjectReference<TObjectType> reference) : base(reference)
        {
        }

        public ObjectReferenceView()
        {
        }
    }
}
