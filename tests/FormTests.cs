/*
 * Checks the form before any port is opened. The command box lists the block names from the copied
 * XCCmdFile.txt in file order. Sending before a port is chosen shows a message box, and the exit
 * button disposes the form.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace XCMangler.Tests
{
    public class FormTests : FormTest
    {
        [Fact]
        public void LoadListsEveryBlockOfTheCommandFile()
        {
            ComboBox commands = Find<ComboBox>("XCSelectedCmd");
            Assert.Equal(new[] { "Reset", "SendSystemID", "GetSPIStatus", "GetUID", "SelectBank 1", "SelectBank 2", "ACPReset" },
                commands.Items.Cast<string>());
        }

        [Fact]
        public void SendCmdBeforeAPortIsChosenIsReported()
        {
            Find<ComboBox>("XCSelectedCmd").Text = "GetUID";
            Assert.True(Reported(() => Find<Button>("SendCmd").PerformClick()));
        }

        [Fact]
        public void CloseClosesTheForm()
        {
            // Waits until the shown form is active before the click.
            Assert.True(Pump(() => Form.ActiveForm == form));
            Find<Button>("ExitApp").PerformClick();
            Assert.True(Pump(() => form.IsDisposed));
        }
    }
}
