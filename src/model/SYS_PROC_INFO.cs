/*
 * Bundles three track buffers, a status int, an embedded TRAN_LOG, a PIN block and four flag
 * bytes, and converts them to and from one flat byte layout. serialToBuffer puts the tracks at 0,
 * 80 and 124, iClssStatus as four big-endian bytes at 232, and the TRAN_LOG's own serialization at
 * 236, followed by the PIN block and the four single bytes. serialFromBuffer reads the same
 * offsets.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class SYS_PROC_INFO
    {
        public byte[] szTrack1;               /* <- Track1 */
        public byte[] szTrack2;               /* <- Track2 */
        public byte[] szTrack3;               /* <- Track3 */
        public int iClssStatus;               /* <- 0:不对 iSearchResult 进行处理 >0:要对 iSearchResult 进行处理 */
        public TRAN_LOG stTranLog;            /* -> 当前交易  */
        public byte[] sPinBlock;              /* PinBlock 8Bytes  */
        public byte ucTransPath; 			/* 处理方式 0-磁条 1-接触 2-非接－用于判断非接流程结果，传进来EMV  3-标准：可以传进来EMV流程 */
        public byte ucKernType; 			/* 路由内核类型标签   */
        public byte ucCvmStatus;            /* 持卡人验证方法状态，磁条卡此参数无效 */
        public byte userInterData;          /* Terminal user interface request data*  */

        /// <summary>
        /// Sizes must equal the copy lengths 80, 44, 108 and 8 used by both serialization methods.
        /// </summary>
        public SYS_PROC_INFO()
        {
            szTrack1 = new byte[80];
            szTrack2 = new byte[44];
            szTrack3 = new byte[108];
            stTranLog = new TRAN_LOG();
            sPinBlock = new byte[8];
        }
        
        public byte[] serialToBuffer()
        {
            byte[] tranLogBuffer = stTranLog.serialToBuffer();
            // The total is 248 plus the TRAN_LOG length L; the PIN block sits at 236+L and the
            // four single bytes at 244+L to 247+L.
            byte[] buffer = new byte[80+44+108+4+tranLogBuffer.Length+8+4];
            Array.Copy(szTrack1, 0, buffer, 0, 80);
            Array.Copy(szTrack2,0,buffer, 80, 44);
            Array.Copy(szTrack3, 0, buffer, 80+44, 108);
            buffer[80+44 + 108] = (byte)(iClssStatus >> 24);
            buffer[80+44 + 108+1] = (byte)(iClssStatus >> 16);
            buffer[80+44 + 108 + 2] = (byte)(iClssStatus >> 8);
            buffer[80+44 + 108 + 3] = (byte)(iClssStatus & 0x0ff);
            Array.Copy(tranLogBuffer, 0, buffer, 80+44 + 108 + 4, tranLogBuffer.Length);
            Array.Copy(sPinBlock, 0, buffer, 80+44 + 108 + 4 + tranLogBuffer.Length,8);
            buffer[80+44 + 108 + 4 + tranLogBuffer.Length + 8] = ucTransPath;
		    buffer[80+44 + 108 + 4 + tranLogBuffer.Length + 8 + 1] = ucKernType;
            buffer[80+44 + 108 + 4 + tranLogBuffer.Length + 8 + 2]=ucCvmStatus;
            buffer[80+44 + 108 + 4 + tranLogBuffer.Length + 8+3]=userInterData;

            return buffer;
        }

        public void serialFromBuffer(byte[] bb){
            Array.Copy(bb, 0, szTrack1, 0, 80);
            Array.Copy(bb,80,szTrack2, 0, 44);
            Array.Copy(bb, 80+44, szTrack3, 0, 108);
            // Rebuilds the big-endian int; a first byte of 0x80 or more gives a negative value,
            // the same one serialToBuffer wrote.
            iClssStatus = ((bb[80+44 + 108])<<24) +
            ((bb[80+44 + 108 + 1])<<16) +
            ((bb[80+44 + 108 + 2])<<8) +
            ((bb[80+44 + 108 + 3])<<0);

            // The embedded log is serialized only to learn its length, which fixes where its bytes
            // end in bb and where the PIN block begins.
            byte[] tranLogBuffer = stTranLog.serialToBuffer();
            Array.Copy(bb, 80+44 + 108 + 4, tranLogBuffer, 0, tranLogBuffer.Length);
            stTranLog.serialFromBuffer(tranLogBuffer);
            Array.Copy(bb, 80+44 + 108 + 4 + tranLogBuffer.Length, sPinBlock, 0,8);
            ucTransPath = bb[80+44 + 108 + 4 + tranLogBuffer.Length+8];
            ucKernType = bb[80+44 + 108 + 4 + tranLogBuffer.Length + 8 + 1];
            ucCvmStatus = bb[80+44 + 108 + 4 + tranLogBuffer.Length + 8 + 2];
            userInterData = bb[80+44 + 108 + 4 + tranLogBuffer.Length + 8 + 3];
        }
    }
}
