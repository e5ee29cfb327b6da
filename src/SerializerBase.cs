/*
 * Drives serialization through a stack of tagContext values: the public Begin/End/Write methods
 * check call order, push and pop contexts, and hand the actual output to abstract Sub* hooks that
 * subclasses implement. BeginWriteDocument pushes a root context at level 0, each accepted
 * BeginWriteElement pushes a child one level deeper, and EndWriteElement pops it before calling
 * the end hook. The static *CB methods let a Document drive the same sequence through delegates,
 * getting the serializer back as udata. Calls must be paired: BeginWriteDocument first, every
 * accepted BeginWriteElement closed by EndWriteElement, EndWriteDocument last.
 */
using System;
using System.Text;
using System.Collections.Generic;
using ZwBase;
using ZwXML;
using ZwWinBase;

namespace ZwXMLWin
{
    /// <summary>
    /// 序列化器模式基类（IDisposable）
    /// </summary>
    public abstract class SerializerBase : ISerializer, IDisposable
    {
        #region Member Fields

        /// <summary>
        /// 是否要输出ID
        /// </summary>
        private bool m_bOutputId;


        /// <summary>
        /// 序列化栈
        /// </summary>
        private Stack<tagContext> m_Context;

        #endregion

        #region Sub- Implement

        /// <summary>
        /// Returns true when the element was written, and only then does BeginWriteElement push a
        /// context for it. ctx is the parent's context because it is passed before the push; obj is
        /// stored in the new context as curObj.
        /// </summary>
        protected abstract bool SubBeginWriteElement(tagContext ctx, string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts, out object obj);
        /// <summary>
        /// Called after the element's context has been popped, with that popped context, or with a
        /// default one (curCls null) for a bypassed element.
        /// </summary>
        protected abstract void SubEndWriteElement(tagContext ctx);
        protected abstract void SubWriteValue(string value);
        /// <summary>
        /// Writes a whole element in one call without touching the stack; ctx is the current top
        /// context.
        /// </summary>
        protected abstract void SubWriteElementLine(tagContext ctx, string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts, string value);
        protected abstract void SubBeginWriteDocument();
        protected abstract void SubEndWriteDocument();
        /// <summary>
        /// EndWriteDocument calls Flush and then Close, after the end-of-document hook.
        /// </summary>
        public abstract void Flush();
        public abstract void Close();
        #endregion

        #region Properties

        /// <summary>
        /// 是不是已经开始输出了（标记）
        /// </summary>
        public abstract bool IsWritingStarted { get; protected set; }

        /// <summary>
        /// 序列化输出的中转站（只能为一种）
        /// </summary>
        public abstract ZwXML.TerminalType Terminal { get; }

        /// <summary>
        /// 输出编码
        /// </summary>
        public abstract System.Text.Encoding Encoding
        {
            get;
            set;
        }

        /// <summary>
        /// 是不是容器
        /// </summary>
        public abstract bool IsContainer { get; }
        #endregion

        #region Construction and Destruction
        public SerializerBase()
        {
            m_Context = new Stack<tagContext>();
        }

        /// <summary>
        /// 是不是需要输出元素的ID
        /// </summary>
        public bool OutputID
        {
            set { m_bOutputId = value; }
            get { return m_bOutputId; }
        }

        /// <summary>
        /// tagContext is a value type, so each field is set explicitly; this default (level 0, no
        /// class, head not closed) is what Context returns on an empty stack and what
        /// EndWriteElement passes for a bypassed element.
        /// </summary>
        static private tagContext GetDefaultTagCtx()
        {
            tagContext ctx;
            ctx.curCls = null;
            ctx.curId = null;
            ctx.curLevel = 0;
            ctx.curObj = null;
            ctx.bElmHeadClosed = false;

            return ctx;
        }

        #endregion

        #region Member functions

        /// <summary>
        /// 序列化用的上下文关系栈
        /// </summary>
        protected Stack<tagContext> CtxStack
        {
            // Rebuilt lazily because Dispose clears and nulls m_Context; a serializer used after
            // Dispose starts again with an empty stack.
            get
            {
                if (m_Context == null)
                {
                    m_Context = new Stack<tagContext>();
                }
                return m_Context;
            }
        }

        /// <summary>
        /// 当前绝对深度
        /// </summary>
        protected int StackDepth
        {
            get
            {
                // Counts the document root as well, so after BeginWriteDocument and one open
                // element the depth is 2.
                return CtxStack.Count;
            }
        }

        /// <summary>
        /// 栈顶上下文
        /// </summary>
        protected tagContext Context
        {
            get
            {
                // An empty stack yields a fresh default context instead of throwing, so Level and
                // CurClass read 0 and null before BeginWriteDocument.
                if (CtxStack.Count == 0)
                    return GetDefaultTagCtx();

                return CtxStack.Peek();
            }
            set
            {
                // Peek returns a copy of the struct, so a change is stored by popping the top and
                // pushing the modified copy. Requires a non-empty stack, since Pop on an empty
                // Stack throws InvalidOperationException.
                CtxStack.Pop();
                CtxStack.Push(value);
            }
        }


        /// <summary>
        /// 当前层级
        /// </summary>
        public int Level
        {
            get
            {
                // 0 for the document root, 1 for a top-level element, 2 for its children, and so
                // on.
                return Context.curLevel;
            }
        }

        /// <summary>
        /// 当前的类名称
        /// </summary>
        public string CurClass
        {
            get
            {
                return Context.curCls;
            }
        }

        /// <summary>
        /// 入栈上下文关系
        /// </summary>
        /// <param name="cls"></param>
        /// <param name="id"></param>
        protected void PushContext(string cls, string id, object obj, bool bElmHeadClosed)
        {
            // Starts from a copy of the current top so curLevel continues from the parent: under
            // the root (level 0) the new context gets level 1. On an empty stack the default
            // context also leads to level 1.
            tagContext newCtx = Context;
            newCtx.bElmHeadClosed = bElmHeadClosed;
            newCtx.curCls = cls;
            newCtx.curId = id;
            newCtx.curObj = obj;
            newCtx.curLevel++;

            CtxStack.Push(newCtx);
        }

        /// <summary>
        /// 出栈上下文关系
        /// </summary>
        protected void PopContext()
        {
            CtxStack.Pop();
        }

        /// <summary>
        /// 设置元素头部是否已闭合
        /// </summary>
        /// <param name="bElmHeadClosed"></param>
        protected void SetElementHeadClosed(bool bElmHeadClosed)
        {
            tagContext curCtx = Context;
            // XOR is true only when the flag really changes, so the pop and push in the Context
            // setter are skipped when nothing would change.
            if (curCtx.bElmHeadClosed ^ bElmHeadClosed)
            {
                curCtx.bElmHeadClosed = bElmHeadClosed;
                Context = curCtx;
            }
        }

        /// <summary>
        /// 将资源全部释放
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed stack is released; the CtxStack getter builds a new one if the
            // object is used again.
            if (disposing && m_Context != null)
            {
                m_Context.Clear();
                m_Context = null;
            }
        }

        /// <summary>
        /// 调用函数以释放相关的自由资源（实现IDisposable接口）
        /// </summary>
        public void Dispose()
        {
            Dispose(true);//因为调用时资源没有释放完，所以参数为true
            GC.SuppressFinalize(this);//抑制析构
        }
        #endregion

        #region Inner Delegates

        public bool BeginWriteElement(string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts)
        {
            // A child may start only after the top context's head is closed. The root pushed by
            // BeginWriteDocument and every context pushed by this method carry true, so this trips
            // only when a subclass has pushed or set a context with the flag false.
            if (CtxStack.Count > 0)//栈顶应该有一个容器元素
            {
                if (!Context.bElmHeadClosed)
                {
                    throw new LogicalException("SerializerBase", "BeginWriteElement", "The header of last element was unclosed");
                }
            }

            if (cls == null)
            {
                throw new InvalidArgException("SerializerBase", "BeginWriteElement", "null element class name 'cls'");
            }

            // Ids are dropped before the hook is called, so they never reach the output when
            // OutputID is false.
            if (!OutputID)
            {
                id = null;
            }

            object obj = null;

            //序列化具体操作
            //具体的元素可能抛弃了，但是入栈进去的上下文还是可以理解为“半虚构”的存在
            if (SubBeginWriteElement(Context, cls, id, name, nssymble, ns, atts, out obj))
            {
                // Pushed only on success, with the head marked closed. A rejected element leaves
                // the stack as it was, and its end must then be reported with bElmWasBypassed
                // true.
                PushContext(cls, id, obj, true);
                return true;
            }

            return false;
        }

        public void EndWriteElement(bool bElmWasBypassed)
        {
            // A bypassed element was never pushed, so a default context stands in and the stack is
            // left alone; otherwise the element's own context is taken from the top and popped
            // below.
            tagContext curCtx = bElmWasBypassed ? GetDefaultTagCtx() : Context;

            if (!bElmWasBypassed)
            {
                if (!curCtx.bElmHeadClosed)
                {
                    throw new LogicalException("SerializerBase", "EndWriteElement", "The header of last element was unclosed");
                }

                //如此设计的原因在于，bypassed的元素是不入栈的
                CtxStack.Pop();
            }

            // The hook runs after the pop, so Level inside it is the parent's level again, the
            // same as when the head was written.
            SubEndWriteElement(curCtx);
        }

        public void WriteValue(string value)
        {
            SubWriteValue(value);
        }

        public void WriteElement(string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts, string value)
        {
            // The value is written only for an accepted element, while EndWriteElement is always
            // called with the bypass flag set when BeginWriteElement returned false, which keeps
            // the stack balanced.
            bool bVolumeElmWriting = BeginWriteElement(cls, id, name, nssymble, ns, atts);
            if (bVolumeElmWriting)
            {
                WriteValue(value);
            }
            EndWriteElement(!bVolumeElmWriting);
        }

        public void WriteElementLine(string cls, string id, string name, string nssymble, string ns, Dictionary<string, string> atts, string value)
        {
            if (!OutputID)
            {
                id = null;
            }

            // Unlike WriteElement, this neither checks the head-closed flag nor pushes a context;
            // the element is emitted by one hook call at the current level.
            SubWriteElementLine(Context, cls, id, name, nssymble, ns, atts, value);
        }

        public void BeginWriteDocument()
        {
            // Set before anything is written; subclasses read it, for example to refuse encoding
            // changes once output has begun.
            IsWritingStarted = true;

            //只有在BeginWriteDocument开始后才入栈
            tagContext ctx;
            ctx.curCls = string.Empty;
            ctx.curId = string.Empty;
            ctx.curLevel = 0;
            ctx.curObj = null;
            ctx.bElmHeadClosed = true;

            // The root has level 0 and a closed head, so the first BeginWriteElement passes its
            // check and gets level 1; empty strings rather than null set it apart from the default
            // context.
            CtxStack.Push(ctx);

            SubBeginWriteDocument();
        }

        public void EndWriteDocument()
        {
            // Pops the root pushed by BeginWriteDocument, so every element must already be closed;
            // if one is still open, its context is popped instead of the root.
            CtxStack.Pop();

            SubEndWriteDocument();

            // Flush runs before Close because in XMLSerializerBase, Close resets IsWritingStarted
            // and Flush does nothing once that flag is false.
            Flush();
            Close();
        }

        /// <summary>
        /// Each factory wraps one of the static callbacks below; the Document hands this serializer
        /// back as udata, and the callback casts and checks it.
        /// </summary>
        public Document.BeginDocumentCallbacker BeginDocumentDelegate()
        {
            return new Document.BeginDocumentCallbacker(BeginDocumentCB);
        }
        public Document.EndDocumentCallbacker EndDocumentDelegate()
        {
            return new Document.EndDocumentCallbacker(EndDocumentCB);
        }
        public Document.BeginElementCallbacker BeginElementCallbacker()
        {
            return new Document.BeginElementCallbacker(BeginElementCB);
        }
        public Document.ValueCallbacker ValueDelegate()
        {
            return new Document.ValueCallbacker(ValueCB);
        }
        public Document.EndElementCallbacker EndElementDelegate()
        {
            return new Document.EndElementCallbacker(EndElementCB);
        }
        public Document.ElementLineCallbacker ElementLineDelegate()
        {
            return new Document.ElementLineCallbacker(ElementLineCB);
        }
        
        #endregion

        #region Inner functions (for export)

        static private void BeginDocumentCB(Document doc, object udata)
        {
            // udata must be a SerializerBase; any other object, or null, throws
            // InvalidArgException.
            SerializerBase serializer = udata as SerializerBase;
            if (serializer == null)
            {
                throw new InvalidArgException("SerializerBase", "BeginDocumentCB", "mismatched type of Serializer 'udata'");
            }

            serializer.BeginWriteDocument();
        }
        static private void EndDocumentCB(Document doc, object udata)
        {
            SerializerBase serializer = udata as SerializerBase;
            if (serializer == null)
            {
                throw new InvalidArgException("SerializerBase", "EndDocumentCB", "mismatched type of Serializer 'udata'");
            }

            serializer.EndWriteDocument();
        }
        static private bool BeginElementCB(Element elm, object udata)
        {
            SerializerBase serializer = udata as SerializerBase;
            if (serializer == null)
            {
                throw new InvalidArgException("SerializerBase", "BeginElementCB", "mismatched type of Serializer 'udata'");
            }

            if (elm == null)
            {
                throw new InvalidArgException("SerializerBase", "BeginElementCB", "null element 'elm'");
            }

            // The result tells the Document whether the element was accepted; the same element
            // must later reach EndElementCB with bElmWasBypassed equal to the negation of this
            // result.
            return serializer.BeginWriteElement(elm.Class, elm.Id, elm.Name, elm.NamespaceSymble, elm.Namespace, elm.Attributs);
        }

        static private void ValueCB(String value, object udata)
        {
            SerializerBase serializer = udata as SerializerBase;
            if (serializer == null)
            {
                throw new InvalidArgException("SerializerBase", "ValueCB", "mismatched type of Serializer 'udata'");
            }

            serializer.WriteValue(value);
        }

        static private void EndElementCB(bool bElmWasBypassed, Element elm, object udata)
        {
            SerializerBase serializer = udata as SerializerBase;
            if (serializer == null)
            {
                throw new InvalidArgException("SerializerBase", "EndElementCB", "mismatched type of Serializer 'udata'");
            }

            // bElmWasBypassed must be true exactly when BeginElementCB returned false for this
            // element; otherwise the wrong context is popped or a pushed one is left on the stack.
            serializer.EndWriteElement(bElmWasBypassed);
        }

        static private void ElementLineCB(Element elm, object udata)
        {
            SerializerBase serializer = udata as SerializerBase;
            if (serializer == null)
            {
                throw new InvalidArgException("SerializerBase", "ElementLineCB", "mismatched type of Serializer 'udata'");
            }

            if (elm == null)
            {
                throw new InvalidArgException("SerializerBase", "ElementLineCB", "null element 'elm'");
            }

            // The element's value goes along too, so the whole element is written by the
            // single-line hook without any stack change.
            serializer.WriteElementLine(elm.Class, elm.Id, elm.Name, elm.NamespaceSymble, elm.Namespace, elm.Attributs, elm.Value);
        }
        #endregion
    }//end class SerializerBase
}//end namespace
