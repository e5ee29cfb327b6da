/*
 * Reads XML from a disk file by supplying a TextFileInputer as the Reader of the text-stream
 * deserializer it extends. Setting FileName closes any current inputer and opens a new one.
 * Encoding, FileSize and FileName all read through that inputer and fall back to null or 0 while
 * none is set. Disposal closes and disposes the inputer before the base class releases its own
 * resources.
 */
using System;
using System.Text;
using ZwXML;
using ZwBase;
using Encoding = System.Text.Encoding;

namespace ZwXMLWin 
{
	/// <summary>
	/// 磁盘文件XML反序列化；唯一一个XML流输入器（打开磁盘文件，封锁成员）
	/// </summary>
	public class XMLFileDeserializer:XMLTextStreamDeserializer
	{
		#region Member Fields

		protected TextFileInputer m_inputer = null;
		#endregion

		#region Construction and Destruction
		public XMLFileDeserializer() 
		{
		}

		public XMLFileDeserializer(String filePath) 
		{
			FileName = filePath;
		}

		public XMLFileDeserializer(IDeserializer parent, String filePath)
			:base(parent)
		{
			FileName = filePath;	
		}

		#endregion

		#region Properties

		public String FileName
		{
			set
			{
				// The previous inputer is closed first, so switching files does not leave the old
				// file open.
				if (m_inputer != null)
				{
					m_inputer.Close();
				}
				
				m_inputer = new TextFileInputer(value);
			}
			get
			{
				if (m_inputer == null)
				{
					return null;
				}

				return m_inputer.FileName;
				
			}
		}
		
		protected long FileSize
		{
			get
			{
				if (m_inputer == null)
				{
					return 0;
				}
				return m_inputer.FileSize;
			}
		}

		protected override IInputer Reader
		{
			get
			{
				if (m_inputer == null)
				{
					// FileName is read from m_inputer, so with no inputer it is null and this
					// throws; a file has to be given through a constructor or FileName before
					// reading.
					if (string.IsNullOrEmpty(FileName))
					{
						throw new InvalidOperationException("you must specify a file before reading");
					}
					m_inputer = new TextFileInputer(FileName);
				}
				return m_inputer;
			}
		}

        public override Encoding Encoding
        {
            get 
            {
                if (m_inputer == null)
                {
					return null; 
                }

                return m_inputer.Encoding;
            }
        }
		
		public override TerminalType Terminal
		{
			get
			{
				return TerminalType.Disk;
			}
		}

		#endregion
	
		#region Methods

		/// <summary>
		/// 重载了释放函数
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Close();

				if (m_inputer != null)
				{
					m_inputer.Dispose();
					m_inputer = null;				
				}
			}
			base.Dispose(disposing);
		}

		public override void Close()
		{
			if (m_inputer != null)
			{
				m_inputer.Close();	
			}

		}

		#endregion	
	}
}
