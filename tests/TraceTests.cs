/*
 * Checks that the trace check box mirrors the TraceOn value of whichever install key the form
 * finds, and that toggling it writes straight back to that key. The key can be the main one, an
 * older server key located through a server-name value, or a workstation key under the current
 * user. Each test sets TraceOn, opens a form, then reads or toggles the box.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static SupportLogTool.Tests.Harness;

namespace SupportLogTool.Tests
{
    public class TraceTests
    {
        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void WindowOpensWithTraceLoggingAsTheRegistryHasIt(int traceOn, bool expectedChecked)
        {
            ResetInstallKeys();
            // An int is written as a DWORD, so reads give back a boxed int that Assert.Equal
            // compares with 0 or 1.
            Registry.SetValue(InstallKey, "TraceOn", traceOn);

            using (Form1 form = OpenForm())
            {
                CheckBox trace = Find<CheckBox>(form, "traceCheckBox");
                Assert.Equal("Enable trace logging", trace.Text);
                Assert.Equal(expectedChecked, trace.Checked);
                Assert.True(trace.Enabled);
            }
        }

        [Fact]
        public void TraceCheckBoxWritesTraceOn()
        {
            ResetInstallKeys();
            Registry.SetValue(InstallKey, "TraceOn", 1);

            using (Form1 form = OpenForm())
            {
                CheckBox trace = Find<CheckBox>(form, "traceCheckBox");
                // There is no save step: each change of Checked must already be in the registry
                // when the next line reads it.
                trace.Checked = false;
                Assert.Equal(0, Registry.GetValue(InstallKey, "TraceOn", null));
                trace.Checked = true;
                Assert.Equal(1, Registry.GetValue(InstallKey, "TraceOn", null));
            }
        }

        // the install key found elsewhere: an older server's key, found by DatabaseServerMachine or
        // by ServerMachine, or a workstation's key under the user's own registry
        [Theory]
        [InlineData(@"HKEY_LOCAL_MACHINE\Software\Seltenor\Command Centre FT", "DatabaseServerMachine")]
        [InlineData(@"HKEY_LOCAL_MACHINE\Software\Seltenor\Command Centre FT", "ServerMachine")]
        [InlineData(@"HKEY_CURRENT_USER\Software\Zalmelin\Command Centre", null)]
        public void TraceFollowsTheInstallKeyFound(string key, string serverValueName)
        {
            ResetInstallKeys();
            // The main key is removed so the form must look elsewhere; DeleteSubKeyTree(string)
            // throws if the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Zalmelin\Command Centre");
            if (serverValueName != null)
            {
                // The two older-key cases differ only in which value names the server machine; the
                // user key case writes none.
                Registry.SetValue(key, serverValueName, "localhost");
            }
            Registry.SetValue(key, "TraceOn", 1);

            using (Form1 form = OpenForm())
            {
                CheckBox trace = Find<CheckBox>(form, "traceCheckBox");
                Assert.True(trace.Checked);
                Assert.True(trace.Enabled);
                trace.Checked = false;
                Assert.Equal(0, Registry.GetValue(key, "TraceOn", null));
            }
        }
    }
}
