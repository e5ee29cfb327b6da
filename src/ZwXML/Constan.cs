/*
 * Holds the fixed pieces of XML markup as shared read-only strings, so that readers and writers
 * build tags, attributes and the declaration from one set of literals.
 */
namespace ZwXML
{
    /// <summary>
    /// strings of the XML text that the readers and writers use
    /// </summary>
    public static class Constan
    {
        public static readonly string s_strLt = "<";
        public static readonly string s_strGt = ">";
        public static readonly string s_strEndLtSlash = "</";
        public static readonly string s_strLSlash = "/";
        public static readonly string s_strSpace = " ";
        public static readonly string s_strTab = "\t";
        /// <summary>
        /// Indexed by nesting depth: entry n holds n tabs, for n from 0 to 10, so s_strTabs[2] is
        /// two tabs; a depth above 10 falls outside the array.
        /// </summary>
        public static readonly string[] s_strTabs = { "", "\t", "\t\t", "\t\t\t", "\t\t\t\t", "\t\t\t\t\t", "\t\t\t\t\t\t", "\t\t\t\t\t\t\t", "\t\t\t\t\t\t\t\t", "\t\t\t\t\t\t\t\t\t", "\t\t\t\t\t\t\t\t\t\t" };
        public static readonly string s_strDQuotation = "\"";
        public static readonly string s_strEqual = "=";
        public static readonly string s_strColon = ":";
        public static readonly string s_strQuestion = "?";
        public static readonly string s_strXML = "xml";
        public static readonly string s_strXMLNS = "xmlns";
        public static readonly string s_strId = "id=\"";
        public static readonly string s_strName = "name=\"";
        public static readonly string s_strXMLHMark = "<?xml version=\"1.0\"";
        public static readonly string s_strEncoding = "encoding=\"";
        public static readonly string s_strXMLTMark = "?>";
        /// <summary>
        /// A bare "\n" rather than Environment.NewLine, which is why the tests expect "\n" line
        /// ends whatever the platform.
        /// </summary>
        public static readonly string s_strNewLine = "\n";
    }

    public enum TerminalType
    {
        Disk,
        tt_Elements
    }
}
