/*
 * Two interfaces abstract text streams. IInputer reads lines, blocks or the remainder of an input
 * and reports end of stream. IOutputer writes strings, lines, raw characters and numbers through a
 * settable encoding and newline, and can clear, flush and close its target.
 */
using System;
using System.Text;

namespace ZwXMLWin
{
    public interface IInputer
    {
        string ReadLine();
        string ReadToEnd();
        int ReadBlock(char[] buf, int idx, int count);

        Encoding Encoding { get; }
        bool EndOfStream { get; }
        void Close();
    }

    public interface IOutputer
    {
        void OutputString(string str);

        void OutputLine(string str);

        void OutputLine();

        void OutputRaw(char[] bytes);

        void OutputInt32(int v);

        void OutputInt64(Int64 v);

        void OutputUInt32(UInt32 v);

        void OutputUInt64(UInt64 v);

        void OutputFloat(double d);

        Encoding Encoding { get; set; }
        String NewLine { get; set; }

        void ClearAll();
        void Flush();
        void Close();
    }
}
