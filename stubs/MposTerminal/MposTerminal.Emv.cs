using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;

namespace MposTerminal
{
    // EMV and contactless answers of the terminal stand-in: what the host configures is kept and
    // read back, and a transaction calls the host's EmvCallbackHandler back in a fixed order. No
    // EMV kernel: the card's answers are constants and the outcome follows what the callbacks reply.
    public partial class Terminal
    {
        private const int EMV_NO_APP = -6;
        private const int EMV_KEY_EXP = -12;
        private const int EMV_NOT_FOUND = -16;
        private const int RECORD_NOTEXIST = -20;
        private const int EMV_NO_CAPK = -41;
        private const int CIPHER_DUKPTDES = -1114112;
        private const int CIPHER_MSKEY = -1114113;
        private const byte AC_AAC = 0;
        private const byte AC_TC = 1;
        private const int EMV_ONLINE_APPROVE = 0;
        private const int EMV_REFER_APPROVE = 1;
        private const int SUPPORT_ADVICE = 0x01;
        private const int START_BALANCE = 100000;
        private const byte CARD_CVM = 0x10;
        private static readonly byte[] GPO = { 0x77, 0x0A, 0x82, 0x02, 0x7C, 0x00, 0x94, 0x04, 0x08, 0x01, 0x01, 0x00 };

        private Dictionary<Cmd.CmdType, byte[]> kept = new Dictionary<Cmd.CmdType, byte[]>();
        private Dictionary<int, byte[]> tlvs = new Dictionary<int, byte[]>();
        private Dictionary<string, List<byte[]>> lists = new Dictionary<string, List<byte[]>>();
        private Dictionary<int, int> iccTags = new Dictionary<int, int>();
        private List<byte[]> candidates = new List<byte[]>();
        private List<Dictionary<int, byte[]>> logs = new List<Dictionary<int, byte[]>>();
        private Dictionary<int, byte[]> logRecord;
        private int finalApp = -1;
        private byte configFlag;
        private byte[] script = new byte[0];
        private int balance = START_BALANCE;
        private int lastResult;
        private byte[] posLog = new byte[13];

        private byte[] HandleEmv(Cmd.CmdType type, byte[] d)
        {
            string name = type.ToString();
            string family = name.StartsWith("CLSS_PBOC") ? "pboc" : name.StartsWith("CLSS_INTEGRATE") ? "reader" : "emv";
            List<byte[]> apps = List("emvApp");
            byte[] value;
            switch (type)
            {
                // stores read back as they were set
                case Cmd.CmdType.EMV_SET_PARAM:
                    kept[Cmd.CmdType.EMV_GET_PARAM] = d;
                    break;
                case Cmd.CmdType.EMV_SET_MCK_PARAM:
                    kept[Cmd.CmdType.EMV_GET_MCK_PARAM] = d;
                    break;
                case Cmd.CmdType.CLSS_PBOC_SET_READER_PARAM:
                    kept[Cmd.CmdType.CLSS_PBOC_GET_READER_PARAM] = d;
                    break;
                case Cmd.CmdType.EMV_GET_PARAM:
                case Cmd.CmdType.EMV_GET_MCK_PARAM:
                case Cmd.CmdType.CLSS_PBOC_GET_READER_PARAM:
                    return kept.TryGetValue(type, out value) ? value : new byte[0];
                case Cmd.CmdType.EMV_READ_VER_INFO:
                case Cmd.CmdType.CLSS_ENTRY_READ_VER_INFO:
                case Cmd.CmdType.CLSS_PBOC_READ_VER_INFO:
                    return LenAscii(name.Replace("_READ_VER_INFO", "") + "-STANDIN-1.0");

                // TLV data
                case Cmd.CmdType.EMV_SET_TLV_DATA:
                case Cmd.CmdType.CLSS_PBOC_SET_TLV_DATA:
                case Cmd.CmdType.CLSS_PBOC_SET_EMV_UNKNOWN_TLV_DATA:
                    tlvs[Be(d, 0, 2)] = Sub(d, 6, Be(d, 2, 4));
                    break;
                case Cmd.CmdType.CLSS_INTEGRATE_SET_TLV:
                    for (int at = 0; at + 32 <= d.Length; at += 32)
                        tlvs[Be(d, at, d[at + 4])] = Sub(d, at + 5, d[at + 30]);
                    break;
                case Cmd.CmdType.EMV_GET_TLV_DATA:
                case Cmd.CmdType.CLSS_PBOC_GET_TLV_DATA:
                    return TlvAnswer(Be(d, 0, 2), d[2], d[3]);
                case Cmd.CmdType.CLSS_INTEGRATE_GET_TLV:
                    return TlvAnswer(Be(d, 0, 4), d[5], d[6]);
                case Cmd.CmdType.CLSS_PBOC_GET_DATA_CMD:
                    return tlvs.TryGetValue(Be(d, 0, 2), out value) ? Cat(Int(value.Length), value) : End(EMV_NOT_FOUND);
                case Cmd.CmdType.EMV_INIT_TLV_DATA:
                    tlvs.Clear();
                    break;
                case Cmd.CmdType.EMV_SET_AMOUNT:
                    tlvs[0x9F02] = Sub(d, 0, 6);
                    tlvs[0x9F03] = Sub(d, 6, 6);
                    break;
                case Cmd.CmdType.EMV_ADD_ICC_TAG:
                    for (int i = 0; i < d[0]; i++)
                        iccTags[Be(d, 1 + i * 13 + 4, 2)] = Be(d, 1 + i * 13, 4);
                    break;
                case Cmd.CmdType.EMV_SET_CONFIG_FLAG:
                    configFlag = d[0];
                    break;

                // CAPKs and revocation lists, kept by (RID, index)
                case Cmd.CmdType.EMV_ADD_CAPK:
                case Cmd.CmdType.CLSS_PBOC_ADD_CAPK:
                case Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_CAPK:
                    Keep(family + "Capk", d, r => r[5] == d[5] && Same(r, 0, d, 0, 5));
                    break;
                case Cmd.CmdType.EMV_DEL_CAPK:
                case Cmd.CmdType.CLSS_PBOC_DEL_CAPK:
                case Cmd.CmdType.CLSS_INTEGRATE_DELETE_ONE_CAPK:
                    Drop(family + "Capk", r => r[5] == d[0] && Same(r, 0, d, 1, 5));
                    break;
                case Cmd.CmdType.EMV_DEL_ALL_CAPK:
                case Cmd.CmdType.CLSS_PBOC_DEL_ALL_CAPK:
                case Cmd.CmdType.CLSS_INTEGRATE_DELETE_ALL_CAPK:
                    List(family + "Capk").Clear();
                    break;
                case Cmd.CmdType.EMV_GET_CAPK:
                case Cmd.CmdType.CLSS_PBOC_GET_CAPK:
                    return List(family + "Capk").FirstOrDefault(r => r[5] == d[0]) ?? End(EMV_NOT_FOUND);
                case Cmd.CmdType.EMV_CHECK_CAPK:
                    byte[] expired = List("emvCapk").FirstOrDefault(
                        r => string.Compare(Hex(Sub(r, 261, 3)).Replace(" ", ""), DateTime.Now.ToString("yyMMdd")) < 0);
                    if (expired == null) break;
                    respCode = EMV_KEY_EXP;
                    return Cat(new byte[] { expired[5] }, Sub(expired, 0, 5));
                case Cmd.CmdType.EMV_ADD_REVOC_LIST:
                case Cmd.CmdType.CLSS_PBOC_ADD_REVOC_LIST:
                    Keep(family + "Revoc", d, r => Same(r, 0, d, 0, 6));
                    break;
                case Cmd.CmdType.EMV_DEL_REVOC_LIST:
                case Cmd.CmdType.CLSS_PBOC_DEL_REVOC_LIST:
                    Drop(family + "Revoc", r => r[5] == d[0] && Same(r, 0, d, 1, 5));
                    break;
                case Cmd.CmdType.EMV_DEL_ALL_REVOC_LIST:
                case Cmd.CmdType.CLSS_PBOC_DEL_ALL_REVOC_LIST:
                    List(family + "Revoc").Clear();
                    break;

                // applications, in the order added
                case Cmd.CmdType.EMV_ADD_APP:
                    Keep("emvApp", d, r => Same(r, 33, d, 33, 17));
                    break;
                case Cmd.CmdType.EMV_GET_APP:
                    return d[0] < apps.Count ? apps[d[0]] : End(EMV_NOT_FOUND);
                case Cmd.CmdType.EMV_DEL_APP:
                    Drop("emvApp", r => r[50] == d[0] && Same(r, 33, d, 1, d[0]));
                    break;
                case Cmd.CmdType.EMV_DEL_ALL_APP:
                    apps.Clear();
                    finalApp = -1;
                    break;
                case Cmd.CmdType.EMV_GET_FINAL_APP_PARA:
                    return finalApp >= 0 && finalApp < apps.Count ? apps[finalApp] : End(EMV_NOT_FOUND);
                case Cmd.CmdType.EMV_MOD_FINAL_APP_PARA:
                    if (finalApp < 0 || finalApp >= apps.Count) return End(EMV_NOT_FOUND);
                    apps[finalApp] = d;
                    break;
                case Cmd.CmdType.EMV_GET_LABEL_LIST:
                    return Cat(new byte[] { (byte)apps.Count }, Cat(apps.Select(a => AppItem(a, false)).ToArray()));

                // the contact transaction
                case Cmd.CmdType.EMV_START_TRANS:
                    value = StartTrans(d);
                    lastResult = respCode;
                    return value;
                case Cmd.CmdType.EMV_APP_SELECT:
                    if (apps.Count == 0) return End(EMV_NO_APP);
                    finalApp = 0;
                    if (apps.Count < 2) break;
                    int choice = Be(Callback(Cmd.CmdType.EMV_CALLBACK_CAND_APP_SEL,
                        Cat(new byte[] { 0, (byte)apps.Count }, Cat(apps.Select(a => AppItem(a, true)).ToArray()))), 0, 4);
                    finalApp = choice;
                    return choice < 0 ? End(choice) : new byte[0];
                case Cmd.CmdType.EMV_READ_APP_DATA:
                    return finalApp < 0 ? End(EMV_NOT_FOUND) : new byte[0];
                case Cmd.CmdType.EMV_CARD_AUTH:
                    if (finalApp < 0) return End(EMV_NOT_FOUND);
                    // No offline data authentication runs here. Only the presence of a matching
                    // CAPK is checked, while a real kernel verifies the card's certificates and
                    // signatures and can fail even with the key loaded.
                    if (!List("emvCapk").Any(r => Same(r, 0, apps[finalApp], 33, 5))) return End(EMV_NO_CAPK);
                    break;
                case Cmd.CmdType.EMV_PROC_TRANS:
                    value = ProcTrans();
                    lastResult = respCode;
                    return value;
                case Cmd.CmdType.EMV_COMPLETE_TRANS:
                    script = Sub(d, 5, Be(d, 1, 4));
                    // The AC follows only the host's reply byte. A real card generates the second
                    // AC itself and may still decline a transaction the host approved.
                    return new byte[] { d[0] == EMV_ONLINE_APPROVE ? AC_TC : AC_AAC };
                case Cmd.CmdType.EMV_GET_SCRIPT_RESULT:
                    return Cat(Int(script.Length), script);
                case Cmd.CmdType.EMV_GET_CARD_ECB_BALANCE:
                    return Int(balance);
                case Cmd.CmdType.EMV_GET_DEBUG_INFO:
                    return new byte[] { 0, 0, (byte)(lastResult >> 8), (byte)lastResult };
                case Cmd.CmdType.EMV_GET_ICC_STATUS:
                    return iccSw;

                // transaction and load logs: the logged transactions
                case Cmd.CmdType.EMV_APP_SELECT_FOR_LOG:
                    return apps.Count == 0 ? End(EMV_NO_APP) : new byte[0];
                case Cmd.CmdType.EMV_READ_LOG_RECORD:
                case Cmd.CmdType.EMV_READ_SINGLE_LOAD_LOG:
                    int record = Be(d, 0, 4);
                    if (record < 1 || record > logs.Count) return End(RECORD_NOTEXIST);
                    logRecord = logs[record - 1];
                    break;
                case Cmd.CmdType.EMV_GET_LOG_ITEM:
                case Cmd.CmdType.EMV_GET_SINGLE_LOAD_LOG_ITEM:
                    if (logRecord == null || !logRecord.TryGetValue(Be(d, 0, 2), out value)) return End(EMV_NOT_FOUND);
                    return Cat(Int(value.Length), value);
                case Cmd.CmdType.EMV_GET_LOG_DATA:
                    value = logRecord == null ? new byte[0] : Tlv(logRecord);
                    return Cat(Int(value.Length), value);
                case Cmd.CmdType.EMV_READ_ALL_LOAD_LOGS:
                    value = Cat(logs.Select(Tlv).ToArray());
                    return Cat(Int(value.Length), value);
                case Cmd.CmdType.EMV_CLEAR_TRANS_LOG:
                    logs.Clear();
                    logRecord = null;
                    break;

                // contactless entry
                case Cmd.CmdType.CLSS_ENTRY_ADD_AID_LIST:
                    Keep("aid", d, r => Same(r, 0, d, 0, d[0] + 1));
                    break;
                case Cmd.CmdType.CLSS_ENTRY_DEL_AID_LIST:
                    Drop("aid", r => Same(r, 0, d, 0, d[0] + 1));
                    break;
                case Cmd.CmdType.CLSS_ENTRY_DEL_ALL_AID_LIST:
                    List("aid").Clear();
                    break;
                case Cmd.CmdType.CLSS_ENTRY_SET_PRE_PROC_INFO:
                    Keep("preProc", d, r => Same(r, 16, d, 16, 18));
                    break;
                case Cmd.CmdType.CLSS_ENTRY_DEL_PRE_PROC_INFO:
                    Drop("preProc", r => r[33] == d[0] && Same(r, 16, d, 1, d[0]));
                    break;
                case Cmd.CmdType.CLSS_ENTRY_DEL_ALL_PRE_PROC_INFO:
                    List("preProc").Clear();
                    break;
                case Cmd.CmdType.CLSS_ENTRY_APPSLT:
                    candidates = new List<byte[]>(List("aid"));
                    return candidates.Count == 0 ? End(EMV_NO_APP) : new byte[0];
                case Cmd.CmdType.CLSS_ENTRY_FINAL_SELECT:
                    if (candidates.Count == 0) return End(EMV_NO_APP);
                    return Cat(new byte[] { candidates[0][candidates[0][0] + 2] }, Sub(candidates[0], 0, candidates[0][0] + 1));
                case Cmd.CmdType.CLSS_ENTRY_DEL_CUR_CAND_APP:
                    if (candidates.Count == 0) return End(EMV_NO_APP);
                    candidates.RemoveAt(0);
                    break;
                case Cmd.CmdType.CLSS_ENTRY_GET_PRE_PROC_INTER_FLG:
                    byte[] inter = new byte[38];
                    if (candidates.Count > 0)
                    {
                        Array.Copy(candidates[0], 1, inter, 0, candidates[0][0]);
                        inter[17] = candidates[0][0];
                    }
                    return inter;
                case Cmd.CmdType.CLSS_ENTRY_GET_FINAL_SELECT_DATA:
                    if (candidates.Count == 0) return End(EMV_NO_APP);
                    byte[] fci = Cat(new byte[] { 0x6F, (byte)(candidates[0][0] + 2), 0x84 }, Sub(candidates[0], 0, candidates[0][0] + 1));
                    return Cat(Int(fci.Length), fci);
                case Cmd.CmdType.CLSS_ENTRY_GET_ERROR_CODE:
                    return Int(lastResult);

                // contactless PBOC kernel: the card's answers
                case Cmd.CmdType.CLSS_PBOC_PROC_TRANS:
                case Cmd.CmdType.CLSS_PBOC_CARD_AUTH:
                case Cmd.CmdType.CLSS_PBOC_RESEND_LAST_CMD:
                    return new byte[] { 0x90, 0x00 };
                case Cmd.CmdType.CLSS_PBOC_GET_CVM_TYPE:
                    return new byte[] { CARD_CVM };
                case Cmd.CmdType.CLSS_PBOC_GET_TRACK1_MAP_DATA:
                    return LenAscii(TRACK1);
                case Cmd.CmdType.CLSS_PBOC_GET_TRACK2_MAP_DATA:
                    return LenAscii(TRACK2);
                case Cmd.CmdType.CLSS_PBOC_GET_GPO_DATA:
                    return Cat(Int(GPO.Length), GPO);
                case Cmd.CmdType.CLSS_PBOC_PROC_TRANS_UNLOCK_APP:
                    return new byte[] { 0 };

                // integrated reader
                case Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_APP:
                    List("readerApp").Add(d);
                    break;
                case Cmd.CmdType.CLSS_INTEGRATE_DELETE_ALL_AID:
                    List("readerApp").Clear();
                    break;
                case Cmd.CmdType.CLSS_INTEGRATE_TRANS_INIT:
                    posLog = d;
                    break;
                case Cmd.CmdType.CLSS_INTEGRATE_WAIT_CARD_STATUS:
                    return new byte[] { 0 };
                case Cmd.CmdType.CLSS_INTEGRATE_TRANS_START:
                case Cmd.CmdType.CLSS_INTEGRATE_TRASN_WAVE_FINISH:
                    SYS_PROC_INFO info = new SYS_PROC_INFO();
                    Encoding.ASCII.GetBytes(TRACK1).CopyTo(info.szTrack1, 0);
                    Encoding.ASCII.GetBytes(TRACK2).CopyTo(info.szTrack2, 0);
                    Encoding.ASCII.GetBytes(TRACK3).CopyTo(info.szTrack3, 0);
                    Array.Copy(posLog, info.stTranLog.szAmount, 13);
                    return info.serialToBuffer();
            }
            return new byte[0];
        }

        // Amounts as tags 9F02/9F03; the app choice, amount and ICC tags through the callbacks.
        private byte[] StartTrans(byte[] d)
        {
            List<byte[]> apps = List("emvApp");
            tlvs[0x9F02] = Amount(Be(d, 0, 4));
            tlvs[0x9F03] = Amount(Be(d, 4, 4));
            if (apps.Count == 0) return End(EMV_NO_APP);
            int ret = Be(Callback(Cmd.CmdType.EMV_CALLBACK_SET_PARAM, new byte[0]), 0, 4);
            if (ret != 0) return End(ret);
            finalApp = 0;
            if (apps.Count >= 2)
            {
                finalApp = Be(Callback(Cmd.CmdType.EMV_CALLBACK_WAIT_APP_SEL,
                    Cat(new byte[] { 0, (byte)apps.Count }, Cat(apps.ToArray()))), 0, 4);
                if (finalApp < 0) return End(finalApp);
            }
            if (Be(d, 0, 4) == 0)
            {
                byte[] amounts = Callback(Cmd.CmdType.EMV_CALLBACK_INPUT_AMOUNT, new byte[] { 1 });
                if ((ret = Be(amounts, 0, 4)) != 0) return End(ret);
                tlvs[0x9F02] = Amount(Be(amounts, 4, 4));
                tlvs[0x9F03] = Amount(Be(amounts, 8, 4));
            }
            foreach (KeyValuePair<int, int> tag in iccTags)
            {
                byte[] reply = Callback(Cmd.CmdType.EMV_CALLBACK_UNKNOWN_TLV_DATA,
                    Cat(new byte[] { (byte)(tag.Key >> 8), (byte)tag.Key }, Int(tag.Value)));
                if ((ret = Be(reply, 0, 4)) != 0) return End(ret);
                tlvs[tag.Key] = Sub(reply, 4, reply.Length - 4);
            }
            return ProcTrans();
        }

        // Offline PIN, online processing, referral and advice; logs the transaction, answers the AC.
        private byte[] ProcTrans()
        {
            // Offline PIN is always asked for and then always reported verified, whatever the
            // card's CVM list or the digits entered. A real card can reject the PIN.
            int ret = Be(Callback(Cmd.CmdType.EMV_CALLBACK_GET_HOLDER_PWD, new byte[] { 2, 0, 3, 0 }), 0, 4);
            if (ret != 0) return End(ret);
            Callback(Cmd.CmdType.EMV_CALLBACK_VERIFY_PIN_OK, new byte[0]);
            // Every transaction goes online. There is no terminal risk management or first AC, so
            // the offline approvals and declines of a real terminal never happen here.
            byte[] online = Callback(Cmd.CmdType.EMV_CALLBACK_ONLINE_PROC, new byte[0]);
            if ((ret = Be(online, 0, 4)) != 0) return End(ret);
            tlvs[0x8A] = Sub(online, 4, 2);
            int at = 7 + online[6];
            int length1 = Be(online, at, 4);
            script = Cat(Sub(online, at + 4, length1), Sub(online, at + 8 + length1, Be(online, at + 4 + length1, 4)));
            string answer = Encoding.ASCII.GetString(online, 4, 2);
            bool approved = answer == "00";
            if (answer == "01" || answer == "02")
                approved = Be(Callback(Cmd.CmdType.EMV_CALLBACK_REFER_PROC, new byte[0]), 0, 4) == EMV_REFER_APPROVE;
            if (!approved && (configFlag & SUPPORT_ADVICE) != 0)
                Callback(Cmd.CmdType.EMV_CALLBACK_ADVICE_PROC, new byte[0]);
            byte ac = approved ? AC_TC : AC_AAC;
            if (approved) balance -= int.Parse(BitConverter.ToString(tlvs[0x9F02]).Replace("-", ""));
            logs.Add(new Dictionary<int, byte[]>
            {
                { 0x9F02, tlvs[0x9F02] }, { 0x9F03, tlvs[0x9F03] }, { 0x8A, tlvs[0x8A] }, { 0x9F27, new byte[] { (byte)(approved ? 0x40 : 0x00) } }
            });
            return new byte[] { ac };
        }

        // A kept tag's value, clear (mode 0) or in the DUKPT (1) and MSKEY (2) cipher layouts.
        private byte[] TlvAnswer(int tag, byte mode, byte keyIndex)
        {
            byte[] value;
            if (!tlvs.TryGetValue(tag, out value)) return End(EMV_NOT_FOUND);
            if (mode == 0) return value;
            // The cipher is not DES but a SHA-256 digest rounded up to whole 8-byte blocks (a
            // 6-byte value gives 8 bytes, a 9-byte one 16), so no key decrypts it back to the
            // value.
            byte[] cipher = Digest(new byte[] { keyIndex }, value, (value.Length + 7) / 8 * 8);
            byte[] body = Cat(new byte[] { (byte)(cipher.Length >> 8), (byte)cipher.Length }, cipher, LenAscii(MASKED_PAN));
            respCode = mode == 1 ? CIPHER_DUKPTDES : CIPHER_MSKEY;
            return mode == 1 ? Cat(Ksn(keyIndex), body) : body;
        }

        private byte[] End(int code)
        {
            respCode = code;
            return new byte[0];
        }

        private List<byte[]> List(string name)
        {
            if (!lists.ContainsKey(name)) lists[name] = new List<byte[]>();
            return lists[name];
        }

        private void Keep(string name, byte[] record, Predicate<byte[]> same)
        {
            List(name).RemoveAll(same);
            List(name).Add(record);
        }

        private void Drop(string name, Predicate<byte[]> match)
        {
            if (List(name).RemoveAll(match) == 0) respCode = EMV_NOT_FOUND;
        }

        private static bool Same(byte[] a, int atA, byte[] b, int atB, int len)
        {
            return atA + len <= a.Length && atB + len <= b.Length && Sub(a, atA, len).SequenceEqual(Sub(b, atB, len));
        }

        // An EMV_APPLIST record as an EMV_APPLABEL_LIST item, or an EMV_CANDLIST one with its priority.
        private static byte[] AppItem(byte[] app, bool candidate)
        {
            byte[] item = new byte[candidate ? 297 : 296];
            Array.Copy(app, 0, item, 0, 16);
            Array.Copy(app, 0, item, 17, 16);
            Array.Copy(app, 33, item, 278, 18);
            if (candidate) item[296] = app[52];
            return item;
        }

        private static byte[] Amount(int amount)
        {
            return Bcd(amount.ToString("D12"));
        }

        private static byte[] Tlv(Dictionary<int, byte[]> record)
        {
            return Cat(record.Select(t => Cat(t.Key > 0xFF ? new byte[] { (byte)(t.Key >> 8), (byte)t.Key } : new byte[] { (byte)t.Key },
                new byte[] { (byte)t.Value.Length }, t.Value)).ToArray());
        }
    }
}
