/*
 * Exception thrown when a validation rule fails, always at the FATEL fault level.
 */
using ZwBase;

namespace ZwXMLWin
{
    public class ValidateFailException:ZwException
    {
        public ValidateFailException(string cls, string func, string desc):base(cls, func, desc, FaultLevel.FATEL)
        {
        }
    }
}
