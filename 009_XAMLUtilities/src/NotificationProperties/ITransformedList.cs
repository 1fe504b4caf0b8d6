/*
 * Observable list paired with a replaceable source observable list.
 */
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.NotificationProperties
{
    public interface ITransformedList : Interfaces.IObservableList
    {
        Interfaces.IObservableList SourceList { get; set; }
    }
}
