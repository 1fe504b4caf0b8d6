/*
 * WrapperStream forwards every Stream member to an inner stream. BufferedStream builds on it by
 * reading the first bufferSize bytes into Buffer when it is constructed. It then serves reads from
 * that buffer before falling through to the inner stream, and it tracks its own position while
 * Buffer is set.
 */
using System;
using System.IO;

namespace XAMLUtilities.IO
{
    public class WrapperStream : Stream
    {
        public WrapperStream(Stream innerStream)
        {
            this.InnerStream = innerStream;
        }

        public Stream InnerStream { get; private set; }

        public override bool CanRead
        {
            get { return InnerStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return InnerStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return InnerStream.CanWrite; }
        }

        public override void Flush()
        {
            InnerStream.Flush();
        }

        public override long Length
        {
            get { return InnerStream.Length; }
        }

        public override long Position
        {
            get
            {
                return InnerStream.Position;
            }
            set
            {
                InnerStream.Position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return InnerStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return InnerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            InnerStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            InnerStream.Write(buffer, offset, count);
        }
    }

    public class BufferedStream : WrapperStream
    {
        public BufferedStream(int bufferSize, Stream innerStream) : base(innerStream)
        {
            // The read happens eagerly in the constructor, and bufferCount can be smaller than
            // bufferSize when the inner stream returns fewer bytes.
            bufferCount = innerStream.Read(Buffer = new byte[bufferSize], 0, bufferSize);
        }

        public byte[] Buffer { get; set; }

        /// <summary>
        /// Byte offset counted by this wrapper; it is used instead of the inner stream's position
        /// whenever Buffer is non-null.
        /// </summary>
        private long position;

        private int bufferCount;

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Buffer == null)
                return base.Read(buffer, offset, count);
            int read = 0;
            if (position < bufferCount)
            {
                // Example: with bufferCount 4, position 2 and count 3, two bytes come from
                // Buffer[2..3] and the third comes from the inner stream.
                read = (int)Math.Min(count, bufferCount - position);
                Array.Copy(Buffer, (int)position, buffer, offset, read);
            }
            if (read < count)
                read += base.Read(buffer, offset + read, count - read);
            position += read;
            return read;
        }

        public override long Position 
        { 
            get 
            {
                if (Buffer == null)
                    return base.Position;
                return position;
            }
            set
            {
                if (Buffer == null)
                    base.Position = value;
                // With a buffer present, only the local position moves, and the inner stream is
                // not repositioned.
                position = value;
            }
        }
    }
}
