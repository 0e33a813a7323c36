/*
 * Converts one tag, length and value record to and from a 32-byte layout: tag at 0 to 3, tag
 * length at 4, value at 5 to 29, value length at 30 and type at 31.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_TLV
	{
		public byte ucTagLen;
		public byte ucValueLen;
		public byte ucTagType;
		public byte[] ucTag = new byte[4] ;
        public byte[] ucValue = new byte[25];
		public byte[] serialToBuffer()
		{
			byte[] buffer = new byte[32];
			// The whole 4-byte tag and 25-byte value are always copied; the two length bytes are
			// stored beside them and not applied.
			System.Array.Copy(ucTag, 0, buffer, 0, 4);
			buffer[4] = ucTagLen;
			System.Array.Copy(ucValue, 0, buffer, 5, 25);
			buffer[30] = ucValueLen;
			buffer[31] = ucTagType;
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			System.Array.Copy(bb, 0, ucTag, 0, 4);
			ucTagLen = bb[4];
			System.Array.Copy(bb, 5, ucValue, 0, 25);
			ucValueLen = bb[30];
			ucTagType = bb[31];
		}
	}
}
