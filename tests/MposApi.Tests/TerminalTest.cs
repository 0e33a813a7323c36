/*
 * Base class for terminal tests. xUnit creates one instance per test, so the constructor loads the
 * settings and starts the terminal with its output routed into log. Dispose tears down the
 * connection and the shared singletons afterwards.
 */
using System;
using System.IO;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;
using MposTerminal;

namespace MposApi.Tests
{
    // Starts the terminal stand-in on the port of the shipped mposSettings.ini for each test.
    public abstract class TerminalTest : IDisposable
    {
        protected readonly Terminal terminal = new Terminal();
        protected readonly StringWriter log = new StringWriter();
        protected readonly ConfigManager cfg = ConfigManager.getInstance();

        protected TerminalTest()
        {
            cfg.load();
            // Synchronized serialises the terminal's writes so the log text does not interleave.
            terminal.Out = TextWriter.Synchronized(log);
            terminal.Start(cfg.serverPort);
        }

        protected static readonly byte[] RID = { 0xA0, 0x00, 0x00, 0x03, 0x33 };

        protected static EMV_CAPK Capk(byte index, byte[] expDate)
        {
            EMV_CAPK capk = new EMV_CAPK();
            RID.CopyTo(capk.RID, 0);
            capk.KeyID = index;
            capk.ExpDate = expDate;
            return capk;
        }

        protected void Press(string keys)
        {
            foreach (char c in keys) terminal.Keys.Add((byte)c);
        }

        public virtual void Dispose()
        {
            Comm.getInstance().close();
            terminal.Stop();
            // Clearing the handler and reloading the settings stops anything from this test
            // carrying over through the singletons.
            Proto.getInstance().emvCallbackHandler = null;
            cfg.load();
        }
    }
}
