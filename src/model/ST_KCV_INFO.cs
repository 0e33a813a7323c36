/*
 * Serializes a check request into 129 bytes: a mode byte, then a count and that many bytes from
 * aucCheckBuf. serialFromBuffer copies a reply into aucCheckBuf only when isForGetKcv is set.
 */
using System;

namespace com.jalrera.mposapi.model {

    public class ST_KCV_INFO {

        public byte iCheckMode;
        public byte[] aucCheckBuf;
        public bool isForGetKcv = false;

        public ST_KCV_INFO() {
            aucCheckBuf = new byte[128];
        }

        public byte[] serialToBuffer() {
            byte[] data = new byte[129];

            data[0] = iCheckMode;
            if (iCheckMode == 0 || iCheckMode == 1 || iCheckMode == 2) {
                // Mode 0 sends only the mode byte unless isForGetKcv is set. The count includes
                // aucCheckBuf's own length byte; for example, a first byte of 4 copies 5 bytes.
                if(iCheckMode > 0 || isForGetKcv == true){
                    data[1] = (byte) (aucCheckBuf[0] + 1);
                    Array.Copy(aucCheckBuf, 0, data, 2, data[1]);
                }
            } else {
                // Example: data length 8 puts the key length at index 10; a key length of 16 gives
                // a count of 27.
                int dataInlen = aucCheckBuf[0];
                int keyLen = aucCheckBuf[1 + dataInlen + 1];
                int len = 1 + 1 + dataInlen + 1 + keyLen;
                data[1] = (byte) len;
                Array.Copy(aucCheckBuf, 0, data, 2, data[1]);
            }

            return data;
        }

        public void serialFromBuffer(byte[] bb) {
            if(isForGetKcv == true)
                Array.Copy(bb, aucCheckBuf, bb.Length);
        }
    }
}
