// XML序列化注册表内容。
// 使用本机预定义的附加标签和image的注册表转储文件格式（非 MicroSoft 公司 .reg 文件格式）

using System;
using System.Collections.Generic;
using System.Text;

using ZwBase;
using ZwWinBase;

using Microsoft.Win32;

using ZwXML;

namespace ZwXMLWin
{
    /// <summary>
    /// context of icr deserialize
    /// </summary>
    public class SRDContext
    {
        /// <summary>
        /// One context per open key. keyPos and valuePos are cursors into the keys and values name
        /// arrays.
        /// </summary>
        public RegistryKey parentKey;
        public RegistryKey curKey;
        public string parentId;
        public string[] keys;
        public string[] values;
        public int keyPos;
        public int valuePos;

        public SRDContext(RegistryKey pKey, RegistryKey cKey, string pId, string[] ks, string[] vs, int kp, int vp)
        {
            this.parentKey = pKey;
            this.curKey = cKey;
            this.parentId = pId;
            this.keys = ks;
            this.values = vs;
            this.keyPos = kp;
            this.valuePos = vp;
        }
    }

    /// <summary>
    /// 系统注册表反序列化类
    /// </summary>
    public class SystemRegisterDeserializer : DeserializerBase
    {
        public static readonly char s_cSpliter = '\\';

        public static readonly string s_strRootCls = "RegRoot";
        public static readonly string s_strEntry = "RegEntry";
        public static readonly string s_strItem = "RegItem";

        public static readonly string s_strAttType = "ValueType";
        public static readonly string s_strAttCount = "ValueCount";
        public static readonly string s_strAttPath = "RootPath";
        public static readonly string s_strBinarySpliter = ZwXML.Constan.s_strSpace;
        public static readonly string s_strMutiStringSpliter = ZwXML.Constan.s_strNewLine;

        // fields define
        protected RegistryKey m_regKey;
        private Stack<SRDContext> m_contextStack;
        protected ZwWinBase.ZwEnvironmentVarHandle m_enviromentVarHandle;

        // ctor
        public SystemRegisterDeserializer(RegistryKey path)
        {
            this.Key = path;
        }

        public override TerminalType Terminal
        {
            get { return TerminalType.tt_Elements; }
        }

        public override bool IsContainer
        {
            get { return false; }
        }

        public override System.Text.Encoding Encoding
        {
            get { return System.Text.Encoding.Unicode; }
        }

        public override bool IsEOS
        {
            get
            {
                // False before the first read, because the stack does not exist yet. True once the
                // root context has been popped.
                if (this.m_contextStack == null)
                    return false;
                else
                    return this.m_contextStack.Count <= 0;
            }
        }

        public RegistryKey Key
        {
            protected get { return this.m_regKey; }
            set
            {
                this.m_regKey = value;
            }
        }

        protected Stack<SRDContext> ContextStack
        {
            get
            {
                if (this.m_contextStack == null)
                    this.m_contextStack = new Stack<SRDContext>();
                return this.m_contextStack;
            }
        }

        /// <summary>
        /// Each call does exactly one thing: it emits one value, emits one subkey, or pops a
        /// finished context. On a pop every out value stays null, so callers must expect a call
        /// that yields no element.
        /// </summary>
        protected void InternalReadNextElement(Document doc,
                                               out string cls,
                                               out string id,
                                               out string parentId,
                                               out string name,
                                               out string nssymble,
                                               out string ns,
                                               out Dictionary<string, string> atts,
                                               out string value)
        {
            cls = null;
            id = null;
            parentId = null;
            name = null;
            nssymble = null;
            ns = null;
            atts = null;
            value = null;

            SRDContext ctx = this.ContextStack.Peek();

            // read element "RegItem" to store value
            if ((ctx.values != null) && (ctx.values.Length > 0) && (ctx.valuePos < ctx.values.Length))
            {
                cls = s_strItem;
                id = doc.GenerateReasonableId();
                parentId = ctx.parentId;
                if (System.String.IsNullOrEmpty(parentId))
                    throw new LogicalException(this.GetType().FullName, "InternalReadNextElement", System.String.Format("a \"{0}\" has no parent", cls));

                name = ctx.values[ctx.valuePos];
                atts = new Dictionary<string, string>();

                RegistryValueKind vt = ctx.curKey.GetValueKind(ctx.values[ctx.valuePos]);
                atts.Add(s_strAttType, vt.ToString());

                int iCount = -1;
                value = this.ResolveValue(ctx.curKey.GetValue(ctx.values[ctx.valuePos]), vt, out iCount);
                // save PunctuatonToEntityRef before
                value = Rules.PunctuatonToEntityRef(value);

                // resolve string type value
                if (vt == RegistryValueKind.String && m_enviromentVarHandle != null)
                    value = m_enviromentVarHandle.Replace(value);

                // ResolveValue leaves iCount at -1 for scalar kinds, so ValueCount appears only
                // for Binary and MultiString.
                if (iCount >= 0)
                    atts.Add(s_strAttCount, iCount.ToString());

                // The cursor moves only after the element is built, so a throw above leaves the
                // same value to be read again.
                ctx.valuePos = ctx.valuePos + 1;
            }
            // read element "RegEntry" to store key
            else if ((ctx.keys != null) && (ctx.keys.Length > 0) && (ctx.keyPos < ctx.keys.Length))
            {
                // OpenSubKey opens read-only and returns null when the subkey is missing or access
                // is refused.
                RegistryKey keyInfo = ctx.curKey.OpenSubKey(ctx.keys[ctx.keyPos]);
                if (keyInfo == null)
                    throw new SystemRegisterException(this.GetType().FullName, "", ctx.curKey.Name + s_cSpliter.ToString() + ctx.keys[ctx.keyPos], "please make sure that you are authorized to access system register");

                id = doc.GenerateReasonableId();
                cls = s_strEntry;
                parentId = ctx.parentId;
                if (System.String.IsNullOrEmpty(parentId))
                    throw new LogicalException(this.GetType().FullName, "InternalReadNextElement", System.String.Format("a \"{0}\" has no parent", cls));

                name = ZwWinBase.SystemRegistry.GetRegistryKeyName(keyInfo);
                // The new context's parentId is this entry's id, so its children attach to it.
                // Pushing it makes the next call descend into it before any sibling, which makes
                // the walk depth-first.
                SRDContext subCtx = new SRDContext(ctx.curKey, keyInfo, id, keyInfo.GetSubKeyNames(), keyInfo.GetValueNames(), 0, 0);
                this.ContextStack.Push(subCtx);

                // ctx remains in the stack below subCtx, so this advance takes effect when the
                // walk returns to it.
                ctx.keyPos = ctx.keyPos + 1;
            }
            // end of key and value of this key
            else
            {
                // For the root context curKey is Key itself, so the root key is closed here too.
                ctx.curKey.Close();
                this.ContextStack.Pop();
            }
        }

        /// <summary>
        /// Joins array items with the multi-string splitter and skips empty items, but iCount is
        /// the full array length. Example: {"a","","b"} gives "a", splitter, "b" with count 3. If
        /// obj is not a T[], the result is empty with count 0.
        /// </summary>
        protected string PackValueSet<T>(object obj, out int iCount)
        {
            iCount = 0;
            T[] srcArray = obj as T[];
            if (srcArray == null || srcArray.Length == 0)
            {
                return System.String.Empty;
            }
            else
            {
                // Assumes about 20 chars per item. iLen then reserves each item's length plus 2
                // for the splitter.
                StringBuilder sb = new StringBuilder(srcArray.Length * 20);
                int iLen = 0;
                string str = null;
                for (int i = 0; i <= srcArray.Length - 1; i++)
                {
                    str = srcArray[i].ToString();
                    if (str != null && str.Length > 0)
                    {
                        iLen = iLen + str.Length + 2;
                        sb.EnsureCapacity(iLen);
                        if (i == srcArray.Length - 1)
                            sb.Append(srcArray[i].ToString());
                        else
                            sb.Append(srcArray[i].ToString() + s_strMutiStringSpliter);
                    }
                }
                iCount = srcArray.Length;
                return sb.ToString();
            }
        }

        // resolve value from RegistryKey.GetValue
        protected string ResolveValue(object obj, RegistryValueKind vt, out int iCount)
        {
            // -1 means "no count"; the caller then omits the ValueCount attribute.
            iCount = -1;
            if (obj == null)
                return System.String.Empty;

            switch (vt)
            {
                case RegistryValueKind.Binary:
                    {
                        byte[] srcArray = obj as byte[];
                        if ((srcArray == null) || (srcArray.Length == 0))
                        {
                            iCount = 0;
                            return System.String.Empty;
                        }

                        iCount = srcArray.Length;

                        // Two hex digits per byte, separated by the binary splitter. Example:
                        // {0x0A, 0xFF} gives "0A", splitter, "FF" with count 2.
                        StringBuilder sb = new StringBuilder(srcArray.Length * 3 + 8);
                        for (int i = 0; i <= srcArray.Length - 1; i++)
                        {
                            if (i == srcArray.Length - 1)
                                sb.Append(srcArray[i].ToString("X2"));
                            else
                                sb.Append(srcArray[i].ToString("X2") + s_strBinarySpliter);
                        }
                        return sb.ToString();
                    }

                case RegistryValueKind.MultiString:
                    return this.PackValueSet<string>(obj, out iCount);

                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    {
                        string str = obj.ToString();
                        // Text is cut at the first NUL and anything after it is dropped.
                        if (str.Contains("\0"))
                        {
                            int idx = str.IndexOf("\0");
                            str = str.Remove(idx);
                        }
                        return str;
                    }

                case RegistryValueKind.DWord: // 32 bit
                    {
                        int result = 0;
                        if (Int32.TryParse(obj.ToString(), out result) == false)
                            throw new InputStreamException(this.GetType().FullName, "ResolveValue", String.Format("{0} is not a dword type", obj.ToString()));
                        // The signed value is reinterpreted as unsigned, so -1 is written as
                        // "4294967295".
                        return unchecked((uint)result).ToString();
                    }

                case RegistryValueKind.QWord: // 64 bit
                    {
                        long result = 0L;
                        if (Int64.TryParse(obj.ToString(), out result) == false)
                            throw new InputStreamException(this.GetType().FullName, "ResolveValue", String.Format("{0} is not a dword type", obj.ToString()));
                        // -1 becomes "18446744073709551615".
                        return unchecked((ulong)result).ToString();
                    }

                case RegistryValueKind.None:
                case RegistryValueKind.Unknown:
                    return obj.ToString();

                default:
                    return obj.ToString();
            }
        }

        // attach to base.dispose(disposing)
        protected override void Dispose(bool disposing)
        {
            // Key and stack are released only on the disposing path.
            if (disposing)
            {
                base.Dispose(true);
                if (this.m_regKey != null)
                    this.m_regKey.Dispose();
                this.m_regKey = null;
                if (this.m_contextStack != null)
                    this.m_contextStack.Clear();
                this.m_contextStack = null;
            }
            else
            {
                base.Dispose(false);
            }
        }

        public override void ReadNextElement(Document doc,
                                             out string cls,
                                             out string id,
                                             out string parentId,
                                             out string name,
                                             out string nssymble,
                                             out string ns,
                                             out Dictionary<string, string> atts,
                                             out string value)
        {
            if (doc == null)
                throw new InvalidArgException(this.GetType().FullName, "ReadNextElement", "null document 'doc'");

            if (this.Key == null)
                throw new LogicalException(this.GetType().FullName, "ReadNextElement", "register key not specified");

            if (this.IsEOS)
                throw new InputStreamException(this.GetType().FullName, "ReadNextElement", "attempt to read after EOS flag");

            // first, output all data of register, open all sub key and all subkey's value
            if (this.ContextStack.Count == 0)
            {
                id = doc.GenerateReasonableId();
                string[] vals = new string[0];
                // The root has no parent key; parentKey is null only here.
                SRDContext ctx = new SRDContext(null, this.Key, id, this.Key.GetSubKeyNames(), vals, 0, 0);
                this.ContextStack.Push(ctx);

                cls = s_strRootCls;
                // Only the root may have a null parent id; the entries and items beneath it throw
                // without one.
                if (this.Parent != null)
                    parentId = this.Parent.RootID;
                else
                    parentId = null;
                name = ZwWinBase.SystemRegistry.GetRegistryKeyName(ctx.curKey);
                nssymble = null;
                ns = null;
                atts = new Dictionary<string, string>();
                atts.Add(s_strAttPath, ctx.curKey.Name);
                value = null;
            }
            // start to read sub key and value of root
            else
            {
                this.InternalReadNextElement(doc, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
            }
        }

        /// <summary>
        /// Closes only the root key; contexts still on the stack keep their keys open.
        /// </summary>
        public override void Close()
        {
            if (this.Key != null)
                this.Key.Close();
        }

        /// <summary>
        /// The handle is applied only to String values, after escaping.
        /// </summary>
        public void AddEnviromentVarHandle(ZwWinBase.ZwEnvironmentVarHandle handle)
        {
            this.m_enviromentVarHandle = handle;
        }
    }

    /// <summary>
    /// 校验器扩展
    /// </summary>
    public class SystemRegistryElementValidator : XMLElementRuleValidator
    {
        internal SystemRegistryElementValidator(Element elm, Document doc) : base(elm, doc)
        {
        }

        /// <summary>
        /// Placeholder tokens that stand in for '/', '&lt;' and '&gt;' inside names and values.
        /// </summary>
        public static readonly string sLeftSlash = "^-LSESCAPING-^";
        public static readonly string sLt = "^-LTESCAPING-^";
        public static readonly string sGt = "^-GTESCAPING-^";

        // methods
        public override string VerifyNameModify(string name)
        {
            if (System.String.IsNullOrEmpty(name))
                return name;
            else
                return SystemRegistryElementValidator.PunctuatonToEntityRef(name);
        }

        public override string VerifyValueModify(string value)
        {
            if (System.String.IsNullOrEmpty(value))
                return value;
            else
                return SystemRegistryElementValidator.PunctuatonToEntityRef(value);
        }

        /// <summary>
        /// Attribute values pass through unescaped.
        /// </summary>
        public override string VerifyAddAttribut(string att, string value)
        {
            return value;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Example: "a/b" becomes "a^-LSESCAPING-^b".
        /// </summary>
        public static string PunctuatonToEntityRef(string buf)
        {
            if (System.String.IsNullOrEmpty(buf))
                return buf;
            else
                return buf.Replace("/", SystemRegistryElementValidator.sLeftSlash).Replace("<", SystemRegistryElementValidator.sLt).Replace(">", SystemRegistryElementValidator.sGt);
        }
    }

    public class SystemRegistryValidatorFactory : IValidatorFactory
    {
        public SystemRegistryValidatorFactory()
        {
        }

        public virtual IElementValidator CreateElementValidator(Element elm, Document doc)
        {
            return new SystemRegistryElementValidator(elm, doc);
        }

        public virtual IDocumentValidator CreateDocumentValidator(Document doc)
        {
            // Document-level checks use the plain XML rules; only element checks are
            // registry-specific.
            return new XMLDocumentRuleValidator(doc);
        }
    }
}
