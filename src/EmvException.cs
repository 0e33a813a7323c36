/*
 * Turns an EMV error code into an exception that carries both a readable message and the absolute
 * error number. The constructor takes a code relative to EMV_ERR_START, such as -41. It adds the
 * start value to get the absolute code (-0x0A0000 + -41 = -0x0A0029, EMV_ERR_NO_CAPK) and stores
 * that in exceptionCode. searchMessage makes the same addition on its own to pick the text, so the
 * message and exceptionCode always agree. The value -0x0FFFF is the one code that is never
 * shifted, in either place.
 */
using System;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// 交易/EMV接口异常类
    /// </summary>
    public class EmvException : Exception
    {

        /// <summary>
        /// EMV模块的错误的起始编号，EmvApi接口的Exception都以此为基准的错误代码
        /// </summary>
        public const int EMV_ERR_START = -0x0A0000;

        /// <summary>
        ///  ICC通道复位指令错/卡通道复位错误
        /// </summary>
        public const int EMV_ERR_ICC_RESET = -0x0A0001;

        /// <summary>
        /// ICC通道指令错/卡通道指令错误
        /// </summary>
        public const int EMV_ERR_ICC_CMD = -0x0A0002;

        /// <summary>
        /// 卡片被锁/卡被锁卡
        /// </summary>
        public const int EMV_ERR_ICC_BLOCK = -0x0A0003;

        /// <summary>
        /// 应答码不是0x9000
        /// </summary>
        public const int EMV_ERR_RSP = -0x0A0004;

        /// <summary>
        /// 应用被锁定/应用被冻结
        /// </summary>
        public const int EMV_ERR_APP_BLOCK = -0x0A0005;

        /// <summary>
        /// 终端支持的AID列表中不存在的卡片的任何应用
        /// </summary>
        public const int EMV_ERR_NO_APP = -0x0A0006;

        /// <summary>
        /// 用户取消
        /// </summary>
        public  const int EMV_ERR_USER_CANCEL = -0x0A0007;

        /// <summary>
        /// 超时
        /// </summary>
        public  const int EMV_ERR_TIME_OUT = -0x0A0008;

        /// <summary>
        /// 传入的IC卡数据格式错/数据格式非法
        /// </summary>
        public  const int EMV_ERR_DATA = -0x0A0009;

        /// <summary>
        /// 密钥已过期
        /// </summary>
        public  const int EMV_ERR_KEY_EXP = -0x0A000C;

        /// <summary>
        /// 无联机密码
        /// </summary>
        public  const int EMV_ERR_NO_PASSWORD = -0x0A000E;

        /// <summary>
        /// CAPK校验和校验错误
        /// </summary>
        public  const int EMV_ERR_SUM = -0x0A000F;

        /// <summary>
        /// 没有找到数据
        /// </summary>
        public  const int EMV_ERR_NOT_FOUND = -0x0A0010;

        /// <summary>
        /// 没有指定的数据
        /// </summary>
        public  const int EMV_ERR_NO_DATA = -0x0A0011;

        /// <summary>
        /// 溢出
        /// </summary>
        public  const int EMV_ERR_OVERFLOW = -0x0A0012;

        /// <summary>
        /// 没有交易日志
        /// </summary>
        public  const int EMV_ERR_NO_TRANS_LOG = -0x0A0013;

        /// <summary>
        /// 没有记录
        /// </summary>
        public  const int EMV_ERR_RECORD_NOTEXIST = -0x0A0014;      //no record

        /// <summary>
        /// 传入的交易记录的Item不存在
        /// </summary>
        public  const int EMV_ERR_LOGITEM_NOTEXIST = -0x0A0015;     //no log item 

        /// <summary>
        /// 返回6985
        /// </summary>
        public const int EMV_ERR_ICC_RSP_6985 = -0x0A0016;

        /// <summary>
        /// 返回6984&6A81,请使用接触式接口
        /// </summary>
        public const int CLSS_ERR_USE_CONTACT = -0x0A0017;

        /// <summary>
        /// 文件对象操作错误
        /// </summary>
        public const int EMV_ERR_FILE = -0x0A0018;

        /// <summary>
        /// emv流程中止
        /// </summary>
        public const int CLSS_ERR_TERMINATE = -0x0A0019;

        /// <summary>
        /// 非接交易失败
        /// </summary>
        public const int CLSS_ERR_FAILED = -0x0A001A;

        /// <summary>
        /// 非接交易拒接
        /// </summary>
        public const int CLSS_ERR_DECLINE = -0x0A001B;

        /// <summary>
        /// 传入参数错误
        /// </summary>
        public  const int EMV_ERR_PARAM = -0x0A001E;

        /// <summary>
        /// 境外卡
        /// </summary>
        public const int CLSS_ERR_WAVE2_OVERSEA = -0x0A001F;

        /// <summary>
        /// DDA响应数据解析错误
        /// </summary>
        public const int CLSS_ERR_WAVE2_TERMINATED = -0x0A0020;

        /// <summary>
        /// 美国卡
        /// </summary>
        public const int CLSS_ERR_WAVE2_US_CARD = -0x0A0021;

        /// <summary>
        /// This constant has no description, and searchMessage gives only the constant's own name
        /// as its text, as it does for the two WAVE2 codes before it.
        /// </summary>
        public const int CLSS_ERR_WAVE3_INS_CARD = -0x0A0022;

        /// <summary>
        /// 重选应用
        /// </summary>
        public const int CLSS_ERR_RESELECT_APP = -0x0A0023;

        /// <summary>
        /// 卡片过期
        /// </summary>
        public const int CLSS_ERR_CARD_EXPIRED = -0x0A0024;

        /// <summary>
        /// 无ppse且选择目录失败(EMV Contactless back-off to use contact)
        /// </summary>
        public const int EMV_ERR_NO_APP_PPSE = -0x0A0025;

        /// <summary>
        /// 使用其他接口
        /// </summary>
        public const int CLSS_ERR_USE_VSDC = -0x0A0026;

        /// <summary>
        /// 持卡人验证结果为American Express卡的拒绝
        /// </summary>
        public const int CLSS_ERR_CVMDECLINE = -0x0A0027;

        /// <summary>
        /// 消费者设备CVM（GPO返回6986）
        /// </summary>
        public const int CLSS_REFER_CONSUMER_DEVICE = -0x0A0028;

        /// <summary>
        /// 没有对应的CAPK/无公钥
        /// </summary>
        public const int EMV_ERR_NO_CAPK = -0x0A0029;

        /// <summary>
        /// 没有找到对应公钥的过期黑名单/无证书吊销列表
        /// </summary>
        public const int EMV_ERR_NO_REVLIST = -0x0A002A;

        /// <summary>
        /// 错误代号
        /// </summary>
        public int exceptionCode;

        /// <summary>
        /// The argument is an offset, not an absolute code: -6 becomes -0x0A0006 (EMV_ERR_NO_APP,
        /// "no app"). Passing an absolute constant such as EMV_ERR_NO_APP would be shifted a second
        /// time and match no message. The base message is built by searchMessage before this body
        /// runs, from the same unshifted argument.
        /// </summary>
        public EmvException(int code) : base(searchMessage(code))
        {
            // -0x0FFFF is kept as it is. Adding EMV_ERR_START would turn it into -0x0AFFFF, which
            // is neither a listed constant nor the value searchMessage reports for it.
            if (-0x0FFFF == code)
            {
                exceptionCode = -0x0FFFF;
            }
            else
            {
                // After this, exceptionCode holds the absolute value, so callers compare it with
                // the constants above, never with the raw argument.
                exceptionCode = EMV_ERR_START + code;
            }
        }

        /// <summary>
        /// 查询错误代码消息
        /// </summary>
        /// <param name="messageId">错误代码</param>
        /// <returns>错误代码消息</returns>
        private static String searchMessage(int messageId)
        {
            // The message starts empty rather than null, so a code with no case still gets the
            // numeric suffix added at the end.
            String message = "";
            // The below judge is necessary! DO NOT REMOVE
            if (!(-0x0FFFF == messageId))
            {
                // This mirrors the shift in the constructor. Without the guard, -0x0FFFF would
                // become -0x0AFFFF, miss its "Unsupported function" case, and the printed number
                // would differ from exceptionCode.
                messageId = EMV_ERR_START + messageId;
            }

            // There is no default branch. An offset with no constant leaves the text empty. For
            // example, -10 gives -0x0A000A, and -11, -13, -28, -29 and any positive offset behave
            // the same way, so the message is only the number in brackets.
            switch (messageId)
            {
                // ERROR LIST
                case EMV_ERR_ICC_RESET:
                    message = "icc reset error";
                    break;
                case EMV_ERR_ICC_CMD:
                    message = "icc cmd error";
                    break;
                case EMV_ERR_ICC_BLOCK:
                    message = "icc blocked";
                    break;
                case EMV_ERR_RSP:
                    message = "icc response code error";
                    break;
                case EMV_ERR_APP_BLOCK:
                    message = "app blocked";
                    break;
                case EMV_ERR_NO_APP:
                    message = "no app";
                    break;
                case EMV_ERR_USER_CANCEL:
                    message = "user cancel";
                    break;
                case EMV_ERR_TIME_OUT:
                    message = "time out";
                    break;
                case EMV_ERR_DATA:
                    message = "card data error";
                    break;
                case EMV_ERR_KEY_EXP:
                    message = "key expired";
                    break;
                case EMV_ERR_NO_PASSWORD:
                    message = "no pin";
                    break;
                case EMV_ERR_SUM:
                    message = "capk checksum error";
                    break;
                case EMV_ERR_NOT_FOUND:
                    message = "data not found";
                    break;
                case EMV_ERR_NO_DATA:
                    message = "no specified data";
                    break;
                case EMV_ERR_OVERFLOW:
                    message = "data overflow";
                    break;
                case EMV_ERR_NO_TRANS_LOG:
                    message = "no trans log entry";
                    break;
                case EMV_ERR_RECORD_NOTEXIST:
                    message = "no record";
                    break;
                case EMV_ERR_LOGITEM_NOTEXIST:
                    message = "no log item";
                    break;
                case EMV_ERR_ICC_RSP_6985:
                    message = "icc response code 6985";
                    break;
                case CLSS_ERR_USE_CONTACT:
                    message = "use contact interface";
                    break;
                case EMV_ERR_FILE:
                    message = "emv file error";
                    break;
                case CLSS_ERR_TERMINATE:
                    message = "clss transaction terminated";
                    break;
                case CLSS_ERR_FAILED:
                    message = "clss transaction failed";
                    break;
                case CLSS_ERR_DECLINE:
                    message = "clss transaction declined";
                    break;
                case EMV_ERR_PARAM:
                    message = "param error";
                    break;
                // As with the two codes that follow, the text for this code is just the constant's
                // name rather than a description.
                case CLSS_ERR_WAVE2_OVERSEA:
                    message = "CLSS_ERR_WAVE2_OVERSEA";
                    break;
                // The constant is named TERMINATED, but its text describes a DDA response format
                // error, as the summary of the constant also says.
                case CLSS_ERR_WAVE2_TERMINATED:
                    message = "wave2 DDA response TLV format error";
                    break;
                case CLSS_ERR_WAVE2_US_CARD:
                    message = "CLSS_ERR_WAVE2_US_CARD";
                    break;
                case CLSS_ERR_WAVE3_INS_CARD:
                    message = "CLSS_ERR_WAVE3_INS_CARD";
                    break;

                case CLSS_ERR_RESELECT_APP:
                    message = "need reselect app";
                    break;
                case CLSS_ERR_CARD_EXPIRED:
                    message = "card expired";
                    break;
                case EMV_ERR_NO_APP_PPSE:
                    message = "no app and PPSE sel error";
                    break;
                case CLSS_ERR_USE_VSDC:
                    message = "use VSDC";
                    break;
                case CLSS_ERR_CVMDECLINE:
                    message = "CVM result in decline for AE";
                    break;
                case CLSS_REFER_CONSUMER_DEVICE:
                    message = "GPO response 6986";
                    break;
                case EMV_ERR_NO_CAPK:
                    message = "No CAPK";
                    break;
                case EMV_ERR_NO_REVLIST:
                    message = "No revocation list";
                    break;
                // No constant exists for this value. It only reaches this case because the guard
                // above left it unshifted.
                case -0x0FFFF:
                    message = "Unsupported function";
                    break;
            }

            // Adds the code twice: in signed decimal, and as "-0x" followed by the lowercase hex
            // of its negation. For EMV_ERR_NO_CAPK the result is "No CAPK(-655401, -0xa0029)". For
            // -0x0FFFF it is "Unsupported function(-65535, -0xffff)".
            message += string.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            // The returned string becomes the Exception.Message through the constructor's base
            // call, so it cannot be changed after construction.
            return message;
        }
    }
}
