/*
 * Value type carrying a current class, id, nesting level and an arbitrary object as mutable state.
 */
using ZwXML;

namespace ZwXMLWin
{
    public struct tagContext
    {
         public string curCls;
         public string curId;
         public int curLevel;
         public object curObj;
        /// <summary>
        /// 表示当前父Element的Head是否已经关闭
        /// </summary>
         public bool bElmHeadClosed;
    }
}
