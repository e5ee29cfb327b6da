namespace ZwWinBase.Utilities
{
    public static class Encoding
    {
        // the encoding's name for the XML header
        public static string GetXMLEncodingName(System.Text.Encoding encoding)
        {
            return encoding.WebName;
        }
    }
}
