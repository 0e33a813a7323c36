using com.jalrera.mposapi.comm;

namespace MposTerminal
{
    // EMV and contactless answers of the terminal stand-in.
    public partial class Terminal
    {
        private byte[] HandleEmv(Cmd.CmdType type, byte[] d)
        {
            return new byte[0];
        }
    }
}
