/*
 * Sends print commands through the shared Proto instance. Each method makes one sendRecv call,
 * except prnImage, which sends one command per band of up to 40 pixel rows. Two-byte numeric
 * arguments are packed high byte first, and text is encoded with the public encoding field. A
 * nonzero reply status is raised as a PrinterException, and prnStatus is the only method that
 * reads reply data.
 */
using System;
using com.jalrera.mposapi.comm;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace com.jalrera.mposapi
{
    public class PrinterManager
    {
        /// <summary>
        /// Status byte values returned by prnStatus; PrinterException maps the same numbers to its
        /// PRN_ERR_* codes.
        /// </summary>
        public const byte PRN_STATUS_OK = 0;
        public const byte PRN_STATUS_BUSY = 1;
        public const byte PRN_STATUS_NO_PAPER = 2;
        public const byte PRN_STATUS_DATA_FORMAT_ERR = 3;
        public const byte PRN_STATUS_FAULT = 4;
        public const byte PRN_STATUS_OVERHEATED = 8;
        public const byte PRN_STATUS_UNFINISHED = 240;
        public const byte PRN_STATUS_NO_SUCH_FONT = 252;
        public const byte PRN_STATUS_DATA_TOO_LONG = 254;
        public const byte PRN_IMAGE_TYPE_MONO_BMP = 0;
        public const byte PRN_IMAGE_TYPE_24BIT_BMP = 1;
        public const byte PRN_IMAGE_TYPE_PNG = 2;
        public const byte PRN_IMAGE_TYPE_JPG = 3;
        /// <summary>
        /// Maximum printable width in dots; prnImage clips wider images to this.
        /// </summary>
        public const int PRN_DOTS_PER_LINE = 384;

        private Proto proto = null;
        /// <summary>
        /// Encoding name used by prnStr; it can be changed between calls.
        /// </summary>
        public String encoding = "gb2312";

        public PrinterManager()
        {
            proto = Proto.getInstance();
        }

        /// <summary>
        /// The two spacing bytes are sent as given.
        /// </summary>
        public void prnSetSpaces(byte xSpace, byte ySpace)
        {

            RespCode r = new RespCode();

            byte[] bb = new byte[2];
            bb[0] = xSpace;
            bb[1] = ySpace;

            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_SET_SPACES, bb, r, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }

            if (r.code == 0)
            {
                return; //OK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }

        /// <summary>
        /// Only the low 16 bits reach the device: an indent of 300 is sent as 1 and 44. prnSetGray
        /// and prnFeed pack their values the same way.
        /// </summary>
        public void prnSetIndent(int indent)
        {
            RespCode r = new RespCode();

            byte[] bb = new byte[2];
            bb[0] = (byte)(indent / 256);
            bb[1] = (byte)(indent % 256);

            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_SET_INDENT, bb, r, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }

            if (r.code == 0)
            {
                return; //OK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }

        public void prnSetGray(int grayLevel)
        {
            RespCode r = new RespCode();

            byte[] bb = new byte[2];
            bb[0] = (byte)(grayLevel / 256);
            bb[1] = (byte)(grayLevel % 256);

            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_SET_GRAY, bb, r, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }

            if (r.code == 0){
                return; //OK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }

        /// <summary>
        /// Returns the single reply byte, to be compared with the PRN_STATUS_* constants.
        /// </summary>
        public byte prnStatus()
        {
            RespCode r = new RespCode();
            byte[] statusData = new byte[1];

            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_GET_STATUS, new byte[0], r, statusData);
            }
            catch (Exception)
            {
                throw;
            }
            if (r.code == 0)
            {
                return statusData[0]; //OK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }

        public void prnStr(String str)
        {
            RespCode r = new RespCode();

            // The length prefix counts encoded bytes, not characters, so a character that encodes
            // to two bytes adds 2. For "AB" the frame is 0, 2, 'A', 'B'.
            byte[] strBytes = System.Text.Encoding.GetEncoding(encoding).GetBytes(str);
            byte[] bb = new byte[strBytes.Length + 2];
            bb[0] = (byte)(strBytes.Length / 256);
            bb[1] = (byte)(strBytes.Length % 256);
            Array.Copy(strBytes, 0, bb, 2, strBytes.Length);

            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_STR, bb, r, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }

            if (r.code == 0)
            {
                return; //OK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }

        public void prnFeed(int dots)
        {
            RespCode r = new RespCode();

            byte[] bb = new byte[2];
            bb[0] = (byte)(dots / 256);
            bb[1] = (byte)(dots % 256);

            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_FEED, bb, r, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }

            if (r.code == 0)
            {
                return; //OK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }

        public void prnReset()
        {
            RespCode r = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_RESET, new byte[0], r, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }

            if (r.code == 0)
            {
                return; //resetOK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }

        /// <summary>
        /// Only the left 384 columns are kept and the height is unlimited. The image is printed top
        /// to bottom in bands of 40 rows.
        /// </summary>
        public void prnImage(Image image)
        {
            int lwidth;
            int lheight;
            int prnBlockHeight = 40;

            Bitmap src = new Bitmap(image);

            lwidth = src.Width;
            if (lwidth > PRN_DOTS_PER_LINE)
                lwidth = PRN_DOTS_PER_LINE;
            lheight = src.Height;
            //constraint picture in 1-bit bmp
            Rectangle cloneRect = new Rectangle(0, 0, lwidth, lheight);
            // Converts the clipped region to 1 bit per pixel and saves it as an in-memory BMP, so
            // rows can be read straight from the file bytes. The GDI objects are disposed once
            // pBuf holds a copy.
            Bitmap cloneBmp = src.Clone(cloneRect, PixelFormat.Format1bppIndexed);
            MemoryStream stream = new MemoryStream();
            cloneBmp.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
            byte[] pBuf = stream.ToArray();  
            stream.Dispose();
            cloneBmp.Dispose();
            src.Dispose();

            // One command buffer: a line-count byte, then for each of up to 40 lines a two-byte
            // length and the line bytes. At full width a line takes 48 + 2 = 50 bytes, so 40 lines
            // fill the 2001 bytes exactly.
            byte[] bwImage = new byte[prnBlockHeight * 50 + 1];
            // Number of bands, rounded up: a 100-row image gives 3 bands of 40, 40 and 20 rows.
            int totalLines = (lheight + prnBlockHeight - 1) / prnBlockHeight;
   
            int linesToBePrinted;
            // Bytes of pixel data per row. BMP rows are padded to a multiple of 4, so a width of
            // 100 gives 13 bytes here and 16 in the file.
            int bytesPerLinePaddedTotal = (lwidth + 7) / 8;  //total bytes to be printed

            int bytesPerLinePadded = (bytesPerLinePaddedTotal + 3) / 4 * 4;

            for (int iteration = 0; iteration < totalLines; iteration++)
            {
                if (iteration + 1 < totalLines)     //not last line
                {
                    linesToBePrinted = prnBlockHeight;
                }
                else
                {
                    linesToBePrinted = lheight - iteration * prnBlockHeight;
                }

                bwImage[0] = (byte)(linesToBePrinted);

                for (int line = 0; line < linesToBePrinted; line++)
                {
                    bwImage[(bytesPerLinePaddedTotal + 2) * line + 1] = (byte)(bytesPerLinePaddedTotal / 256);
                    bwImage[(bytesPerLinePaddedTotal + 2) * line + 2] = (byte)(bytesPerLinePaddedTotal % 256);
                    for (int i = 0; i < bytesPerLinePaddedTotal; i++)
                    {
                        // BMP rows are stored bottom-up, so the row index counts down from the top
                        // of the band. Offset 62 is where pixel data starts after the 14-byte file
                        // header, the 40-byte info header and two 4-byte palette entries. Each
                        // byte is inverted with XOR 0xff.
                        bwImage[(bytesPerLinePaddedTotal + 2) * line + 3 + i] =
                            (byte)(pBuf[62 + (lheight - iteration * prnBlockHeight - line - 1) * bytesPerLinePadded + i] ^ 0xff);
                    }
                }
                
                RespCode r = new RespCode();

                try
                {
                    // The same 2001-byte buffer is sent for every band and refilled on each
                    // iteration.
                    proto.sendRecv(Cmd.CmdType.PRN_IMAGE, bwImage, r, new byte[0]);
                }
                catch (Exception)
                {
                    throw;
                }

                // A failing band throws and ends the loop, so the remaining bands are not sent.
                if (r.code == 0)
                {
                    continue; //OK
                }
                else
                {
                    //jump out of loop
                    throw new PrinterException(r.code);
                }
            }
        }

        public void prnStart()
        {
            RespCode r = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.PRN_START, new byte[0], r, new byte[0]);
            }
            catch (Exception)
            {
                throw;
            }

            if (r.code == 0)
            {
                return; //OK
            }
            else
            {
                throw new PrinterException(r.code);
            }
        }
    }
}
