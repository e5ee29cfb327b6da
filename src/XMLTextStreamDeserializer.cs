/*
 * Parses XML text one element at a time from the character buffer m_buf and cursor m_bufPos of the
 * cached base class. ReadNextElement skips to the next '<', splits the tag into tokens with
 * ReadATextBlock, classifies each one with ParseString, and then reads the text after the tag with
 * ReadValue. Open elements are tracked on ElementClsAndIdStack, which supplies each new element's
 * parentId and is popped by matching closing tags. A closing tag that empties the stack consumes
 * the rest of the input and returns with cls null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using ZwBase;
using ZwXML;

namespace ZwXMLWin
{
	/// <summary>
	/// XML文本反序列化器（封锁成员）
	/// </summary>
	public abstract class XMLTextStreamDeserializer:CachedTextStreamDeserializer
	{
		#region Construction
		public XMLTextStreamDeserializer() 
		{
		}

		public XMLTextStreamDeserializer(IDeserializer parent)
			:base(parent)
		{
		}
		#endregion

		#region Override

		/// <summary>
		/// 重载来做XML格式读出文本信息（封锁成员）
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="cls"></param>
		/// <param name="id"></param>
		/// <param name="parentId"></param>
		/// <param name="name"></param>
		/// <param name="nssymble"></param>
		/// <param name="ns"></param>
		/// <param name="atts"></param>
		/// <param name="value"></param>
		[DebuggerStepThrough]
		public override void ReadNextElement(Document doc, out string cls, out string id, out string parentId, out string name, out string nssymble, out string ns, out Dictionary<string, string> atts, out string value)
		{
			//将输出参数设定为null
			cls = null;
			id = null;
			name = null;
			nssymble = null;
			ns = null;
			parentId = null;
			value = null;
			atts = null;

			//先读入一空白块（封锁）
			ReadNextBlockWithAlertIfNeeded();
	
			//再搜索最新出现的一个带有左括号（小于号）符号的字符串（封锁）
			string strText = null;
			string str1 = null;
			string str2 = null;
			// Moves m_bufPos just past the next '<', skipping whatever text and whitespace come
			// before it.
			ReadToNextLT();

			//再读入一空白块（封锁）
			ReadNextBlockWithAlertIfNeeded();

			//一直读字符串直到搜索到右括号（大于号）符号为止（封锁）
			bool bSimplifiedEnd = false;
			// Tokens are read until the cursor rests on the '>' ending the tag; ReadATextBlock
			// stops before a '>' without consuming it, and after "/>" it leaves the cursor on the
			// '>'.
			while (m_buf[m_bufPos] != Constan.s_strGt[0])
			{
				strText = ReadATextBlock();
				if (string.IsNullOrEmpty(strText)) continue;

				eElementInfoType eInfoType = ParseString(strText, out str1, out str2);
				switch (eInfoType)
				{
					case eElementInfoType.Attribut:
						{
							// An attribute needs both a key and a value, and a repeated key throws
							// instead of overwriting.
							if (str1 == null || str2 == null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("unable to parse string: \"{0}\"", strText));

							if (atts == null)
								atts = new Dictionary<string, string>();
							if (atts.ContainsKey(str1))
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("Duplicated attribut name: \"{0}\"", str1));

							atts.Add(str1, str2);  
							break;
						}
					case eElementInfoType.ClassName:
						{
							if (str1 == null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("unable to parse string: \"{0}\"", strText));
							if (cls != null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("Duplicated class name: \"{0}\"", str1));

							cls = str1;
							break;
						}
					case eElementInfoType.Id:
						{
							if (str2 == null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("unable to parse string: \"{0}\"", strText));
							if (id != null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("Duplicated id: \"{0}\"", str1));
							// An id is accepted only after the class name has been read.
							if (cls == null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("There is not a class name before id: \"{0}\"", str1));
							
							id = str2;
							break;
						}
					case eElementInfoType.Name:
						{
							if (str2 == null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("unable to parse string: \"{0}\"", strText));
							if (name != null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("Duplicated name: \"{0}\"", str1));

							name = str2;
							break;
						}
					case eElementInfoType.Namespace:
						{
							if (str1 == null || str2 == null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("unable to parse string: \"{0}\"", strText));
							// Only one namespace declaration is accepted per element.
							if (ns != null || nssymble != null)
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("Duplicated namespace: \"{0}\", \"{1}\"", str1, str2));

							nssymble = str1;
							ns = str2;
							break;
						}
					case eElementInfoType.SimplifiedEndOfElement:
						{
							//如果栈不为空，说明现在正处于正常一个元素解析过程的尾部语句解析过程（标准的，通用的元素解析过程，不会在此退出）

                            //否则的话，说明现在正处于一个简易元素的解析语句（或者说简易元素的解析过程）
                            //所以只可能有class名称，但是不可能有id，name，namespace，attribute（even not textvalue！！！）
							if (ElementClsAndIdStack.Count>0)
							{
								//现在处理的元素是容器
								bSimplifiedEnd = true;
								//真SimplifiedEnd
								if (!string.IsNullOrEmpty(str1))
								{
									// "/>" is accepted only while some element is open, so a
									// self-closing root throws. For "<item/>" the token is
									// "item/>", str1 is "item", and that becomes the class.
									if (cls != null)
										throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("Duplicated class name: \"{0}\"", str1));

									cls = str1;
								}
							}
							else
							{
								//现在处理的元素不是容器（是简易元素）
								throw new InputStreamException(GetType().FullName, "ReadNextElement", "unexpected \"/>\"");
							}
							break;
						}
					case eElementInfoType.EndOfElement:
						{
							// A closing tag like "</a>" arrives as the token "/a"; trimming '/'
							// gives "a", which must equal the class on top of the stack, or the
							// element is reported as not closed.
							if (ElementClsAndIdStack.Count > 0
								&& (ElementClsAndIdStack.Peek().curCls == (strText.Trim('/'))))
							{
								//当读到一个带/的结束语句，且此结束语句的类名与最近的开始语句的类名一致时
								ElementClsAndIdStack.Pop();
								if (ElementClsAndIdStack.Count == 0)
								{
									//如果只剩下文档类
									//所有子元素已被全部读出，那么函数应当直接退出
									m_bufPos = m_bufValidPos + 1;
									Reader.ReadToEnd();
									return;
								}
								else
								{
									// Other elements are still open, so the same call goes on to
									// read the next tag, with the loop condition testing the
									// character after that '<'.
									ReadToNextLT();
									continue;
								}
							}
							else
							{
								throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("element: \"{0}\" not closed", strText.Trim('/')));
							}
						}
					case eElementInfoType.XMLHeader:
						{
							// The XML declaration is skipped by moving past the next '<', so its
							// remaining tokens are never parsed.
							ReadToNextLT();
							break;
						}
					default:
						{
							throw new InputStreamException(GetType().FullName, "ReadNextElement", string.Format("unable to parse string: \"{0}\"", strText));
						}
				}
			}

			//得出该元素的parentId（封锁）
			if (cls == null)
				throw new InputStreamException(GetType().FullName, "ReadNextElement", "unable to find class name of element");

			if (ElementClsAndIdStack.Count > 0)
			{
				// The parent id comes from the innermost open element; with none open, the element
				// is top level and takes the parent deserializer's RootID, or null when there is
				// no parent.
				parentId = ElementClsAndIdStack.Peek().curId;
			}
			else if (Parent != null)//没有有类进栈，说明该元素是一个顶层元素
			{
				parentId = Parent.RootID;
			}
			else//当前文档没有Parent，那么其Parent无域（一般不可能）
			{
				parentId = null;
			}
		
			//得到该元素的id
			if (id == null)
			{
				// A missing id is filled in by the Document, so every element returned has one.
				id = doc.GenerateReasonableId();
			}

			//如果不是一个单元素简易类型，则将当前元素信息入栈（封锁）
			if (!bSimplifiedEnd)
			{
				// Self-closing elements have no closing tag to pop them, so only ordinary elements
				// are pushed.
				DFDContext newCtx = default(DFDContext);
				newCtx.curCls = cls;
				newCtx.curId = id;
				ElementClsAndIdStack.Push(newCtx);
			}
			
			//读走“<”这个标志（封锁）
			++m_bufPos;
			
			//读入下一个大数据块（封锁）
			ReadNextBlockWithAlertIfNeeded();

			//做一次左右空白过滤之后读出“纯文本型”数据（可能为null，若为取反的动作则是：String.empty）【封锁】
			value = ReadValue();
		}

		#endregion
			
		#region Protected  Methods

		/// <summary>
		/// 直到缓存中出现符号symble（封锁）
		/// </summary>
		/// <param name="symble"></param>
		protected void ReadToNextSymble(char symble)
		{
			ReadNextBlockWithAlertIfNeeded();
			for (; ; )
			{
				// The post-increment leaves m_bufPos one past the matched symbol; searching '<' in
				// "ab<c" ends on 'c'.
				if (m_buf[m_bufPos++] == symble)
					break;
				ReadNextBlockWithAlertIfNeeded();
			}

			ReadNextBlockWithAlertIfNeeded();
		}

		/// <summary>
		/// 直到缓存中出现"<"符号（封锁）
		/// </summary>
		protected void ReadToNextLT()
		{
			ReadToNextSymble(Constan.s_strLt[0]);
		}

		/// <summary>
		/// 直到缓存中出现">"符号（封锁）
		/// </summary>
		protected void ReadToNextGT()
		{
			ReadToNextSymble(Constan.s_strGt[0]);
		}

		/// <summary>
		/// 读取文本（包括：本身出现的不合格字符串）（空白过滤）（封锁）
		/// </summary>
		/// <returns></returns>
		protected string ReadValue()
		{
			// Collects characters up to, but not including, the next '<', and leaves m_bufPos on
			// that '<' so the next ReadNextElement finds it with ReadToNextLT. Whenever
			// NeeadReadNextBlock reports the buffer exhausted, the span from posStart is appended
			// before ReadNextBlockWithAlert replaces the buffer, and posStart is then reset.
			int posStart = m_bufPos;
			bool bFindValidSymbleEnding = false;
			int curTotalReadedLength = s_bufferSize;
			int curAppendTimes = 1;
			StringBuilder strBuilder = new StringBuilder(curTotalReadedLength);
			int curReadedLength = 0;
			while (!bFindValidSymbleEnding)
			{
				//这时的m_bufPos是虚位置偏移量
				if (m_buf[m_bufPos] == Constan.s_strLt[0])
				{
					//遇到了结束符号
					bFindValidSymbleEnding = true;
				}
				else
				{
					++m_bufPos;
					//m_bufPos将会在函数NeeadReadNextBlock()里面进行是否超越界限的判断
					if (!NeeadReadNextBlock())
					{
						continue;
					}
				}

				//追加读入的值
				if ((curReadedLength = m_bufPos - posStart) > 0)
				{
					strBuilder.Append(m_buf, posStart, curReadedLength);
					// Capacity grows when less than one s_bufferSize is left, by a step that rises
					// each time: with S = s_bufferSize it goes S, 2S, 4S, 7S.
					if (!bFindValidSymbleEnding && (curTotalReadedLength - strBuilder.Length < s_bufferSize))
					{
						//容量倍增
						curTotalReadedLength += curAppendTimes * s_bufferSize;
						++curAppendTimes;
						strBuilder.EnsureCapacity(curTotalReadedLength);
					}
				}

				//读入下一个块，且重新记录当前位置【封锁】
				if (NeeadReadNextBlock())
				{
					ReadNextBlockWithAlert();
					posStart = m_bufPos;
				}
			}

			if (strBuilder.Length > 0)
			{
				string str = strBuilder.ToString();
				char[] trimSymble = new char[] { '\r', '\n', Constan.s_strSpace[0], Constan.s_strTab[0] };
				// Surrounding CR, LF, space and tab are trimmed, so whitespace-only text becomes
				// an empty string; no text at all also returns string.Empty.
				return str.Trim(trimSymble);
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// 读取src的一个块到字符串中；范围仅仅是链表一节点，块大小为256的倍数（求块个数为整除，如果是，则块个数加1）【封锁】
		/// </summary>
		/// <returns></returns>
		protected string ReadATextBlock()
		{
			//m_bufPos不一定指向非空白字符，>或者<
			ReadNextBlockWithAlertIfNeeded();		

			// Reads one tag token. Leading spaces and tabs are skipped, and the token ends at a
			// space or tab outside quotes, at the quote that closes a quoted value, before a '>',
			// or at "/>", which is appended and returned with the cursor on the '>'. So id="3"
			// comes back whole with both quotes, and a="x y" keeps its inner space.
			int curTotalReadedLength = 256;
			int curAppendTimes = 1;
			StringBuilder trueString = new StringBuilder(curTotalReadedLength);
			int quoteCount = 0;

			for (; ; )
			{
				if (m_buf[m_bufPos] == Constan.s_strDQuotation[0])
				{
					if (quoteCount > 0)
					{
						++m_bufPos;
						ReadNextBlockWithAlertIfNeeded();
						trueString.Append(Constan.s_strDQuotation);
						break;
					}
					else
					{
						// The first quote is counted and falls through to be appended; the second
						// is appended above and ends the token after the cursor steps past it.
						++quoteCount;
					}
				}
				else if (m_buf[m_bufPos] == Constan.s_strSpace[0]
						|| m_buf[m_bufPos] == Constan.s_strTab[0])
				{
                    if (trueString.ToString()==string.Empty)
                    {
                        ++m_bufPos;
                        ReadNextBlockWithAlertIfNeeded();
                        continue;
                    }
					else if (quoteCount == 0)
					{
						break;
					}
					else if (quoteCount > 1)
					{
                        break;
					}
				}
				else if (m_buf[m_bufPos] == Constan.s_strLSlash[0])
				{
					// A '/' outside quotes is checked against the next character: "/>" ends the
					// token, otherwise the '/' is kept and the next character is appended below.
					if (quoteCount == 0 || quoteCount > 1)
					{
						//预读一块
						++m_bufPos;
						ReadNextBlockWithAlertIfNeeded();
						
						//form "/>" string
						if (m_buf[m_bufPos] == Constan.s_strGt[0])
						{
							return trueString.Append(Constan.s_strLSlash + Constan.s_strGt).ToString();
						}
						trueString.Append(Constan.s_strLSlash);
					}
				}
				else if (m_buf[m_bufPos] == Constan.s_strGt[0])
				{
					//form text ending string ">"
					break;
				}
				else if (m_buf[m_bufPos] == Constan.s_strLt[0])
				{
					// A '<' inside a tag token is rejected.
					throw new InputStreamException(GetType().FullName, "ReadATextBlock", "unexpected '<' symble");
				}

				trueString.Append(m_buf[m_bufPos]);

				// Capacity starts at 256 and, whenever fewer than 5 free characters remain, grows
				// by 256 times a rising counter: 256, 512, 1024, 1792.
				if (curTotalReadedLength - trueString.Length < 5)//倍增的过程，预定的空间少于5
				{
					//每一次增加256
					curTotalReadedLength += 256 * curAppendTimes;
					++curAppendTimes;
				}
				trueString.EnsureCapacity(curTotalReadedLength);
				++m_bufPos;
				ReadNextBlockWithAlertIfNeeded();
			}

			return trueString.ToString();
		}

		/// <summary>
		/// 从字符串str中查找字符c而得到其左侧子串
		/// </summary>
		/// <param name="str"></param>
		/// <param name="c"></param>
		/// <param name="strLeft"></param>
		/// <param name="strRight"></param>
		protected void GetSubStringFrom(string str, char c, out string strLeft, out string strRight)
		{
			// Used to split namespace keys at the colon; more than two pieces throws, and the
			// pieces on either side become strLeft and strRight.
			string[] substrs = str.Split(c);
			if (substrs.Length == 0 || substrs.Length > 2)
				throw new InputStreamException(GetType().FullName, "GetValueFromString", string.Format("Illegal input string:\"{0}\"", str));

			strLeft = substrs[0];
            strRight = substrs[1];
		}

		/// <summary>
		/// 从字符串str中查找字符“=”而得到其左侧子串
		/// </summary>
		/// <param name="str"></param>
		/// <param name="strLeft"></param>
		/// <returns></returns>
		protected void GetEquationFrom(string str, out string strLeft, out string strRight)
		{
			int pos = str.IndexOf(Constan.s_strEqual);
			// The key must be non-empty, so '=' at position 0 or no '=' at all (-1) throws. Only
			// the first '=' splits, so a="b=c" gives key a and, after the quotes are trimmed,
			// value b=c.
			if (pos < 1)
				throw new InputStreamException(GetType().FullName, "GetEquationFrom", string.Format("Illegal input string:\"{0}\"", str));

			strLeft = str.Substring(0, pos);
			strRight = str.Substring(pos + 1);

			//读取出来的可能带有双引号
			if (!string.IsNullOrEmpty(strRight) && strRight[0] == Constan.s_strDQuotation[0])
				strRight = strRight.Trim(Constan.s_strDQuotation[0]);
		}

		/// <summary>
		/// 解析XML读出的文本(输出参数含义见声明)
		/// </summary>
		/// <param name="str"></param>
		/// <param name="str1"></param>
		/// <param name="str2"></param>
		/// <returns></returns>
		protected eElementInfoType ParseString(string str, out string str1, out string str2)
		{
			// Tests run in a fixed order and the first match wins: the s_strId prefix, the
			// s_strName prefix, s_strEqual followed by a quote (namespace when s_strXMLNS plus
			// s_strColon occurs, otherwise attribute), a trailing "/>", any '/', the XML header
			// marker, and finally a bare class name. So an attribute whose key starts with the id
			// or name prefix is classified as Id or Name.
			if (str == null) throw new InvalidArgException(GetType().FullName, "ParseString", "null string 'str' to parse");

            if (str.StartsWith(Constan.s_strId))
			{
				GetEquationFrom(str, out str1, out str2);
				return eElementInfoType.Id;
			}
			else if (str.StartsWith(Constan.s_strName))
			{
				GetEquationFrom(str, out str1, out str2);
				return eElementInfoType.Name;
			}
			else if (str.Contains(Constan.s_strEqual + Constan.s_strDQuotation))
			{
				if (str.Contains(Constan.s_strXMLNS + Constan.s_strColon))
				{
					string strQualiferName = null;
					GetEquationFrom(str, out str1, out str2);

					// The key is split again at the colon so that str1 returns only the namespace
					// symbol after it, while str2 holds the namespace value.
					GetSubStringFrom(str1, Constan.s_strColon[0], out strQualiferName, out str1);
					return eElementInfoType.Namespace;
				}
				else
				{
					GetEquationFrom(str, out str1, out str2);
					return eElementInfoType.Attribut;
				}
			}
            else if (str.EndsWith(Constan.s_strLSlash+Constan.s_strGt))
			{
                // A token of just "/>" has no class part, so str1 is null; "item/>" gives "item".
                str1 = str.Length > 2 ? str.Substring(0, str.Length - 2) : null;
                str2 = null;
				return eElementInfoType.SimplifiedEndOfElement;
			}
            else if (str.Contains(Constan.s_strLSlash))
            {
                str1 = null;
                str2 = null;
                return eElementInfoType.EndOfElement;
            }
            else if (str.Contains(Constan.s_strQuestion + Constan.s_strXML))//the first element for XML
            {
                str1 = null;
                str2 = null;
                return eElementInfoType.XMLHeader;
            }

			//只可能是className这一种情况了
            str2 = null;
			str1 = str;
			return eElementInfoType.ClassName;
		}

        /// <summary>
        /// Token kinds returned by ParseString and switched on in ReadNextElement.
        /// </summary>
        public enum eElementInfoType
		{
			ClassName,Id, Name, Namespace, Attribut,SimplifiedEndOfElement, EndOfElement,XMLHeader
		}
		#endregion
	}
}
