/*
 * Base text outputter in which every typed write (lines, raw chars, 32- and 64-bit signed and
 * unsigned integers, doubles) becomes a string handed to the single abstract OutputString, so a
 * subclass only has to implement that and Encoding. Line output appends NewLine, which defaults to
 * "\n" and can be replaced. ClearAll, Flush and Close do nothing here.
 */
using System.Text;
using ZwBase;
using ZwXML;
using ZwWinBase;
using Encoding = System.Text.Encoding;

namespace ZwXMLWin
{
	/// <summary>
	/// 文本输出器基类
	/// </summary>
	public abstract class OutputBase:IOutputer
	{
        #region Member Fields
        private string m_newLine = "\n";
        #endregion

		#region Properties

        /// <summary>
        /// 换行符
        /// </summary>
        public virtual string NewLine
        {
            set
            {
                m_newLine = value;
            }
            get
            {
                return m_newLine;
            }
        }

        /// <summary>
        /// 输出编码
        /// </summary>
		public abstract Encoding Encoding
		{
			get;
			set;
		}
        #endregion

        #region Methods

        public virtual void OutputLine(string str)
		{
			OutputString(str + NewLine);
		}

		public virtual void OutputLine()
		{	
			OutputString(NewLine);
		}		
		
		public abstract void OutputString(string str);
		
		public virtual void OutputRaw(char[] bytes)
		{
			OutputString(new string(bytes));
		}

		public virtual void OutputInt32(int v)
		{
			OutputString(v.ToString());
		}

		public virtual void OutputInt64(long v)
		{
			OutputString(v.ToString());
		}
		
		public virtual void OutputUInt32(uint v)
		{
			OutputString(v.ToString());
		}
		
		public virtual void OutputUInt64(ulong v)
		{
			OutputString(v.ToString());
		}

		public virtual void OutputFloat(double d)
		{
			// The invariant culture keeps the decimal separator independent of the machine locale,
			// so 1.5 is written as "1.5" and never as "1,5".
			OutputString(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}		

		public virtual void ClearAll()
		{
		}

		public virtual void Flush()
		{
		}

		public virtual void Close()
		{
		}
        #endregion
    }
}
