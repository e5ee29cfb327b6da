/*
 * Writes text output to a disk file through a single StreamWriter that is opened only when a
 * write, flush, close or NewLine access first needs it. It opens the file named by FileName at
 * that moment, so FileName must be set before the first use; changing it afterwards does not
 * reopen the writer. Setting Encoding closes and discards the current writer, so the next write
 * opens the file again with the new encoding. Dispose releases the writer and clears the stored
 * name and encoding.
 */
using System.IO;
using ZwXML;
using ZwBase;

namespace ZwXMLWin
{
    internal class FileStreamOutputer : OutputBase, System.IDisposable
    {
        /// <summary>
        /// Leaves FileName empty, so a path has to be assigned before anything is written.
        /// </summary>
        public FileStreamOutputer(System.Text.Encoding encoding)
        {
            m_encoding = encoding;
        }

        public FileStreamOutputer(string path, System.Text.Encoding encoding)
        {
            this.FileName = path;
            m_encoding = encoding;
        }

        private StreamWriter m_writer;
        private string m_fileName = string.Empty;
        /// <summary>
        /// Read only when the writer is created; a writer that is already open keeps the encoding
        /// it was built with.
        /// </summary>
        private System.Text.Encoding m_encoding = System.Text.Encoding.Default;

        public override string NewLine
        {
            // Reading or setting NewLine opens the file if no writer exists yet.
            get { return this.Writer.NewLine; }
            set { this.Writer.NewLine = value; }
        }

        public override System.Text.Encoding Encoding
        {
            get { return m_encoding; }
            set
            {
                m_encoding = value;
                if (m_writer != null)
                    m_writer.Close();
                m_writer = null;
            }
        }

        public string FileName
        {
            get { return this.m_fileName; }
            set
            {
                if (null != value)
                {
                    // Relative paths become absolute first, so both the character checks and the
                    // stored name use the full path; a null value is ignored and keeps the
                    // previous name.
                    string modifiedPath = ZwWinBase.FileSystem.Path.IsRelativePath(value) ? ZwWinBase.FileSystem.Path.GetAbsolutePath(value) : value;

                    // check dir validity
                    string dirname = System.IO.Path.GetDirectoryName(modifiedPath);
                    // The directory part and the file-name part are checked against different
                    // sets, because the file-name set also rejects separators such as a backslash,
                    // which are legal inside the directory part.
                    foreach (char c in System.IO.Path.GetInvalidPathChars())
                    {
                        if (dirname.IndexOf(c) != -1)
                        {
                            throw new InvalidArgException(this.GetType().FullName, "FileName(set)", "file path should not contains character: \"" + c + "\"");
                        }
                    }

                    // check filename validit
                    string filename = System.IO.Path.GetFileName(modifiedPath);
                    // For example, "out?.txt" fails here on the question mark, and an
                    // InvalidArgException naming that character is thrown.
                    foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                    {
                        if (filename.IndexOf(c) != -1)
                        {
                            throw new InvalidArgException(this.GetType().FullName, "FileName(set)", "File name should not contains character: \"" + c + "\"");
                        }
                    }

                    this.m_fileName = modifiedPath;
                }
            }
        }

        // readonly property
        protected StreamWriter Writer
        {
            get
            {
                if (null == this.m_writer)
                {
                    FileStream fileHandle = ZwWinBase.FileSystem.File.CreateFile(this.FileName);
                    // The writer wraps the stream from CreateFile and uses the encoding current at
                    // this point.
                    this.m_writer = new StreamWriter(fileHandle, this.m_encoding);
                }
                return this.m_writer;
            }
        }

        public override void OutputString(string str)
        {
            this.Writer.Write(str);
        }

        public override void OutputLine(string str)
        {
            this.Writer.WriteLine(str);
        }

        public override void Flush()
        {
            this.Writer.Flush();
        }

        public override void Close()
        {
            this.Writer.Close();
        }

        // public implement system.idisposeable interface
        public void Dispose()
        {
            this.Dispose(true);
            // when a object's dispose be invoked, no neeed gc it again
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the true branch releases anything: it disposes the writer and then clears the name
        /// and encoding.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                if (this.m_writer != null)
                    this.m_writer.Dispose();
                this.m_writer = null;
                this.m_fileName = null;
                this.m_encoding = null;
            }
        }
    }
}
