/*
 * Plain holder pairing a byte array with an integer error code.
 */
namespace com.jalrera.mposapi.model
{
    public class EMV_DEBUG_INFO
    {
        public byte[] paucAssistInfo;
        public int pnErrorCode;
    }
}
