/*
 * Runs InstallViewModel's install command up to its first error and checks which button action and
 * title it leaves.
 */
using System.IO;
using System.Threading;
using winBundle.Core;
using winBundle.MVVM.ViewModel;
using Xunit;

namespace winBundle.Tests
{
    [Collection("winBundle")]
    public class InstallViewModelTests
    {
        private static InstallViewModel RunInstallCommand()
        {
            var viewModel = new InstallViewModel();
            Assert.Equal(State.Idle, viewModel.State);
            viewModel.InstallCommand.Execute(null);
            // Install is async void, so Execute returns early, and this polls for up to ten
            // seconds until State becomes Error.
            Assert.True(SpinWait.SpinUntil(() => viewModel.State == State.Error, 10000));
            Assert.EndsWith(SharedData.CONTACT_NUMBER + ".", viewModel.Description);
            return viewModel;
        }

        [Fact]
        public void InstalledVersionShowsAnErrorWhoseButtonOpensTheInstalledApp()
        {
            string appPath = Path.GetTempFileName();
            TestEnvironment.SetPerUserInstall(SharedData.VERSION, appPath);
            try
            {
                // The same version already installed per user stops the version check, so the
                // button opens that install.
                Assert.Equal(ButtonAction.OpenPerUserAppAction, RunInstallCommand().ButtonAction);
            }
            finally
            {
                TestEnvironment.RemovePerUserInstall();
                File.Delete(appPath);
            }
        }

        [Fact]
        public void FailedDownloadShowsAnErrorWhoseButtonCloses()
        {
            // A null package makes every request return 404, so the download fails after the
            // version check passes.
            using (new PackageServer(null))
            {
                InstallViewModel viewModel = RunInstallCommand();
                Assert.Equal(ButtonAction.CloseAction, viewModel.ButtonAction);
                Assert.Equal("Download failed", viewModel.Title);
            }
        }
    }
}
