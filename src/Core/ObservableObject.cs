/*
 * Base class for bindable objects; it raises PropertyChanged for the calling property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace winBundle.Core
{
    internal class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter calls this, so setters
        /// can call it with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
