/*
 * Implements EmvCallbackHandler for the tests. Every callback appends its name to Calls, keeps
 * what it was given, and answers with a public field that a test may set beforehand. Tests then
 * compare Calls, AppNames, PinArgs, Tag and the timeout seen during the online step with what the
 * EMV manager reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;

namespace MposApi.Tests
{
    // An EmvCallbackHandler of the test's own: records each call and what it was given, answers as set.
    public class RecordingHandler : EmvCallbackHandler
    {
        /// <summary>
        /// Callback names in the order the callbacks ran.
        /// </summary>
        public List<string> Calls = new List<string>();
        public int SetParamResult;
        public int CertVerifyResult;
        public int AppChoice;
        /// <summary>
        /// Copied into the manager's two amount slots by onInputAmount.
        /// </summary>
        public string[] Amounts = { "2500", "100" };
        public int[] PinArgs;
        public string OnlineAnswer = "00";
        /// <summary>
        /// Returned to the manager as the issuer script in onOnlineProc.
        /// </summary>
        public byte[] Script = { 0x72, 0x03, 0x9F, 0x18, 0x00 };
        public int ReferResult = EmvManager.EMV_REFER_DENIAL;
        public byte[] TagValue = { 0x12, 0x34 };
        public List<string> AppNames = new List<string>();
        public short Tag;
        public int TagLength;
        public int TimeoutAtOnline;

        private static string Name(byte[] field)
        {
            return Encoding.ASCII.GetString(field).TrimEnd('\0');
        }

        public int onCandAppSel(int tryCnt, int appNum, EMV_CANDLIST[] apps)
        {
            Calls.Add("onCandAppSel");
            foreach (EMV_CANDLIST app in apps) AppNames.Add(Name(app.aucAppLabel));
            return AppChoice;
        }

        public int onWaitAppSel(int tryCnt, int appNum, EMV_APPLIST[] apps)
        {
            Calls.Add("onWaitAppSel");
            foreach (EMV_APPLIST app in apps) AppNames.Add(Name(app.AppName));
            return AppChoice;
        }

        public int onInputAmount(string[] amts)
        {
            Calls.Add("onInputAmount");
            // Copies exactly two entries, so amts must have room for two.
            Array.Copy(Amounts, amts, 2);
            return 0;
        }

        public int onGetHolderPwd(int pinFlag, int tryFlag, int remainCnt, int pinStatus)
        {
            Calls.Add("onGetHolderPwd");
            PinArgs = new[] { pinFlag, tryFlag, remainCnt, pinStatus };
            return 0;
        }

        public int onReferProc()
        {
            Calls.Add("onReferProc");
            return ReferResult;
        }

        public int onOnlineProc(byte[] respCode, byte[] authCode, byte[] authData, byte[] script)
        {
            Calls.Add("onOnlineProc");
            // Records the receive timeout as it stands while online processing runs.
            TimeoutAtOnline = ConfigManager.getInstance().receiveTimeout;
            Encoding.ASCII.GetBytes(OnlineAnswer).CopyTo(respCode, 0);
            // The script's length goes in authData[3] and its bytes follow from index 4 on, e.g.
            // 5, then 72 03 9F 18 00.
            authData[3] = (byte)Script.Length;
            Script.CopyTo(authData, 4);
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
            Tag = tag;
            TagLength = len;
            // Writes TagValue from the start of the manager's buffer, so TagValue must not be
            // longer than that buffer.
            TagValue.CopyTo(value, 0);
            return 0;
        }

        public int onCertVerify()
        {
            Calls.Add("onCertVerify");
            return CertVerifyResult;
        }

        public int onSetParam()
        {
            Calls.Add("onSetParam");
            return SetParamResult;
        }
    }
}
