/*
 * Holds a card response and converts it to and from bytes. serialToBuffer writes a fixed 516 bytes
 * with SWA and SWB at 514 and 515. serialFromBuffer expects them right after the LenOut data
 * bytes.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class APDU_RESP
    {
        public short LenOut;
        public byte[] DataOut;
        public byte SWA;
        public byte SWB;

        public APDU_RESP()
        {
            this.DataOut = new byte[512];
        }
        public byte[] serialToBuffer()
        {
            byte[] b = new byte[516];
            b[0] = (byte)(LenOut / 256);
            b[1] = (byte)(LenOut % 256);
            Array.Copy(DataOut,0,b,2,512);
            b[514] = SWA;
            b[515] = SWB;
            return b;
        }

        public void serialFromBuffer(byte[] bb)
        {
            LenOut = (short)(bb[0] * 256 + bb[1]);
            Array.Copy(bb, 2, DataOut, 0, LenOut);
            SWA = bb[LenOut + 2];
            SWB = bb[LenOut + 3];
        }
    }

}
