/*
 * Abstract base whose subclasses decide how a named stream is opened.
 */
using System.IO;

namespace XAMLUtilities.IO
{
    public abstract class BaseStreamSource : Interfaces.IStreamSource
    {
        public abstract Stream Open(string streamName, bool useOfficial, FileMode fileMode, FileAccess fileAccess);
    }
}
