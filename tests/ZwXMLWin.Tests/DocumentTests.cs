/*
 * Checks Document with the plain ValidatorFactory: loading the sample file rebuilds its tree, ids
 * and namespaces, and AddElement refuses each element that breaks an XML rule while leaving the
 * tree unchanged.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZwXML;
using ZwXMLWin;

namespace ZwXMLWin.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Wraps a single attribute in the dictionary form that AddElement takes.
        /// </summary>
        private static Dictionary<string, string> Atts(string key, string value)
        {
            return new Dictionary<string, string> { { key, value } };
        }

        [Fact]
        public void LoadBuildsTheTreeOfAnXMLFile()
        {
            string path = TempFile.Write(TempFile.Sample);
            Document doc = new Document(new ValidatorFactory());
            doc.Load(new XMLFileDeserializer(path));
            // Deleted right after Load, so every check below runs on the tree held in memory.
            File.Delete(path);

            Assert.Equal("Root", doc.Root.Class);
            Assert.Equal("r", doc.Root.Name);
            // The namespace comes from the xmlns:p attribute on the root of the sample.
            Assert.Equal("urn:p", doc.Root.Namespace);
            Assert.Equal(2, doc.Root.GetSubElementCount());
            Element a = doc.Root.SubElements[0];
            Assert.Equal("p:A", a.Class);
            Assert.Equal("one", a.Value);
            Assert.Equal("v", a.Attributs["k"]);
            Element c = doc.Root.SubElements[1].SubElements[0];
            Assert.Equal("C", c.Class);
            Assert.Same(doc.Root.SubElements[1], c.Parent);
            // C never names its id, so this shows that the id "4" from the file is registered.
            Assert.True(doc.HasId("4"));
        }

        [Fact]
        public void AddElementEnforcesTheXMLRules()
        {
            Document doc = new Document(new ValidatorFactory());
            // The root declares prefix "p" for "urn:p", which makes "p:Item" valid below it and
            // leaves "q:Item" undeclared.
            Element root = doc.AddElement(null, "Root", "1", "r", "p", "urn:p", null, null);
            Element good = doc.AddElement(root, "p:Item", "2", "a", null, null, Atts("k", "v"), "x &amp; y");
            Assert.Same(good, root.GetSubElementByName("a", false, "p:Item"));
            // Ids "1" and "2" are numeric, so the next proposal is "3".
            Assert.Equal("3", doc.GenerateReasonableId());

            // Each call differs from a valid add in one point: a class beginning with "xml", a
            // name already used by a sibling of that class, a ">" in the name, a parent that holds
            // a value, an "id" or "Name" attribute, an undeclared prefix, the repeated id "2", the
            // non-numeric id "x3", and a second root.
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "xmlItem", "3", null, null, null, null, null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "p:Item", "3", "a", null, null, null, null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "Item", "3", "a>b", null, null, null, null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(good, "Sub", "3", null, null, null, null, null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "Item", "3", null, null, null, Atts("id", "5"), null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "Item", "3", null, null, null, Atts("Name", "n"), null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "q:Item", "3", null, null, null, null, null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "Item", "2", null, null, null, null, null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(root, "Item", "x3", null, null, null, null, null));
            Assert.Throws<ValidateFailException>(() => doc.AddElement(null, "Root", "3", null, null, null, null, null));

            // A validator made for an element already in the tree checks attribute changes against
            // that element's attributes.
            IElementValidator validator = new ValidatorFactory().CreateElementValidator(good, doc);
            Assert.Throws<ValidateFailException>(() => validator.VerifyAddAttribut("k", "w"));
            Assert.Equal("w", validator.VerifyAttribut("k", "w"));
            Assert.Throws<ValidateFailException>(() => validator.VerifyAttribut("missing", "w"));
            Assert.Equal("other", new ValidatorFactory().CreateElementValidator(root, doc).VerifyNameModify("other"));
            // None of the refused adds reached the tree: the root still has only "good".
            Assert.Equal(1, root.GetSubElementCount());
        }
    }
}
