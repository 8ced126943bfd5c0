using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solrovio.Software.Utils.WpfHelpers.ViewModel
{
    /// <summary>
    /// Base for bindable objects: property values are kept by the name of the property that
    /// reads or writes them, and PropertyChanged is raised only when a value really changes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetPropertyValue<T>([CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                return _values.TryGetValue(propertyName, out var value) ? (T)value : default;
            }
        }

        protected void SetPropertyValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                if (_values.TryGetValue(propertyName, out var old) && Equals(old, value))
                {
                    return;
                }

                _values[propertyName] = value;
            }

            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
