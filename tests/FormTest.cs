using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The form reads its files from the working folder, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XCMangler.Tests
{
    // Each test gets a new folder holding the shipped command files, and the form shown in it.
    public abstract class FormTest : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string start = Directory.GetCurrentDirectory();
        protected readonly XCMangler form;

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

        public virtual void Dispose()
        {
            form.Dispose();
            Directory.SetCurrentDirectory(start);
            Directory.Delete(folder, true);
        }
    }
}
