/*
 * Turns a device response code into an exception with a readable message and a rebased code. The
 * constructor and searchMessage convert the code the same way: they subtract it from
 * BASE_ERR_START, except -65535, which passes through unchanged. The rebased value selects the
 * message text and is stored in exceptionCode.
 */
using System;
namespace com.jalrera.mposapi
{
    public class BaseSystemException : Exception
    {

        /**
         * base system exception source code
         */
        public const int BASE_ERR_START = -(512 * 1024);
        /// <summary>
        /// A device code c becomes BASE_ERR_START - c, that is -524288 - c. Device code 1 gives
        /// -524289, this YEAR value, and device code 255 gives BASE_ERR_RTC.
        /// </summary>
        public const int BASE_ERR_DATEIME_FORMAT_YY = -(512 * 1024 + 1);
        public const int BASE_ERR_DATEIME_FORMAT_MM = -(512 * 1024 + 2);
        public const int BASE_ERR_DATEIME_FORMAT_DD = -(512 * 1024 + 3);
        public const int BASE_ERR_DATEIME_FORMAT_hh = -(512 * 1024 + 4);
        public const int BASE_ERR_DATEIME_FORMAT_mm = -(512 * 1024 + 5);
        public const int BASE_ERR_DATEIME_FORMAT_ss = -(512 * 1024 + 6);
        public const int BASE_ERR_RTC = -(512 * 1024 + 255);
        public int exceptionCode = 0;

        public BaseSystemException(int code) : base(searchMessage(code))
        {
            // -65535 is kept as is rather than rebased, matching the case searchMessage uses for
            // the "Unsupported function" text.
            if (code == -65535)
                exceptionCode = -65535;
            else
                exceptionCode = BASE_ERR_START - code;
        }

        private static string searchMessage(int messageId)
        {
            string details = "";
            if (messageId != -65535)
                messageId = BASE_ERR_START - messageId;

            switch (messageId)
            {
                case BASE_ERR_DATEIME_FORMAT_YY:
                    details = "datetime string format YEAR error";
                    break;

                case BASE_ERR_DATEIME_FORMAT_MM:
                    details = "datetime string format MONTH error";
                    break;

                case BASE_ERR_DATEIME_FORMAT_DD:
                    details = "datetime string format DAY error";
                    break;

                case BASE_ERR_DATEIME_FORMAT_hh:
                    details = "datetime string format hour error";
                    break;

                case BASE_ERR_DATEIME_FORMAT_mm:
                    details = "datetime string format minute error";
                    break;

                case BASE_ERR_DATEIME_FORMAT_ss:
                    details = "datetime string format second error";

                    break;

                case BASE_ERR_RTC:
                    details = "RTC operation failed";

                    break;

                case -65535:
                    details = "Unsupported function";
                    break;
            }
            // Codes without a case keep the empty text, so their message is only this suffix.
            // Device code 1 yields "datetime string format YEAR error(-524289, -0x80001)".
            details += string.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            return details;
        }
    }
}
