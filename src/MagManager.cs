/*
 * Drives a magnetic stripe reader through the command channel from Proto.getInstance(). Each
 * method sends one MSR command through proto.sendRecv and then checks respCode.code. A zero code
 * returns normally, and other codes raise MagException, except in magRead, where a code can select
 * a different reply layout. magRead also parses a reply of length-prefixed track fields into a
 * TrackDataOutput. The only state kept between calls is the shared proto, so the code enforces no
 * call order.
 */
using System;
using com.jalrera.mposapi.comm;
using static com.jalrera.mposapi.DataModel;


namespace com.jalrera.mposapi
{
    public class MagManager
    {
        /// <summary>
        /// Set once in the constructor and reused by every call on this instance.
        /// </summary>
        private Proto proto;
        public MagManager()
        {
            proto = Proto.getInstance();
        }
        /// <summary>
        /// reset magnetic card reader
        /// when call this function, call swipe operation first.
        /// else, all the pre-swipe data will be deleted
        /// </summary>
        /// <exception cref="MagException"></exception>
	    public void magReset()
        {
		    RespCode respCode=new RespCode();
            // Any exception from sendRecv is rethrown unchanged, so transport failures reach the
            // caller as they are and not as MagException.
            try
            {
                proto.sendRecv(Cmd.CmdType.MSR_RESET, new byte[0], respCode, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }
		    // Zero returns normally; any other code becomes a MagException that carries that code.
		    if (respCode.code == 0)
		    {
		    }
		    else
            {
                throw new MagException(respCode.code);
            }
        }
        /// <summary>
        /// open magnetic card reader
        /// </summary>
        /// <exception cref="MagException"></exception>
        public void magOpen()
        {
            RespCode respCode = new RespCode();
            try
            {
                // Same pattern as magReset: no request payload and no reply data, only the
                // response code is checked.
                proto.sendRecv(Cmd.CmdType.MSR_OPEN, new byte[0], respCode, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }
            if (respCode.code == 0)
            {
            }
            else
            {
                throw new MagException(respCode.code);
            }
        }

        /// <summary>
        /// close magnetic card reader
        /// </summary>
        /// <exception cref="MagException"></exception>
        public void magClose()
        {
            RespCode respCode = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.MSR_CLOSE, new byte[0], respCode, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }
            if (respCode.code == 0)
            {
            }
            else
            {
                throw new MagException(respCode.code);
            }
        }

        /// <summary>
        /// Check whether magnetic card is swiped
        /// </summary>
        /// <returns>true for swiped, false for not swiped</returns>
        /// <exception cref="MagException"></exception>
        public Boolean magSwiped()
        {
            RespCode respCode = new RespCode();
            // One-byte reply slot; the swipe flag is read from magSwiped[0] once the code is zero.
            byte[] magSwiped=new byte[1];
            try
            {
                proto.sendRecv(Cmd.CmdType.MSR_IS_SWIPED, new byte[0], respCode, magSwiped);
            }
            catch (Exception)
            {
                throw;
            }
            if (respCode.code == 0)
            {
                // The flag is inverted: any nonzero byte, not just 0x01, counts as not swiped.
                if (magSwiped[0] == 0x00)//be swiped
                {
                    return true;
                }
                else //not swiped
                {
                    return false;
                }
            }
            else
            {
                throw new MagException(respCode.code);
            }
        }

        /// <summary>
        /// Read data from magnetic card
        /// </summary>
        /// <param name="mode">encryption mode</param>
        /// <param name="keyIndex">index of key</param>
        /// <returns>TrackDataOutput object</returns>
        /// <exception cref="MagException"></exception>
        public TrackDataOutput magRead(EncryptionMode mode, byte keyIndex)
        {
            RespCode respCode = new RespCode();
            // The request is two bytes: a mode selector followed by keyIndex.
            byte[] pInput = new byte[2];
            // Maps the five modes to the selector bytes 0x00 to 0x04. A mode outside these five
            // leaves pInput[0] at its default 0, the same byte as CLEAR.
            if (mode == EncryptionMode.CLEAR)
            {
                pInput[0] = 0x00;
            }else if (mode == EncryptionMode.SENSITIVE_CIPHER_DUKPTDES)
            {
                pInput[0] = 0x01;
            }else if (mode == EncryptionMode.SENSITIVE_CIPHER_MSKEY)
            {
                pInput[0] = 0x02;
            }else if (mode == EncryptionMode.SENSITIVE_CIPHER_MSKEY_T2_BCD)
            {
                pInput[0] = 0x03;
            }else if (mode == EncryptionMode.SENSITIVE_CIPHER_MSKEY_T1_COMPLETE)
            {
                pInput[0] = 0x04;
            }
            pInput[1] = keyIndex;
            // Fixed 286-byte reply. Lengths read from it are single bytes (0 to 255), and if they
            // point past index 285 the indexing or Array.Copy throws instead of returning.
            byte[] buffer=new byte[286];
            try
            {
                proto.sendRecv(Cmd.CmdType.MSR_READ,pInput, respCode, buffer);
            }
		    catch (Exception)
		    {
                throw;
		    }
		    // The reply layout is picked by the returned code, not by the requested mode, and the
		    // encMode stored in the result follows that code.
		    if (respCode.code == 0)
		    {
                // Clear layout: [len1][track1][len2][track2][len3][track3][3-byte service code].
                // Example: lengths 3, 2 and 0 put len2 at 4, track2 at 5..6, len3 at 7 and the
                // service code at 8..10.
                int track1Len = buffer[0];
                int track2Len = buffer[1 + track1Len];
                int track3Len = buffer[1 + track1Len + 1 + track2Len];

                byte[] track1 = new byte[track1Len];
                byte[] track2 = new byte[track2Len];
                byte[] track3 = new byte[track3Len];

                byte[] serviceCode = new byte[3];
                Array.Copy(buffer, 1, track1, 0, track1Len);
                Array.Copy(buffer, 1 + track1Len + 1, track2, 0, track2Len);
                Array.Copy(buffer, 1 + track1Len + 1 + track2Len + 1, track3, 0, track3Len);
                Array.Copy(buffer, 1 + track1Len + 1 + track2Len + 1 + track3Len, serviceCode, 0, 3);
                
			    // This layout has no masked PAN or KSN, so an empty string and null are stored.
			    TrackDataOutput output=new TrackDataOutput(track1,track2,track3,"", EncryptionMode.CLEAR, null,serviceCode);
			    return output;
		    }else if (respCode.code == MPOS_RET_SENSITIVE_CIPHER_DUKPTDES)
		    {
                // The DUKPT layout starts with a 10-byte KSN, which shifts every offset by 10, and
                // a masked-PAN length and field follow track 3.
                byte[] ksn = new byte[10];
                Array.Copy(buffer, 0, ksn, 0, 10);
                int track1Len = buffer[10];
                int track2Len = buffer[11 + track1Len];
                int track3Len = buffer[11 + track1Len + 1 + track2Len];
                // The offset reduces to 13+len1+len2+len3, the byte right after track 3. With all
                // tracks empty it is 13, and the masked PAN starts at 14.
                int maskPanLen = buffer[11 + track1Len + 1 + track2Len + track3Len+1];

                byte[] track1 = new byte[track1Len];
                byte[] track2 = new byte[track2Len];
                byte[] track3 = new byte[track3Len];
                byte[] maskedPan = new byte[maskPanLen];
                byte[] serviceCode = new byte[3];

                Array.Copy(buffer, 11, track1, 0, track1Len);
                Array.Copy(buffer, 11 + track1Len + 1, track2, 0, track2Len);
                Array.Copy(buffer, 11 + track1Len + 1 + track2Len + 1, track3, 0, track3Len);
                Array.Copy(buffer, 11 + track1Len + 1 + track2Len + 1 + track3Len + 1, maskedPan, 0, maskPanLen);
                Array.Copy(buffer, 11 + track1Len + 1 + track2Len + 1 + track3Len + 1+ maskPanLen, serviceCode, 0, 3);

                // The masked PAN bytes are decoded as ASCII.
                TrackDataOutput output = new TrackDataOutput(track1, track2, track3,System.Text.Encoding.ASCII.GetString(maskedPan), EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, ksn,serviceCode);
			    return output;
		    }
		    else if(respCode.code==MPOS_RET_SENSITIVE_CIPHER_MSKEY){
                // Same as the clear layout plus a masked-PAN length and field after track 3, with
                // no KSN.
                int track1Len = buffer[0];
                int track2Len = buffer[1 + track1Len];
                int track3Len = buffer[1 + track1Len + 1 + track2Len];
                // The index is 3+len1+len2+len3. With lengths 3, 2 and 0 it is 8, the masked PAN
                // starts at 9, and the service code follows the PAN.
                int maskPanLen = buffer[1 + track1Len + 1 + track2Len + track3Len + 1];

                byte[] track1 = new byte[track1Len];
                byte[] track2 = new byte[track2Len];
                byte[] track3 = new byte[track3Len];
                byte[] maskedPan = new byte[maskPanLen];
                byte[] serviceCode = new byte[3];

                Array.Copy(buffer, 1, track1, 0, track1Len);
                Array.Copy(buffer, 1 + track1Len + 1, track2, 0, track2Len);
                Array.Copy(buffer, 1 + track1Len + 1 + track2Len + 1, track3, 0, track3Len);
                Array.Copy(buffer, 1 + track1Len + 1 + track2Len + 1 + track3Len + 1, maskedPan, 0, maskPanLen);
                Array.Copy(buffer, 1 + track1Len + 1 + track2Len + 1 + track3Len + 1 + maskPanLen, serviceCode, 0, 3);

                TrackDataOutput output = new TrackDataOutput(track1, track2, track3, System.Text.Encoding.ASCII.GetString(maskedPan), EncryptionMode.SENSITIVE_CIPHER_MSKEY, null, serviceCode);
			    return output;
		    }else
		    {
                // Every code other than zero and the two cipher codes becomes a MagException.
                throw new MagException(respCode.code);
		    }
        }

        /// <summary>
        /// Result holder whose constructor stores the given array references without copying them.
        /// As built by magRead, ksn is null except for DUKPT results, maskedPan is empty for clear
        /// results, and serviceCode is three bytes.
        /// </summary>
        public class TrackDataOutput
        {
            public byte[] track1 = null;
            public byte[] track2 = null;
            public byte[] track3 = null;
            public String maskedPan="";
            public EncryptionMode encMode;
            public byte[] ksn=null;
            public byte[] serviceCode;

            public TrackDataOutput(byte[] track1, byte[] track2, byte[] track3, String maskedPan,
                EncryptionMode encMode, byte[] ksn, byte[] serviceCode)
            {
                this.track1 = track1;
                this.track2 = track2;
                this.track3 = track3;
                this.maskedPan = maskedPan;
                this.encMode  = encMode;
                this.ksn = ksn;
                this.serviceCode = serviceCode;
            }
        }
    }
}
