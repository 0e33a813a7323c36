/*
 * Turns a nonzero device response code from UIManager into a UI error by offsetting it from
 * UI_ERR_START; -65535 is kept as is and reads as an unsupported function.
 */
using System;

namespace com.jalrera.mposapi {
    public class UIException : System.Exception {
        public const int UI_ERR_START =	-393216;
        public const int UI_ERR_PARAM = -393217;
        public const int UI_ERR_FILE_TYPE = -393218;
        public const int UI_ERR_CMD = -393219;
        public const int UI_ERR_OUT_OF_BOUND = -393220;
        public const int UI_ERR_GIF_ALREADY_EXISTES = -393221;
        public const int UI_ERR_GIF_EXCEED_MAX = -393222;
        public const int UI_ERR_GIF_NOT_LOAD = -393223;

        public int exceptionCode;

        public UIException(int code) : base(searchMessage(code)) {
        	// Example: device code 1 gives -393216 - 1 = -393217, which is UI_ERR_PARAM.
        	if(code == -65535)	exceptionCode = -65535;
        	else exceptionCode = UI_ERR_START - code;
        }

        private static String searchMessage(int messageId) {
            String message = "";

        	// This repeats the constructor's mapping because the base message is built before the
        	// constructor body runs. Only UI_ERR_PARAM and -65535 get text; other codes get an
        	// empty one.
        	if(messageId != -65535) messageId = UI_ERR_START - messageId;

            switch(messageId){
                case UI_ERR_PARAM:
                    message = "param error";
                    break;
                case -65535:
                    message = "Unsupported function";
                    break;
            }
            message += string.Format("({0:d}, -0x{1:x})",messageId,-messageId);

            return message;
        }
    }
}
