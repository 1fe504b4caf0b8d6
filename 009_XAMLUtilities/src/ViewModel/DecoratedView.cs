/*
 * A template view that carries an extra decoration object and the dock side where it is placed.
 * Both properties notify through cached update metadata, and the decoration is marked as owned by
 * this view.
 */
using System.Windows;
using System.Windows.Controls;

using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.ResourceKeys;

namespace XAMLUtilities.ViewModel
{
    public class DecoratedView : TemplateViewBase
    {
        public DecoratedView(){}
        public DecoratedView(object model) : base(model){}

        #region Decoration

        /// <summary>
        /// Static field initializers run before any instance is built, so this metadata exists
        /// before the first get or set.
        /// </summary>
        public static PropertyUpdatePropertyData DecorationProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(DecoratedView), "Decoration");

        private object _Decoration;
        /// <summary>
        /// Marked as owned, so the decoration object is treated as belonging to this view.
        /// </summary>
        [OwnedObject]
        public object Decoration
        {
            get { return DecorationProperty.GetPropertyValue(this, ref _Decoration); }
            set { DecorationProperty.UpdatePropertyValue(this, ref _Decoration, value); }
        }

        #endregion

        #region Property: DecorationPosition

        public static PropertyUpdatePropertyData DecorationPositionProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(DecoratedView), "DecorationPosition");

        /// <summary>
        /// Defaults to Dock.Left, the enum's zero value.
        /// </summary>
        private Dock _DecorationPosition;
        public Dock DecorationPosition
        {
            get { return DecorationPositionProperty.GetPropertyValue(this, ref _DecorationPosition); }
            set { DecorationPositionProperty.UpdatePropertyValue(this, ref _DecorationPosition, value); }
        }

        #endregion
    }
}
