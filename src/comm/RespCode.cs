/*
 * Holds one reply's 32-bit result code, filled by Proto, along with the frame's type byte and
 * command code; code starts at OK.
 */
namespace com.jalrera.mposapi.comm {
    public class RespCode {
        public const int OK = 0;

        public int code;
        public byte cmd;
        public byte subCmd;

        public RespCode() {
            code = OK;
        }

        public void setCode(int code) {
            this.code = code;
        }

        public int getCode() {
            return code;
        }

        public bool isOk() {
            return code == OK;
        }
    }
}
