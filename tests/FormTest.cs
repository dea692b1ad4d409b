using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The form reads its files from the working folder, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XCMangler.Tests
{
    // Each test gets a new folder holding the shipped command files, and the form shown in it.
    public abstract class FormTest : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string start = Directory.GetCurrentDirectory();
        protected readonly XCMangler form;
        Process socat;
        protected SerialPort device;

        protected FormTest()
        {
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "XCCmdFile.txt", "XCCmdDisplayProp.txt" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(folder, name));
            Directory.SetCurrentDirectory(folder);
            form = new XCMangler();
            form.Show();
            Application.DoEvents();
        }

        // socat makes a pty pair, COM1 in the folder and the board's end, which the test opens;
        // then COM1 is chosen in the CommPort box.
        protected void ChooseCOM1()
        {
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=COM1 pty,raw,echo=0,link=board") { UseShellExecute = false, WorkingDirectory = folder });
            Assert.True(Pump(() => File.Exists("COM1") && File.Exists("board")));
            device = new SerialPort(Path.Combine(folder, "board"), 38400, Parity.Odd) { ReadTimeout = 2000 };
            device.Open();
            Find<ComboBox>("SelectCommPort").SelectedItem = "COM1";
        }

        // Reads count bytes from the board's end.
        protected byte[] Received(int count)
        {
            byte[] bytes = new byte[count];
            for (int got = 0; got < count; )
                got += device.Read(bytes, got, count - got);
            return bytes;
        }

        // Runs act, closing the message box that it shows; tells whether it showed one.
        protected bool Reported(Action act)
        {
            bool reported = false;
            Timer answer = new Timer { Interval = 100, Enabled = true };
            answer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (box != null)
                {
                    reported = true;
                    box.Close();
                }
            };
            act();
            answer.Dispose();
            return reported;
        }

        protected T Find<T>(string name) where T : Control
        {
            return (T)form.Controls[name];
        }

        // Runs the message loop until done holds, for at most five seconds.
        protected bool Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return done();
        }

        public void Dispose()
        {
            form.Dispose();
            if (socat != null)
            {
                device.Close();
                socat.Kill();
                socat.WaitForExit();
            }
            Directory.SetCurrentDirectory(start);
            Directory.Delete(folder, true);
        }
    }
}
