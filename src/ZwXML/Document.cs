/*
 * Builds and holds a tree of Element objects, passing every field through validators from the
 * factory before it is stored. Load takes flat records from an IDeserializer and finds each
 * record's parent by id in m_elements, so a parent has to be read before its children. Serialize
 * walks the tree depth-first and calls the delegates the ISerializer hands back, passing the
 * serializer itself as the user data. m_maxId follows the largest numeric id added, for
 * GenerateReasonableId.
 */
using System.Collections.Generic;

namespace ZwXML
{
    /// <summary>
    /// a tree of elements, each checked by the validators of the document's factory
    /// </summary>
    public class Document
    {
        public delegate void BeginDocumentCallbacker(Document doc, object udata);
        public delegate void EndDocumentCallbacker(Document doc, object udata);
        public delegate bool BeginElementCallbacker(Element elm, object udata);
        public delegate void ValueCallbacker(string value, object udata);
        /// <summary>
        /// bElmWasBypassed is the negation of what BeginElementCallbacker returned for the same
        /// element.
        /// </summary>
        public delegate void EndElementCallbacker(bool bElmWasBypassed, Element elm, object udata);
        public delegate void ElementLineCallbacker(Element elm, object udata);

        private IValidatorFactory m_factory;
        /// <summary>
        /// Maps each id to its element, both to resolve parent ids during Load and for HasId;
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<string, Element> m_elements = new Dictionary<string, Element>();
        /// <summary>
        /// Only ids that parse as long count: after ids "1", "2" and "x", m_maxId is 2 and
        /// GenerateReasonableId gives "3".
        /// </summary>
        private long m_maxId = 0;

        public Document(IValidatorFactory factory)
        {
            m_factory = factory;
        }

        public Element Root { get; private set; }

        public bool HasId(string id)
        {
            return m_elements.ContainsKey(id);
        }

        // one past the largest id in use
        public string GenerateReasonableId()
        {
            return (m_maxId + 1).ToString();
        }

        public Element AddElement(Element parent, string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts, string value)
        {
            // New validators on every call; the element validator is bound to the new element
            // before any of its fields are set.
            IDocumentValidator docValidator = m_factory.CreateDocumentValidator(this);
            Element elm = new Element(this);
            IElementValidator validator = m_factory.CreateElementValidator(elm, this);

            // Each Verify call returns the value to store. All of them run before the tree is
            // touched, so one that throws leaves Root, the parent and the id map as they were.
            elm.Id = docValidator.VerifyId(id);
            elm.Class = validator.VerifyClass(cls);
            elm.Parent = validator.VerifyParentModify(parent);
            if (name != null)
                elm.Name = validator.VerifyNameModify(name);
            elm.NamespaceSymble = validator.VerifyNamespaceSymble(nssymble);
            elm.Namespace = validator.VerifyNamespace(ns);
            // For class "p:Item" the prefix "p" is checked; a colon at index 0 or no colon skips
            // the check. Only a throw matters, since the returned string is dropped.
            int colon = elm.Class.IndexOf(Constan.s_strColon);
            if (colon > 0)
                validator.VerifyNamespaceReference(elm.Class.Substring(0, colon));
            if (atts != null)
            {
                foreach (KeyValuePair<string, string> att in atts)
                    elm.Attributs.Add(att.Key, validator.VerifyAddAttribut(att.Key, att.Value));
            }
            elm.Value = validator.VerifyValueModify(value);

            // A null parent makes the element the document root.
            if (parent == null)
                Root = docValidator.VerifyRootElement(elm);
            else
                parent.AddSubElement(validator.VerifyAddElement(parent, elm));

            m_elements.Add(elm.Id, elm);
            long numericId;
            // Example: adding id "12" while m_maxId is 4 raises it to 12; id "3" leaves it at 4.
            if (long.TryParse(elm.Id, out numericId) && numericId > m_maxId)
                m_maxId = numericId;
            return elm;
        }

        public void Load(IDeserializer deserializer)
        {
            string cls, id, parentId, name, nssymble, ns, value;
            Dictionary<string, string> atts;
            while (!deserializer.IsEOS)
            {
                deserializer.ReadNextElement(this, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
                // A null class means the read produced no element, as happens on the final read at
                // the end of the stream.
                if (cls == null)
                    continue;
                // The indexer throws KeyNotFoundException when the parent id has not been loaded
                // yet.
                AddElement(parentId == null ? null : m_elements[parentId], cls, id, name, nssymble, ns, atts, value);
            }
        }

        public void Serialize(ISerializer serializer)
        {
            serializer.BeginDocumentDelegate()(this, serializer);
            if (Root != null)
                SerializeElement(Root, serializer);
            serializer.EndDocumentDelegate()(this, serializer);
        }

        private void SerializeElement(Element elm, ISerializer serializer)
        {
            // A leaf goes out as one line through ElementLineDelegate, which receives the whole
            // element, value included.
            if (elm.GetSubElementCount() == 0)
            {
                serializer.ElementLineDelegate()(elm, serializer);
                return;
            }

            // The value is written only when non-empty, then the children in order, then the
            // close.
            bool bElmWritten = serializer.BeginElementCallbacker()(elm, serializer);
            if (!string.IsNullOrEmpty(elm.Value))
                serializer.ValueDelegate()(elm.Value, serializer);
            foreach (Element sub in elm.SubElements)
                SerializeElement(sub, serializer);
            serializer.EndElementDelegate()(!bElmWritten, elm, serializer);
        }
    }
}
