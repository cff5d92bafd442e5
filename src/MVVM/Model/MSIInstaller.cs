/*
 * Installs the downloaded MSI on a background thread and turns Windows Installer progress messages
 * into the Progress, ProgressBarIsIndeterminate and Label properties that the view binds to. Run
 * hands InstallAsync to the thread pool. InstallAsync stops the app, registers a message handler,
 * and then calls InstallProduct, which blocks until the install ends. The handler updates shared
 * tick counters and calls updateProgress. The finally block returns to the UI thread to tell
 * InstallViewModel whether the install succeeded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using winBundle.Core;
using winBundle.resources.i18n;
using winBundle.MVVM.ViewModel;
using WixToolset.Dtf.WindowsInstaller;

namespace winBundle.MVVM.Model
{
    internal class MSIInstaller : IInstallModel, INotifyPropertyChanged
    {
        private InstallViewModel _mainVM;
        private string label = Resources.InstallingCaption;
        private int progressValue;
        private bool progressBarIndeterminate = true;
        /// <summary>
        /// Total ticks of the current progress pass, as announced by the installer.
        /// </summary>
        private int _total;
        /// <summary>
        /// Ticks done so far. It counts up from 0 when moving forward, or down from _total when
        /// moving backward.
        /// </summary>
        private int _completed;
        /// <summary>
        /// Ticks added for each ActionData message, set by progress type 1.
        /// </summary>
        private int _step;
        private bool _moveForward;
        /// <summary>
        /// Counts the reset messages (type 0); the first pass drives the bar, and later passes only
        /// finish it.
        /// </summary>
        private int _progressPhase;
        /// <summary>
        /// Set by error messages or an InstallerException, and read once in the finally block.
        /// </summary>
        private bool _error;
        public MSIInstaller(InstallViewModel mainVM)
        {
            Progress = 0;
            ProgressBarIsIndeterminate = true;
            Label = Resources.InstallingCaption;
            _mainVM = mainVM;
        }

        /// <summary>
        /// async void returns to the caller at once; the UI learns the outcome through the view
        /// model callbacks in InstallAsync.
        /// </summary>
        public async void Run()
        {
            LoggerProvider.Logger.Log("Installing setup from [" + SharedData.MSI_PATH + "] folder...");
            await Task.Run(() => InstallAsync());
        }

        private void InstallAsync()
        {
            // Clears scheduled tasks and kills the app's processes before the MSI runs, as the
            // quiet path also does.
            AppManager.StopApp();

            try
            {
                // Windows Installer calls this for each message during InstallProduct, on the
                // install thread. The returned MessageResult answers the installer.
                ExternalUIRecordHandler externalUI = (InstallMessage messageType, Record progressRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton) =>
                {
                    // Records without fields carry no data to read, so they are acknowledged and
                    // ignored.
                    if (progressRecord == null || progressRecord.FieldCount == 0)
                        return MessageResult.OK;

                    switch (messageType)
                    {
                        case InstallMessage.ActionStart:
                        case InstallMessage.InstallEnd:
                        case InstallMessage.Terminate:
                            return MessageResult.OK;
                    }

                    // Each ActionData message moves the count one _step in the current direction.
                    if (messageType == InstallMessage.ActionData)
                    {
                        if (_moveForward)
                        {
                            _completed += _step;
                        }
                        else
                        {
                            _completed -= _step;
                        }
                        updateProgress();
                        return MessageResult.OK;
                    }

                    // Returning Error tells the installer the message was handled as an error;
                    // _error is what later makes the UI show the failure.
                    if (messageType == InstallMessage.FatalExit || messageType == InstallMessage.Error)
                    {
                        _error = true;
                        return MessageResult.Error;
                    }

                    if (messageType != InstallMessage.Progress)
                        return MessageResult.OK;

                    int fieldCount = progressRecord.FieldCount;
                    // Field 1 gives the progress message type: 0 resets, 1 sets per-action ticks,
                    // 2 reports ticks done, and 3 extends the total.
                    switch (progressRecord.GetInteger(1))
                    {
                        case 0: // total number of ticks for the progress bar (at the beginning of the installation operation)
                            if (fieldCount < 4)
                                break;

                            _progressPhase++;

                            _total = progressRecord.GetInteger(2); // setting progress length
                            if (_progressPhase == 1)
                            {
                                // For example, a first pass announcing 200 ticks gets _total 250.
                                // The bar then reads at most 80% until the remaining work
                                // finishes.
                                _total += 50; // considering final installer phases
                            }

                            // Field 3 set to 0 means forward. Backward passes, as during rollback,
                            // start full and count down.
                            _moveForward = (progressRecord.GetInteger(3) == 0); // progress forward/backward
                            _completed = (_moveForward) ? 0 : _total;

                            updateProgress();
                            break;

                        case 1: // number of ticks for each step (intermediate)
                            if (fieldCount < 3)
                                break;

                            if (progressRecord.GetInteger(3) != 0) // is enabled
                            {
                                _step = progressRecord.GetInteger(2);
                            }
                            break;

                        case 2: // entire current step progress (at the specific step level during the installation operation)
                            // Increments that arrive before any reset are ignored, so a zero total
                            // is never divided.
                            if (fieldCount < 2 || _total == 0 || _progressPhase == 0)
                                break;

                            if (_moveForward)
                            {
                                _completed += progressRecord.GetInteger(2);
                            }
                            else
                            {
                                _completed -= progressRecord.GetInteger(2);
                            }
                            updateProgress();

                            break;

                        case 3: // additional ticks to add to the total
                            // Extends the current total, which lowers the percentage already shown
                            // for the same count.
                            _total += progressRecord.GetInteger(2);
                            updateProgress();
                            break;
                    }

                    return MessageResult.OK;
                };
                // Silent internal UI plus the external handler means the installer shows no UI of
                // its own, and only this handler receives the messages.
                Installer.SetInternalUI(InstallUIOptions.Silent);
                Installer.SetExternalUI(externalUI,
                    InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.PropertyDump);
                Installer.EnableLog(
                    InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Info |
                    InstallLogModes.PropertyDump | InstallLogModes.ExtraDebug,
                    Path.Combine(SharedData.GetLogPath(), "msi_" + SharedData.START_TIMESTAMP + ".log"));

                // This call blocks until the install ends. A failure throws InstallerException,
                // which is caught below.
                Installer.InstallProduct(Path.Combine(SharedData.MSI_PATH, SharedData.PACKAGE_NAME), null);
            }
            catch(InstallerException ex)
            {
                LoggerProvider.Logger.Log(string.Format("MSI operation failed. Error: ({0} - {1})", ex.ErrorCode, ex.Message));
                _error = true;
            }
            finally
            {
                // Dispatcher.Invoke runs the result handling on the UI thread, after either
                // success or a caught failure.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!_error)
                    {
                        LoggerProvider.Logger.Log("MSI operation successfully completed!");
                        this._mainVM.AppInstallationCompleted();
                    }
                    else
                    {
                        this._mainVM.setErrors(
                            Resources.ResourceManager.GetString("InstallingSetupErrorTitle"), 
                            Resources.ResourceManager.GetString("InstallingSetupErrorDescription") + SharedData.CONTACT_NUMBER + ".",
                            ButtonAction.CloseAction);
                    }
                }));
            }
        }

        /// <summary>
        /// Shows an indeterminate bar until the first pass announces a non-zero total. During pass
        /// 1 it computes the percentage; for example, 125 of 250 ticks gives 50. Later passes go to
        /// the final-phase logic.
        /// </summary>
        private void updateProgress()
        {
            if (_progressPhase < 1 || (_progressPhase < 2 && _total == 0))
            {
                Progress = 0;
                ProgressBarIsIndeterminate = true;
                return;
            }

            if (_progressPhase == 1)
            {
                // Math.Min keeps the value at or below 100 when the reported ticks overshoot the
                // total.
                Progress = ((Math.Min(_completed, _total)) * 100) / _total;
                ProgressBarIsIndeterminate = false;
                return;
            }

            // evaluate final phase
            evaluateInstallerFinalPhase();
        }

        /// <summary>
        /// The first call in a later pass jumps the bar to 100%. Every later call switches it to
        /// indeterminate with the installing caption.
        /// </summary>
        private void evaluateInstallerFinalPhase()
        {
            if (Progress == 100)
            {
                ProgressBarIsIndeterminate = true;
                Label = Resources.InstallingCaption;
            }
            else
            {
                Progress = 100;
            }
        }

        public string Label
        {
            get => label;
            set
            {
                label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public int Progress
        {
            get => progressValue;
            set
            {
                // Change notifications fire only on real changes, so repeated progress messages
                // with the same percentage cause no extra UI updates.
                if (progressValue != value)
                {
                    progressValue = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        public bool ProgressBarIsIndeterminate
        {
            get => progressBarIndeterminate;
            set
            {
                if (progressBarIndeterminate != value)
                {
                    progressBarIndeterminate = value;
                    OnPropertyChanged(nameof(ProgressBarIsIndeterminate));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
