/*
 * Runs QuietInstaller against a local PackageServer and checks the downloaded file, the Windows
 * Installer log, the program log and the exit code of each failing step.
 */
using System.IO;
using System.Linq;
using System.Text;
using winBundle.Controllers;
using winBundle.Core;
using Xunit;

namespace winBundle.Tests
{
    [Collection("winBundle")]
    public class QuietInstallerTests
    {
        private static string PackagePath => Path.Combine(SharedData.MSI_PATH, SharedData.PACKAGE_NAME);

        [Fact]
        public void InstallsTheServedPackageAndLogsEachStep()
        {
            byte[] package = TestEnvironment.MsiSignature.Concat(new byte[5000]).ToArray();
            using (new PackageServer(package))
            {
                Assert.Equal(0, QuietInstaller.RunQuietInstallation());
            }

            Assert.Equal(package, File.ReadAllBytes(PackagePath));
            string msiLog = Path.Combine(SharedData.MSI_PATH, "msi_" + SharedData.START_TIMESTAMP + ".log");
            Assert.Contains(PackagePath, File.ReadAllText(msiLog));
            string log = File.ReadAllText(Path.Combine(SharedData.GetLogPath(), SharedData.START_TIMESTAMP + ".txt"));
            Assert.Contains("Download completed successfully.", log);
            Assert.Contains("All running processes stopped!", log);
        }

        [Fact]
        public void ExitCodesTellWhichStepFailed()
        {
            string appPath = Path.GetTempFileName();
            TestEnvironment.SetPerUserInstall(SharedData.VERSION, appPath);
            try
            {
                // Exit code 1 comes from a per-user install of the same version stopping the
                // version check.
                Assert.Equal(1, QuietInstaller.RunQuietInstallation());
            }
            finally
            {
                TestEnvironment.RemovePerUserInstall();
                File.Delete(appPath);
            }

            using (new PackageServer(null))
            {
                // Exit code 2 comes from the server answering 404, so the download fails.
                Assert.Equal(2, QuietInstaller.RunQuietInstallation());
            }

            using (new PackageServer(Encoding.ASCII.GetBytes("not a Windows Installer package")))
            {
                // Exit code 4 comes from the downloaded file lacking the signature, so installing
                // it throws.
                Assert.Equal(4, QuietInstaller.RunQuietInstallation());
            }
        }
    }
}
