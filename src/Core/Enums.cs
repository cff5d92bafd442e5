/*
 * Choices for dialog button actions, outcomes of the installed-version check, and the overall
 * installer state.
 */
namespace winBundle.Core
{
    public enum ButtonAction
    {
        CloseAction,
        OpenPerMachineAppAction,
        OpenPerUserAppAction,
    }

    public enum CheckVersionState
    {
        Ok,
        ErrorPerUserAlreadyInstalled,
        ErrorPerMachineAlreadyInstalled,
        ErrorOtherPerUserAlreadyInstalled
    }

    public enum State
    {
        Idle,
        InstallApp,
        OperationCompleted,
        Error
    }
}
