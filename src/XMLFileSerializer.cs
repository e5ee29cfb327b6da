/*
 * Writes XML to a disk file by supplying a FileStreamOutputer as the Writer of XMLSerializerBase.
 * The outputer is built with the chosen encoding, which is Encoding.Default unless one is passed.
 * IsContainer is false. Encoding can change only before BeginWriteDocument and is pushed into any
 * existing outputer.
 */
using System.Text;
using ZwXML;
using ZwBase;
using Encoding = System.Text.Encoding;

namespace ZwXMLWin
{
	/// <summary>
	/// 磁盘文件XML序列化器-直接写入XML文件（封锁成员）
	/// </summary>
	public class XMLFileSerializer:XMLSerializerBase
	{
		#region Member fields

		/// <summary>
		/// Writer单指向文件输出器
		/// </summary>
		private FileStreamOutputer m_writer = null;

		/// <summary>
		/// 写入文件的编码
		/// </summary>
		private Encoding m_encoding = Encoding.Default;

		#endregion

		#region Construction and destruction
		public XMLFileSerializer(string fname)
		{
			InitializeFileName(fname);
		}

		public XMLFileSerializer(Encoding encoding, string fname)
		{
			// Set before InitializeFileName so the file outputer is created with this encoding.
			m_encoding = encoding;
			InitializeFileName(fname);
		}
		#endregion

		#region Override

		protected override IOutputer Writer
		{
			get
			{
				if (m_writer == null)
				{
					m_writer = new FileStreamOutputer(m_encoding);
				}
				return m_writer;
			}
		}
			
		/// <summary>
		/// 是不是容器
		/// </summary>
		public override bool IsContainer
		{
			get
			{ 
				return false;
			}
		}

		public override Encoding Encoding
		{
			get
			{
				return m_encoding;
			}
			set
			{
				// Blocked once writing has started, because the XML declaration already names the
				// encoding that was in effect.
				if (IsWritingStarted)
				{
					throw new IllogicalOperationException("DiskFileXMLSerializer" ,"Encoding(set)", "'Encoding' field Can not be modified while writing");
				}
				
				m_encoding = value;
				
				if (m_writer != null)
				{
					m_writer.Encoding = m_encoding;
				}
			}
		}

		/// <summary>
		/// 将资源全部释放（受保护）
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_writer != null)
				{
					m_writer.Dispose();
				}
				m_writer = null;
				m_encoding = null;
			}
			base.Dispose(disposing);
		}

		#endregion
	
		#region Help functions
		protected void InitializeFileName(string	fileName)
		{
			// A null or empty name leaves no outputer; the Writer getter then creates one from the
			// encoding alone.
			if (string.IsNullOrEmpty(fileName))
			{
				m_writer = null;
				return;
			}
			m_writer = new FileStreamOutputer(fileName, m_encoding);
		}
		#endregion
	}//end class XMLFileSerializer
}//end namespace
