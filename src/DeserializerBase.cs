/*
 * Abstract base for ZwXML.IDeserializer implementations. Subclasses must supply Encoding,
 * Terminal, Close, ReadNextElement and an override of the Reader input. IsEOS reads end of input
 * from Reader, so it throws until a subclass overrides Reader. Dispose follows the standard
 * pattern: it calls Dispose(true), which subclasses extend, and then suppresses finalization.
 */
using System;
using System.Collections.Generic;
using ZwBase;

namespace ZwXMLWin
{
    public abstract class DeserializerBase : ZwXML.IDeserializer, IDisposable
    {
        private string m_version = "1.0";                      

        #region property - public                   
        /// <summary>
        /// Returns "1.0" until Dispose(true) runs, and null after that.
        /// </summary>
        public string Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// The parameterless constructor leaves this null; it can be set at any time afterwards.
        /// </summary>
        public ZwXML.IDeserializer Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public abstract System.Text.Encoding Encoding { get; }

        public abstract ZwXML.TerminalType Terminal { get; }

        public virtual string RootID { get { return null; } }

        public virtual bool IsContainer
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A null Reader counts as end of stream, so no read is attempted on a missing input.
        /// </summary>
        public virtual bool IsEOS
        {
            get
            {
                if(Reader == null)
                {
                    return true;
                }
                else
                {
                    return Reader.EndOfStream;
                }
            }
        }
        #endregion

        #region Constructor
        public DeserializerBase()
        {
            m_parent = null;
        }

        public DeserializerBase(ZwXML.IDeserializer parent)
        {
            m_parent = parent;
        }
        #endregion       

        #region method - protected
        /// <summary>
        /// Only the version string is released here; overrides add their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_version = null;
            }
        }
        #endregion

        #region property - protected
        /// <summary>
        /// Both accessors throw VirtualFunctionNotOverrideException unless a subclass overrides
        /// them, and IsEOS depends on this property.
        /// </summary>
        protected virtual ZwXMLWin.IInputer Reader
        {
            get 
            {
                throw new VirtualFunctionNotOverrideException(GetType().FullName, "Reader");
            }
            set
            {
                throw new VirtualFunctionNotOverrideException(GetType().FullName, "Reader");
            }
        }
        #endregion

        #region method - public
        public abstract void Close();

        public abstract void ReadNextElement(ZwXML.Document doc, out string cls, out string id, out string parentId, out string name, out string nssymble, out string ns, out Dictionary<string, string> atts, out string value);

        public void Dispose()
        {
            Dispose(true);
            // Stops any finalizer declared by a subclass from running once Dispose has already
            // run.
            GC.SuppressFinalize(this);
        }
        #endregion

        private ZwXML.IDeserializer m_parent;     
    }
}
