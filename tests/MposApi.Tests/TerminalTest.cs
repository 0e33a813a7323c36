using System;
using System.IO;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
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
            terminal.Out = TextWriter.Synchronized(log);
            terminal.Start(cfg.serverPort);
        }

        protected void Press(string keys)
        {
            foreach (char c in keys) terminal.Keys.Add((byte)c);
        }

        public virtual void Dispose()
        {
            Comm.getInstance().close();
            terminal.Stop();
            Proto.getInstance().emvCallbackHandler = null;
            cfg.load();
        }
    }
}
