namespace com.jalrera.mposapi
{
    using com.jalrera.mposapi.comm;
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    /// <summary>
    /// <para>Manager of keyboard</para>
    /// Provides a set of services of keboard, such as beep, get key.
    /// </summary>

    public class KeyboardManager
    {
        /// <summary>
        /// virtual key:F1.
        /// </summary>
        /// 
        public const int KEY_F1 = 0x01;
        /// <summary>
        /// virtual key:F2.
        /// </summary>
        /// 
        public const int KEY_F2 = 0x02;
        /// <summary>
        /// virtual key:CLEAR/BACKSPACE.
        /// </summary>
        /// 
        public const int KEY_CLEAR = 0x08;
        public const int KEY0 = '0';
        public const int KEY1 = '1';
        public const int KEY2 = '2';
        public const int KEY3 = '3';
        public const int KEY4 = '4';
        public const int KEY5 = '5';
        public const int KEY6 = '6';
        public const int KEY7 = '7';
        public const int KEY8 = '8';
        public const int KEY9 = '9';
        /// <summary>
        /// virtual key:CANCEL.
        /// </summary>
        /// 
        public const int KEY_CANCEL = 0x1b;
        /// <summary>
        /// virtual key:ENTER.
        /// </summary>
        /// 
        public const int KEY_ENTER = 0x0d;
        /// <summary>
        /// virtual key:ALPHA
        /// </summary>
        /// 
        public const int KEY_ALPHA = 0x07;
        /// <summary>
        /// virtual key:NUM
        /// </summary>
        /// 
        public const int KEY_NUM = 0x23;
        private Proto proto;
        /// <summary>
        /// Used both to encode initial text and to decode returned text in kbGetString and
        /// kbGetHzString. It must be a name Encoding.GetEncoding recognises.
        /// </summary>
        public string encoding = "gb2312";
        /// <summary>
        /// @hide
        /// </summary>

        public KeyboardManager()
        {
            proto = Proto.getInstance();
        }





        /// <summary>
        /// <para>Get type of press key. Timeout unit is ms </para>
        /// </summary>
        /// 
        /// <param name="timeout">input value, get key's timeout time, unit ms</param>
        /// <returns>key's value,-1:timeout</returns>
        /// Example:
        /// <Code>
        ///  int keyValue = keyboardMgr.kbGetkey(5000);
        ///	 Debug.WriteLine("key pressed:" + keyValue);
        ///	 </Code>

        public int kbGetkey(int timeout)
        {
            RespCode respCode = new RespCode();
            byte[] reqBuf = new byte[4];
            byte[] rspBuf = new byte[1];

            // Timeout is sent as 4 bytes, most significant first: 5000 becomes 00 00 13 88.
            reqBuf[0] = (byte)(timeout >> 24);
            reqBuf[1] = (byte)(timeout >> 16);
            reqBuf[2] = (byte)(timeout >> 8);
            reqBuf[3] = (byte)(timeout & 255);

            // The receive timeout is lengthened by the key wait so the reply is still accepted
            // after a full wait.
            ConfigManager cfg = ConfigManager.getInstance();
            int oldRecvTimeout = cfg.receiveTimeout;
            cfg.receiveTimeout += timeout;
            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_GET_KEY, reqBuf, respCode, rspBuf);
                
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restored on every path, including transport failure. Other users of the shared
                // ConfigManager see the raised value while the call runs.
                cfg.receiveTimeout = oldRecvTimeout;
            }

            if (respCode.code == 0)
            {
                // 255 is the timeout marker, so a key with value 255 cannot be told apart from a
                // timeout.
                if (rspBuf[0] == 255)
                    return -1;
                else
                    return rspBuf[0];
            }
            else
            {
                throw new KeyboardException(respCode.code);
            }
        }

        /// <summary>
        /// <para>Get string of input. </para>
        /// </summary>
        /// 
        /// <param name="mode"></param>
        /// <param name="minLen">input value,minLen of input string, up to 255</param>
        /// <param name="maxLen">input value,maxLen of input string, up to 255</param>
        /// <param name="x">input value,the x-start of input string, only Q5 use</param>
        /// <param name="y">input value,the y-start of input string, only Q5 use</param>
        /// <param name="initialString">input value,initial text string</param>
        /// <param name="status">output value, get key result status, status[0]:0~Correct，1~Timeout，2~Cancelled , 3~NoKeypad , 255~User Skip</param>
        /// <returns>string of input</returns>
        /// Example:
        /// <Code>     
        /// byte[] ret_code = new byte[1];
        /// string inputResult = keyboardMgr.kbGetString(0xFF000000, 2, 6, 0, 0, "hello", ret_code);
        /// 
        /// Debug.WriteLine("key inputResult:" + inputResult);
        /// 
        /// </Code>

        public string kbGetString(int mode, int minLen, int maxLen, int x, int y, string initialString, byte[] status)
        {
            RespCode respCode = new RespCode();
            byte[] initDispBuf = null;
            int initDispLen = 0;

            if (initialString != null)
            {
                initDispBuf = System.Text.Encoding.GetEncoding(encoding).GetBytes(initialString);
                initDispLen = initDispBuf.Length;
            }

            byte[] reqBuf = new byte[8 + initDispLen];
            // mode, minLen and maxLen each keep only their low 8 bits; 256 would be sent as 0.
            reqBuf[0] = (byte)mode;
            reqBuf[1] = (byte)minLen;
            reqBuf[2] = (byte)maxLen;
            // Coordinates go as two bytes, high byte first: x = 300 gives 0x01, 0x2C. Values must
            // be in 0-65535.
            reqBuf[3] = (byte)(x / 256);
            reqBuf[4] = (byte)(x % 256);
            reqBuf[5] = (byte)(y / 256);
            reqBuf[6] = (byte)(y % 256);
            // One length byte, so the encoded initial text must be at most 255 bytes. A null
            // string sends length 0 and no text.
            reqBuf[7] = (byte)initDispLen;
            if (initDispLen > 0)
            {
                Array.Copy(initDispBuf, 0, reqBuf, 8, initDispLen);
            }

            // Reply layout: status byte, text length byte, then the text.
            byte[] rspBuf = new byte[1024];

            ConfigManager cfg = ConfigManager.getInstance();
            int oldRecvTimeout = cfg.receiveTimeout;
            // A fixed extra 60000 is added to the receive timeout for the whole entry, regardless
            // of minLen or maxLen.
            cfg.receiveTimeout += 60 * 1000;
            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_GET_STRING, reqBuf, respCode, rspBuf);
            }
            catch
            {
                throw;
            }
            finally
            {
                cfg.receiveTimeout = oldRecvTimeout;
            }

            if (respCode.code == 0)
            {
                // status needs at least one element. It is set before any result is returned,
                // including null.
                status[0] = rspBuf[0];
                if (rspBuf[0] == 0)
                {
                    return System.Text.Encoding.GetEncoding(encoding).GetString(rspBuf, 2, rspBuf[1]);
                }
                else if (rspBuf[0] <= 3 || rspBuf[0] == 255)
                {
                    // Timeout, cancel, no keypad and user skip (1, 2, 3, 255) return null, with
                    // the reason left in status[0].
                    return null;
                }
                else
                {
                    // Any other status is treated as a failure; -1 rebases to exceptionCode
                    // -458751.
                    throw new KeyboardException(-1);
                }
            }
            else
            {
                throw new KeyboardException(respCode.code);
            }
        }

        public string kbGetHzString(int max, int timeout, string initialString, byte[] status)
        {
            RespCode respCode = new RespCode();
            byte[] initDispBuf = null;
            int initDispLen = 0;

            if (initialString != null)
            {
                initDispBuf = System.Text.Encoding.GetEncoding(encoding).GetBytes(initialString);
                initDispLen = initDispBuf.Length;
            }

            byte[] reqBuf = new byte[4 + initDispLen];
            reqBuf[0] = (byte)max;
            // Zero is replaced by 65535 before sending, and that larger value also sets the
            // receive timeout extension.
            if (timeout == 0)
                timeout = 65535;
            // Two bytes, high byte first, so timeouts above 65535 lose their high bits: 65536
            // would be sent as 0.
            reqBuf[1] = (byte)(timeout / 256);
            reqBuf[2] = (byte)(timeout % 256);
            reqBuf[3] = (byte)initDispLen;
            if (initDispLen > 0)
            {
                Array.Copy(initDispBuf, 0, reqBuf, 4, initDispLen);
            }
            
            byte[] rspBuf = new byte[1024];

            ConfigManager cfg = ConfigManager.getInstance();
            int oldRecvTimeout = cfg.receiveTimeout;
            // Scaled by 1000 here, unlike kbGetkey, which adds its timeout as is. A value of 30
            // extends the receive timeout by 30000.
            cfg.receiveTimeout += timeout * 1000;
            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_GET_HZ_STRING, reqBuf, respCode, rspBuf);
            }
            catch
            {
                throw;
            }
            finally
            {
                cfg.receiveTimeout = oldRecvTimeout;
            }

            if (respCode.code == 0)
            {
                status[0] = rspBuf[0];
                if (rspBuf[0] == 0)
                {
                    return System.Text.Encoding.GetEncoding(encoding).GetString(rspBuf, 2, rspBuf[1]);
                }
                else
                {
                    // Unlike kbGetString, every non-zero status returns null and none throws.
                    return null;
                }
            }
            else
            {
                throw new KeyboardException(respCode.code);
            }
        }

        /// <summary>
        /// <para>Operate the backlight String of input. </para>
        /// </summary>
        /// 
        /// <param name="mode">input value,0x00-Backlight off,0x01-Backlight on</param>
        /// <returns> none</returns>
        /// 
        /// Example:
        /// <Code>      
        /// 
        /// keyboardMgr.kblight(0);
        ///		
        ///	
        ///</Code>

        public void kblight(int mode)
        {
            RespCode respCode = new RespCode();
            byte[] b = new byte[1];
            b[0] = (byte)mode;

            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_BACKLIGHT, b, respCode, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
            }
            else
            {
                throw new KeyboardException(respCode.code);
            }
        }

        /// <summary>
        /// <para>lock keyboard string of input. </para>
        /// </summary>
        /// 
        /// <param name="mode">input value,0x00-unlock,0x01-lock</param>
        /// <returns> none</returns>
        /// 
        /// Example:
        /// <Code>
        /// 
        /// //0x00-unlock keyboard,0x01-lock keyboard
        ///	 keyboardMgr.kbLock(0);	
        /// 
        ///
        ///</Code>

        public void kbLock(int mode)
        {
            RespCode respCode = new RespCode();
            byte[] b = new byte[1];
            b[0] = (byte)mode;

            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_LOCK, b, respCode, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
            }
            else
            {
                throw new KeyboardException(respCode.code);
            }
        }

        /// <summary>
        /// <para>Check connection status. </para>
        /// </summary>
        /// 
        /// <param name="cmd">input value,0x00-check key HID interface connection status,0x01-check Bluetooth connection status</param>
        /// <returns>Check returns,positive number for success or return value of interface;0 for unconnected,1 for connected</returns>
        /// Example:
        /// <Code>
        /// 
        /// //check POS host connection status
        ///	int ret = keyboardMgr.kbCheck(0);	
        /// 
        ///</Code>

        public int kbCheck(int cmd)
        {
            RespCode respCode = new RespCode();
            byte[] b = new byte[1];
            b[0] = (byte)cmd;
            byte[] rtnData = new byte[1];

            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_CHECK, b, respCode, rtnData);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
                // The raw status byte is returned without interpretation.
                return rtnData[0];
            }
            else
            {
                throw new KeyboardException(respCode.code);
            }
        }

        /**
         * 键盘音开关
         * @param flag 1-OPEN, 0-CLOSE
         */
        public void kbmute(byte flag)
        {
            RespCode respCode = new RespCode();
            byte[] b = new byte[1];
            b[0] = flag;

            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_MUTE, b, respCode, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
            }
            else
            {
                // Device errors surface here as BaseSystemException, not KeyboardException.
                throw new BaseSystemException(respCode.code);
            }
        }

    }
}
