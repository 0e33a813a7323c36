/*
 * Exercises the contact EMV manager end to end. It covers stored configuration (parameters, TLVs,
 * CAPKs, apps, revocation entries), full transactions that call back into a RecordingHandler, and
 * TLV reads in clear or cipher layouts. The handler is registered in the constructor, so every
 * startTrans or appSelect reaches it. Tests then compare the calls and arguments the handler
 * recorded with what the manager reports afterwards. Most checks depend on call order: apps and
 * CAPKs are added before a transaction, and a transaction's results feed the later balance and log
 * reads.
 */
using System.Linq;
using System.Text;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;
using Xunit;
using static com.jalrera.mposapi.DataModel;

namespace MposApi.Tests
{
    public class EmvTests : TerminalTest
    {
        private readonly EmvManager emv = new EmvManager();
        private readonly RecordingHandler handler = new RecordingHandler();

        public EmvTests()
        {
            // Without this the transaction calls have no callbacks; the last tests show startTrans
            // then ending with -1.
            emv.setCallbackHandler(handler);
        }

        /// <summary>
        /// Builds an app whose 7-byte AID is the shared RID followed by 0x01 and the given last
        /// byte, so two apps differ only in that byte.
        /// </summary>
        private static EMV_APPLIST App(string name, byte last)
        {
            EMV_APPLIST app = new EMV_APPLIST();
            Encoding.ASCII.GetBytes(name).CopyTo(app.AppName, 0);
            RID.CopyTo(app.AID, 0);
            app.AID[5] = 0x01;
            app.AID[6] = last;
            app.AidLen = 7;
            return app;
        }


        /// <summary>
        /// Reads a fixed-width ASCII field up to its zero padding, e.g. "VISA" followed by zeros
        /// gives "VISA".
        /// </summary>
        private static string Name(byte[] field)
        {
            return Encoding.ASCII.GetString(field).TrimEnd('\0');
        }

        [Fact]
        public void ConfigurationIsKeptAndReadBack()
        {
            EMV_PARAM param = new EMV_PARAM();
            Encoding.ASCII.GetBytes("STANDIN SHOP").CopyTo(param.MerchName, 0);
            emv.setParameter(param);
            Assert.Equal("STANDIN SHOP", Name(emv.getParameter().MerchName));
            emv.setTLVData(0x9F1A, new byte[] { 0x01, 0x56 });
            Assert.Equal(new byte[] { 0x01, 0x56 }, emv.getTLVData(0x9F1A, EncryptionMode.CLEAR, 0).data);
            // initTLVData clears what was set, so reading the same tag now throws.
            emv.initTLVData();
            Assert.Throws<EmvException>(() => emv.getTLVData(0x9F1A, EncryptionMode.CLEAR, 0));

            emv.addCAPK(Capk(3, new byte[] { 0x49, 0x12, 0x31 }));
            // With null buffers the check only reports its result; the second key added next makes
            // it fail and fill both buffers with that key's index and RID.
            Assert.True(emv.checkCAPK(null, null));
            emv.addCAPK(Capk(4, new byte[] { 0x20, 0x01, 0x01 }));
            byte[] keyId = new byte[1], rid = new byte[5];
            Assert.False(emv.checkCAPK(keyId, rid));
            Assert.Equal(4, keyId[0]);
            Assert.Equal(RID, rid);
            Assert.Equal(RID, emv.getCAPK(4).RID);
            emv.delCAPK(4, RID);
            Assert.Null(emv.getCAPK(4));
            emv.delAllCAPK();
            Assert.Null(emv.getCAPK(3));

            emv.addApp(App("VISA", 0x01));
            emv.addApp(App("UNIONPAY", 0x02));
            // getApp is indexed by insertion order, so the second app added is index 1.
            Assert.Equal("UNIONPAY", Name(emv.getApp(1).AppName));
            EMV_APPLABEL_LIST[] labels = emv.getLabelList();
            Assert.Equal(new[] { "VISA", "UNIONPAY" }, labels.Select(l => Name(l.aucAppLabel)));
            Assert.Equal(7, labels[1].ucAidLen);
            // The AID to delete is the first 7 bytes of a freshly built VISA app, which match the
            // stored one; the UNIONPAY app then moves to index 0.
            emv.delApp(App("VISA", 0x01).AID.Take(7).ToArray());
            Assert.Equal("UNIONPAY", Name(emv.getApp(0).AppName));
            emv.delAllApp();
            Assert.Null(emv.getApp(0));

            EMV_REVOC_LIST revoc = new EMV_REVOC_LIST();
            RID.CopyTo(revoc.ucRid, 0);
            revoc.ucIndex = 3;
            emv.addRevocList(revoc);
            emv.delRevocList(3, RID);
            // The entry is already gone, so a second delete with the same index and RID throws.
            Assert.Throws<EmvException>(() => emv.delRevocList(3, RID));
            emv.delAllRevocList();

            EMV_MCK_PARAM mck = new EMV_MCK_PARAM();
            mck.ucBypassPin = 1;
            emv.setMCKParam(mck);
            Assert.Equal(1, emv.getMCKParam().ucBypassPin);
            emv.setScriptProcMethod(EmvManager.EMV_SCRIPT_PROC_UNIONPAY);
            emv.setPCIModeParam(30000, "4,5,6");
            emv.setConfigFlag(EmvManager.EMV_CONFIG_FLAG_BIT_SUPPORT_TRANSLOG);
            emv.setTmECPParam(new EMV_TM_ECP_PARAM());
            emv.addIccTag(new[] { new EMV_ELEMENT_ATTR() });
            Assert.Equal("EMV-STANDIN-1.0", emv.readVerInfo());
            emv.clearTransLog();
        }

        [Fact]
        public void TransactionRunsThroughTheCallbacks()
        {
            emv.addApp(App("VISA", 0x01));
            emv.addApp(App("UNIONPAY", 0x02));
            emv.addCAPK(Capk(3, new byte[] { 0x49, 0x12, 0x31 }));
            // Makes the handler pick the second listed app (index 1) when asked to select.
            handler.AppChoice = 1;
            int[] result = emv.startTrans(1200, 0);
            // startTrans gives a pair: a return code and the cryptogram type, here 0 and TC.
            Assert.Equal(new[] { 0, EmvManager.EMV_AC_TC }, result);
            Assert.Equal("UNIONPAY", Name(emv.getFinalAppPara().AppName));
            // The script handed back in onOnlineProc becomes the script result; completeTrans then
            // replaces it with the bytes it is given.
            Assert.Equal(handler.Script, emv.getScriptResult());
            Assert.Equal(new[] { 0, EmvManager.EMV_AC_TC }, emv.completeTrans(EmvManager.EMV_ONLINE_APPROVE, new byte[] { 0x71, 0x00 }));
            Assert.Equal(new byte[] { 0x71, 0x00 }, emv.getScriptResult());

            handler.AppChoice = 0;
            Assert.Equal(0, emv.appSelect(0, 2, 0));
            // The first two names were recorded by startTrans, so only the names from this
            // selection are compared.
            Assert.Equal(new[] { "VISA", "UNIONPAY" }, handler.AppNames.Skip(2));
            Assert.Equal("VISA", Name(emv.getFinalAppPara().AppName));
            EMV_APPLIST final = emv.getFinalAppPara();
            // The final app is read, changed and written back before the remaining steps of the
            // transaction run on it.
            final.Priority = 1;
            emv.modFinalAppPara(final);
            emv.readAppData();
            Assert.Equal(0, emv.cardAuth());
            emv.setAmount("1000", "0");
            Assert.Equal(0, emv.procTrans());
            // The balance is expected to have dropped from 100000 by both amounts: 100000 - 1200 -
            // 1000 = 97800.
            Assert.Equal(100000 - 1200 - 1000, emv.getCardEcbBalance());

            Assert.Equal(0, emv.appSelectForLog(0, 0));
            // Record 1 exists and holds the 1200 amount; record 3 does not, so reading it returns
            // false.
            Assert.True(emv.readLogRecord(1));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x12, 0x00 }, emv.getLogItem(0x9F02));
            Assert.Contains((byte)0x9F, emv.getLogData());
            Assert.False(emv.readLogRecord(3));
            Assert.True(emv.readSingleLoadLog(2));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x10, 0x00 }, emv.getSingleLoadLogItem(0x9F02));
            // The load logs read together are expected to be twice the length of one record's
            // data, i.e. two records of equal length.
            Assert.Equal(2 * emv.getLogData().Length, emv.readAllLoadLogs().Length);
            Assert.Equal(0, emv.EMVGetDebugInfo().pnErrorCode);
            Assert.Equal(0x90, emv.EMVGetVerifyICCStatus().SW1);
            emv.switchClss(new CLSS_TRANS_PARAM(), new byte[] { 0x6F, 0x00 }, new byte[] { 0x77, 0x00 });
        }

        [Fact]
        public void CallbacksCarryDataBothWays()
        {
            emv.addApp(App("VISA", 0x01));
            emv.addApp(App("UNIONPAY", 0x02));
            EMV_ELEMENT_ATTR attr = new EMV_ELEMENT_ATTR();
            attr.Tag = unchecked((short)0x9F53);
            attr.MaxLen = 2;
            emv.addIccTag(new[] { attr });
            emv.setConfigFlag(EmvManager.EMV_CONFIG_FLAG_BIT_SUPPORT_ADVICE);
            handler.OnlineAnswer = "01";
            // Kept to check that the online callback sees the same receive timeout and that the
            // timeout is unchanged afterwards.
            int timeout = cfg.receiveTimeout;

            // An amount of 0 leaves the amounts to the onInputAmount callback.
            int[] result = emv.startTrans(0, 0);

            // The online answer "01" leads to referral, which the handler denies, so the
            // transaction ends with AAC; the advice flag adds onAdviceProc.
            Assert.Equal(new[] { 0, EmvManager.EMV_AC_AAC }, result);
            Assert.Equal(new[] { "onSetParam", "onWaitAppSel", "onInputAmount", "onUnknownTLVData", "onGetHolderPwd",
                "onVerifyPinOk", "onOnlineProc", "onReferProc", "onAdviceProc" }, handler.Calls);
            Assert.Equal(new[] { "VISA", "UNIONPAY" }, handler.AppNames);
            // The handler's amounts arrive as six-byte values: "2500" gives ... 25 00 and "100"
            // gives ... 01 00.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x25, 0x00 }, emv.getTLVData(0x9F02, EncryptionMode.CLEAR, 0).data);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x01, 0x00 }, emv.getTLVData(0x9F03, EncryptionMode.CLEAR, 0).data);
            // The tag registered with addIccTag reaches onUnknownTLVData with its MaxLen of 2, and
            // the value the handler writes is what getTLVData returns.
            Assert.Equal(unchecked((short)0x9F53), handler.Tag);
            Assert.Equal(2, handler.TagLength);
            Assert.Equal(handler.TagValue, emv.getTLVData(0x9F53, EncryptionMode.CLEAR, 0).data);
            // PIN callback arguments: the offline flag, then 0, 3 and 0 for try flag, remaining
            // count and status.
            Assert.Equal(new[] { EmvManager.EMV_PIN_FLAG_OFFLINE, 0, 3, 0 }, handler.PinArgs);
            Assert.Equal(Encoding.ASCII.GetBytes("01"), emv.getTLVData(0x8A, EncryptionMode.CLEAR, 0).data);
            Assert.Equal(handler.Script, emv.getScriptResult());
            Assert.Equal(timeout, handler.TimeoutAtOnline);
            Assert.Equal(timeout, cfg.receiveTimeout);
        }

        [Fact]
        public void NonZeroCallbackOrNoHandlerEndsTheTransaction()
        {
            emv.addApp(App("VISA", 0x01));
            handler.SetParamResult = EmvManager.EMV_USER_CANCEL;
            // A nonzero onSetParam result comes back as the code, and no later callback runs.
            Assert.Equal(EmvManager.EMV_USER_CANCEL, emv.startTrans(1200, 0)[0]);
            Assert.Equal(new[] { "onSetParam" }, handler.Calls);
            emv.setCallbackHandler(null);
            // With no handler set, startTrans returns -1.
            Assert.Equal(-1, emv.startTrans(1200, 0)[0]);
        }

        [Fact]
        public void MissingDataGivesNullOrEmvErrors()
        {
            // With no apps added, selection returns EMV_NO_APP rather than throwing.
            Assert.Equal(EmvManager.EMV_NO_APP, emv.appSelect(0, 1, 0));
            Assert.Equal("no app", EmvManager.retCode2String(EmvManager.EMV_NO_APP));
            Assert.Null(emv.getCAPK(9));
            emv.addApp(App("VISA", 0x01));
            // Only one app exists, so index 1 gives null.
            Assert.Null(emv.getApp(1));
            EmvException e = Assert.Throws<EmvException>(() => emv.delApp(new byte[] { 0xA0, 0x00, 0x00, 0x00, 0x99 }));
            Assert.Equal(EmvException.EMV_ERR_NOT_FOUND, e.exceptionCode);
            Assert.Equal(0, emv.appSelect(0, 1, 0));
            Assert.Equal(-41, emv.cardAuth()); // no CAPK has the app's RID
        }

        [Fact]
        public void CipherTlvLayoutsAreParsed()
        {
            // Ten-byte KSN written with the key at index 1 and expected back with the DUKPT
            // output.
            byte[] ksn = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, 0xE0, 0x00, 0x01 };
            new PedManager().pedWriteTIK(1, 0, 16, new byte[16], ksn, new ST_KCV_INFO());
            emv.setTLVData(0x57, Encoding.ASCII.GetBytes("6222000012345678D2912"));

            // The 21 ASCII bytes of tag 0x57 come back enciphered as 24 bytes, the next multiple
            // of 8, with the PAN masked to its first 6 and last 4 digits.
            DataWithEncryptionMode dukpt = emv.getTLVData(0x57, EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, 1);
            Assert.Equal(EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, dukpt.encMode);
            Assert.Equal(ksn, dukpt.ksn);
            Assert.Equal(24, dukpt.data.Length);
            Assert.Equal("622200******5678", Encoding.ASCII.GetString(dukpt.maskedPan));
            DataWithEncryptionMode mskey = emv.getTLVData(0x57, EncryptionMode.SENSITIVE_CIPHER_MSKEY, 1);
            Assert.Equal(EncryptionMode.SENSITIVE_CIPHER_MSKEY, mskey.encMode);
            // The SENSITIVE_CIPHER_MSKEY layout carries no KSN, so ksn is null.
            Assert.Null(mskey.ksn);
            Assert.Equal(24, mskey.data.Length);
            Assert.Equal("622200******5678", Encoding.ASCII.GetString(mskey.maskedPan));

            // The PBOC kernel, reading the same tag with the same mode and key index, is expected
            // to give the same cipher, KSN and mask as the contact manager.
            DataWithEncryptionMode clss = new ClssManager().pboc.getTLVData(0x57, EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, 1);
            Assert.Equal(ksn, clss.ksn);
            Assert.Equal(dukpt.data, clss.data);
            Assert.Equal(dukpt.maskedPan, clss.maskedPan);
        }
    }
}
