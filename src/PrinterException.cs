/*
 * Exception for printer commands whose message comes from a device status code. Codes are mapped
 * into the -0x90000 range by subtracting them from PRN_ERR_START. -65535 passes through unchanged
 * and is reported as an unsupported function.
 */
using System;
using com.jalrera.mposapi;

namespace com.jalrera.mposapi
{
    public class PrinterException : System.Exception
    {
        public int exceptionCode;

        /// <summary>
        /// exceptionCode uses the same mapping as the message, so for a known status it equals one
        /// of the PRN_ERR_* constants.
        /// </summary>
        public PrinterException(int code)
            : base(searchMessage(code))
        {
            if (code == -65535)
                exceptionCode = -65535;
            else
                exceptionCode = PRN_ERR_START - code;
        }

        /// <summary>
        /// Example: device code 2 becomes -0x90002, PRN_ERR_NO_PAPER, giving "out of paper(-589826,
        /// -0x90002)". An unlisted code yields only the numeric part.
        /// </summary>
        static String searchMessage(int messageId)
        {
            String messageResult = "";
            if (messageId != -65535)
            {
                messageId = PRN_ERR_START - messageId;
            }

            switch (messageId)
            {
                case PRN_ERR_BUSY:
                    messageResult = "busy";
                    break;
                case PRN_ERR_NO_PAPER:
                    messageResult = "out of paper";
                    break;
                case PRN_ERR_DATA_FORMAT:
                    messageResult = "data format error";
                    break;
                case PRN_ERR_FAULT:
                    messageResult = "printer fault";
                    break;
                case PRN_ERR_OVERHEATED:
                    messageResult = "overheated";
                    break;
                case PRN_ERR_UNFINISHED:
                    messageResult = "print unfinished";
                    break;
                case PRN_ERR_NO_SUCH_FONT:
                    messageResult = "no such font";
                    break;
                case PRN_ERR_DATA_TOO_LONG:
                    messageResult = "data package too long";
                    break;
                case -65535:
                    messageResult = "Unsupported function";
                    break;
                default:
                    break;
            }
            // Appends the mapped code in decimal, then its negation in hex after a literal "-0x".
            messageResult += String.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            return messageResult;
        }

        /// <summary>
        /// Each error constant below is PRN_ERR_START minus the matching
        /// PrinterManager.PRN_STATUS_* value; for example, 240 (0xF0) gives -0x900F0.
        /// </summary>
        public const int PRN_ERR_START = -0x90000;
        public const int PRN_ERR_BUSY = -0x90001;
        public const int PRN_ERR_NO_PAPER = -0x90002;
        public const int PRN_ERR_DATA_FORMAT = -0x90003;
        public const int PRN_ERR_FAULT = -0x90004;
        public const int PRN_ERR_OVERHEATED = -0x90008;
        public const int PRN_ERR_UNFINISHED = -0x900F0;
        public const int PRN_ERR_NO_SUCH_FONT = -0x900FC;
        public const int PRN_ERR_DATA_TOO_LONG = -0x900FE;

    }
}
