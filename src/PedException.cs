using System;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// Wraps a device error code. The message and exceptionCode are both derived from the raw code
    /// the device returns.
    /// </summary>
    public class PedException:Exception
    {
        /// <summary>
        /// Holds the shifted code, so it can be compared directly with the PED_ERR_ constants.
        /// </summary>
        public int exceptionCode;
        /// <summary>
        /// The base offset for device codes. The codes listed below run from PED_ERR_START - 301 to
        /// PED_ERR_START - 350, with gaps.
        /// </summary>
        public const int PED_ERR_START = -65536;

        /// key does not exist
        public const int PED_ERR_NO_KEY = -65837;

        /// key index error
        public const int PED_ERR_KEYIDX = -65838;

        /// src key type error
        public const int PED_ERR_DERIVE = -65839;

        /// key verification failed
        public const int PED_ERR_CHECK_KEY_FAIL = -65840;

        /// no PIN input when term call emvcoreimportpin
        public const int PED_ERR_NO_PIN_INPUT = -65841;

        /// cancel to enter PIN
        public const int PED_ERR_INPUT_CANCEL = -65842;

        /// call function interval less than minimum interval time
        public const int PED_ERR_WAIT_INTERVAL = -65843;

        /// KCV mode error, do not support
        public const int PED_ERR_CHECK_MODE = -65844;

        /// not allowed to use the key
        public const int PED_ERR_NO_RIGHT_USE = -65845;

        /// key type error
        public const int PED_ERR_KEY_TYPE = -65846;

        /// explen string error
        public const int PED_ERR_EXPLEN = -65847;

        /// dst key index error
        public const int PED_ERR_DSTKEY_IDX = -65848;

        /// src key index error
        public const int PED_ERR_SRCKEY_IDX = -65849;

        /// key length error
        public const int PED_ERR_KEY_LEN = -65850;

        /// input PIN timeout
        public const int PED_ERR_INPUT_TIMEOUT = -65851;

        /// IC card is not exist
        public const int PED_ERR_NO_ICC = -65852;

        /// IC card is not initial
        public const int PED_ERR_ICC_NO_INIT = -65853;

        /// group index error
        public const int PED_ERR_GROUP_IDX = -65854;

        /// pointer parameter error
        public const int PED_ERR_PARAM_PTR_NULL = -65855;

        /// PED locked
        public const int PED_ERR_LOCKED = -65856;

        /// other error
        public const int PED_ERROR = -65857;

        /// no free buffer
        public const int PED_ERR_NOMORE_BUF = -65858;

        /// not administration
        public const int PED_ERR_NEED_ADMIN = -65859;

        /// DUKPT overflow
        public const int PED_ERR_DUKPT_OVERFLOW = -65860;

        /// KCV check error
        public const int PED_ERR_KCV_CHECK_FAIL = -65861;

        /// when write key, src key type not match with the id
        public const int PED_ERR_SRCKEY_TYPE = -65862;

        /// not support command
        public const int PED_ERR_UNSPT_CMD = -65863;

        /// communication error
        public const int PED_ERR_COMM = -65864;

        /// no UAPUK
        public const int PED_ERR_NO_UAPUK = -65865;

        /// administration fail
        public const int PED_ERR_ADMIN = -65866;

        /// download medol not active
        public const int PED_ERR_DOWNLOAD_INACTIVE = -65867;

        /// KCV parity check fail
        public const int PED_ERR_KCV_ODD_CHECK_FAIL = -65868;

        /// read PED data fail
        public const int PED_ERR_PED_DATA_RW_FAIL = -65869;

        /// IC operation fail
        public const int PED_ERR_ICC_CMD = -65870;

        /// press CLEAR to exit input
        public const int PED_ERR_INPUT_CLEAR = -65875;

        /// no enough space
        public const int PED_ERR_NO_FREE_FLASH = -65879;

        /// DUKPT need inc KSN
        public const int PED_ERR_DUKPT_NEED_INC_KSN = -65880;

        /// KCV mode error
        public const int PED_ERR_KCV_MODE = -65881;

        /// no KCV
        public const int PED_ERR_DUKPT_NO_KCV = -65882;

        ///press FN/ATM4 KEY for PIN input
        public const int PED_ERR_PIN_BYPASS_BYFUNKEY = -65883;

        /// Verify MAC error
        public const int PED_ERR_MAC = -65884;

        /// Verify CRC error
        public const int PED_ERR_CRC = -65885;

        /// invalid pan
        public const int PED_ERR_PAN = -65886;

        public PedException(int code):base(searchMessage(code))
        {
            // A raw code of -65535 is kept as it is rather than offset.
            if (code == (-65535))
            {
                exceptionCode = -65535;
            }
            else
            {
                // The device reports codes relative to PED_ERR_START, so the offset is added here
                // to make exceptionCode comparable with the constants above. For example, a raw
                // code of -301 becomes -65536 + (-301) = -65837, which is PED_ERR_NO_KEY.
                exceptionCode = PED_ERR_START + code;
            }
        }
        /// <summary>
        /// Shifts the raw code the same way as the constructor, then maps it to text.
        /// </summary>
        private static string searchMessage(int messageId)
        {

            string message = "";
            // This must apply the same shift as the constructor, or the message would describe a
            // different code from exceptionCode. -65535 is the one raw value left unshifted in
            // both places.
            if(messageId!= (-65535))
                messageId = PED_ERR_START + messageId;
            switch (messageId) { 
            case PED_ERR_NO_KEY:		/// key does not exist
        			message = "Key does not exist.";
        			break;
            case PED_ERR_KEYIDX:	/// key index error
            			message = "Key index error, parameter index is not in the range.";
            			break;
            case PED_ERR_DERIVE:	/// src key type error
            			message = "When key is written, the source key level is lower than the destination level.";
            			break;
            case PED_ERR_CHECK_KEY_FAIL:	/// key verification failed
            			message = "Key verification failed.";
            			break;
            case PED_ERR_NO_PIN_INPUT:	/// no PIN input when term call emvcoreimportpin
            			message = "No PIN input";
            			break;
            case PED_ERR_INPUT_CANCEL:	/// cancel to enter PIN
            			message = "Cancel to enter PIN.";
            			break;
            case PED_ERR_WAIT_INTERVAL:	/// call function interval less than minimum interval time
            			message = "Calling function interval is less than minimum interval time.";
            			break;
            case PED_ERR_CHECK_MODE:	/// KCV mode error, do not support
            			message = "KCV mode error, do not support.";
            			break;
            case PED_ERR_NO_RIGHT_USE:	/// not allowed to use the key
            			message = "Not allowed to use the key. When key label is not correct or source key type is bigger than destination key type, PED will return this code.";
            			break;
            case PED_ERR_KEY_TYPE:	/// key type error
            			message = "Key type error";
            			break;
            case PED_ERR_EXPLEN:	/// explen string error
            			message = "Expected PIN length string error";
            			break;
            case PED_ERR_DSTKEY_IDX:	/// dst key index error
            			message = "Destination key index error";
            			break;
            case PED_ERR_SRCKEY_IDX:	/// src key index error
            			message = "Source key index error";
            			break;
            case PED_ERR_KEY_LEN:	/// key length error
            			message = "Key length error";
            			break;
            case PED_ERR_INPUT_TIMEOUT:	/// input PIN timeout
            			message = "PIN input timeout";
            			break;
            case PED_ERR_NO_ICC:	/// IC card is not exist
            			message = "IC card does not exist";
            			break;
            case PED_ERR_ICC_NO_INIT:	/// IC card is not initial
            			message = "IC card is not intilized";
            			break;
            case PED_ERR_GROUP_IDX:	/// group index error
            			message = "DUKPT index error";
            			break;
            case PED_ERR_PARAM_PTR_NULL:	/// pointer parameter error
            			message = "Pointer parameter error";
            			break;
            case PED_ERR_LOCKED:	/// PED locked
            			message = "PED locked";
            			break;
            case PED_ERROR:	/// other error
            			message = "PED general error";
            			break;
            case PED_ERR_NOMORE_BUF:	/// no free buffer
            			message = "No free buffer";
            			break;
            case PED_ERR_NEED_ADMIN:	/// not administration
            			message = "Not administration";
            			break;
            case PED_ERR_DUKPT_OVERFLOW:	/// DUKPT overflow
            			message = "DUKPT overflow";
            			break;
            case PED_ERR_KCV_CHECK_FAIL:	/// KCV check error
            			message = "KCV check error";
            			break;
            case PED_ERR_SRCKEY_TYPE:	/// when write key, src key type not match with the id
            			message = "When key is written, the ID of source key does not match the type of source key.";
            			break;
            case PED_ERR_UNSPT_CMD:	/// not support command
            			message = "Command not supprt";
            			break;
            case PED_ERR_COMM:	/// communication error
            			message = "Communication error";
            			break;
            case PED_ERR_NO_UAPUK:	/// no UAPUK
            			message = "No user authentication public key";
            			break;
            case PED_ERR_ADMIN:	/// administration fail
            			message = "Administration error";
            			break;
            case PED_ERR_DOWNLOAD_INACTIVE:	/// download medol not ACTIVE
            			message = "PED download inactive";
            			break;
            case PED_ERR_KCV_ODD_CHECK_FAIL:	/// KCV parity check fail
            			message = "KCV parity check fail";
            			break;
            case PED_ERR_PED_DATA_RW_FAIL:	/// read PED data fail
            			message = "Read PED data fail";
            			break;
            case PED_ERR_ICC_CMD:	/// IC operation fail
            			message = "ICC operation fail";
            			break;
            case PED_ERR_INPUT_CLEAR:	/// press CLEAR to exit input
            			message = "Pressing CLEAR to exit input";
            			break;
            case PED_ERR_NO_FREE_FLASH:	/// no enough space
            			message = "PED No enough space";
            			break;
            case PED_ERR_DUKPT_NEED_INC_KSN:	/// DUKPT need inc KSN
            			message = "DUKPT need inc ksn";
            			break;
            case PED_ERR_KCV_MODE:	/// KCV mode error
            			message = "KCV MODE error";
            			break;
            case PED_ERR_DUKPT_NO_KCV:	/// no KCV
            			message = "NO KCV";
            			break;
            case PED_ERR_PIN_BYPASS_BYFUNKEY:	///press FN/ATM4 KEY for PIN input
            			message = "press FN/ATM4 KEY for PIN input";
            			break;
            case PED_ERR_MAC:	/// Verify MAC error
            			message = "verify MAC error";
            			break;
            case PED_ERR_CRC:	/// Verify CRC error
            			message = "verify CRC error";
            			break;
            case PED_ERR_PAN:	/// invalid pan
            			message = "invalid pan";
            			break;
            // The raw code -65535 is matched directly because it is never shifted.
            case -65535:
                message = "Unsupported function";
            break;
        // Codes in the gaps, such as -65871 to -65874, land here and keep an empty text.
        default:
            break;
            }
            // Every message ends with the shifted code in decimal and in hex. For raw -301 that is
            // "Key does not exist.(-65837, -0x1012d)". An unlisted code gets only this suffix
            // after an empty text.
            message += String.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            return message;
        }
    }
}
