/*
 * A node of a Document tree. Its setters are internal, so its fields are filled by
 * Document.AddElement after validation. Children live in a private list that outside code sees
 * only read-only.
 */
using System.Collections.Generic;

namespace ZwXML
{
    /// <summary>
    /// an element of a Document; it enters the document through Document.AddElement
    /// </summary>
    public class Element
    {
        private List<Element> m_subElements = new List<Element>();

        internal Element(Document doc)
        {
            Doc = doc;
            // Attributs is a plain dictionary, so changes made to it directly go through no
            // validator.
            Attributs = new Dictionary<string, string>();
        }

        public string Class { get; internal set; }
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string NamespaceSymble { get; internal set; }
        public string Namespace { get; internal set; }
        public Dictionary<string, string> Attributs { get; private set; }
        public string Value { get; internal set; }
        public Element Parent { get; internal set; }
        public Document Doc { get; private set; }

        public IList<Element> SubElements
        {
            // A new read-only wrapper on each get; it cannot add, yet it shows children added
            // later.
            get { return m_subElements.AsReadOnly(); }
        }

        internal void AddSubElement(Element elm)
        {
            m_subElements.Add(elm);
        }

        // cls null: an element of any class
        public Element GetSubElementByName(string name, bool recursive, string cls)
        {
            // Depth-first in order: each child is matched, then its whole subtree, before the next
            // sibling, so a match deep under an earlier child wins over a later direct child.
            foreach (Element sub in m_subElements)
            {
                if (sub.Name == name && (cls == null || sub.Class == cls))
                    return sub;
                Element found = recursive ? sub.GetSubElementByName(name, true, cls) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        public int GetSubElementCount()
        {
            return m_subElements.Count;
        }
    }
}
