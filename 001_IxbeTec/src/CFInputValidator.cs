using System;

namespace IxbeTec
{
    public class CFExceptionClass : Exception
    {
        public string ExceptionText { get; set; }

        public CFExceptionClass(string text) : base(text)
        {
            ExceptionText = text;
        }
    }

    public class CFInputValidator
    {
        public class IsGuid
        {
            /// <summary>
            /// Throws CFExceptionClass when value is not a GUID; name says which input it was.
            /// </summary>
            public static void check(string value, string name)
            {
                Guid g;
                if (value == null || !Guid.TryParse(value, out g))
                    throw new CFExceptionClass("Invalid GUID " + (name ?? "value") + ": " + value);
            }
        }
    }
}
