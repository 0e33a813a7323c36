/*
 * Carries a negative protocol error code raised by Proto's framing, checksum and ACK checks, with
 * a message taken from a fixed table and followed by the code in decimal and hex.
 */
using System;

namespace com.jalrera.mposapi {
    public class ProtoException : System.Exception {
        public const int PROTO_ERR_NAKED = -2;
        public const int PROTO_ERR_NO_ENOUGH_DATA = -3;
        public const int PROTO_ERR_DATA_FORMAT = -4;
        public const int PROTO_ERR_CHKSUM = -5;

        public int exceptionCode;

        public ProtoException(int code) : base(searchMessage(code)) {
            exceptionCode = code;
        }

        private static String searchMessage(int messageId) {
            String message = "";
            switch (messageId) {
                case PROTO_ERR_NAKED:
                    message = "naked by peer";
                    break;

                case PROTO_ERR_NO_ENOUGH_DATA:
                    message = "no enough data";
                    break;

                case PROTO_ERR_DATA_FORMAT:
                    message = "data format error";
                    break;

                case PROTO_ERR_CHKSUM:
                    message = "checksum error";
                    break;
            }
            // Codes outside the table get empty text. For example, PROTO_ERR_CHKSUM reads
            // "checksum error(-5, -0x5)", with the hex formed from the negated code.
            message += string.Format("({0:d}, -0x{1:x})",messageId,-messageId);

            return message;
        }
    }
}
