using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using SupportLogTool;
using Xunit;

// the tests share the registry and the current folder: one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportLogTool.Tests
{
    static class Harness
    {
        public const string InstallKey = @"HKEY_LOCAL_MACHINE\Software\Zalmelin\Command Centre";

        // the install keys as the registry stand-in holds them: only the server's, trace off
        public static void ResetInstallKeys()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Seltenor", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Zalmelin", false);
            Registry.SetValue(InstallKey, "DatabaseServerMachine", "localhost");
            Registry.SetValue(InstallKey, "TraceOn", 0);
        }

        // the program runs in the scratch folder that the test command started in (the runner
        // moves to the test assembly's folder)
        public static Form1 OpenForm()
        {
            Directory.SetCurrentDirectory(Environment.GetEnvironmentVariable("PWD"));
            Form1 form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        // keeps the window's messages going until the condition holds or the deadline passes
        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what);
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }
    }
}
