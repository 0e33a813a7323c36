/*
 * Callbacks that Proto runs when the terminal sends a passive EMV request during a command; each
 * int result goes back to the terminal as a four-byte big-endian value.
 */
using System;

namespace com.jalrera.mposapi {

    using com.jalrera.mposapi.model;

    public interface EmvCallbackHandler {
        int onCandAppSel(int tryCnt, int appNum, EMV_CANDLIST[] apps);

        int onWaitAppSel(int tryCnt, int appNum, EMV_APPLIST[] apps);

        int onInputAmount(String[] amts);

        int onGetHolderPwd(int pinFlag, int tryFlag, int remainCnt, int pinStatus);

        int onReferProc();

        int onOnlineProc(byte[] respCode, byte[] authCode, byte[] authData, byte[] script);

        /// <summary>
        /// This and onVerifyPinOk return nothing, so the terminal receives result 0.
        /// </summary>
        void onAdviceProc();

        void onVerifyPinOk();

        int onUnknownTLVData(short tag, int len, byte[] value);

        int onCertVerify();

        int onSetParam();
    }
}
