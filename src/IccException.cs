/*
 * Turns a nonzero smart-card status code into an exception whose exceptionCode and message both
 * come from that code. The constructor and searchMessage map the raw code the same way, as
 * ICC_ERR_START minus the code, except -65535, which is kept as is. The mapped value is then
 * matched against the ICC_ERR_* constants to choose the message text.
 */
using System;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// IccManager相应的异常
    /// </summary>
    public class IccException : Exception
    {
        // 0xFFFD0000
        public const int ICC_ERR_START = -196608;

        //超时异常
        public const int ICC_ERR_TIMEOUT = (ICC_ERR_START - 1);
        //卡已经被抽走
        public const int ICC_ERR_PULLOUT_CARD = (ICC_ERR_START - 2);
        //奇偶校验错
        public const int ICC_ERR_PARITY = (ICC_ERR_START - 3);
        //通道错误
        public const int ICC_ERR_CHANNEL = (ICC_ERR_START - 4);
        //数据长度超出
        public const int ICC_ERR_DATA_LEN_OUT = (ICC_ERR_START - 5);
        //卡片协议错误
        public const int ICC_ERR_PROTOCOL = (ICC_ERR_START - 6);
        //卡片没有复位
        public const int ICC_ERR_NO_RESET_CARD = (ICC_ERR_START - 7);

        /// <summary>
        /// A raw code of 0xFF maps here, since 0xFF is subtracted from ICC_ERR_START.
        /// </summary>
        public const int ICC_ERR_NOT_CALL = (ICC_ERR_START - 0xFF);

        /**
         * 异常情况编码
         */
        public int exceptionCode;


        /**
         * IccException的构造函数
         * @param code 异常编码
         */
        public IccException(int code) : base(searchMessage(code)) {
            // -65535 skips the shift, so it stays equal to the value that searchMessage matches as
            // an unsupported function.
            if (code == -65535) {
                this.exceptionCode = -65535;
            } else {
                // Example: a raw code of 1 gives -196608 - 1 = -196609, which equals
                // ICC_ERR_TIMEOUT.
                this.exceptionCode = ICC_ERR_START - code;
            }
        }

        /// <summary>
        /// Repeats the constructor's mapping because it runs as the argument to the base
        /// constructor, before the constructor body sets exceptionCode.
        /// </summary>
        private static String searchMessage(int messageId) {
            String str = "";
            if (messageId != -65535) {
                messageId = ICC_ERR_START - messageId;
            }
            switch (messageId) {
                case ICC_ERR_TIMEOUT:
                    str = "timeout";
                    break;
                case ICC_ERR_PULLOUT_CARD:
                    str = "card pull out";
                    break;
                case ICC_ERR_PARITY:
                    str = "parity error";
                    break;
                case ICC_ERR_CHANNEL:
                    str = "choose channel error";
                    break;
                case ICC_ERR_DATA_LEN_OUT:
                    str = "data len out";
                    break;
                case ICC_ERR_PROTOCOL:
                    str = "card protocol err";
                    break;
                case ICC_ERR_NO_RESET_CARD:
                    str = "no reset card";
                    break;
                case ICC_ERR_NOT_CALL:
                    str = "NOT call/NO battery/NO card plug in";
                    break;
                case -65535:
                    str = "Unsupported function";
                    break;
                default:
                    break;
            }

            // Every message ends with the mapped value in decimal and its negation in hex, so a
            // timeout reads timeout(-196609, -0x30001); an unmatched code gets only this suffix.
            str += String.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            return str;
        }
    }
}
