using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Xunit;

namespace lorvitra.Tests
{
    public class InstallTests
    {
        [Fact]
        public void InstallUtilCommitsTheServiceThatServiceBaseRuns()
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "mono";
            // Mono's installutil reads an argument that starts with / as an option, so the
            // exe is named relative to its folder, as the README does.
            proc.StartInfo.Arguments = "/usr/lib/mono/4.5/installutil.exe lorvitra.exe";
            proc.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.Start();
            string strOutput = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            Assert.Contains("OnCommitted", strOutput);
            Assert.DoesNotContain("Can not create installer", strOutput);

            ServiceInstaller serviceInstaller = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(new Service1().ServiceName, serviceInstaller.ServiceName);
        }
    }
}
