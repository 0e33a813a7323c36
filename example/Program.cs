/*
 * Checks that a terminal answers a ping, then prints its serial number and time to the console,
 * shows a text on its screen, prints a two-line receipt and closes the connection from
 * Comm.getInstance().
 */
using System;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;

namespace MposApiExample
{
    // Uses the library as a point-of-sale program does, with the mposSettings.ini beside it.
    public class Program
    {
        public static void Main(string[] args)
        {
            BaseSystemManager baseSystem = new BaseSystemManager();
            // On a failed ping the method returns here, so none of the later calls run.
            if (!baseSystem.ping())
            {
                Console.WriteLine("terminal not reachable");
                return;
            }
            Console.WriteLine("serial number: " + baseSystem.readSN());
            Console.WriteLine("terminal time: " + baseSystem.getTime());

            new UIManager().scrShowText("Thank you");

            PrinterManager printer = new PrinterManager();
            printer.prnStr("MPOS API example receipt\nTOTAL 12.00");
            printer.prnStart();
            // This echoes the same literal text sent to prnStr; it reports nothing read back from
            // the printer.
            Console.WriteLine("printed: MPOS API example receipt / TOTAL 12.00");

            Comm.getInstance().close();
        }
    }
}
