using System;
using System.IO;
using System.Text;

namespace Valnelix.Rest.Core
{
    /// <summary>
    /// Read-only stream that hands out the prefix bytes, then the wrapped stream, then the suffix
    /// bytes, in one forward pass. Read never touches the inherited MemoryStream buffer.
    /// </summary>
    public class CustomStream : MemoryStream
    {
        private Stream _CurrentStream;
        private Stream[] _ChildStreams;
        private Int32 _CurrentStreamIndex;
        private Int64 _TotalStreamRead;

        /// <summary>
        /// Construutor
        /// </summary>
        public CustomStream()
            : base()
        {
        }

        /// <summary>
        /// Construutor
        /// </summary>
        /// <param name="stream">Stream to wrap between prefix and suffix custom streams</param>
        /// <param name="prefix"></param>
        /// <param name="suffix"></param>
        public CustomStream(Stream stream, Byte[] prefix, Byte[] suffix)
            : base()
        {
            _TotalStreamRead = 0;

            // A null prefix or suffix throws here. The string overload also throws on null, during
            // ASCII encoding.
            MemoryStream prefixStream = new MemoryStream(prefix);
            if (prefixStream.CanSeek) prefixStream.Seek(0, SeekOrigin.Begin);

            MemoryStream suffixStream = new MemoryStream(suffix);
            if (suffixStream.CanSeek) suffixStream.Seek(0, SeekOrigin.Begin);

            _ChildStreams = new Stream[] { prefixStream, stream, suffixStream };
            // _CurrentStreamIndex starts at 0, so this selects the prefix and leaves the index at
            // the wrapped stream.
            _CurrentStream = _ChildStreams[_CurrentStreamIndex++];
        }

        /// <summary>
        /// Construutor
        /// </summary>
        /// <param name="stream">Stream to wrap between prefix and suffix custom streams</param>
        /// <param name="prefix"></param>
        /// <param name="suffix"></param>
        public CustomStream(Stream stream, string prefix, string suffix)
            : this(stream, Encoding.ASCII.GetBytes(prefix), Encoding.ASCII.GetBytes(suffix))
        {

        }

        #region Public Methods

        /// <summary>
        /// Read method
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, Int32 count)
        {
            Int32 totalRead = 0;

            while (count > 0)
            {
                // A single call may span several children. For example, a prefix of 3 bytes and
                // count 10 takes 3 bytes from the prefix and up to 7 from the next stream.
                Int32 read = _CurrentStream.Read(buffer, offset, count);
                totalRead += read;
                count -= read;
                offset += read;

                // A read that returns no bytes moves on to the next child. The child being left
                // is closed, and that includes the caller's wrapped stream.
                if (count > 0 && read == 0)
                {
                    // After the suffix there is nothing left, so the method returns what it has,
                    // and 0 once all data is used. The suffix itself is not closed here.
                    if (_CurrentStreamIndex >= _ChildStreams.Length) break;
                    _CurrentStream.Close();
                    _CurrentStream = _ChildStreams[_CurrentStreamIndex++];
                }
            }
            // Running byte total across all three children.
            _TotalStreamRead += totalRead;
            return totalRead;
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// is read
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// is seek
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                // Reported false because reading follows the child sequence, not the base buffer's
                // position.
                return false;
            }
        }

        /// <summary>
        /// is timeout
        /// </summary>
        public override bool CanTimeout
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// is write
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        #endregion Public Properties
    }

}
