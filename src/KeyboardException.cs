/*
 * Keyboard-side counterpart of BaseSystemException: a device code c becomes KEYBOARD_ERR_START -
 * c. Code 1 gives -458753 and the message "(-458753, -0x70001)". Only -65535 is kept as is, and
 * only it gets the "Unsupported function" text.
 */
namespace com.jalrera.mposapi
{
    using System;

    class KeyboardException : Exception
    {
        /**
	     * keyboard exception source code
	     */
        public const int KEYBOARD_ERR_START = -458752;
        public int exceptionCode = -65535;

        public KeyboardException(int code)
            : base(searchMessage(code))
        {
            if (code != -65535)
            {
                exceptionCode = KEYBOARD_ERR_START - code;
            }
        }

        private static string searchMessage(int messageId)
        {
            string details = "";
            if (messageId != -65535)
            {
                messageId = KEYBOARD_ERR_START - messageId;
            }

            switch (messageId)
            {
                case -65535: //< unsupported function
                    details = "Unsupported function";
                    break;
            }
            details += string.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            return details;
        }
    }
}
