/*
 * Drives XMLFileSerializer directly and through Document.Serialize, and XMLFileDeserializer
 * directly and through Document.Load. The tests cover the indented layout, switching ids on and
 * off, changing the encoding before writing, culture-independent numbers, a round trip of the
 * sample, element-by-element reading, input that crosses block borders, and rejection of malformed
 * or missing files.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using ZwBase;
using ZwXML;

namespace ZwXMLWin.Tests
{
    public class XMLFileTests
    {
        [Fact]
        public void SerializerWritesTheCallsAsAnIndentedFile()
        {
            string path = Path.GetTempFileName();
            XMLFileSerializer serializer = new XMLFileSerializer(new UTF8Encoding(false), path);
            // With OutputID on, every start tag carries an id attribute until it is switched off.
            serializer.OutputID = true;
            serializer.BeginWriteDocument();
            // Once the document has begun, the encoding can no longer change.
            Assert.Throws<IllogicalOperationException>(() => serializer.Encoding = System.Text.Encoding.Unicode);
            Assert.Throws<InvalidArgException>(() => serializer.BeginWriteElement(null, "1", null, null, null, null));

            // The namespace symbol and URI together become the attribute xmlns:p="urn:p".
            serializer.BeginWriteElement("Root", "1", "r", "p", "urn:p", null);
            // WriteElement puts the value on its own line, one tab deeper than the tags, and
            // writes id and name before the other attributes.
            serializer.WriteElement("p:A", "2", "a", null, null, new Dictionary<string, string> { { "k", "v" } }, "one");
            // Switched off mid-document, so B and C are written without ids.
            serializer.OutputID = false;
            serializer.BeginWriteElement("B", "3", null, null, null, null);
            // WriteElementLine writes the start tag, value and end tag on one line.
            serializer.WriteElementLine("C", "4", "c", null, null, null, "two");
            serializer.EndWriteElement(false);
            serializer.EndWriteElement(false);
            serializer.EndWriteDocument();

            Assert.Equal(TempFile.Header + "<Root id=\"1\" name=\"r\" xmlns:p=\"urn:p\">\n\t<p:A id=\"2\" name=\"a\" k=\"v\">\n\t\tone\n\t</p:A>\n\t<B>\n\t\t<C name=\"c\">two</C>\n\t</B>\n</Root>\n", File.ReadAllText(path));
            File.Delete(path);
        }

        private class OutputerSerializer : XMLFileSerializer
        {
            public OutputerSerializer(System.Text.Encoding encoding, string fname) : base(encoding, fname) { }
            /// <summary>
            /// Exposes the protected Writer so the tests can reach the IOutputer.
            /// </summary>
            public IOutputer Outputer { get { return Writer; } }
        }

        [Fact]
        public void SerializerWriterReopensOnANewEncodingAndWritesInvariantNumbers()
        {
            string path = Path.GetTempFileName();
            OutputerSerializer serializer = new OutputerSerializer(new UTF8Encoding(false), path);
            Assert.Equal("\n", serializer.Outputer.NewLine);
            // Before BeginWriteDocument the encoding can still change; the declaration then names
            // "utf-16", and File.ReadAllText detects the UTF-16 byte-order mark.
            serializer.Encoding = System.Text.Encoding.Unicode;
            serializer.BeginWriteDocument();
            serializer.EndWriteDocument();
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-16\"?>\n", File.ReadAllText(path));

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a decimal comma, so "1.5" in the file shows that OutputFloat formats
            // without regard to the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            serializer = new OutputerSerializer(new UTF8Encoding(false), path);
            serializer.Outputer.OutputFloat(1.5);
            Thread.CurrentThread.CurrentCulture = culture;
            // Closed only after the culture is restored; the file is read once Close has run.
            serializer.Close();
            Assert.Equal("1.5", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void DocumentSerializeWritesTheLoadedFileAgain()
        {
            string source = TempFile.Write(TempFile.Sample);
            string target = Path.GetTempFileName();
            Document doc = new Document(new ValidatorFactory());
            doc.Load(new XMLFileDeserializer(source));
            // Ids are switched on because the sample carries them, and the output must match it
            // exactly.
            doc.Serialize(new XMLFileSerializer(new UTF8Encoding(false), target) { OutputID = true });

            Assert.Equal(TempFile.Sample, File.ReadAllText(target));
            File.Delete(source);
            File.Delete(target);
        }

        [Fact]
        public void DeserializerReadsElementByElement()
        {
            // Indented with spaces, with a self-closing <X/> and a <Y k="1" /> that has a space
            // before "/>".
            string path = TempFile.Write(TempFile.Header + "<Root id=\"5\" xmlns:p=\"urn:p\" uid=\"7\">\n  <p:A id=\"6\" name=\"a\" filename=\"f\">text</p:A>\n  <B>\n    <X/>\n    <Y k=\"1\" />\n  </B>\n</Root>\n");
            Document doc = new Document(new ValidatorFactory());
            XMLFileDeserializer reader = new XMLFileDeserializer(path);
            string cls, id, parentId, name, nssymble, ns, value;
            Dictionary<string, string> atts;

            reader.ReadNextElement(doc, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
            // The root has no name attribute, so name is null; parentId is null as well, and its
            // value is empty because it holds only whitespace and children.
            Assert.Equal(new[] { "Root", "5", null, null, "p", "urn:p", "" }, new[] { cls, id, parentId, name, nssymble, ns, value });
            Assert.Equal("7", atts["uid"]);
            reader.ReadNextElement(doc, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
            Assert.Equal(new[] { "p:A", "6", "5", "a", "text" }, new[] { cls, id, parentId, name, value });
            Assert.Equal("f", atts["filename"]);
            reader.ReadNextElement(doc, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
            // B has no id in the file, so it receives the id that the document proposes.
            Assert.Equal(new[] { "B", doc.GenerateReasonableId(), "5" }, new[] { cls, id, parentId });
            string bId = id;
            reader.ReadNextElement(doc, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
            // A self-closing element yields an empty value, and its parent is B.
            Assert.Equal(new[] { "X", bId, "" }, new[] { cls, parentId, value });
            reader.ReadNextElement(doc, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
            Assert.Equal(new[] { "Y", bId, "1" }, new[] { cls, parentId, atts["k"] });
            // Closing tags are still unread after Y, so one more read returns a null class and
            // sets IsEOS; Load skips that empty record.
            Assert.False(reader.IsEOS);
            reader.ReadNextElement(doc, out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value);
            Assert.Null(cls);
            Assert.True(reader.IsEOS);
            reader.Close();
            File.Delete(path);
        }

        [Fact]
        public void DeserializerReadsAcrossBlocksToTheEnd()
        {
            // one character past two blocks of 2048: the last new line falls into a block of its own
            StringBuilder text = new StringBuilder(TempFile.Header + "<Root>\n");
            int count = 0;
            while (text.Length < 4000)
                text.AppendFormat("\t<Item name=\"n{0}\">value {0}</Item>\n", count++);
            // The padding brings the text to exactly 4097 characters, all ASCII, so bytes equal
            // characters. The tail "\t<Last></Last>\n</Root>\n" has 23 characters: from 4010
            // characters so far the padding would be 4097 - 4010 - 23 = 64.
            int padding = 4097 - text.Length - "\t<Last></Last>\n</Root>\n".Length;
            text.Append("\t<Last>").Append('v', padding).Append("</Last>\n</Root>\n");
            string path = TempFile.Write(text.ToString());

            Document doc = new Document(new ValidatorFactory());
            doc.Load(new XMLFileDeserializer(path));
            // All the Item elements plus Last; nothing is lost at a block border.
            Assert.Equal(count + 1, doc.Root.GetSubElementCount());
            Assert.Equal("value 60", doc.Root.GetSubElementByName("n60", false, "Item").Value);
            // The value of Last, which runs across the border, arrives whole.
            Assert.Equal(padding, doc.Root.SubElements[count].Value.Length);
            File.Delete(path);
        }

        [Fact]
        public void DeserializerRefusesMalformedAndMissingFiles()
        {
            // The closing tag </B> does not match <A>, so Load throws InputStreamException.
            string path = TempFile.Write(TempFile.Header + "<Root>\n\t<A>x</B>\n</Root>\n");
            Document doc = new Document(new ValidatorFactory());
            Assert.Throws<InputStreamException>(() => doc.Load(new XMLFileDeserializer(path)));
            File.Delete(path);
            // The file was deleted just before, so the constructor already throws
            // FileNotExistsException.
            Assert.Throws<FileNotExistsException>(() => new XMLFileDeserializer(path));
        }
    }
}
