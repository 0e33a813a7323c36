/*
 * Drives the contactless manager's three parts against the test terminal. The entry layer builds
 * and narrows a candidate list of AIDs. The PBOC kernel keeps TLVs and CAPKs and returns card
 * answers. The integrated reader takes downloads and runs a wave transaction. Each test asserts
 * what a call returns or, for downloads, which bytes the log shows were sent, so set calls must
 * come before the get calls that check them.
 */
using System.Linq;
using System.Text;
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;
using Xunit;
using static com.jalrera.mposapi.DataModel;

namespace MposApi.Tests
{
    public class ClssTests : TerminalTest
    {
        /// <summary>
        /// AID for the first candidate; its seven bytes also fill the pre-processing info and are
        /// checked in the selection result.
        /// </summary>
        private static readonly byte[] AID = { 0xA0, 0x00, 0x00, 0x03, 0x33, 0x01, 0x01 };
        /// <summary>
        /// Six-byte amount used as the value of tag 0x9F02, both in the PBOC kernel and in the
        /// integrated reader.
        /// </summary>
        private static readonly byte[] AMOUNT = { 0, 0, 0, 0, 0x12, 0x00 };
        private readonly ClssManager clss = new ClssManager();

        [Fact]
        public void EntrySelectsTheContactlessApp()
        {
            ClssManager.Entry entry = clss.entry;
            Assert.Equal("CLSS_ENTRY-STANDIN-1.0", entry.readVerInfo());
            // Two AIDs with different kernel types are registered, so removing the first candidate
            // still leaves a second one to select.
            entry.addAidList(AID, 0, ClssManager.CLSS_KERNTYPE_PBOC);
            entry.addAidList(new byte[] { 0xA0, 0x00, 0x00, 0x00, 0x03, 0x10, 0x10 }, 0, ClssManager.CLSS_KERNTYPE_VIS);
            CLSS_PRE_PROC_INFO info = new CLSS_PRE_PROC_INFO();
            AID.CopyTo(info.aucAID, 0);
            info.ucAidLen = 7;
            entry.setPreProcInfo(info);
            entry.preTransProc(new CLSS_TRANS_PARAM());
            entry.appSlt(0, 0);
            // The result buffer holds the kernel type, the AID length and then the AID, so 9 of
            // its 18 bytes are checked: 1 + 1 + 7.
            byte[] selected = new byte[18];
            Assert.Equal(0, entry.finalSelect(selected));
            Assert.Equal(new byte[] { ClssManager.CLSS_KERNTYPE_PBOC, 7 }.Concat(AID), selected.Take(9));
            Assert.Equal(AID, entry.getPreProcInterFlg().aucAID.Take(7));
            Assert.Equal(0x6F, entry.getFinalSelectData()[0]);
            // Dropping the current candidate makes the next finalSelect fall through to the VIS
            // entry.
            entry.delCurCandApp();
            Assert.Equal(0, entry.finalSelect(selected));
            Assert.Equal(ClssManager.CLSS_KERNTYPE_VIS, selected[0]);
            entry.appSelectUnlockApp(new CLSS_TRANS_PARAM(), new CLSS_TM_AID_LIST());
            Assert.Equal(0, entry.getErrorCode());
            entry.setMCVersion(3);
            entry.delPreProcInfo(AID);
            entry.delAllPreProcInfo();
            entry.delAidList(AID);
            entry.delAllAidList();
            // With every AID list entry deleted, selection has nothing to build candidates from
            // and throws EMV_ERR_NO_APP.
            EmvException e = Assert.Throws<EmvException>(() => entry.appSlt(0, 0));
            Assert.Equal(EmvException.EMV_ERR_NO_APP, e.exceptionCode);
        }

        [Fact]
        public void PbocKernelAnswersFromTheCardAndItsTlvs()
        {
            ClssManager.Pboc pboc = clss.pboc;
            Assert.Equal("CLSS_PBOC-STANDIN-1.0", pboc.readVerInfo());
            pboc.setTLVData(0x9F02, AMOUNT);
            Assert.Equal(AMOUNT, pboc.getTLVData(0x9F02, EncryptionMode.CLEAR, 0).data);
            // A value set as an unknown tag is what getDataCmd hands back for that tag.
            pboc.setEMVUnknownTLVData(0x9F53, new byte[] { 0x52 });
            Assert.Equal(new byte[] { 0x52 }, pboc.getDataCmd(0x9F53));
            CLSS_READER_PARAM reader = new CLSS_READER_PARAM();
            reader.ulReferCurrCon = 1000;
            pboc.setReaderParam(reader);
            Assert.Equal(1000, pboc.getReaderParam().ulReferCurrCon);
            pboc.setAidParam(new CLSS_PBOC_AID_PARAM());
            pboc.addCAPK(Capk(3, new byte[3]));
            Assert.Equal(RID, pboc.getCAPK(3).RID);
            // Deleting by index and RID removes the key, so the second lookup gives null instead
            // of throwing.
            pboc.delCAPK(3, RID);
            Assert.Null(pboc.getCAPK(3));
            pboc.delAllCAPK();
            EMV_REVOC_LIST revoc = new EMV_REVOC_LIST();
            RID.CopyTo(revoc.ucRid, 0);
            pboc.addRevocList(revoc);
            pboc.delRevocList(0, RID);
            pboc.delAllRevocList();
            pboc.setFinalSelectData(new byte[] { 0x6F, 0x00 });
            pboc.setTransData(new CLSS_TRANS_PARAM(), new CLSS_PRE_PROC_INTER_INFO());
            byte[] sw = new byte[2];
            // procTrans and cardAuth return 0 and write the status word 90 00 into the two-byte
            // buffer.
            Assert.Equal(0, pboc.procTrans(sw));
            Assert.Equal(new byte[] { 0x90, 0x00 }, sw);
            Assert.Equal(0, pboc.cardAuth(sw));
            Assert.Equal(ClssManager.RD_CVM_SIG, pboc.getCvmType());
            Assert.StartsWith("B6222000012345678^", pboc.getTrack1MapData());
            Assert.Equal("6222000012345678=29122011234567890", pboc.getTrack2MapData());
            Assert.Equal(0x77, pboc.getGPOData()[0]);
            Assert.Equal(new byte[] { 0x90, 0x00 }, pboc.reSendLastCmd());
            Assert.Equal(0, pboc.procTransUnlockApp());
        }

        [Fact]
        public void IntegratedReaderRunsAWaveTransaction()
        {
            // The terminal's Reader flag is set before any integrate call in this test.
            terminal.Reader = true;
            ClssManager.Integrate reader = clss.integrate;
            reader.downloadCAPK(Capk(3, new byte[3]));
            CLSS_APPLIST app = new CLSS_APPLIST();
            app.ucNoCVMCap = 0x22;
            app.ucRdClssTxnLmtFlg_McNoDeviceCvm = 1;
            reader.downloadApp(app);
            // Finds the logged line of the app download; its first token is the command name and
            // the remaining tokens are hex bytes of the payload.
            string[] sent = this.log.ToString().Split('\n').First(l => l.StartsWith("CLSS_INTEGRATE_DOWNLOAD_APP")).Trim().Split(' ');
            // Skipping the name and 19 payload bytes lands on ucNoCVMCap and the next field, so
            // 0x22 and 1 show as "22 01".
            Assert.Equal("22 01", string.Join(" ", sent, 1 + 19, 2));
            reader.downloadVisaReaderParam(new CLSS_READER_PARAM());
            reader.downloadVisaAidParam(new CLSS_VISA_AID_PARAM());
            reader.downloadMCReaderParam(new CLSS_READER_PARAM_MC());
            reader.downloadMCAidParam(new CLSS_MC_AID_PARAM_MC());
            reader.downloadMCTermConfig(new CLSS_TERM_CONFIG_MC());
            reader.deleteOneCAPK(3, RID);
            reader.deleteAllCAPK();
            reader.deleteOneAID(AID);
            reader.deleteAllAID();

            POSLOG log = new POSLOG();
            Encoding.ASCII.GetBytes("000000001200").CopyTo(log.szAmount, 0);
            reader.transInit(log);
            Assert.Equal(0, reader.waitCardStatus());
            // transStart answers with the card's track 2 and echoes the ASCII amount given to
            // transInit.
            SYS_PROC_INFO info = reader.transStart();
            Assert.Equal("6222000012345678=29122011234567890", Encoding.ASCII.GetString(info.szTrack2).TrimEnd('\0'));
            Assert.Equal(log.szAmount, info.stTranLog.szAmount);
            Assert.Equal(log.szAmount, reader.transWaveFinish(new byte[] { 0x71, 0x00 }).stTranLog.szAmount);
            reader.transCancel();

            // A CLSS_TLV carries its tag in up to two bytes and its value with explicit lengths:
            // here 9F 02 with the six-byte amount, which is then read back by the tag as one
            // number.
            CLSS_TLV tlv = new CLSS_TLV();
            tlv.ucTag[0] = 0x9F;
            tlv.ucTag[1] = 0x02;
            tlv.ucTagLen = 2;
            AMOUNT.CopyTo(tlv.ucValue, 0);
            tlv.ucValueLen = 6;
            reader.setTLVData(new[] { tlv });
            Assert.Equal(AMOUNT, reader.getTLVData(0x9F02, 0, EncryptionMode.CLEAR, 0).data);
        }
    }
}
