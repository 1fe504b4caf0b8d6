/*
 * A list filled once, at construction, from several sequences, passed to AddRange one by one in
 * argument order.
 */
using System.Collections.Generic;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.Controls
{
    public class ConcatenatedList<TElementType> : ObservableList<TElementType>
    {
        public ConcatenatedList(params IEnumerable<TElementType>[] lists)
        {
            foreach (var list in lists)
                this.AddRange(list);
        }
    }
}
