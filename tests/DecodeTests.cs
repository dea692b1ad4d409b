/*
 * Checks how bytes arriving from the board's end of the serial link are decoded into the form's
 * log box. Each test writes a burst, pumps the message loop until the log text matches, then
 * checks colours, the reply, or the log file. The expected strings show that each frame takes two
 * lines, with the second line indented six spaces.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XCMangler.Tests
{
    public class DecodeTests : FormTest
    {
        readonly RichTextBox log;

        /// <summary>
        /// Each test starts with COM1 already open in the form.
        /// </summary>
        public DecodeTests()
        {
            ChooseCOM1();
            log = Find<RichTextBox>("LogTextBox1");
        }

        // The board's end sends the bytes in one burst; the log is then awaited.
        void Answer(string expected, params byte[] bytes)
        {
            device.Write(bytes, 0, bytes.Length);
            // Pump gives up after five seconds, so the Assert that follows reports the actual log
            // text when it never matched.
            Pump(() => log.Text == expected);
            Assert.Equal(expected, log.Text);
        }

        /// <summary>
        /// This moves the log box's selection, so call it only after the text is final.
        /// </summary>
        Color ColourAt(int start, int length)
        {
            log.Select(start, length);
            return log.SelectionColor;
        }

        [Fact]
        public void AFrameGivesTwoColouredLinesHighlightedByItsSection()
        {
            Answer("0E 02 40 01 \n      CC DD \n", 0x0E, 0x02, 0x40, 0x01, 0x00, 0xCC, 0xDD, 0x00);
            // In the text "0E 02 40 01", "0E" is orange, "02" is green and "40 01" is yellow. The
            // bytes 00 after each half do not show.
            Assert.Equal(Color.Orange.ToArgb(), ColourAt(0, 2).ToArgb());
            Assert.Equal(Color.Green.ToArgb(), ColourAt(3, 2).ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), ColourAt(6, 5).ToArgb());
        }

        [Fact]
        public void JunkIsDroppedOddFramesLoseTheirPaddingAndABurstMayHoldTwoFrames()
        {
            // The leading FF 01 is dropped. With count 03, each half has one trailing 99 that is
            // not shown. The 07 frame follows in the same burst.
            Answer("0E 03 20 01 55 \n      21 02 56 \n07 02 30 00 \n      31 01 \n",
                0xFF, 0x01, 0x0E, 0x03, 0x20, 0x01, 0x55, 0x99, 0x21, 0x02, 0x56, 0x99,
                0x07, 0x02, 0x30, 0x00, 0x99, 0x31, 0x01, 0x99);
        }

        [Fact]
        public void ASetModeFrameKeepsItsTwoBytes()
        {
            Answer("0E 01 AA \n      BB \n", 0x0E, 0x01, 0xAA, 0xBB);
        }

        [Fact]
        public void AFrameThatArrivesInTwoPiecesIsDecodedWhole()
        {
            device.Write(new byte[] { 0x0E, 0x02, 0x40, 0x01, 0x00 }, 0, 5);
            // The sleep lets the first piece reach the form's port. The Pump then waits until the
            // form has read it all, so the rest comes as a separate read.
            Thread.Sleep(100);
            Assert.True(Pump(() => form.sPort.BytesToRead == 0));
            Answer("0E 02 40 01 \n      CC DD \n", 0xCC, 0xDD, 0x00);
        }

        [Fact]
        public void AResetRequestIsAnsweredWithACPReset()
        {
            Answer("0E 02 11 00 \n      11 00 \n", 0x0E, 0x02, 0x11, 0x00, 0x00, 0x11, 0x00, 0x00);
            // The form's reply 12 00 is read back from the board's end.
            Assert.Equal(new byte[] { 0x12, 0x00 }, Received(2));
        }

        [Fact]
        public void EnableLoggingWritesBothLinesToXCCmdLog()
        {
            Answer("0E 02 30 00 \n      30 00 \n", 0x0E, 0x02, 0x30, 0x00, 0x00, 0x30, 0x00, 0x00);
            // Logging starts off, so the first frame creates no file.
            Assert.False(File.Exists("XCCmdLog.txt"));
            Find<CheckBox>("EnableLog1").Checked = true;
            // The log box keeps the earlier frame, but the file holds only the frame that came
            // after logging was enabled.
            Answer("0E 02 30 00 \n      30 00 \n0E 02 40 01 \n      CC DD \n", 0x0E, 0x02, 0x40, 0x01, 0x00, 0xCC, 0xDD, 0x00);
            Assert.Equal(new[] { "0E 02 40 01 ", "      CC DD " }, File.ReadAllLines("XCCmdLog.txt"));
        }
    }
}
