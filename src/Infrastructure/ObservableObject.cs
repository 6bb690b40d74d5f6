/*
 * Base class for view models: Set stores a new property value and raises PropertyChanged with the
 * calling property's name, but only when the value differs under the type's default equality.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PcInfo.Infrastructure;

/// <summary>Enkel implementation av INotifyPropertyChanged för vyn.</summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }
}
