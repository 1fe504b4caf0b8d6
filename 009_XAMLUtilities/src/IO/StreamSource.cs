/*
 * Extension methods that open named streams from an IStreamSource and wrap them as XML readers or
 * writers, in text or binary XML form. Reading loads the whole stream into an XPathDocument and
 * closes the stream before returning, so the navigator does not depend on the stream. Writing
 * hands ownership of the stream to the returned writer.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public static class StreamSource
    {
        public static XPathNavigator OpenReadXml(this IStreamSource streamSource, string streamName, bool useOfficial, bool useText)
        {
            // A null stream is passed on as a null navigator rather than an exception.
            var stream = streamSource.Open(streamName, useOfficial, FileMode.Open, FileAccess.Read);
            if (stream == null)
                return null;
            return stream.OpenReadXml(useText);
        }

        public static XPathNavigator OpenReadXml(this Stream stream, bool useText)
        {
            if (stream == null)
                return null;

            // Reader quotas are set to Max so that large documents or long strings are not
            // rejected by the default limits.
            var reader = useText ? XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max) : XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max);
            try
            {
                return new XPathDocument(reader).CreateNavigator();
            }
            catch
            {
                // When parsing fails on a seekable stream, it rewinds and retries once in the
                // other format, text or binary. The finally below closes the stream.
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    return ReadXmlOnce(stream, !useText);
                }
                else
                    throw;
            }
            finally
            {
                reader.Close();
                stream.Close();
            }
        }

        /// <summary>
        /// Second and final attempt: a parse error here propagates to the caller, and the caller's
        /// finally still closes the stream.
        /// </summary>
        private static XPathNavigator ReadXmlOnce(Stream stream, bool useText)
        {
            var reader = useText ? XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max) : XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max);
            try
            {
                return new XPathDocument(reader).CreateNavigator();
            }
            finally
            {
                reader.Close();
            }
        }

        public static XmlWriter OpenWriteXml(this IStreamSource streamSource, string streamName, bool useOfficial, bool useText)
        {
            // FileMode.Create creates the stream or truncates an existing one.
            var stream = streamSource.Open(streamName, useOfficial, FileMode.Create, FileAccess.ReadWrite);
            return stream.OpenWriteXml(useText);
        }

        public static XmlWriter OpenWriteXml(this Stream stream, bool useText)
        {
            // The text writer closes the stream through CloseOutput, and the binary writer through
            // its ownsStream argument. Closing the returned writer therefore closes the stream.
            var writer = useText ? XmlWriter.Create(stream, new XmlWriterSettings { CloseOutput = true, Indent = true }) : XmlDictionaryWriter.CreateBinaryWriter(stream, null, null, true);
            return writer;
        }
    }
}
