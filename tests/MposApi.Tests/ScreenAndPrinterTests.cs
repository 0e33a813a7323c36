/*
 * Exercises the screen and printer managers against the test terminal and checks the results
 * through its captured log and its Page rows. Each test inherits a terminal that TerminalTest has
 * already started.
 */
using System.Drawing;
using System.Linq;
using com.jalrera.mposapi;
using Xunit;

namespace MposApi.Tests
{
    public class ScreenAndPrinterTests : TerminalTest
    {
        [Fact]
        public void ScreenShowsAndKeepsTexts()
        {
            UIManager ui = new UIManager();
            ui.scrCls();
            ui.scrShowText("金额 12.00");
            ui.scrSetTxtById(3, UIManager.UI_LANG_EN, "Insert card");
            Assert.Equal("Insert card", ui.scrGetTxtById(3, UIManager.UI_LANG_EN));
            ui.scrShowTxtById(3, UIManager.UI_LANG_EN);
            ui.scrProcessImage("logo.bmp", UIManager.UI_IMAGE_TYPE_BMP, UIManager.UI_PROCESS_IMAGE_CMD_DISPLAY, 0, 0);
            ui.scrBacklight(1);
            Assert.Contains("screen: 金额 12.00", log.ToString());
            Assert.Contains("screen: Insert card", log.ToString());
            // Texts are kept per id and language. Id 3 was only set for English, so reading it in
            // Chinese fails with UI_ERR_PARAM.
            UIException e = Assert.Throws<UIException>(() => ui.scrGetTxtById(3, UIManager.UI_LANG_ZH));
            Assert.Equal(UIException.UI_ERR_PARAM, e.exceptionCode);
            Assert.EndsWith("(-393217, -0x60001)", e.Message);
        }

        [Fact]
        public void PrinterPrintsThePage()
        {
            PrinterManager printer = new PrinterManager();
            printer.prnSetSpaces(0, 2);
            printer.prnSetIndent(8);
            printer.prnSetGray(3);
            printer.prnStr("TOTAL 12.00");
            printer.prnFeed(48);
            Assert.Equal(PrinterManager.PRN_STATUS_OK, printer.prnStatus());
            printer.prnStart();
            Assert.Contains("print: TOTAL 12.00", log.ToString());
            // Text added after prnStart is not printed here, and prnReset is expected to discard
            // it, leaving Page empty.
            printer.prnStr("dropped");
            printer.prnReset();
            Assert.Empty(terminal.Page);
        }

        [Fact]
        public void PrnImageSendsOneBlockPer40Rows()
        {
            new PrinterManager().prnImage(new Bitmap(100, 90));
            // A 90-row bitmap sent in blocks of 40 rows goes as 40 + 40 + 10, so three PRN_IMAGE
            // lines. Page keeps one entry per bitmap row.
            Assert.Equal(3, log.ToString().Split('\n').Count(l => l.StartsWith("PRN_IMAGE")));
            Assert.Equal(90, terminal.Page.Count);
            Assert.All(terminal.Page, row => Assert.Equal(104, row.Length));
        }
    }
}
