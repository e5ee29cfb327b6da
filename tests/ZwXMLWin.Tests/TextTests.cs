/*
 * Checks that Rules converts the five punctuation characters to entity references and back, and
 * that TextFileInputer detects the encoding from the byte-order mark and reads lines, blocks and
 * the rest in that encoding.
 */
using System.IO;
using System.Text;
using Xunit;

namespace ZwXMLWin.Tests
{
    public class TextTests
    {
        [Fact]
        public void RulesConvertPunctuationAndEntityReferences()
        {
            Assert.Equal("a&lt;b&gt;c&amp;d&apos;e&quot;", Rules.PunctuatonToEntityRef("a<b>c&d'e\""));
            // "&amp;lt;" turns into "&lt;" and not "<", so each reference is decoded once and the
            // result is not scanned again.
            Assert.Equal("a<b>c&d'e\"&lt;", Rules.EntityRefToPunctuaton("a&lt;b&gt;c&amp;d&apos;e&quot;&amp;lt;"));
        }

        [Theory]
        [InlineData("utf-16")]
        [InlineData("utf-8")]
        public void TextFileInputerReadsInTheEncodingOfTheMark(string encodingName)
        {
            Encoding encoding = Encoding.GetEncoding(encodingName);
            string path = Path.GetTempFileName();
            // Both encodings from GetEncoding write a byte-order mark here, which is what the
            // inputer detects.
            File.WriteAllText(path, "first\nsecond \u00fc\nrest", encoding);

            TextFileInputer inputer = new TextFileInputer(path);
            Assert.Equal(encoding, inputer.Encoding);
            // FileSize counts bytes on disk, the mark included, not characters.
            Assert.Equal(new FileInfo(path).Length, inputer.FileSize);
            Assert.Equal("first", inputer.ReadLine());
            char[] buf = new char[6];
            // ReadBlock goes on where ReadLine stopped, after the consumed "\n".
            Assert.Equal(6, inputer.ReadBlock(buf, 0, 6));
            Assert.Equal("second", new string(buf));
            Assert.False(inputer.EndOfStream);
            Assert.Equal(" \u00fc\nrest", inputer.ReadToEnd());
            Assert.True(inputer.EndOfStream);
            inputer.Close();
            File.Delete(path);
        }
    }
}
