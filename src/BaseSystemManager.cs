/*
 * Wraps device commands for the terminal's base functions: buzzer, sleep, reboot, clock, serial
 * numbers, random bytes, version and terminal info, battery level, key polling, bulk data exchange
 * and CMAC. The methods share one pattern. Each builds a request byte array and passes it to
 * proto.sendRecv with a fresh RespCode and a fixed-size response buffer. It then checks
 * respCode.code, where 0 means success and any other value is thrown as BaseSystemException, or as
 * KeyboardException for the key calls. Exceptions from sendRecv propagate unchanged, except in
 * ping.
 */
namespace com.jalrera.mposapi
{
    using System;
    using com.jalrera.mposapi.comm;

    /// <summary>
    /// <para>Manager of base system</para>
    /// Provides a set of services of base system, such as beep, get device informations.
    /// </summary>

    public class BaseSystemManager
    {
        /// <summary>
        /// Largest payload sent in one CMD_EXCHANGE_DATA request; exchangeData splits longer input
        /// into blocks of this size.
        /// </summary>
        private const int DATA_BLOCK_SEND_MAX = 1024;
        /// <summary>
        /// Size of the buffer offered to sendRecv for each exchangeData reply, so one reply is
        /// taken as at most 4096 bytes.
        /// </summary>
        private const int DATA_BLOCK_RECV_MAX = 4096;

        private Proto proto;

        public BaseSystemManager()
        {
            // All calls of this manager go through the Proto returned by Proto.getInstance; none
            // creates its own transport.
            this.proto = Proto.getInstance();
        }

        /// <summary>
        /// <para>test device is on</para>
        /// </summary>
        /// 
        /// <returns>true,on,false,off</returns>
        /// Example:
        /// <Code>
        ///	   bool result = baseSystemMgr.ping();
        ///	   if(result == true)
        ///		   Debug.WriteLine("Ping success");
        /// </Code>

        public bool ping()
        {
            RespCode respCode = new RespCode();
            try
            {
                // Only an exception counts as failure here. respCode.code is not inspected, so a
                // reply with a nonzero code still returns true.
                proto.sendRecv(Cmd.CmdType.BASE_PING, new byte[0], respCode, new byte[0]);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// <para>Beep</para>
        /// </summary>
        /// 
        /// <returns>none</returns>
        /// Example:
        /// <Code>
        ///	   baseSystemMgr.beep();
        ///	   
        /// </Code>

        public void beep()
        {
            RespCode respCode = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_BEEP, new byte[0], respCode, new byte[0]);
            }
            catch
            {
                throw;
            }
            // A nonzero device code becomes a BaseSystemException, which rebases it from
            // BASE_ERR_START. The same check ends most methods below.
            if (respCode.code == 0)
            {
            }
            else
            {
                throw new BaseSystemException(respCode.code);
            }
        }

        /**
         * 把字符串转换成BCD码
         * @param str - string to convert
         */
        private byte[] str2bcd(string str)
        {
            // Two characters fill one byte, high nibble first, so "1A9f" gives {0x1A, 0x9F}.
            // Callers must pass an even number of characters, since each pass reads both index
            // 2*ndx and index 2*ndx+1.
            int len = str.Length;
            len = (len + 1) / 2;
            byte[] bcd = new byte[len];
            int tmp;
            for (int ndx = 0; ndx < len; ndx++)
            {
                tmp = str[2 * ndx];
                if (tmp >= '0' && tmp <= '9') tmp = tmp - '0';
                else if (tmp >= 'a' && tmp <= 'f') tmp = tmp + 10 - 'a';
                else if (tmp >= 'A' && tmp <= 'F') tmp = tmp + 10 - 'A';
                // Multiplying by 16 puts the first digit in the high nibble; the second digit is
                // added into the low nibble below.
                bcd[ndx] = (byte)(tmp * 16);

                tmp = str[2 * ndx + 1];
                if (tmp >= '0' && tmp <= '9') tmp = tmp - '0';
                else if (tmp >= 'a' && tmp <= 'f') tmp = tmp + 10 - 'a';
                else if (tmp >= 'A' && tmp <= 'F') tmp = tmp + 10 - 'A';

                bcd[ndx] += (byte)tmp;
            }

            return bcd;
        }

        /**
         * 把BCD码转换成字符串
         * @param bcd - data to convert
         * @param offset - start position
         * @param length - data length to be converted
         */
        private string bcd2str(byte[] bcd, int offset, int length)
        {
            int i, tmp;

            // Each byte becomes two characters, so the output holds 2*length ASCII codes. Bytes
            // offset through offset+length-1 must lie within bcd.
            byte[] str = new byte[2 * length];
            for (i = 0; i < length; i++)
            {
                tmp = bcd[offset + i] >> 4;
                // Nibble values 10 to 15 map to uppercase 'A' to 'F' and 0 to 9 map to '0' to '9',
                // so byte 0x3C gives "3C".
                if (tmp > 9) tmp = tmp - 10 + 'A';
                else tmp += '0';
                str[2 * i] = (byte)tmp;

                tmp = bcd[offset + i] & 0xf;
                if (tmp > 9) tmp = tmp - 10 + 'A';
                else tmp += '0';
                str[2 * i + 1] = (byte)tmp;
            }
            return System.Text.Encoding.ASCII.GetString(str);
        }

        public void sleep()
        {
            RespCode respCode = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_SLEEP, new byte[0], respCode, new byte[0]);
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
                throw new BaseSystemException(respCode.code);
            }
        }

        public void setTime(String time)
        {
            // The string is packed two hex digits per byte by str2bcd and sent with no other
            // checks. Its accepted format is decided by the device's handling of
            // BASE_SET_DATETIME.
            byte[] data = str2bcd(time);
            RespCode respCode = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_SET_DATETIME, data, respCode, new byte[0]);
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
                throw new BaseSystemException(respCode.code);
            }
        }

        public string getTime()
        {
            // Seven bytes are read and unpacked by bcd2str into a 14-character string of hex
            // digits.
            byte[] data = new byte[7];

            RespCode respCode = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_GET_DATETIME, new byte[0], respCode, data);
            }
            catch
            {
                throw;
            }
            if (respCode.code == 0)
            {
                return bcd2str(data, 0, 7);
            }
            else
            {
                throw new BaseSystemException(respCode.code);
            }
        }

        public string readSN()
        {
            // The reply is a length byte followed by that many ASCII bytes, so the 33-byte buffer
            // leaves room for up to 32 characters.
            byte[] data = new byte[33];
            string str = "";
            RespCode respCode = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_READ_SN, new byte[0], respCode, data);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
                // data[0] is the character count; starting at offset 1 skips the length byte
                // itself.
                str = System.Text.Encoding.ASCII.GetString(data, 1, data[0]);
                return str;
            }
            else
            {
                throw new BaseSystemException(respCode.code);
            }
        }

        public String exReadSN()
        {
            byte[] data = new byte[33];
            String str = "";
            RespCode respCode = new RespCode();

            try
            {
                // Same reply layout as readSN. Here the code check sits inside the try, and the
                // bare catch rethrows, so the BaseSystemException reaches the caller unchanged.
                proto.sendRecv(Cmd.CmdType.BASE_READ_EXSN, new byte[0], respCode, data);
                if (respCode.code == 0)
                {
                    str = System.Text.Encoding.ASCII.GetString(data, 1, data[0]);
                }
                else
                {
                    throw new BaseSystemException(respCode.code);
                }
            }
            catch
            {
                throw;
            }
            return str;
        }

        public void reboot()
        {
            RespCode respCode = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_REBOOT, new byte[0], respCode, new byte[0]);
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
                throw new BaseSystemException(respCode.code);
            }
        }

        public byte[] pciGetRandom()
        {
            byte[] rtnData = new byte[8];
            RespCode respCode = new RespCode();

            try
            {
                // The reply must fill all eight bytes as well as carry code 0. A short reply with
                // code 0 throws BaseSystemException(0), whose exceptionCode is BASE_ERR_START,
                // -524288.
                int recvLen = proto.sendRecv(Cmd.CmdType.BASE_GET_RANDOM, new byte[0], respCode, rtnData);
                if (recvLen == rtnData.Length && respCode.code == 0)
                {
                    return rtnData;
                }
                else
                {
                    throw new BaseSystemException(respCode.code);
                }
            }
            catch
            {
                throw;
            }
        }

        public byte[] readVerInfo()
        {
            // The 8-byte buffer is returned as allocated; how many bytes the reply filled is not
            // checked.
            byte[] rtnData = new byte[8];
            RespCode respCode = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_READ_VER_INFO, new byte[0], respCode, rtnData);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
                return rtnData;
            }
            else
            {
                throw new BaseSystemException(respCode.code);
            }
        }

        public byte[] getTermInfo()
        {
            // The 30-byte buffer is returned whole, with no check of how much of it the reply
            // filled.
            byte[] rtnData = new byte[30];
            RespCode respCode = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_READ_TERM_INFO, new byte[0], respCode, rtnData);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
                return rtnData;
            }
            else
            {
                throw new BaseSystemException(respCode.code);
            }
        }

        public void beepF(byte mode, int DlyTime)
        {
            // DlyTime goes out as two bytes, high byte first, so 1000 gives {3, 0xE8}. Values
            // above 65535 lose their upper bits in the byte casts.
            byte[] buffer = new byte[] { mode, (byte)(DlyTime / 256), (byte)(DlyTime % 256) };
            RespCode respCode = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_BEEF, buffer, respCode, new byte[0]);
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
                throw new BaseSystemException(respCode.code);
            }
        }

        /// <summary>
        /// Check if any key is pressed.
        /// <para> </para>
        /// </summary>
        /// <returns>true when a key is pressed.</returns>
        /// 
        /// Example:
        /// <Code>      
        /// 
        /// bool ret = baseSystemMgr.kbhit();
        /// if (ret == true)
        /// { 
        ///	    Debug.WriteLine("TEST OK");
        /// }
        ///else
        ///{ 
        ///	    Debug.WriteLine("TEST error");
        ///}	
        ///</Code>

        public bool kbhit()
        {
            RespCode respCode = new RespCode();
            byte[] keyCode = new byte[1];

            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_HIT, new byte[0], respCode, keyCode);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
                // A key byte of 0 is reported as true, and any other value as false.
                if (keyCode[0] == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Keyboard commands report device errors through KeyboardException, which rebases
                // codes from KEYBOARD_ERR_START rather than BASE_ERR_START.
                throw new KeyboardException(respCode.code);
            }
        }

        /// <summary>
        /// Clear key buffer
        /// <para> </para>
        /// </summary>
        /// <returns>none</returns>
        /// 
        /// Example:
        /// <Code>      
        /// 
        /// //Clear key buffer
        ///	   baseSystemMgr.kbflush();
        ///
        /// 
        ///	
        ///</Code>

        public void kbflush()
        {
            RespCode respCode = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.KBD_FLUSH, new byte[0], respCode, new byte[0]);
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
        /// <para>Check battery charge level.Test mode not supported,as the battery can not be charged. </para>
        /// </summary>
        /// <returns>battery level,Range from 0 to 100.</returns>
        /// 
        /// Example:
        /// <Code>      
        /// 
        /// //Check battery charge level
        /// int level = 0;
        ///	   level = baseSystemMgr.batteryCheck();
        ///	   Debug.WriteLine("level=" + level);	
        ///	
        ///	
        ///</Code>

        public int batteryCheck()
        {
            RespCode respCode = new RespCode();
            byte[] level = new byte[1];

            try
            {
                proto.sendRecv(Cmd.CmdType.BASE_BATTERY_CHECK, new byte[0], respCode, level);
            }
            catch
            {
                throw;
            }

            if (respCode.code == 0)
            {
                // The single byte is returned as its unsigned value, 0 to 255, with no range
                // check.
                return level[0];
            }
            else
            {
                throw new BaseSystemException(respCode.code);
            }
        }

        public byte[] exchangeData(byte type, byte[] data)
        {
            // Zero-length data skips the loop entirely, and the method then returns null.
            int totalSendLen = data.Length;
            int sendOffset = 0;
            byte[] lastResponse = null;
            int remainSendLen = totalSendLen;
            while (remainSendLen > 0)
            {
                // Blocks are at most 1024 bytes, so 2500 bytes go out as 1024 at offset 0, 1024 at
                // offset 1024 and 452 at offset 2048.
                int thisSendLen = remainSendLen > DATA_BLOCK_SEND_MAX ? DATA_BLOCK_SEND_MAX : remainSendLen;
                // Each request is a 13-byte header followed by the block's payload. The header is
                // the type byte, then total length, offset and block length, each as a 32-bit
                // big-endian value.
                byte[] requestBuf = new byte[13 + thisSendLen];

                requestBuf[0] = type;

                requestBuf[1] = (byte)(totalSendLen >> 24);
                requestBuf[2] = (byte)(totalSendLen >> 16);
                requestBuf[3] = (byte)(totalSendLen >> 8);
                requestBuf[4] = (byte)(totalSendLen & 255);

                requestBuf[5] = (byte)(sendOffset >> 24);
                requestBuf[6] = (byte)(sendOffset >> 16);
                requestBuf[7] = (byte)(sendOffset >> 8);
                requestBuf[8] = (byte)(sendOffset & 255);

                requestBuf[9] = (byte)(thisSendLen >> 24);
                requestBuf[10] = (byte)(thisSendLen >> 16);
                requestBuf[11] = (byte)(thisSendLen >> 8);
                requestBuf[12] = (byte)(thisSendLen & 255);

                Array.Copy(data, sendOffset, requestBuf, 13, thisSendLen);

                RespCode respCode = new RespCode();
                byte[] returnData = new byte[DATA_BLOCK_RECV_MAX];

                int recvLen = proto.sendRecv(Cmd.CmdType.CMD_EXCHANGE_DATA, requestBuf, respCode, returnData);
                if (respCode.code == 0)
                {
                    // Only the latest nonempty reply is kept. Each nonempty reply replaces the one
                    // before, and an empty reply leaves the previous one in place.
                    if (recvLen > 0)
                    {
                        lastResponse = new byte[recvLen];
                        Array.Copy(returnData, 0, lastResponse, 0, recvLen);
                    }
                }
                else
                {
                    // A failing block ends the loop by throwing; blocks sent before it have
                    // already been delivered.
                    throw new BaseSystemException(respCode.code);
                }
                sendOffset += thisSendLen;
                remainSendLen -= thisSendLen;
            }
            return lastResponse;
        }

        public byte[] calcCMAC(byte[] data)
        {
            byte[] command = new byte[2 + data.Length];
            // The length prefix is two bytes, high byte first. For data longer than 65535 bytes
            // the byte casts truncate the length, while the full data is still copied in.
            command[0] = (byte)(data.Length / 256);
            command[1] = (byte)(data.Length % 256);
            Array.Copy(data, 0, command, 2, data.Length);

            RespCode respCode = new RespCode();
            byte[] mac = new byte[8];

            try
            {
                proto.sendRecv(Cmd.CmdType.CMD_CALC_CMAC, command, respCode, mac);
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
                throw new BaseSystemException(respCode.code);
            }
            // The 8-byte buffer is returned as sendRecv filled it, with no check of the received
            // length.
            return mac;
        }
    }

}
