/*
 * Base for view models that raise PropertyChanged and keep an IsHasChanged flag. The flag turns
 * true when a change is raised to at least one subscriber, and SetNoChange turns it false again.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;

namespace GalsaVex
{
    public class BindableBase : INotifyPropertyChanged
    {
        protected BindableBase()
        { this.IsHasChanged = false; }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [IgnoreDataMember]
        [field: NonSerialized]
        public virtual bool IsHasChanged { get; private set; }

        public virtual void SetNoChange()
        {
            this.IsHasChanged = false;
            // The flag is cleared again when the dispatcher runs this action, so changes raised
            // before the queued action runs are cleared as well.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                IsHasChanged = false;
            }));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                // With no subscribers nothing is raised and the flag keeps its value.
                this.IsHasChanged = true;
            }
        }

        protected virtual void SetProperty<T>(ref T member, T val, [CallerMemberName] string propertyName = null)
        {
            member = val;
            this.OnPropertyChanged(propertyName);
        }
    }
}
