/*
 * Holds an APDU command and converts it to and from a byte layout: four command bytes, Lc as two
 * big-endian bytes, Lc data bytes, then Le as two big-endian bytes. serialFromBuffer fills the
 * existing Command and DataIn arrays, which are the caller's own arrays after the four-argument
 * constructor.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class APDU_SEND
    {
        public byte[] Command;
        public short Lc;
        public byte[] DataIn;
        public short Le;

        public APDU_SEND()
        {
            Command = new byte[4];
            DataIn = new byte[512];
        }

        public APDU_SEND(byte[] cmd, byte[] data, short lc, short le)
        {
            Command = cmd;
            DataIn = data;
            Lc = lc;
            Le = le;
        }
        public byte[] serialToBuffer()
        {
            // The total is Lc+8, so with Lc 3 the buffer has 11 bytes and Le sits at indexes 9 and
            // 10.
            byte[] b=new byte[Lc+8];
            Array.Copy(Command, 0, b, 0, 4);
            b[4] = (byte)((Lc) / 256);
            b[5] = (byte)((Lc) % 256);
            Array.Copy(DataIn, 0, b, 6, Lc);
            b[Lc + 6] = (byte)(Le / 256);
            b[Lc + 7] = (byte)(Le % 256);

            return b;
        }

        public void serialFromBuffer(byte[] bb)
        {
            Array.Copy(bb, 0, Command, 0, 4);
            Lc = (short)(bb[4] * 256 + bb[5]);
            Array.Copy(bb, 6, DataIn, 0, Lc);
            Le = (short)(bb[Lc + 6] * 256 + bb[Lc + 7]);
        }
    }
}
