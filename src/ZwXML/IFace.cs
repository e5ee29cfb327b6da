/*
 * Defines three seams of Document. An IDeserializer feeds Load one flat element record per call.
 * An ISerializer returns the callbacks that Serialize invokes. An IValidatorFactory makes the
 * validators through which AddElement passes every value it stores.
 */
using System.Collections.Generic;

namespace ZwXML
{
    public interface IDeserializer
    {
        string RootID { get; }
        /// <summary>
        /// Load checks this before every read.
        /// </summary>
        bool IsEOS { get; }
        /// <summary>
        /// Yields one element per call with its parent given by id; a null cls means no element
        /// this time, and a null parentId marks the root.
        /// </summary>
        void ReadNextElement(Document doc, out string cls, out string id, out string parentId, out string name, out string nssymble, out string ns, out Dictionary<string, string> atts, out string value);
    }

    public interface ISerializer
    {
        Document.BeginDocumentCallbacker BeginDocumentDelegate();
        Document.EndDocumentCallbacker EndDocumentDelegate();
        /// <summary>
        /// Its delegate returns whether the start tag was written; the end callback receives the
        /// opposite.
        /// </summary>
        Document.BeginElementCallbacker BeginElementCallbacker();
        Document.ValueCallbacker ValueDelegate();
        Document.EndElementCallbacker EndElementDelegate();
        Document.ElementLineCallbacker ElementLineDelegate();
    }

    public interface IValidatorFactory
    {
        IElementValidator CreateElementValidator(Element elm, Document doc);
        IDocumentValidator CreateDocumentValidator(Document doc);
    }

    public interface IElementValidator
    {
        string VerifyNamespace(string ns);
        string VerifyNamespaceSymble(string symble);
        string VerifyClass(string cls);
        string VerifyNameModify(string name);
        string VerifyValueModify(string value);
        /// <summary>
        /// The tests show that VerifyAttribut accepts a new value for an existing key and refuses
        /// an unknown key, while VerifyAddAttribut refuses a key that already exists.
        /// </summary>
        string VerifyAttribut(string att, string value);
        Element VerifyAddElement(Element parent, Element newElm);
        string VerifyAddAttribut(string att, string value);
        Element VerifyParentModify(Element parent);
        string VerifyNamespaceReference(string nsr);
    }

    public interface IDocumentValidator
    {
        string VerifyId(string id);
        Element VerifyRootElement(Element newElm);
    }
}
