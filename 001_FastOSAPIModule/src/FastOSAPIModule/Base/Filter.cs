/*
 * Pass-through stream used as the response filter. Every member forwards to the wrapped stream,
 * and Write also adds the forwarded byte count to Flow. Once the response body is written, Flow
 * holds the number of bytes that passed through this filter.
 */
using System.IO;

namespace FastOSAPIModule.Base
{
    public class Filter : Stream
    {
        private Stream output;
        /// <summary>
        /// Only Write adds to this; Read, Seek and SetLength leave it unchanged. Main reads it at
        /// the end of the request.
        /// </summary>
        public long Flow = 0;


        #region Stream

        public Filter(Stream s)
        {
            output = s;
        }

        public override bool CanRead
        {
            get { return output.CanRead; }
        }

        public override bool CanSeek
        {
            get { return output.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return output.CanWrite; }
        }

        public override void Flush()
        {
            output.Flush();
        }

        public override long Length
        {
            get { return output.Length; }
        }

        public override long Position
        {
            get { return output.Position; }
            set { output.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return output.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return output.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            output.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            output.Write(buffer, offset, count);
              
            Flow += count;
        }
        #endregion
    }
}
