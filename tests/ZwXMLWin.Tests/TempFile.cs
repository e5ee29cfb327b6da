/*
 * Writes text to a temporary file for the XML tests and holds the sample document they load and
 * expect to get back.
 */
using System.IO;
using System.Text;

namespace ZwXMLWin.Tests
{
    internal static class TempFile
    {
        /// <summary>
        /// The declaration in the shape XMLFileSerializer writes it for UTF-8, ending in a bare
        /// "\n".
        /// </summary>
        public const string Header = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";

        // a document as XMLFileSerializer writes it, ids on
        public const string Sample = Header + "<Root id=\"1\" name=\"r\" xmlns:p=\"urn:p\">\n\t<p:A id=\"2\" k=\"v\">one</p:A>\n\t<B id=\"3\">\n\t\t<C id=\"4\"></C>\n\t</B>\n</Root>\n";

        public static string Write(string text)
        {
            string path = Path.GetTempFileName();
            // No byte-order mark, so the file's first bytes are the header itself.
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }
    }
}
