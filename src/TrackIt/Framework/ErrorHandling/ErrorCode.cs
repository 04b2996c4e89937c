using System.Linq;
using System.Reflection;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Each code is a static field of a sealed subclass; the field's DefaultErrorMessage attribute
    /// holds the message format.
    /// </summary>
    public abstract class ErrorCode
    {
        protected ErrorCode(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }

        public string DefaultMessage
        {
            get
            {
                FieldInfo field = GetType().GetFields(BindingFlags.Public | BindingFlags.Static).First(f => f.GetValue(null) == this);
                return field.GetCustomAttribute<DefaultErrorMessageAttribute>().Message;
            }
        }
    }
}
