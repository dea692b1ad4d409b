/*
 * Runs the XCMangler form on the main thread's message loop.
 */
using System;
using System.Windows.Forms;

namespace XCMangler
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new XCMangler());
        }
    }
}
