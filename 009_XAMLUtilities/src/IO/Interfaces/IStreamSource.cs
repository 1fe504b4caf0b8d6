/*
 * Opens named streams with a file mode and access; the wrapper variant sits on a replaceable base
 * source.
 */
using System.IO;

namespace XAMLUtilities.IO.Interfaces
{
    public interface IStreamSource
    {
        Stream Open(string streamName, bool useOfficial, FileMode fileMode, FileAccess fileAccess);
    }

    public interface IWrapperStreamSource : IStreamSource
    {
        IStreamSource BaseStreamSource { get; set; }
    }
}
