using System.IO;

namespace ZwBase
{
    /// <summary>
    /// text encoding told by the byte-order mark of a stream
    /// </summary>
    public class Encoding
    {
        public enum eEncoding
        {
            Default, // no byte-order mark
            UTF7,
            UTF8,
            Unicode, // UTF-16 little endian
            BigEndianUnicode, // UTF-16 big endian
            UTF32, // UTF-32 little endian
            BigEndianUTF32 // UTF-32 big endian
        }

        /// <summary>
        /// Reads up to four bytes and never seeks back, so the caller must reposition the stream
        /// before reading text. The four-byte marks are tested before the two-byte ones, because FF
        /// FE 00 00 also starts with the UTF-16 mark FF FE.
        /// </summary>
        public static eEncoding GetStreamEncoding(Stream stream)
        {
            byte[] mark = new byte[4];
            // Read may return fewer than four bytes. The unread slots stay zero, so each test
            // checks count first. Otherwise a two-byte FF FE would pass as UTF-32.
            int count = stream.Read(mark, 0, 4);
            if (count >= 4 && mark[0] == 0xFF && mark[1] == 0xFE && mark[2] == 0 && mark[3] == 0)
                return eEncoding.UTF32;
            if (count >= 4 && mark[0] == 0 && mark[1] == 0 && mark[2] == 0xFE && mark[3] == 0xFF)
                return eEncoding.BigEndianUTF32;
            if (count >= 3 && mark[0] == 0x2B && mark[1] == 0x2F && mark[2] == 0x76)
                return eEncoding.UTF7;
            if (count >= 3 && mark[0] == 0xEF && mark[1] == 0xBB && mark[2] == 0xBF)
                return eEncoding.UTF8;
            if (count >= 2 && mark[0] == 0xFF && mark[1] == 0xFE)
                return eEncoding.Unicode;
            if (count >= 2 && mark[0] == 0xFE && mark[1] == 0xFF)
                return eEncoding.BigEndianUnicode;
            return eEncoding.Default;
        }
    }
}
