/*
 * Drives the installer screen. The install command checks the OS, the privileges and the installed
 * version, downloads the setup on a worker thread and then hands over to the MSIInstaller model,
 * which is given this view model. Every outcome ends in one of two public reporters,
 * AppInstallationCompleted or setErrors, which fill Title, Description and ButtonAction and set
 * State last. The button command then acts on whatever ButtonAction was left and shuts the
 * application down. Each property setter raises a change notification even for an unchanged value,
 * so bound views follow every assignment.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using winBundle.Controllers;
using winBundle.Core;
using winBundle.MVVM.Model;
using winBundle.resources.i18n;

namespace winBundle.MVVM.ViewModel
{
    internal class InstallViewModel : ObservableObject
    {
        private State _state = State.Idle;
        private string _title = string.Empty;
        private string _description = string.Empty;
        private ButtonAction _buttonAction = ButtonAction.CloseAction;

        public InstallViewModel()
        {
            // Passing this lets the model reach the public completion and error methods below.
            InstallModel = new MSIInstaller(this);
            InstallCommand = new RelayCommand(o => Install());
            ButtonCommand = new RelayCommand(o => RunButtonAction());
        }

        public IInstallModel InstallModel { get; }
        public ICommand InstallCommand { get; }
        public ICommand ButtonCommand { get; }

        public State State
        {
            get => _state;
            private set
            {
                _state = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            private set
            {
                _title = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            private set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public ButtonAction ButtonAction
        {
            get => _buttonAction;
            private set
            {
                _buttonAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is async void because it runs from a command, so the caller gets control back at
        /// the first await and must watch State to see the result. Each failed check returns with
        /// State set to Error, so State reaches InstallApp only when all three checks pass.
        /// </summary>
        private async void Install()
        {
            if (!Utils.isSupportedOS())
            {
                showError("ErrorUnsupportedOS", ButtonAction.CloseAction);
                return;
            }
            if (Utils.IsMachineInstallation() && !Utils.CurrentUserHasAdministratorPrivileges())
            {
                showError("ErrorAdministratorPrivileges", ButtonAction.CloseAction);
                return;
            }
            CheckVersionState versionState = AppManager.CheckVersion();
            if (versionState != CheckVersionState.Ok)
            {
                // The enum name is the resource key prefix, so each failing CheckVersionState
                // needs its own Title and Description strings. The two already-installed states
                // leave a button that opens that install instead of closing.
                showError(versionState.ToString(),
                    versionState == CheckVersionState.ErrorPerUserAlreadyInstalled ? ButtonAction.OpenPerUserAppAction
                    : versionState == CheckVersionState.ErrorPerMachineAlreadyInstalled ? ButtonAction.OpenPerMachineAppAction
                    : ButtonAction.CloseAction);
                return;
            }

            State = State.InstallApp;
            // The download runs on the thread pool. After the await, the rest continues on the
            // caller's context, which under WPF is the UI thread.
            if (!await Task.Run(() => QuietInstaller.DownLoadFile()))
            {
                showError("ErrorDownloadSetup", ButtonAction.CloseAction);
                return;
            }
            InstallModel.Run();
        }

        public void AppInstallationCompleted()
        {
            Title = Resources.InstallationCompletedTitle;
            Description = Resources.InstallationCompletedDescription;
            ButtonAction = Utils.IsMachineInstallation() ? ButtonAction.OpenPerMachineAppAction : ButtonAction.OpenPerUserAppAction;
            State = State.OperationCompleted;
        }

        public void setErrors(string title, string description, ButtonAction action)
        {
            LoggerProvider.Logger.Log("Showing error [" + title + "]: " + description);
            Title = title;
            Description = description;
            ButtonAction = action;
            // State is set last so that anything waiting on it already sees the new texts and
            // action.
            State = State.Error;
        }

        private void showError(string name, ButtonAction action)
        {
            // For example, the name ErrorDownloadSetup reads ErrorDownloadSetupTitle and
            // ErrorDownloadSetupDescription, and the description gets SharedData.CONTACT_NUMBER
            // and a period appended. A missing key gives null from GetString.
            setErrors(Resources.ResourceManager.GetString(name + "Title"),
                Resources.ResourceManager.GetString(name + "Description") + SharedData.CONTACT_NUMBER + ".",
                action);
        }

        private void RunButtonAction()
        {
            try
            {
                if (ButtonAction == ButtonAction.OpenPerMachineAppAction)
                {
                    Utils.OpenPerMachineApp();
                }
                else if (ButtonAction == ButtonAction.OpenPerUserAppAction)
                {
                    Utils.OpenPerUserApp();
                }
            }
            catch (Exception ex)
            {
                LoggerProvider.Logger.Log("Error opening the application: " + ex.Message);
            }
            // This is reached for every action, including CloseAction and a failed launch, so the
            // button always ends the application.
            Application.Current.Shutdown();
        }
    }
}
