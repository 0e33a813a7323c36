/*
 * Holds three single-byte settings and one int as a fixed 7-byte record: ucECTSIFlg, ucECTSIVal
 * and ucECTTLFlg in bytes 0-2, then ulECTTLVal big-endian in bytes 3-6. Both methods use the same
 * layout.
 */
namespace com.jalrera.mposapi.model
{
     /// <summary>
     /// TM ECP参数
     /// </summary>
    public class EMV_TM_ECP_PARAM
    {
        public byte ucECTSIFlg;
        public byte ucECTSIVal;
        public byte ucECTTLFlg;
        public int ulECTTLVal;
        public EMV_TM_ECP_PARAM(){}

        /// <summary>
        /// serial to buffer
        /// </summary>
        /// <returns></returns>
        public byte[] serialToBuffer() {
            byte[] buff = new byte[7];
            buff[0]=ucECTSIFlg;
            buff[1]=ucECTSIVal;
            buff[2]=ucECTTLFlg;
            // Example: a ulECTTLVal of 100000 (0x186A0) becomes 00 01 86 A0.
            buff[3]=(byte)(ulECTTLVal >> 24);
            buff[4]=(byte)(ulECTTLVal >> 16);
            buff[5]=(byte)(ulECTTLVal >> 8);
            buff[6]=(byte)(ulECTTLVal & 0xFF);
            return buff;
        }

        /// <summary>
        /// bb must hold at least 7 bytes.
        /// </summary>
        public void serialFromBuffer(byte[] bb) {
            ucECTSIFlg=bb[0];
            ucECTSIVal=bb[1];
            ucECTTLFlg=bb[2];
            ulECTTLVal=(bb[3] << 24) + (bb[4] << 16) +
                (bb[5] << 8) + bb[6];
        }
    }
}
