/*
 * Holds encryption-related data shapes: an EncryptionMode enum, a class pairing payload bytes with
 * a mode plus KSN and masked PAN arrays, and two return-code constants.
 */
namespace com.jalrera.mposapi
{
    public class DataModel
    {
        
        public class DataWithEncryptionMode
        {
            public EncryptionMode encMode;
            public byte[] data;
            public byte[] ksn;
            public byte[] maskedPan;
            /// <summary>
            /// Stores the given array references directly, so later changes to the caller's arrays
            /// show through this object.
            /// </summary>
            public DataWithEncryptionMode(EncryptionMode encMode, byte[] data, byte[] ksn, byte[] maskedPan)
            {
                this.encMode = encMode;
                this.data = data;
                this.ksn = ksn;
                this.maskedPan = maskedPan;
            }
        }
        
        /// <summary>
        /// Encryption mode
        /// </summary>
        public enum EncryptionMode
        {
            CLEAR,
            SENSITIVE_CIPHER_DUKPTDES,
            SENSITIVE_CIPHER_MSKEY,
            SENSITIVE_CIPHER_MSKEY_T2_BCD,
            SENSITIVE_CIPHER_MSKEY_T1_COMPLETE
        }
        public const int MPOS_RET_SENSITIVE_CIPHER_DUKPTDES = -1114112;
        public const int MPOS_RET_SENSITIVE_CIPHER_MSKEY = -1114113;
    }
}
