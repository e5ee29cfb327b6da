/*
 * Reads text from a disk file, detecting the file's encoding when the name is set and opening the
 * actual stream only on the first read. Setting FileName resolves a relative path, requires the
 * file to exist, drops any open reader if the path changed, and probes the file with a separate
 * stream to choose a System.Text.Encoding. The Reader property then opens the file and wraps it in
 * a StreamReader with that encoding; ReadToEnd, ReadLine, ReadBlock and EndOfStream all go through
 * it. Close and Dispose release the stream and the reader, and Close also forgets the file.
 */
using System.IO;
using ZwBase;
using ZwXML;

namespace ZwXMLWin
{
    /// <summary>
    /// class TextFileInputer
    /// operates text file
    /// </summary>
    public class TextFileInputer : IInputer, System.IDisposable
    {
        // define fields
        protected FileStream m_filestream;

        protected StreamReader m_reader;

        protected FileInfo m_fileHelper;

        /// <summary>
        /// Replaced by the detected encoding whenever a non-empty FileName is assigned; Reader
        /// builds its StreamReader with whatever value this holds when it first opens the file.
        /// </summary>
        protected System.Text.Encoding m_encoding = System.Text.Encoding.Default;

        public TextFileInputer(string filePath)
        {
            this.FileName = filePath;
        }

        // define properties

        public string FileName
        {
            get
            {
                if (m_fileHelper == null)
                    return System.String.Empty;
                else
                    return m_fileHelper.FullName;
            }
            // The name may only change while no stream is open or the stream is still at position
            // 0; once bytes have been read, the setter throws.
            set
            {
                // can not invoke this method while reading
                if (m_filestream != null && m_filestream.Position != 0L)
                    throw new IllogicalOperationException(this.GetType().FullName, "FileName", "unable to modify file name after reading started");

                // clear old status
                if (System.String.IsNullOrEmpty(value))
                {
                    // An empty or null name closes the reader and stream but keeps m_fileHelper,
                    // so FileName still reports the old path and Reader would reopen that file.
                    if (m_reader != null)
                    {
                        m_reader.Close();
                        m_reader.Dispose();
                        m_reader = null;
                    }
                    if (m_filestream != null)
                    {
                        m_filestream.Dispose();
                        m_filestream = null;
                    }
                }
                else
                {
                    string modifiedPath =
                        ZwWinBase.FileSystem.Path.IsRelativePath(value)
                            ? ZwWinBase.FileSystem.Path.GetAbsolutePath(value)
                            : value;

                    // check file exists
                    if (!System.IO.File.Exists(modifiedPath))
                        throw new FileNotExistsException(this.GetType().FullName, "FileName", modifiedPath);

                    // The reader and stream are dropped only when the resolved path differs from
                    // the stored one; assigning the same path again keeps any open stream.
                    if (m_fileHelper == null)
                    {
                        m_fileHelper = new FileInfo(modifiedPath);
                    }
                    else if (m_fileHelper.FullName != modifiedPath)
                    {
                        m_fileHelper = new FileInfo(modifiedPath);
                        if (m_reader != null)
                        {
                            m_reader.Close();
                            m_reader.Dispose();
                            m_reader = null;
                        }
                        if (m_filestream != null)
                        {
                            m_filestream.Dispose();
                            m_filestream = null;
                        }
                    }

                    // indentify file encoding
                    FileStream testStream = m_fileHelper.OpenRead();
                    if (testStream == null)
                        throw new InputStreamException(this.GetType().FullName, "FileName", "unable to open file to read");
                    // Detection uses its own stream, which is closed again, so the stream that
                    // Reader opens later starts at position 0.
                    m_encoding = ConvertZwEncoding(ZwBase.Encoding.GetStreamEncoding(testStream));
                    testStream.Close();
                }
            }
        }

        public bool EndOfStream
        {
            // Opens the file first if no stream is open yet.
            get { return this.Reader.EndOfStream; }
        }

        public System.Text.Encoding Encoding
        {
            get { return m_encoding; }
        }

        protected StreamReader Reader
        {
            get
            {
                // The stream and the reader are created together; a leftover reader with no stream
                // is closed first, so only one reader wraps the new stream.
                if (m_filestream == null)
                {
                    // source file missing
                    if (m_fileHelper == null)
                        throw new System.InvalidOperationException(string.Format("{0}.Reader field get fail: no source file", this.GetType().FullName));
                    m_filestream = m_fileHelper.OpenRead();
                    if (m_reader != null)
                    {
                        m_reader.Close();
                        m_reader.Dispose();
                        m_reader = null;
                    }
                    // Uses the encoding held in m_encoding, normally the one detected by the
                    // FileName setter.
                    m_reader = new StreamReader(m_filestream, this.Encoding);
                }
                return m_reader;
            }
        }

        public long FileSize
        {
            get
            {
                // Reports 0 when no file is set; otherwise it returns the length that FileInfo
                // reports for the file.
                if (m_fileHelper == null)
                    return 0L;
                else
                    return m_fileHelper.Length;
            }
        }

        public string ReadToEnd()
        {
            return this.Reader.ReadToEnd();
        }

        public string ReadLine()
        {
            return this.Reader.ReadLine();
        }

        /// <summary>
        /// Returns how many chars were placed in buf starting at idx; this is less than count only
        /// when the end of the file is reached, and 0 means nothing was left.
        /// </summary>
        public int ReadBlock(char[] buf, int idx, int count)
        {
            return this.Reader.ReadBlock(buf, idx, count);
        }

        /// <summary>
        /// Unlike Dispose, Close also clears m_fileHelper, so FileName becomes empty and Reader
        /// throws InvalidOperationException until a new name is set.
        /// </summary>
        public void Close()
        {
            if (null != m_reader)
            {
                m_reader.Close();
                m_reader.Dispose();
            }
            if (null != m_filestream)
                m_filestream.Dispose();
            m_filestream = null;
            m_reader = null;
            m_fileHelper = null;
        }

        /// <summary>
        /// Maps the detected encoding to a .NET encoding: UTF32 and BigEndianUTF32 both return
        /// System.Text.Encoding.UTF32, and any value not listed throws InputStreamException.
        /// </summary>
        protected static System.Text.Encoding ConvertZwEncoding(ZwBase.Encoding.eEncoding encoding)
        {
            switch (encoding)
            {
                case ZwBase.Encoding.eEncoding.Default: return System.Text.Encoding.Default;
                case ZwBase.Encoding.eEncoding.UTF7: return System.Text.Encoding.UTF7;
                case ZwBase.Encoding.eEncoding.UTF8: return System.Text.Encoding.UTF8;
                case ZwBase.Encoding.eEncoding.Unicode: return System.Text.Encoding.Unicode;
                case ZwBase.Encoding.eEncoding.BigEndianUnicode: return System.Text.Encoding.BigEndianUnicode;
                case ZwBase.Encoding.eEncoding.UTF32:
                case ZwBase.Encoding.eEncoding.BigEndianUTF32: return System.Text.Encoding.UTF32;
                default: throw new InputStreamException("DiskFileDeserializer", "ConvertZwEncoding", "unkown encoding");
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the stream before the reader but keeps m_fileHelper, so after Dispose FileName
        /// still reports the path and Reader would open the file again.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                if (m_filestream != null)
                {
                    m_filestream.Dispose();
                    m_filestream = null;
                }
                if (m_reader != null)
                {
                    m_reader.Dispose();
                    m_reader = null;
                }
            }
        }
    }
}
