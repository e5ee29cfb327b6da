/*
 * Gives deserializers a stack of DFDContext entries that is created on the first read of
 * ElementClsAndIdStack and then reused for the object's lifetime.
 */
using ZwXML;

namespace ZwXMLWin
{
    public abstract class CommonStackService : DeserializerBase
    {
        /// <summary>
        /// Stays null until the property getter first runs, so subclasses that use the field
        /// directly must allow for null.
        /// </summary>
        protected System.Collections.Generic.Stack<DFDContext> m_eidStack;

        public CommonStackService(IDeserializer parent) : base(parent)
        {
        }

        public System.Collections.Generic.Stack<DFDContext> ElementClsAndIdStack
        {
            get
            {
                if (this.m_eidStack == null)
                {
                    this.m_eidStack = new System.Collections.Generic.Stack<DFDContext>();
                }
                return this.m_eidStack;
            }
        }
    }
}
