namespace com.jalrera.mposapi.model
{
	public class CLSS_PRE_PROC_INFO
	{
		public int ulTermFLmt;
		public int ulRdClssTxnLmt;
		public int ulRdCVMLmt;
		public int ulRdClssFLmt;
		public byte[] aucAID;
		public byte ucAidLen;
		public byte ucKernType;
		public byte ucSelFlg;
		public byte ucCrypto17Flg;
		public byte ucZeroAmtNoAllowed;
		public byte ucStatusCheckFlg;
		public byte[] aucReaderTTQ;
		public byte ucTermFLmtFlg;
		public byte ucRdClssTxnLmtFlg;
		public byte ucRdCVMLmtFlg;
		public byte ucRdClssFLmtFlg;
		public byte[] aucRFU;
		public CLSS_PRE_PROC_INFO()
		{
			aucAID = new byte[17];
			aucReaderTTQ = new byte[5];
			aucRFU = new byte[2];
		}
		public byte[] serialToBuffer()
		{
			byte[] bufferedStream = new byte[50];
			bufferedStream[0] = (byte)(ulTermFLmt >> 24);
			bufferedStream[1] = (byte)(ulTermFLmt >> 16);
			bufferedStream[2] = (byte)(ulTermFLmt >> 8);
			bufferedStream[3] = (byte)(ulTermFLmt & 255);
			bufferedStream[4] = (byte)(ulRdClssTxnLmt >> 24);
			bufferedStream[5] = (byte)(ulRdClssTxnLmt >> 16);
			bufferedStream[6] = (byte)(ulRdClssTxnLmt >> 8);
			bufferedStream[7] = (byte)(ulRdClssTxnLmt & 255);
			bufferedStream[8] = (byte)(ulRdCVMLmt >> 24);
			bufferedStream[9] = (byte)(ulRdCVMLmt >> 16);
			bufferedStream[10] = (byte)(ulRdCVMLmt >> 8);
			bufferedStream[11] = (byte)(ulRdCVMLmt & 255);
			bufferedStream[12] = (byte)(ulRdClssFLmt >> 24);
			bufferedStream[13] = (byte)(ulRdClssFLmt >> 16);
			bufferedStream[14] = (byte)(ulRdClssFLmt >> 8);
			bufferedStream[15] = (byte)(ulRdClssFLmt & 255);
			System.Array.Copy(aucAID, 0, bufferedStream, 16, 17);
			bufferedStream[33] = ucAidLen;
			bufferedStream[34] = ucKernType;
			bufferedStream[35] = ucSelFlg;
			bufferedStream[36] = ucCrypto17Flg;
			bufferedStream[37] = ucZeroAmtNoAllowed;
			bufferedStream[38] = ucStatusCheckFlg;
			System.Array.Copy(aucReaderTTQ, 0, bufferedStream, 39, 5);
			bufferedStream[44] = ucTermFLmtFlg;
			bufferedStream[45] = ucRdClssTxnLmtFlg;
			bufferedStream[46] = ucRdCVMLmtFlg;
			bufferedStream[47] = ucRdClssFLmtFlg;
			System.Array.Copy(aucRFU, 0, bufferedStream, 48, 2);
			return bufferedStream;
		}
		public void serialFromBuffer(byte[] bb)
		{
			ulTermFLmt = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			ulRdClssTxnLmt = (bb[4] << 24) + (bb[5] << 16) + (bb[6] << 8) + bb[7];
			ulRdCVMLmt = (bb[8] << 24) + (bb[9] << 16) + (bb[10] << 8) + bb[11];
			ulRdClssFLmt = (bb[12] << 24) + (bb[13] << 16) + (bb[14] << 8) + bb[15];
			System.Array.Copy(bb, 16, aucAID, 0, 17);
			ucAidLen = bb[33];
			ucKernType = bb[34];
			ucSelFlg = bb[35];
			ucCrypto17Flg = bb[36];
			ucZeroAmtNoAllowed = bb[37];
			ucStatusCheckFlg = bb[38];
			System.Array.Copy(bb, 39, aucReaderTTQ, 0, 5);
			ucTermFLmtFlg = bb[44];
			ucRdClssTxnLmtFlg = bb[45];
			ucRdCVMLmtFlg = bb[46];
			ucRdClssFLmtFlg = bb[47];
			System.Array.Copy(bb, 48, aucRFU, 0, 2);
		}
	}
}
