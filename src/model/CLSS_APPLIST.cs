namespace com.jalrera.mposapi.model
{
	public class CLSS_APPLIST
	{
		public byte[] TACDenial;
		public byte[] TACOnline;
		public byte[] TACDefault;
		public byte ucCVMCap;
		public byte ucNoCVMCap;
		public byte ucRdClssTxnLmtFlg_McNoDeviceCvm;
		public int ulRdClssTxnLmt_McNoDeviceCvm;
		public CLSS_PRE_PROC_INFO stPreProcInfo;
		public CLSS_APPLIST()
		{
			TACDenial = new byte[6];
			TACOnline = new byte[6];
			TACDefault = new byte[6];
			stPreProcInfo = new CLSS_PRE_PROC_INFO();
		}
		public byte[] serialToBuffer()
		{
			byte[] bufferedStream = new byte[25 + stPreProcInfo.serialToBuffer().Length];
			System.Array.Copy(TACDenial, 0, bufferedStream, 0, 6);
			System.Array.Copy(TACOnline, 0, bufferedStream, 6, 6);
			System.Array.Copy(TACDefault, 0, bufferedStream, 12, 6);
			bufferedStream[18] = ucCVMCap;
			bufferedStream[19] = ucNoCVMCap;
			bufferedStream[20] = ucRdClssTxnLmtFlg_McNoDeviceCvm;
			bufferedStream[21] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm >> 24);
			bufferedStream[22] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm >> 16);
			bufferedStream[23] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm >> 8);
			bufferedStream[24] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm & 255);
			System.Array.Copy(stPreProcInfo.serialToBuffer(), 0, bufferedStream, 25, stPreProcInfo.serialToBuffer().Length);
			return bufferedStream;
		}
		public void serialFromBuffer(byte[] bb)
		{
			int len = 0;
			System.Array.Copy(bb, 0, TACDenial, 0, 6);
			System.Array.Copy(bb, 6, TACOnline, 0, 6);
			System.Array.Copy(bb, 12, TACDefault, 0, 6);
			ucCVMCap = bb[18];
			ucNoCVMCap = bb[19];
			ucRdClssTxnLmtFlg_McNoDeviceCvm = bb[20];
			ulRdClssTxnLmt_McNoDeviceCvm = (bb[21] << 24) + (bb[22] << 16) + (bb[23] << 8) + bb[24];
			len = stPreProcInfo.serialToBuffer().Length;
			byte[] preProcBuffer = new byte[len];
			System.Array.Copy(bb, 25, preProcBuffer, 0, len);
			stPreProcInfo.serialFromBuffer(preProcBuffer);
		}
	}
}
