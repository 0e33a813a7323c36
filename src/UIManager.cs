using System;
using System.Text;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi {

    /// <summary>
    /// Sends screen commands over the shared Proto instance. Any code other than RespCode.OK
    /// becomes a UIException.
    /// </summary>
    public class UIManager {

        /// <summary>
        /// Used for every text and image name sent or read. On .NET Core it needs
        /// CodePagesEncodingProvider registered.
        /// </summary>
        public String encoding = "gb2312";

        /**
	     * Image Type
	     */
        public const byte UI_IMAGE_TYPE_BMP = 0;
        public const byte UI_IMAGE_TYPE_JPG = 1;
        public const byte UI_IMAGE_TYPE_PNG = 2;
	    /**
	     * The command of process image
	     */
        public const byte UI_PROCESS_IMAGE_CMD_LOAD = 0;
        public const byte UI_PROCESS_IMAGE_CMD_DISPLAY = 1;
        public const byte UI_PROCESS_IMAGE_CMD_CLEAN = 3;


        /**
	     * The index of Language for scrSetTxtById function
	     */
        public const byte UI_LANG_ZH = 0;
        public const byte UI_LANG_EN = 1;

        public const int UI_KEY_F1 			= 1;
        public const int UI_KEY_F2 			= 2;
        public const int UI_KEY_CLEAR 		= 8;
        public const int UI_KEY0 			= 48;
        public const int UI_KEY1 			= 49;
        public const int UI_KEY2 			= 50;
        public const int UI_KEY3 			= 51;
        public const int UI_KEY4 			= 52;
        public const int UI_KEY5 			= 53;
        public const int UI_KEY6 			= 54;
        public const int UI_KEY7 			= 55;
        public const int UI_KEY8 			= 56;
        public const int UI_KEY9 			= 57;
        public const int UI_KEY_CANCEL 		= 27;
        public const int UI_KEY_ENTER 		= 13;

        private Proto proto;

        public UIManager() {
            proto = Proto.getInstance();
        }

		/**
		 * Clear LCD screen
		 * 
		 * @throws UIException
		 * @throws ProtoException
		 */
        public void scrCls() {
            RespCode respCode = new RespCode();

            try {
                proto.sendRecv(Cmd.CmdType.LCD_CLS, new byte[0], respCode, new byte[0]);
            } catch {
                throw;
            }

            if (respCode.code != RespCode.OK) {
                throw new UIException(respCode.code);
            }
        }

		/**
		 * Display text on LCD screen. The text is sent in the encoding given by
		 * the encoding field
		 * 
		 * @param txt
		 * @throws UIException
		 * @throws ProtoException
		 */
        public void scrShowText(String txt) {
            RespCode respCode = new RespCode();
            byte[] bData = Encoding.GetEncoding(encoding).GetBytes(txt);
            byte[] data = new byte[1 + bData.Length];

            // The length prefix is one byte, so the encoded text must be at most 255 bytes. The
            // cast keeps only length mod 256, while all bytes are still copied.
            data[0] = (byte) bData.Length;
            Array.Copy(bData, 0, data, 1, bData.Length);

            try {
                proto.sendRecv(Cmd.CmdType.LCD_SHOW_TEXT, data, respCode, new byte[0]);
            } catch {
                throw;
            }

            if (respCode.code != RespCode.OK) {
                throw new UIException(respCode.code);
            }
        }

		/**
		 * Get text which stored in machine.
		 * <p>
		 * The user can use scrSetTxtById() to store some text into
		 * machine,these text will be showed according the parameter lang.
		 * 
		 * @param id
		 *            ,text's ID
		 * @param lang
		 *            , language
		 * @return when command successed,return text
		 * @throws UIException
		 * @throws ProtoException
		 */
        public String scrGetTxtById(byte id, byte lang) {
            RespCode respCode = new RespCode();
            byte[] data = new byte[2];

            data[0] = id;
            data[1] = lang;
            byte[] respData = new byte[1024];

            try {
                proto.sendRecv(Cmd.CmdType.LCD_GET_TEXT_BY_ID, data, respCode, respData);
            } catch {
                throw;
            }

            if (respCode.code == RespCode.OK) {
                // The reply is [length][text]; only respData[0] bytes from offset 1 are decoded,
                // so the text is at most 255 bytes.
                return Encoding.GetEncoding(encoding).GetString(respData, 1, respData[0]);
            } else {
                throw new UIException(respCode.code);
            }
        }

		/**
		 * 
		 * @param id
		 *            ,text's ID
		 * @param lang
		 *            {@link #UI_LANG_ZH} UI_LANG_EN, language
		 * @param txt
		 *            , string
		 * @throws UIException
		 * @throws ProtoException
		 */
        public void scrSetTxtById(byte id, byte lang, String txt) {
            RespCode respCode = new RespCode();
            byte[] bData = Encoding.GetEncoding(encoding).GetBytes(txt);
            // The frame is [id][lang][length][text], with the same 255-byte limit as scrShowText.
            byte[] data = new byte[3 + bData.Length];

            data[0] = id;
            data[1] = lang;
            data[2] = (byte) bData.Length;
            Array.Copy(bData, 0, data, 3, bData.Length);

            try {
                proto.sendRecv(Cmd.CmdType.LCD_SET_TEXT_BY_ID, data, respCode, new byte[0]);
            } catch {
                throw;
            }

            if (respCode.code != RespCode.OK) {
                throw new UIException(respCode.code);
            }
        }

		/**
		 * Display text stored with scrSetTxtById()
		 * 
		 * @param id
		 * @param lang
		 *            {@link #UI_LANG_ZH} UI_LANG_EN, language
		 * @throws UIException
		 * @throws ProtoException
		 */
        public void scrShowTxtById(byte id, byte lang) {
            RespCode respCode = new RespCode();
            byte[] data = new byte[2];

            data[0] = id;
            data[1] = lang;

            try {
                proto.sendRecv(Cmd.CmdType.LCD_SHOW_TEXT_BY_ID, data, respCode, new byte[0]);
            } catch {
                throw;
            }
            
            if (respCode.code != RespCode.OK) {
                throw new UIException(respCode.code);
            }
        }

		/**
		 * Process image such as load,display ,clear
		 * @param name 
		 * @param type
		 *            {@link #UI_IMAGE_TYPE_BMP} UI_IMAGE_TYPE_JPG
		 *            UI_IMAGE_TYPE_PNG
		 * @param cmd
		 *            {@link #UI_PROCESS_IMAGE_CMD_LOAD}
		 *            UI_PROCESS_IMAGE_CMD_DISPLAY UI_PROCESS_IMAGE_CMD_CLEAN
		 * @param x
		 * @param y
		 * @throws UIException
		 * @throws ProtoException
		 */
        public void scrProcessImage(String name, byte type, byte cmd, int x, int y) {
            RespCode respCode = new RespCode();
            byte[] bName = Encoding.GetEncoding(encoding).GetBytes(name);
            // The frame is [type][cmd][x high][x low][y high][y low][name length][name]; e.g. x =
            // 300 gives 0x01, 0x2C. Coordinates are 0..65535 and the name is at most 255 encoded
            // bytes.
            byte[] data = new byte[7 + bName.Length];

            data[0] = type;
            data[1] = cmd;
            data[2] = (byte) (x / 256);
            data[3] = (byte) (x % 256);
            data[4] = (byte) (y / 256);
            data[5] = (byte) (y % 256);
            data[6] = (byte) bName.Length;
            Array.Copy(bName, 0, data, 7, bName.Length);

            try {
                proto.sendRecv(Cmd.CmdType.LCD_PROCESS_IMAGE, data, respCode, new byte[0]);
            } catch {
                throw;
            }
            
            if (respCode.code != RespCode.OK) {
                throw new UIException(respCode.code);
            }
        }

		/**
		 * Turn on/off backlight
		 * 
		 * @param mode
		 * @throws UIException
		 * @throws ProtoException
		 */
        public void scrBacklight(int mode) {
            RespCode respCode = new RespCode();
            byte[] data = new byte[1];

            // Only the low byte of mode is sent.
            data[0] = (byte) mode;

            try {
                proto.sendRecv(Cmd.CmdType.LCD_BACKLIGHT, data, respCode, new byte[0]);
            } catch {
                throw;
            }

            if (respCode.code != RespCode.OK) {
                throw new UIException(respCode.code);
            }
        }
    }
}
