/*
 * Enforces XML naming and content rules on changes to elements and documents. Each check throws
 * ValidateFailException at the first broken rule and otherwise returns the checked input
 * unchanged. XMLElementRuleValidator is bound to one element and its document. It checks class
 * names, namespaces, names, values, attributes, parent changes and new child elements, using the
 * patterns in Rules plus checks against the element tree: names must be unique among same-class
 * siblings, and namespace prefixes must be declared on the element or an ancestor.
 * XMLDocumentRuleValidator checks ids and root elements for a whole document. Every public check
 * is virtual, so a subclass can tighten or relax it.
 */
using System;
using ZwXML;

namespace ZwXMLWin
{
    public class XMLElementRuleValidator : IElementValidator
    {
        /// <summary>
        /// The element whose changes are checked; set once by the constructor.
        /// </summary>
        private Element m_element;
        private Document m_doc;

        /// <summary>
        /// Internal, so instances are created only by code in this assembly, such as
        /// ValidatorFactory.
        /// </summary>
        internal XMLElementRuleValidator(Element elm, Document doc)
        {
            m_element = elm;
            m_doc = doc;
        }

        #region property - protect
        /// <summary>
        /// Exposes the bound element and document to subclasses that override the checks.
        /// </summary>
        protected Element ValidatorElement
        {
            get
            {
                return m_element;
            }
        }

        protected Document ValidatorDocument
        {
            get
            {
                return m_doc;
            }
        }
        #endregion

        #region method - protected
        /// <summary>
        /// Treats the text from each '&amp;' through the next ';' as a reference and fails unless
        /// it is one of the five known entities. When no ';' follows, IndexOf returns -1, which is
        /// below pre, so the check fails. Example: 'a&amp;amp;b' passes, while 'a&amp;b',
        /// 'a&amp;b;c' and 'a&amp;nbsp;' fail.
        /// </summary>
        protected bool CheckEntityRef(string value)
        {
            int pre = value.IndexOf('&');
            while (pre > -1)
            {
                int post = value.IndexOf(";", pre);
                if (post < pre || !Rules.IsEntityRef(value.Substring(pre, post - pre + 1)))
                {
                    return false;
                }
                // Resumes the search after the accepted ';', so each reference is examined once.
                pre = value.IndexOf("&", post + 1);
            }
            return true;
        }

        /// <summary>
        /// Counts ':' characters by jumping past each one found; 'a:b:c' gives 2 and 'abc' gives 0.
        /// </summary>
        protected int ColonCount(String s)
        {
            int count = 0;
            int pre = 0;           
            // The length check ends the loop once a ':' in the last position has been counted.
            while (pre < s.Length && s.IndexOf(":", pre)>-1)
            {
                pre = s.IndexOf(":", pre) + 1;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Compares ns with this element's namespace symbol, then with each ancestor's up to the
        /// root. Empty symbols never match, so an empty ns always returns false.
        /// </summary>
        protected bool IsNamespaceDefined(String ns)
        {
            string curElmNs = m_element.NamespaceSymble;
            if (!string.IsNullOrEmpty(curElmNs) && curElmNs == ns)
                return true;
            Element checkingElm = m_element.Parent;
            while (checkingElm != null)
            {
                curElmNs = checkingElm.NamespaceSymble;
                if (!string.IsNullOrEmpty(curElmNs) && curElmNs == ns)
                    return true;
                checkingElm = checkingElm.Parent;
            }
            return false;
        }
        #endregion

        #region method - public
        /// <summary>
        /// Null or empty means no namespace and is accepted. Otherwise the value may not contain
        /// '&lt;' or '"', and every '&amp;' must start a known entity reference.
        /// </summary>
        public virtual string VerifyNamespace(string ns)
        {
            if (String.IsNullOrEmpty(ns))
            {
                return ns;
            }
            if (Rules.CheckNamespaceValueRuleFail(ns))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNamespace", "namespace is not the effective url");
            }
            if (!CheckEntityRef(ns))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNamespace", "character '&' not character a char ';' or entity reference not define");
            }
            return ns;
        }

        /// <summary>
        /// Uses the same symbol rule as class names, so 'xmlns' or 'a b' is refused, while null or
        /// empty is accepted.
        /// </summary>
        public virtual string VerifyNamespaceSymble(string symble)
        {
            if (String.IsNullOrEmpty(symble))
            {
                return symble;
            }
            if (Rules.CheckNamespaceSymbleRuleFail(symble))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNamespaceSymble", String.Format("namespace symble \"{0}\" begins with string 'xml' or contains illegal characters", symble));
            }
            return symble;
        }

        /// <summary>
        /// A class name may carry one prefix before a single ':'. Only the part after the colon is
        /// checked against the symbol rule, and the full original name is returned. Example:
        /// 'ns:item' checks 'item' and returns 'ns:item', while ':x' and 'a:b:c' are refused.
        /// </summary>
        public virtual string VerifyClass(string cls)
        {
            string curCls = cls;
            if (string.IsNullOrEmpty(cls))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyClass", "class name is null or empty");
            }
            // A leading ':' is refused before counting colons, so ':x' never reaches the prefix
            // split.
            if (cls[0] == ':')
            {
                throw new ValidateFailException(GetType().FullName, "VerifyClass", "class name start with character ':'");
            }
            int colonCount = ColonCount(cls);
            if (colonCount == 1)
            {
                curCls = cls.Substring(cls.IndexOf(":") + 1);
            }
            if (colonCount > 1)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyClass", "class name contains more than one colon");
            }
            if (Rules.CheckClassNameRuleFail(curCls))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyClass", "class name begins with string 'xml' or contains illegal characters");
            }
            return cls;
        }

        /// <summary>
        /// Checks a new name for this element. It may not contain '/', '&lt;', '"' or '&gt;', every
        /// '&amp;' must start a known entity reference, and it must not repeat the name of a
        /// sibling of the same class.
        /// </summary>
        public virtual string VerifyNameModify(string name)
        {
            if (Rules.CheckNameRuleFail(name))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNameModify", "element name contains character '\"' '<' or '>'");
            }
            if (!CheckEntityRef(name))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNameModify", "character '&' not match a character ';' or entity reference not define");
            }
            // The sibling search is skipped for an empty name, before the document has a root, and
            // for a parentless element, so empty names and root elements are not refused as
            // duplicates here.
            if (!string.IsNullOrEmpty(name) && m_doc.Root != null && m_element.Parent != null && m_element.Parent.GetSubElementByName(name, false, m_element.Class) != null)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNameModify", String.Format("duplicate element name {0}", name));
            }
            return name;
        }

        /// <summary>
        /// A null value is returned at once with no checks.
        /// </summary>
        public virtual string VerifyValueModify(string value)
        {
            if (value == null)
                return null;
            // An element that already has children cannot take a value. This keeps text and
            // sub-elements apart; VerifyAddElement enforces the reverse.
            if (m_element.GetSubElementCount() != 0)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyValueModify", "value can not be set to element containers");
            }
            if (Rules.CheckValueRuleFail(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyValueModify", "value contains character '\"' '<' or '>'");
            }
            if (!CheckEntityRef(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyValueModify", "character '&' not character a char ';' or entity reference not define");
            }
            return value;
        }

        /// <summary>
        /// Checks a change to an attribute that must already exist on the element. 'id' and 'name'
        /// are refused in any letter case using a culture-aware comparison. The name must also pass
        /// the symbol rule, and the value must avoid '/', '&lt;', '"' and '&gt;' and use only known
        /// entity references.
        /// </summary>
        public virtual string VerifyAttribut(string att, string value)
        {
            if (string.IsNullOrEmpty(att) || string.IsNullOrEmpty(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", "attribute name or its value is null or empty");
            }
            if (att.Equals("id", StringComparison.CurrentCultureIgnoreCase) || att.Equals("name", StringComparison.CurrentCultureIgnoreCase))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", "attribute name can't be \"id\" or \"name\"");
            }
            if (!m_element.Attributs.ContainsKey(att))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", String.Format("attribute '{0}' was not existed", att));
            }
            if (Rules.CheckAttributeSymbleRuleFail(att))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", String.Format("attribute name '{0}' is begin with string 'xml' or contains illegal character", att));
            }
            if (Rules.CheckAttributeValueRuleFail(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", String.Format("value '{0}' contains character '\"' '<' or '>'", value));
            }
            if (!CheckEntityRef(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", String.Format("value '{0}' contains character '&' but not match with a character ';' or entity reference not define", value));
            }
            return value;
        }
               
        /// <summary>
        /// Rules for inserting newElm under parent. A null parent is allowed only when newElm is
        /// already the document root. A parent with a non-empty value cannot take children. An
        /// element cannot be its own parent. A non-empty name must be unique among the parent's
        /// children of the same class.
        /// </summary>
        public virtual Element VerifyAddElement(Element parent, Element newElm)
        {
            if (newElm == null)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "newElm is null");
            }
            if (parent == null && m_doc.Root != newElm)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "newElm has no parent and it isn't root element neither");
            }
            if (parent != null && !string.IsNullOrEmpty(parent.Value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "parent element has value, it can't add sub-elements");
            }
            if (parent != null && parent == newElm)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "newElm and it's parent are same element");
            }
            if (parent != null && !string.IsNullOrEmpty(parent.Value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "parent element has value");
            }
            // The lookup runs even for an unnamed element, but the final test means an empty name
            // is never reported as a duplicate.
            if (parent != null && parent.GetSubElementByName(newElm.Name, false, newElm.Class) != null && !(string.IsNullOrEmpty(newElm.Name)))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", String.Format("duplicate element name '{0}'", newElm.Name));
            }
            return newElm;
        }

        /// <summary>
        /// Counterpart of VerifyAttribut for adding an attribute, which must not exist yet. The
        /// reserved-name test lowercases with the current culture. The symbol, value and entity
        /// checks are the same as for a change.
        /// </summary>
        public virtual string VerifyAddAttribut(string att, string value)
        {
            if (string.IsNullOrEmpty(att) || string.IsNullOrEmpty(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", "attribute name or its value is null or empty");
            }
            if (att.ToLower() == "id" || att.ToLower() == "name")
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", "attribute name can't be \"id\" or \"name\"");
            }
            if (m_element.Attributs.ContainsKey(att))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", String.Format("duplicated attribute name '{0}'", att));
            }
            if (Rules.CheckAttributeSymbleRuleFail(att))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", "attribute name begins with string 'xml' or contains illegal characters");
            }
            if (Rules.CheckAttributeValueRuleFail(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", "attribute value contains character '\"' '<' or '>'");
            }            
            if (!CheckEntityRef(value))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAttribut", "attribute value contains character '&' but not match with a character ';' or entity reference not define");
            }            
            return value;
        }

        /// <summary>
        /// Re-parenting must stay within the same document. A null parent, which leaves the element
        /// without a parent, is allowed only while the document has no root yet.
        /// </summary>
        public virtual Element VerifyParentModify(Element parent)
        {
            if (parent != null)
            {
                if (m_element.Doc != parent.Doc)
                {
                    throw new ValidateFailException(GetType().FullName, "VerifyParentModify", "the parent to be modified belongs to a different document");
                }
            }
            else
            {
                if (m_element.Doc.Root != null)
                    throw new ValidateFailException(GetType().FullName, "VerifyParentModify", "Document Root have existed, the parent can not be null");
            }
            return parent;
        }

        /// <summary>
        /// A namespace prefix used by this element must pass the symbol rule and be declared as the
        /// namespace symbol of this element or an ancestor. For example, prefix 'a' on a child
        /// passes when its parent's NamespaceSymble is 'a'. Null or empty is accepted.
        /// </summary>
        public virtual string VerifyNamespaceReference(String nsr)
        {
            if (string.IsNullOrEmpty(nsr))
            {
                return nsr;
            }

            if (Rules.CheckNamespaceSymbleRuleFail(nsr))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNamespaceReference", String.Format("namespace symble \"{0}\" begins with string 'xml' or contains illegal characters", nsr));
            }

            if (!IsNamespaceDefined(nsr))
            {
                throw new ValidateFailException(GetType().FullName, "VerifyNamespaceReference", String.Format("namespace reference \"{0}\" was undefined", nsr));
            }
            return nsr;
        }
        #endregion
    }

    /// <summary>
    /// Document-wide checks, bound to one document at construction.
    /// </summary>
    public class XMLDocumentRuleValidator : IDocumentValidator
    {
        Document m_doc;

        public XMLDocumentRuleValidator(Document doc)
        {
            m_doc = doc;
        }

        /// <summary>
        /// Checks run in this order: emptiness, then uniqueness through Document.HasId, then
        /// format. '12' passes if unused, while '012' fails the format check.
        /// </summary>
        public virtual string VerifyId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ValidateFailException("DocumentValidator", "VerifyId", "null or empty id");
            }
            if (m_doc.HasId(id))
            {
                throw new ValidateFailException("DocumentValidator", "VerifyId", "duplicated id");
            }
            if (Rules.CheckIdRuleFail(id))
            {
                throw new ValidateFailException("DocumentValidator", "VerifyId", "id is not a number");
            }

            return id;
        }

        /// <summary>
        /// A root candidate must exist, belong to this document and have no parent.
        /// </summary>
        public virtual Element VerifyRootElement(Element newElm)
        {
            if (newElm == null)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "newElm is null");
            }
            if (newElm.Doc != m_doc)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "the new element does not belongs to this document");
            }
            if (newElm.Parent != null)
            {
                throw new ValidateFailException(GetType().FullName, "VerifyAddElement", "root element should not have a parent");
            }

            return newElm;
        }
    }
}
