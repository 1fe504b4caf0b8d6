/*
 * Forwards every Open call to a wrapped stream source, which can be replaced at any time through
 * BaseStreamSource.
 */
using System.IO;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public class BaseWrapperStreamSource : BaseStreamSource, IWrapperStreamSource
    {
        public BaseWrapperStreamSource(IStreamSource baseStreamSource)
        {
            BaseStreamSource = baseStreamSource;
        }

        public IStreamSource BaseStreamSource { get; set; }

        public override Stream Open(string streamName, bool useOfficial, FileMode fileMode, FileAccess fileAccess)
        {
            // With no wrapped source, Open returns null, which StreamSource.OpenReadXml passes on
            // as a null navigator.
            if (BaseStreamSource != null)
                return BaseStreamSource.Open(streamName, useOfficial, fileMode, fileAccess);
            else
                return null;
        }
    }
}
