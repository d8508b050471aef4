/*
 * Runs the MinoMex custom actions inside a new temporary folder that is made the current directory
 * for each test and deleted afterwards. The relative "firewall.txt" the tests read therefore lies
 * in that folder. FirewallOpen and FirewallClose get CustomActionData of the form "library
 * path|exe path", and the tests expect one "exe path<TAB>tool name" line per open exception. The
 * kill test starts a copy of /bin/sleep under the tool's process name and expects the action to
 * end it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;
using MinoMex;
using Xunit;

namespace Tests
{
    /// <summary>FirewallOpen, FirewallClose and KillPrintFinishNotice, run as the installer runs them.</summary>
    public class MinoMexCustomActionsTests : IDisposable
    {
        /// <summary>
        /// A random name per test instance keeps one test's files away from another's.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string startFolder = Environment.CurrentDirectory;
        /// <summary>
        /// The firewall library is expected next to the test assembly.
        /// </summary>
        private readonly string firewallDll = Path.Combine(Path.GetDirectoryName(typeof(MinoMexCustomActionsTests).Assembly.Location), "libfirewall.so");

        // The tool's process name, as CustomActions holds it in its one string constant.
        private static readonly string ToolName = (string)typeof(CustomActions)
            .GetFields(BindingFlags.NonPublic | BindingFlags.Static)
            .Single(f => f.IsLiteral && f.FieldType == typeof(string)).GetRawConstantValue();

        public MinoMexCustomActionsTests()
        {
            Directory.CreateDirectory(folder);
            // The current directory is process-wide, which is why Dispose restores it before
            // deleting the folder.
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = startFolder;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FirewallOpenAddsTheExceptionAndFirewallCloseRemovesIt()
        {
            string data = firewallDll + "|/opt/install/notice.exe";

            Assert.Equal(ActionResult.Success, CustomActions.FirewallOpen(Installer.Session(data)));
            // A single line: the exe path, a tab, then the tool name read from CustomActions.
            Assert.Equal(new[] { "/opt/install/notice.exe\t" + ToolName }, File.ReadAllLines("firewall.txt"));

            Assert.Equal(ActionResult.Success, CustomActions.FirewallClose(Installer.Session(data)));
            // After closing, the file still exists but has no lines.
            Assert.Empty(File.ReadAllLines("firewall.txt"));
        }

        [Fact]
        public void FirewallOpenWithAnEmptyExePathChangesNothing()
        {
            // Nothing follows '|', so the exe path is empty and no file may be created.
            Assert.Equal(ActionResult.Success, CustomActions.FirewallOpen(Installer.Session(firewallDll + "|")));
            Assert.False(File.Exists("firewall.txt"));
        }

        [Fact]
        public void KillPrintFinishNoticeEndsTheRunningTool()
        {
            string tool = Path.Combine(folder, ToolName);
            // The copy carries the tool's name so its process name matches; "60" keeps it alive
            // far longer than the 10-second wait, so an exit within that wait shows the action
            // ended it.
            File.Copy("/bin/sleep", tool);
            using (Process process = Process.Start(tool, "60"))
            {
                Assert.Equal(ActionResult.Success, CustomActions.KillPrintFinishNotice(Installer.Session("")));
                Assert.True(process.WaitForExit(10000));
            }
        }
    }
}
