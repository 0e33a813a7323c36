/*
 * Converts an RSA key to and from a 1160-byte record: a big-endian modulus bit length, a 512-byte
 * modulus field, an exponent bit length, a 512-byte exponent field and 128 bytes of key info.
 */
using System;

namespace com.jalrera.mposapi.model {

    public class ST_RSA_KEY {
        public int iModulusLen;
        public byte[] aucModulus;

        public int iExponentLen;
        public byte[] aucExponent;

        public byte[] aucKeyInfo;

        public ST_RSA_KEY() {
            aucModulus = new byte[512];
            aucExponent = new byte[512];
            aucKeyInfo = new byte[128];
        }

        public byte[] serialToBuffer() {
            byte[] data = new byte[1160];

            data[0] = (byte) (iModulusLen >> 24);
            data[1] = (byte) (iModulusLen >> 16);
            data[2] = (byte) (iModulusLen >> 8);
            data[3] = (byte) (iModulusLen % 256);
            // The modulus is right-aligned to end at offset 515. Example: 2048 bits puts 256 bytes
            // at offsets 260 through 515.
            Array.Copy(aucModulus, 0, data, 512 + 4 - iModulusLen / 8, iModulusLen / 8);

            data[516] = (byte) (iExponentLen >> 24);
            data[517] = (byte) (iExponentLen >> 16);
            data[518] = (byte) (iExponentLen >> 8);
            data[519] = (byte) (iExponentLen % 256);
            // The exponent is right-aligned to end at offset 1031. Example: 24 bits puts 3 bytes
            // at offsets 1029 through 1031.
            Array.Copy(aucExponent, 0, data, 4 + 512 + 4 + 512 - iExponentLen / 8, iExponentLen/8);

            Array.Copy(aucKeyInfo, 0, data, 1032, 128);

            return data;
        }

        public void serialFromBuffer(byte[] bb) {
            iModulusLen = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
            Array.Copy(bb, 512 + 4 - iModulusLen / 8, aucModulus, 0, iModulusLen / 8);

            // bb[519] is the same as bb[512 + 7], so this reads offsets 516 through 519 as written
            // above.
            iExponentLen = (bb[512 + 4] << 24) + (bb[512 + 5] << 16) + (bb[512 + 6] << 8) + bb[519];
            Array.Copy(bb, 4 + 512 + 4 + 512 - iExponentLen / 8, aucExponent, 0, iExponentLen / 8);

            Array.Copy(bb, 1032, aucKeyInfo, 0, 128);

        }
    }
}
