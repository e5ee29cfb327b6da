/*
 * Enumerates value kinds: a bit, signed and unsigned integers of several widths, two float widths,
 * three string forms, binary data, none and unknown.
 */
namespace ZwXMLWin
{
    public enum RegValueType
    {
        BIT,
        BYTE,
        UBYTE,

        INT16,
        UINT16,

        INT32,
        UINT32,

        INT64,
        UINT64,

        FLOAT32,
        FLOAT64,

        STRING,
        MULSTRING,
        EXPSTRING,

        BIN,

        NONE,

        UNKNOWN
    }
}
