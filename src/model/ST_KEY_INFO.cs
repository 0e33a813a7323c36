/*
 * Converts key parameters to and from a 29-byte record: four type and index bytes, a key-length
 * byte, then that many bytes of the 24-byte key field, with bytes beyond the length left zero.
 */
using System;

namespace com.jalrera.mposapi.model {

    public class ST_KEY_INFO {

        public byte ucSrcKeyType;
        public byte ucSrcKeyIdx;
        public byte ucDstKeyType;
        public byte ucDstKeyIdx;
        public byte iDstKeyLen;
        public byte[] aucDstKeyValue;
        
        public ST_KEY_INFO() {
            aucDstKeyValue = new byte[24];
        }

        public byte[] serialToBuffer() {
            byte[] data = new byte[29];

            data[0] = ucSrcKeyType;
            data[1] = ucSrcKeyIdx;
            data[2] = ucDstKeyType;
            data[3] = ucDstKeyIdx;
            data[4] = iDstKeyLen;
            Array.Copy(aucDstKeyValue, 0, data, 5, iDstKeyLen);

            return data;
        }

        public void serialFromBuffer(byte[] bb) {
            ucSrcKeyType = bb[0];
            ucSrcKeyIdx = bb[1];
            ucDstKeyType = bb[2];
            ucDstKeyIdx = bb[3];
            iDstKeyLen = bb[4];
            // The length byte bounds the copy, so it must not exceed 24.
            Array.Copy(bb, 5, aucDstKeyValue, 0, bb[4]);
        }
    }
}
