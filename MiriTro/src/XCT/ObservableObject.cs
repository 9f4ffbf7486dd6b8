/*
 * Base class for property change notification whose PropertyChanged subscribers are held through
 * DelegateWeakEventManager rather than a plain delegate. SetProperty updates a backing field and
 * raises the event through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MiriTro.XCT
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        readonly DelegateWeakEventManager weakEventManager = new DelegateWeakEventManager();

        public event PropertyChangedEventHandler PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value);
            remove => weakEventManager.RemoveEventHandler(value);
        }

        /// <summary>
        /// Order: equality check, then validateValue(old, new), then onChanging, the assignment,
        /// onChanged and the event; returns false without any callback when the value is equal or
        /// rejected.
        /// </summary>
        protected virtual bool SetProperty<T>(
            ref T backingStore,
            T value,
            [CallerMemberName] string propertyName = "",
            Action onChanging = null,
            Action onChanged = null,
            Func<T, T, bool> validateValue = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            onChanging?.Invoke();

            backingStore = value;

            onChanged?.Invoke();

            OnPropertyChanged(propertyName);

            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            weakEventManager.RaiseEvent(this, new PropertyChangedEventArgs(propertyName), nameof(PropertyChanged));
        }
    }
}
