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
            ascii0, // no byte-order mark
            ascii1, // UTF-7
            ascii2, // UTF-8
            ascii3, // UTF-16 little endian
            ascii4, // UTF-16 big endian
            ascii5, // UTF-32 little endian
            ascii6  // UTF-32 big endian
        }

        public static eEncoding GetStreamEncoding(Stream stream)
        {
            byte[] mark = new byte[4];
            int count = stream.Read(mark, 0, 4);
            if (count >= 4 && mark[0] == 0xFF && mark[1] == 0xFE && mark[2] == 0 && mark[3] == 0)
                return eEncoding.ascii5;
            if (count >= 4 && mark[0] == 0 && mark[1] == 0 && mark[2] == 0xFE && mark[3] == 0xFF)
                return eEncoding.ascii6;
            if (count >= 3 && mark[0] == 0x2B && mark[1] == 0x2F && mark[2] == 0x76)
                return eEncoding.ascii1;
            if (count >= 3 && mark[0] == 0xEF && mark[1] == 0xBB && mark[2] == 0xBF)
                return eEncoding.ascii2;
            if (count >= 2 && mark[0] == 0xFF && mark[1] == 0xFE)
                return eEncoding.ascii3;
            if (count >= 2 && mark[0] == 0xFE && mark[1] == 0xFF)
                return eEncoding.ascii4;
            return eEncoding.ascii0;
        }
    }
}
