/*
 * Converts a 4-byte limit and four reserved bytes to and from an 8-byte big-endian buffer.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_PBOC_AID_PARAM
	{
		public int ulTermFLmt;
		public byte[] aucRFU;
		public CLSS_PBOC_AID_PARAM()
		{
			aucRFU = new byte[4];
		}
		public byte[] serialToBuffer()
		{
			byte[] buffer = new byte[8];
			buffer[0] = (byte)(ulTermFLmt >> 24);
			buffer[1] = (byte)(ulTermFLmt >> 16);
			buffer[2] = (byte)(ulTermFLmt >> 8);
			buffer[3] = (byte)(ulTermFLmt & 255);
			// The reserved bytes are copied as they are, with no change.
			System.Array.Copy(aucRFU, 0, buffer, 4, 4);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			ulTermFLmt = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			System.Array.Copy(bb, 4, aucRFU, 0, 4);
		}
	}
}
