/*
 * Defines the Zw exception types; each subclass passes FaultLevel.FATEL to the base constructor,
 * which builds the message from class, function and description, so catching ZwException covers
 * all of them.
 */
using System;

namespace ZwBase
{
    public enum FaultLevel
    {
        FATEL
    }

    /// <summary>
    /// base of the exceptions thrown by the Zw libraries
    /// </summary>
    public class ZwException : Exception
    {
        /// <summary>
        /// For cls "Document", func "Load" and desc "bad input", the message is "Document.Load: bad
        /// input"; level takes no part in the message.
        /// </summary>
        public ZwException(string cls, string func, string desc, FaultLevel level)
            : base(String.Format("{0}.{1}: {2}", cls, func, desc))
        {
        }
    }

    public class LogicalException : ZwException
    {
        public LogicalException(string cls, string func, string desc) : base(cls, func, desc, FaultLevel.FATEL)
        {
        }
    }

    public class InvalidArgException : ZwException
    {
        public InvalidArgException(string cls, string func, string desc) : base(cls, func, desc, FaultLevel.FATEL)
        {
        }
    }

    public class InputStreamException : ZwException
    {
        public InputStreamException(string cls, string func, string desc) : base(cls, func, desc, FaultLevel.FATEL)
        {
        }
    }

    public class IllogicalOperationException : ZwException
    {
        public IllogicalOperationException(string cls, string func, string desc) : base(cls, func, desc, FaultLevel.FATEL)
        {
        }
    }

    public class FileNotExistsException : ZwException
    {
        /// <summary>
        /// The path is quoted inside the description, giving for example Reader.Open: file "a.xml"
        /// does not exist.
        /// </summary>
        public FileNotExistsException(string cls, string func, string path)
            : base(cls, func, String.Format("file \"{0}\" does not exist", path), FaultLevel.FATEL)
        {
        }
    }

    public class VirtualFunctionNotOverrideException : ZwException
    {
        public VirtualFunctionNotOverrideException(string cls, string func)
            : base(cls, func, "virtual function is not overridden", FaultLevel.FATEL)
        {
        }
    }
}
