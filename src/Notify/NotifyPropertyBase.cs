/*
 * Base for bound objects: raises PropertyChanged for a property name.
 */
using System.ComponentModel;

// ReSharper disable CheckNamespace

namespace belreren.Notify;

public class NotifyPropertyBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyRaised(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
