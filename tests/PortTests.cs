/*
 * Checks port handling through the socat pty pair linked as COM1, and what SendCmd writes to the
 * board's end.
 */
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XCMangler.Tests
{
    public class PortTests : FormTest
    {
        public PortTests()
        {
            ChooseCOM1();
        }

        void Send(string command)
        {
            // Setting Text rather than SelectedItem lets names outside the list be sent, as with
            // "UID".
            Find<ComboBox>("XCSelectedCmd").Text = command;
            Find<Button>("SendCmd").PerformClick();
        }

        [Fact]
        public void ChoosingCOM1OpensThePort()
        {
            Assert.True(form.sPort.IsOpen);
            Assert.Equal("COM1", form.sPort.PortName);
        }

        [Fact]
        public void AnAbsentPortIsReportedAndLeftClosedTillCOM1IsChosenAgain()
        {
            // No COM2 link exists in the folder, so choosing it shows a message box and leaves the
            // port closed. Choosing COM1 again reopens it without a message.
            Assert.True(Reported(() => Find<ComboBox>("SelectCommPort").SelectedItem = "COM2"));
            Assert.False(form.sPort.IsOpen);
            Assert.False(Reported(() => Find<ComboBox>("SelectCommPort").SelectedItem = "COM1"));
            Assert.True(form.sPort.IsOpen);
        }

        [Fact]
        public void SendCmdWritesEveryLineOfTheBlockInOrder()
        {
            Send("GetUID");
            // The lines of the GetUID block arrive as these eight bytes in order. Received blocks
            // until all eight come, or until the two-second read timeout.
            Assert.Equal(new byte[] { 0x40, 0x01, 0x40, 0x02, 0x00, 0x00, 0x00, 0x00 }, Received(8));
            // The pause shows that nothing follows the block.
            Thread.Sleep(300);
            Assert.Equal(0, device.BytesToRead);
        }

        [Fact]
        public void ANameThatNoBlockHoldsSendsNothing()
        {
            Send("UID");
            Thread.Sleep(300);
            Assert.Equal(0, device.BytesToRead);
        }
    }
}
