using System.Linq;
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
        public void AnAbsentPortIsReportedAndLeftClosed()
        {
            bool reported = false;
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
            answer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (box != null)
                {
                    reported = true;
                    box.Close();
                }
            };
            Find<ComboBox>("SelectCommPort").SelectedItem = "COM2";
            answer.Dispose();
            Assert.True(reported);
            Assert.False(form.sPort.IsOpen);
        }

        [Fact]
        public void SendCmdWritesEveryLineOfTheBlockInOrder()
        {
            Send("GetUID");
            Assert.Equal(new byte[] { 0x40, 0x01, 0x40, 0x02, 0x00, 0x00, 0x00, 0x00 }, Received(8));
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
