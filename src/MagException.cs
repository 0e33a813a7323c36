/*
 * Turns a nonzero magnetic-card status code into an exception, mapping it as MAG_ERR_START minus
 * the code, except -65535, which is kept as is. Only -65535 has a text. Any other code yields just
 * the numeric suffix, e.g. code 3 gives -131075 and the message (-131075, -0x20003).
 */
using System;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// 磁卡相应的异常
    /// </summary>
    public class MagException : Exception
    {
        //0xFFFE0000
        public const int MAG_ERR_START = -131072;

        /**
         * 异常情况编码
         */
        public int exceptionCode;

        /**
         * MagException的构造函数
         * @param code 异常编码
         */
        public MagException(int code)
            : base(searchMessage(code)) {
            if (code == -65535) {
                this.exceptionCode = -65535;
            } else {
                this.exceptionCode = MAG_ERR_START - code;
            }
        }

        static String searchMessage(int messageId) {
            String str = "";
            if (messageId != -65535) {
                messageId = MAG_ERR_START - messageId;
            }
            switch (messageId) {
                case -65535:
                    str = "Unsupported function";
                    break;
            }
            str += String.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            return str;
        }
    }
}
