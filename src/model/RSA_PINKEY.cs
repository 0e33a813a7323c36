/*
 * Converts an RSA key and ICC random value to and from a fixed 277-byte record. Big-endian bit
 * lengths precede a 256-byte modulus field and a 4-byte exponent field, each value right-aligned
 * to its field's end, followed by a length byte and 8 random bytes.
 */
using System;

namespace com.jalrera.mposapi.model {

    public class RSA_PINKEY {
        public int modlen;
        public byte[] mod;
        public int explen;
        public byte[] exp;
        public byte iccrandomlen;
        public byte[] iccrandom;

        public RSA_PINKEY() {
            mod = new byte[256];
            exp = new byte[4];
            iccrandom = new byte[8];
        }

        public byte[] serialToBuffer() {
            byte[] data = new byte[277];
	        data[0] = (byte) (modlen >> 24);
	        data[1] = (byte) (modlen >> 16);
	        data[2] = (byte) (modlen >> 8);
	        data[3] = (byte) (modlen % 256);
	        // Example: modlen 1024 copies 128 bytes to offsets 132 through 259.
	        Array.Copy(mod, 0, data, 260 - modlen / 8, modlen / 8);

	        data[260] = (byte) (explen >> 24);
	        data[261] = (byte) (explen >> 16);
	        data[262] = (byte) (explen >> 8);
	        data[263] = (byte) (explen % 256);
	        // Example: explen 24 puts 3 bytes at offsets 265 through 267.
	        Array.Copy(exp, 0, data, 268 - explen / 8,
			        explen / 8);
	        data[268] = iccrandomlen;
	        Array.Copy(iccrandom, 0, data, 269, 8);

	        return data;
        }

        public void serialFromBuffer(byte[] bb) {
            modlen = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
            // Lengths are read back as bit counts, so the copies mirror serialToBuffer.
            Array.Copy(bb, 260 - modlen / 8, mod, 0, modlen / 8);

            explen = (bb[260] << 24) + (bb[261] << 16) + (bb[262] << 8)
				        + bb[263];
            Array.Copy(bb, 268 - explen / 8, exp, 0, explen / 8);

            iccrandomlen = bb[268];
            Array.Copy(bb, 269, iccrandom, 0, 8);
        }
    }
}
