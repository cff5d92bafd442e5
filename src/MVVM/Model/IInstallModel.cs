/*
 * Install step that runs its work and notifies listeners of progress, label and bar mode.
 */
using System.ComponentModel;

namespace winBundle.MVVM.Model
{
    interface IInstallModel : INotifyPropertyChanged
    {
        void Run();
        int Progress { get; set; }
        string Label { get; set; }
        bool ProgressBarIsIndeterminate { get; set; }
    }
}
