/*
 * Drives the form's Collect Logs button end to end and checks the new "CCFT Log *" folder the job
 * writes: the installed-program list, the SQL error log rows, the copied log and dump folders, the
 * error log, and the options the support tool was given. Each test opens a form and sets boxes and
 * the password before calling Collect. Collect clears older output folders, clicks, waits for the
 * completion line and returns the one folder left. AssertCopied and SupportToolOptions then read
 * that folder back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static SupportLogTool.Tests.Harness;

namespace SupportLogTool.Tests
{
    // Collect Logs, run here against the stand-ins that the test command lays out and starts
    public class CollectTests
    {
        /// <summary>
        /// The first test reads Install Path from here to find the middleware logs. The second
        /// deletes the whole key and writes back only that one value, so no other value under the
        /// key survives that test.
        /// </summary>
        const string MiddlewareKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Zalmelin\Middleware Framework";

        static readonly string HostLogs = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalmelin", "Command Centre");
        static readonly string UserLogs = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Local", "Zalmelin", "Command Centre");

        [Fact]
        public void CollectLogsWithEveryOptionFillsTheFolder()
        {
            ResetInstallKeys();
            using (Form1 form = OpenForm())
            {
                // Every option box is set, so the support tool must receive all four tab options
                // plus the controller log option carrying the password below, in the order
                // asserted at the end.
                foreach (string name in new[] { "sqlFlagCheckBox", "pivFlagCheckBox", "pendingChangesetCheckBox",
                    "changesetsFlagCheckBox", "getControllerLogCheckBox", "checkBox1" })
                {
                    Find<CheckBox>(form, name).Checked = true;
                }
                Find<TextBox>(form, "controllerPasswordBox").Text = "Diag-pw1";

                string folder = Collect(form);

                string programs = File.ReadAllText(Path.Combine(folder, "InstalledPrograms.txt"));
                Assert.Contains("Command Centre Server,20260801,8.8.90\r\n", programs);
                Assert.Contains("SQL Server 2019 Express,20260715,.15.0\r\n", programs);
                // No line may hold this value in any field, so the program listed under it must be
                // left out of the list.
                Assert.DoesNotContain("20260701", programs);

                string sqlLog = File.ReadAllText(Path.Combine(folder, "SQLErrorlog.txt"));
                // Each ERRORLOG line must be 22 date characters, a separator, a process field,
                // spaces and text. For example, process "Server" and text "Starting" must appear
                // as CRLF, the date in the current culture's default format, ", Server, Starting".
                // A line with no date or no text makes this loop throw.
                foreach (string line in File.ReadAllLines("ERRORLOG"))
                {
                    DateTime date = DateTime.ParseExact(line.Substring(0, 22), "yyyy-MM-dd HH:mm:ss.ff", CultureInfo.InvariantCulture);
                    string[] rest = line.Substring(23).Split(new[] { ' ' }, 2);
                    Assert.Contains("\r\n" + Convert.ToString(date) + ", " + rest[0] + ", " + rest[1].TrimStart(), sqlLog);
                }

                AssertCopied(HostLogs, new[] { "*.log" }, Path.Combine(folder, "LOG"));
                AssertCopied(Path.Combine(HostLogs, "MiniDump"), new[] { "*" }, Path.Combine(folder, "LOG", "MiniDump"));
                AssertCopied(UserLogs, new[] { "*.log", "*.dmp" }, Path.Combine(folder, "USER LOG"));
                string middlewareLogs = Convert.ToString(Registry.GetValue(MiddlewareKey, "Install Path", null)) + "/Middleware Framework/Log";
                AssertCopied(middlewareLogs, new[] { "*.log" }, Path.Combine(folder, "FMF Logs"));

                Assert.StartsWith("Support log utility version: ", File.ReadAllText(Path.Combine(folder, "errorlog.txt")));

                // The support tool's output must sit only inside the folder, not in the working
                // directory.
                Assert.False(File.Exists("FTSupportInfo.txt"));
                Assert.Equal(new[] { "/sql", "/piv", "/pendingchangesets", "/changesets", "/controllerlog:Diag-pw1" },
                    SupportToolOptions(folder));
            }
        }

        // no tab options, controller logs without a password, no minidumps, no middleware installed,
        // a support tool that ends before the program first looks for it
        [Fact]
        public void CollectLogsWithoutOptionsOrMiddleware()
        {
            ResetInstallKeys();
            Environment.SetEnvironmentVariable("FTSUPPORTTOOL_SECONDS", "0");
            // Saved before the tree is deleted so that finally can write the value back; the
            // variable is also cleared there so later tests run with the default.
            string installPath = Convert.ToString(Registry.GetValue(MiddlewareKey, "Install Path", null));
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node\Zalmelin\Middleware Framework");
            try
            {
                using (Form1 form = OpenForm())
                {
                    Find<CheckBox>(form, "getControllerLogCheckBox").Checked = true;

                    string folder = Collect(form);

                    Assert.Equal(new[] { "/controllerlog" }, SupportToolOptions(folder));
                    Assert.False(Directory.Exists(Path.Combine(folder, "LOG", "MiniDump")));
                    // Only .log files are expected, so with the option boxes left clear no .dmp
                    // file may be copied, unlike the first test.
                    AssertCopied(UserLogs, new[] { "*.log" }, Path.Combine(folder, "USER LOG"));
                    Assert.Contains("Failed to find FMF location", File.ReadAllText(Path.Combine(folder, "errorlog.txt")));
                    Assert.False(Directory.Exists(Path.Combine(folder, "FMF Logs")));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("FTSUPPORTTOOL_SECONDS", null);
                Registry.SetValue(MiddlewareKey, "Install Path", installPath);
            }
        }

        // clicks Collect Logs and waits for the job to end; gives the folder it wrote
        static string Collect(Form1 form)
        {
            // Earlier runs' folders are removed first, so Assert.Single at the end can only find
            // the folder this click wrote.
            foreach (string old in Directory.GetDirectories(".", "CCFT Log *"))
            {
                Directory.Delete(old, true);
            }
            Button collect = Find<Button>(form, "Collectbutton");
            ListBox list = Find<ListBox>(form, "listBox1");
            // the click waits for the support tool on the window's thread: a wait that never ends stops the run
            using (new System.Threading.Timer(_ => { Console.Error.WriteLine("Collect Logs did not return from the click"); Environment.Exit(1); },
                null, 30000, System.Threading.Timeout.Infinite))
            {
                // Disposing the timer once the click returns stops it. Only a click that blocks
                // for 30 seconds reaches the callback, which ends the process with exit code 1.
                collect.PerformClick();
            }
            // The click returns before the job ends; the list box line marks the end, after which
            // the button must be enabled again.
            WaitFor(() => list.Items.Contains("Log collection complete"), 60, "Log collection complete");
            Assert.True(collect.Enabled);
            return Assert.Single(Directory.GetDirectories(".", "CCFT Log *"));
        }

        // the target holds a copy of each file of the source that the patterns match, and nothing else
        static void AssertCopied(string source, string[] patterns, string target)
        {
            // Names are gathered from all patterns and sorted. A file that matched two patterns
            // would be listed twice and could never equal the target's list.
            string[] expected = patterns.SelectMany(p => Directory.GetFiles(source, p)).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            // An empty source would let an empty target pass, so the source must hold at least one
            // match.
            Assert.NotEmpty(expected);
            Assert.Equal(expected, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            foreach (string name in expected)
            {
                // Contents are compared as text, file by file, after the name lists matched
                // exactly.
                Assert.Equal(File.ReadAllText(Path.Combine(source, name)), File.ReadAllText(Path.Combine(target, name)));
            }
        }

        static string[] SupportToolOptions(string folder)
        {
            // The file's order is kept: "Option: /sql" gives "/sql", with the 8 characters of the
            // prefix cut off.
            return File.ReadAllLines(Path.Combine(folder, "FTSupportInfo.txt"))
                .Where(l => l.StartsWith("Option: ")).Select(l => l.Substring(8)).ToArray();
        }
    }
}
