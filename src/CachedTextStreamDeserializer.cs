using ZwXML;
using ZwBase;

namespace ZwXMLWin
{
    /// <summary>
    /// CachedTextStreamDeserializer
    /// </summary>
    public abstract class CachedTextStreamDeserializer : CommonStackService
    {
        /// <summary>
        /// The parameterless constructor passes a null parent to the base.
        /// </summary>
        public CachedTextStreamDeserializer() : base(null)
        {
        }

        public CachedTextStreamDeserializer(IDeserializer parent) : base(parent)
        {
        }

        // define fields
        public const int s_bufferSize = 2048;

        protected char[] m_buf;
        protected int m_bufPos;
        /// <summary>
        /// Index of the last valid char in m_buf, not a count. -1 means nothing valid is left.
        /// </summary>
        protected int m_bufValidPos;

        public override bool IsEOS
        {
            get
            {
                if (this.Reader != null)
                {
                    // The underlying reader's end is checked only once the buffer is used up.
                    // While buffered chars remain, this is never EOS.
                    if (this.m_bufPos > this.m_bufValidPos)
                        return this.Reader.EndOfStream;
                    else
                        return false;
                }
                else
                {
                    return true;
                }
            }
        }

        // read next block from file, if eof, return false, else true and set this.m_bufValidPos
        protected bool ReadNextBlock()
        {
            if (this.IsEOS)
            {
                return false;
            }
            else
            {
                if (m_buf == null)
                    m_buf = new char[s_bufferSize];
                // ReadBlock returns a count, so the last valid index is one less. Reading 2048
                // chars gives 2047, reading 10 gives 9, and reading 0 gives -1.
                m_bufValidPos = this.Reader.ReadBlock(this.m_buf, 0, s_bufferSize) - 1;
                this.m_bufPos = 0;
                return true;
            }
        }

        // read none empty block from file or throw exception
        protected void ReadNextBlockWithAlert()
        {
            if (!this.ReadNextBlock())
                throw new LogicalException(this.GetType().FullName, "ReadNextBlockWithAlert", "attempt to read after EOF flag");
        }

        // is read next block is necessary
        protected bool NeeadReadNextBlock()
        {
            // A null m_buf means no block has been read yet.
            return this.m_bufPos > this.m_bufValidPos || m_buf == null;
        }

        // read next block with alert if necessary
        protected void ReadNextBlockWithAlertIfNeeded()
        {
            if (this.NeeadReadNextBlock())
                this.ReadNextBlockWithAlert();
        }
    }
}
