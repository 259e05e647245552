/*
 * Gives view models change notification: SetProperty stores a new value and raises PropertyChanged
 * only when object.Equals finds it different, and returns whether anything changed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace brataza
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Two nulls count as equal, so setting null over null raises nothing.
            if (object.Equals(storage, value)) return false;

            storage = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
