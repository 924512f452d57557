/*
 * Starts the service from the test output folder before each test, then drives it by writing
 * trigger files into the shared temp folder and waiting for the files the service produces. The
 * constructor clears trigger, status, marker and lock files, plus the log and eventlog folders, so
 * each test starts from the same state, then waits for detect_cashdrawer.bat as a sign the service
 * is up. Trigger writes an empty file to request an action, and Detect deletes the old status,
 * triggers detection and returns the new status text. Dispose sends SIGTERM through Stop unless a
 * test has already ended the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace lorvitra.Tests
{
    /// <summary>
    /// Runs the real service through stubs/start from this output folder, which holds
    /// lorvitra.exe. The tests share /:/ralsabex_tmp/, so they stay in this one class.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Trimming and then appending gives exactly one trailing slash, so "bin/" and "bin" both
        /// become "bin/" for the concatenations below.
        /// </summary>
        static readonly string strFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        const string strTmpPath = "/:/ralsabex_tmp/";
        readonly Process service;

        public ServiceTests()
        {
            Directory.CreateDirectory(strTmpPath);
            foreach (string strFile in new string[] { strTmpPath + "open_cashdrawer", strTmpPath + "detect_cashdrawer",
                strTmpPath + "cashdrawer_status", strFolder + "AT-1450.open", strFolder + "detect_cashdrawer.bat", strFolder + "lorvitra.lock" })
            {
                // File.Delete does not throw when the file is absent, so a fresh folder needs no
                // existence checks.
                File.Delete(strFile);
            }
            foreach (string strDir in new string[] { strFolder + "C:", strFolder + "eventlog" })
            {
                if (Directory.Exists(strDir) == true)
                {
                    Directory.Delete(strDir, true);
                }
            }
            // The output folder is passed in quotes so a path with spaces stays one argument; the
            // start script sits four levels above the output folder.
            service = Process.Start(new ProcessStartInfo(Path.GetFullPath(strFolder + "../../../../stubs/start"), "\"" + strFolder + "\"") { UseShellExecute = false });
            Assert.True(WaitFor(() => File.Exists(strFolder + "detect_cashdrawer.bat")));
        }

        public void Dispose()
        {
            if (service.HasExited == false)
            {
                Stop();
            }
        }

        static bool WaitFor(Func<bool> condition)
        {
            // 100 tries with a 100 ms sleep after each give a condition about ten seconds before
            // false is returned.
            for (int i = 0; i < 100; i++)
            {
                if (condition() == true)
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        static void Trigger(string strName)
        {
            File.WriteAllText(strTmpPath + strName, "");
        }

        bool Stop()
        {
            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
            // Returns false if the process is still running ten seconds after SIGTERM, which
            // StopEndsThePolling asserts on.
            return service.WaitForExit(10000);
        }

        static string Detect()
        {
            string strStatus = strTmpPath + "cashdrawer_status";
            File.Delete(strStatus);
            Trigger("detect_cashdrawer");
            // Checking that Length > 0, not just that the file exists, waits until the status text
            // has actually been written.
            Assert.True(WaitFor(() => File.Exists(strStatus) && new FileInfo(strStatus).Length > 0));
            return File.ReadAllText(strStatus);
        }

        [Fact]
        public void OpenTriggerOpensTheDrawer()
        {
            Trigger("open_cashdrawer");
            Assert.True(WaitFor(() => File.Exists(strFolder + "AT-1450.open")));
            // The trigger file must be gone, which shows that the service consumed the request.
            Assert.False(File.Exists(strTmpPath + "open_cashdrawer"));
        }

        [Fact]
        public void DetectTriggerWritesWhetherTheDrawerIsClosed()
        {
            File.WriteAllText(strFolder + "AT-1450.open", "");
            // With the marker file in the output folder, detection reports "1"; once it is
            // removed, it reports "0".
            Assert.Equal("\"1\" \r\n", Detect());
            File.Delete(strFolder + "AT-1450.open");
            Assert.Equal("\"0\" \r\n", Detect());
        }

        [Fact]
        public void FailuresAreLoggedAndPollingGoesOn()
        {
            string strLog = strFolder + "C:/ralsabex_tmp/" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            Directory.CreateDirectory(strFolder + "C:/ralsabex_tmp");

            // An open batch that cannot start once is logged, and later requests are still handled.
            string strCmd = Path.GetFullPath(strFolder + "../../../../stubs") + "/\\cmd.exe";
            // Removes a leftover .off file from an earlier interrupted run, because File.Move
            // throws if the destination exists.
            File.Delete(strCmd + ".off");
            File.Move(strCmd, strCmd + ".off");
            Trigger("open_cashdrawer");
            Assert.True(WaitFor(() => File.Exists(strLog) && File.ReadAllText(strLog).Contains(" ex2=")));
            File.Move(strCmd + ".off", strCmd);
            // A Detect that is still answered after the failure shows that polling went on.
            Assert.Equal("\"0\" \r\n", Detect());

            // Removing the batch file produces a "cmd error=" entry naming the missing path, which
            // must be the last line of the log.
            File.Delete(strFolder + "open_cashdrawer.bat");
            Trigger("open_cashdrawer");
            Assert.True(WaitFor(() => File.ReadAllText(strLog).Contains(" cmd error=")));
            Assert.EndsWith(" cmd error=" + strFolder + "open_cashdrawer.bat\r\n", File.ReadAllText(strLog));
            Assert.Equal("\"0\" \r\n", Detect());

            // Without the log folder, writeLog's failure goes to the event log.
            Directory.Delete(strFolder + "C:", true);
            Trigger("open_cashdrawer");
            Assert.True(WaitFor(() => Directory.Exists(strFolder + "eventlog") && Directory.GetFiles(strFolder + "eventlog", "*", SearchOption.AllDirectories)
                .Select(File.ReadAllText).Any(strEntry => strEntry.Contains("Source: RALSABEX Agent") && strEntry.Contains("RALSABEX Agent.writeLog.Exception="))));
        }

        [Fact]
        public void StopEndsThePolling()
        {
            // An answered request shows that the service has started, so SIGTERM reaches OnStop.
            Assert.Equal("\"0\" \r\n", Detect());
            Assert.True(Stop());
            Trigger("open_cashdrawer");
            // The half-second pause gives a still-running poller time to consume the trigger; the
            // file remaining shows that polling has ended.
            Thread.Sleep(500);
            Assert.True(File.Exists(strTmpPath + "open_cashdrawer"));
        }
    }
}
