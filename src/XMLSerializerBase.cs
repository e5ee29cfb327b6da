/*
 * Implements the serializer hooks as indented XML text: each element head, value and tail is one
 * line written through the abstract Writer, indented by tab strings chosen from the context Level.
 * Head and tail strings are assembled from Constan tokens, the document opens with an XML
 * declaration naming the current Encoding, and Flush and Close forward to the Writer while
 * tracking IsWritingStarted. Subclasses supply only the Writer and the Encoding.
 */
using System.Text;
using System.Collections.Generic;
using ZwBase;
using ZwXML;
using ZwWinBase.Utilities;

namespace ZwXMLWin
{
	/// <summary>
	/// XML序列化基类（基类，Equaled by XMLWinSerializerManager）
	/// </summary>
	public abstract class XMLSerializerBase:SerializerBase
	{
        #region Member fields

        /// <summary>
        /// 输出器，负责实际输出工作，是函数表
        /// </summary>
        protected abstract IOutputer Writer { get; }

        private bool m_bWritingStarted;
        #endregion

        #region Construction and Destruction
        public XMLSerializerBase() {
        }
        #endregion

        #region properties
        public override TerminalType Terminal
        {
            get { return TerminalType.Disk; }
        }

        public override bool IsWritingStarted
        {
            get
            {
                return m_bWritingStarted;
            }
            protected set
            {
                m_bWritingStarted = value;
            }
        }
        #endregion

        #region Help functions

        /// <summary>
        /// Builds the head in a fixed order: class name, id, name, namespace declaration, then
        /// attributes in dictionary order, and finally the closing token. An id is written whenever
        /// it is non-null, even if empty, while an empty name is skipped; all values are
        /// concatenated as given.
        /// </summary>
        protected static string MakeElementHeadString(string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts)
        {
            if (cls == null)
            {
                throw new InvalidArgException("SerializerBase", "MakeElementHeadString", "null class name 'cls'");
            }

            //拼串
            string writeStr = Constan.s_strLt + cls;
            if (id != null) writeStr += (Constan.s_strSpace + Constan.s_strId + id + Constan.s_strDQuotation);
            if (!string.IsNullOrEmpty(name))
                writeStr += (Constan.s_strSpace + Constan.s_strName + name + Constan.s_strDQuotation);
            // A namespace symbol without a namespace throws, while a namespace without a symbol is
            // left out.
            if (nssymble != null)//namespace symble有值，但是namespace没值
            {
                if (ns == null)
                {
                    throw new LogicalException("SerializerBase", "MakeElementHeadString", "a namespace has no value");
                }

                writeStr += (Constan.s_strSpace
                                       + Constan.s_strXMLNS
                                       + Constan.s_strColon
                                       + nssymble
                                       + Constan.s_strEqual
                                       + Constan.s_strDQuotation
                                       + ns
                                       + Constan.s_strDQuotation);
            }
            if (atts != null)
            {
                foreach (var attr in atts)
                {
                    writeStr += (Constan.s_strSpace + attr.Key + Constan.s_strEqual + Constan.s_strDQuotation + attr.Value + Constan.s_strDQuotation);
                }
            }

            writeStr += (Constan.s_strGt);

            return writeStr;
        }

        protected static string MakeElementTailString(string cls)
        {
            if (cls == null)
            {
                throw new LogicalException("SerializerBase", "MakeElementTailString", "null class name of element");
            }

            string writeStr = Constan.s_strEndLtSlash + cls + Constan.s_strGt;

            return writeStr;
        }

		/// <summary>
		/// 将资源全部释放（受保护）
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// 直接输出“带原始格式”的字符串（原汁原味）
		/// </summary>
		/// <param name="str"></param>
		protected void WriteRaw(string str)
		{
			//由于是“原汁原味”输出，所以不带Level
			WriteString(str);
		}

		/// <summary>
		/// 写出数据
		/// </summary>
		/// <param name="str"></param>
		protected void WriteString(string str)
		{
			Writer.OutputString(str);
		}

		/// <summary>
		/// 写出数据
		/// </summary>
		/// <param name="str"></param>
		protected void WriteLine(string str)
		{
			Writer.OutputLine(str);
		}

		/// <summary>
		/// 格式化出空格
		/// </summary>
		public void WriteReasonableTabs()
		{
			WriteString(GetTableString(Level));
		}

		/// <summary>
		/// 得到tab字符串
		/// </summary>
		/// <param name="level"></param>
		/// <returns></returns>
		public static string GetTableString(int level)
		{
			// Negative levels give an empty string, and levels 0 to 10 come straight from the
			// precomputed Constan.s_strTabs table.
			if (level < 0) return string.Empty;

			if (level < 11)//0-10预转换数据
			{
				//转换为相应Tab字符串
				return Constan.s_strTabs[level];
			}
			
			// Above 10, the loop appends level-10 s_strTab strings to the table's last entry; for
			// level 12, curN starts at 1, so two tabs are added to s_strTabs[10].
			int curN = level - 11;
			string str = Constan.s_strTabs[10];
			for (; curN >= 0; --curN)
			{
				str += Constan.s_strTab;
			}
			return str;
		}

        #endregion

        #region 基类函数实现
        protected override bool SubBeginWriteElement(tagContext ctx, string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts, out object obj)
        {
            obj = null;
            // Level is still the parent's here, because SerializerBase pushes the element's
            // context only after this hook returns, so a top-level element is written at level 0.
            WriteLine(GetTableString(Level) + MakeElementHeadString(cls, id, name, nssymble, ns, atts));

            return true;
        }

        protected override void SubEndWriteElement(tagContext ctx)
        {
            // Called after the pop, so the tail gets the same indent as the head; ctx.curCls
            // supplies the name for the closing tag.
            WriteLine(GetTableString(Level) + MakeElementTailString(ctx.curCls));
        }

        protected override void SubWriteValue(string value)
        {
            // A null value writes nothing; any other value goes on its own line at the element's
            // level, one tab step deeper than its head.
            if (value == null) return;

            WriteLine(GetTableString(Level) + value);
        }

        protected override void SubWriteElementLine(tagContext ctx, string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts, string value)
        {
            string valueStr = GetTableString(Level) + MakeElementHeadString(cls, id, name, nssymble, ns, atts);

            // With a null value, head and tail are written back to back on one line.
            if (value != null)
            {
                valueStr += value;
            }

            WriteLine(valueStr + MakeElementTailString(cls));
        }

        protected override void SubBeginWriteDocument()
        {
            // GetXMLEncodingName turns the current Encoding into the name written in the
            // declaration.
            WriteLine(Constan.s_strXMLHMark + Constan.s_strSpace + Constan.s_strEncoding + ZwWinBase.Utilities.Encoding.GetXMLEncodingName(Encoding) + Constan.s_strDQuotation + Constan.s_strXMLTMark);
        }

        protected override void SubEndWriteDocument()
        {
        }

        public override void Flush()
        {
            // Skipped before BeginWriteDocument and after Close, which resets IsWritingStarted.
            if (IsWritingStarted)
            {
                Writer.Flush();
            }
        }
        public override void Close()
        {
            Writer.Close();
            IsWritingStarted = false;
        }
        #endregion
    }
}
