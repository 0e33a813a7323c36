using System.Collections.Generic;
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;

namespace MposApi.Tests
{
    // An EmvCallbackHandler of the test's own: records each call and answers as it is set.
    public class RecordingHandler : EmvCallbackHandler
    {
        public List<string> Calls = new List<string>();
        public int SetParamResult;

        public int onCandAppSel(int tryCnt, int appNum, EMV_CANDLIST[] apps)
        {
            Calls.Add("onCandAppSel");
            return 0;
        }

        public int onWaitAppSel(int tryCnt, int appNum, EMV_APPLIST[] apps)
        {
            Calls.Add("onWaitAppSel");
            return 0;
        }

        public int onInputAmount(string[] amts)
        {
            Calls.Add("onInputAmount");
            return 0;
        }

        public int onGetHolderPwd(int pinFlag, int tryFlag, int remainCnt, int pinStatus)
        {
            Calls.Add("onGetHolderPwd");
            return 0;
        }

        public int onReferProc()
        {
            Calls.Add("onReferProc");
            return 0;
        }

        public int onOnlineProc(byte[] respCode, byte[] authCode, byte[] authData, byte[] script)
        {
            Calls.Add("onOnlineProc");
            return 0;
        }

        public void onAdviceProc()
        {
            Calls.Add("onAdviceProc");
        }

        public void onVerifyPinOk()
        {
            Calls.Add("onVerifyPinOk");
        }

        public int onUnknownTLVData(short tag, int len, byte[] value)
        {
            Calls.Add("onUnknownTLVData");
            return 0;
        }

        public int onCertVerify()
        {
            Calls.Add("onCertVerify");
            return 0;
        }

        public int onSetParam()
        {
            Calls.Add("onSetParam");
            return SetParamResult;
        }
    }
}
