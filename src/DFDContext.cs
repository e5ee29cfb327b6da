/*
 * A value type pairing a current class string with a current id.
 */
using ZwXML;

namespace ZwXMLWin
{
    public struct DFDContext
    {
         public string curCls;
         public string curId;
    }
}
