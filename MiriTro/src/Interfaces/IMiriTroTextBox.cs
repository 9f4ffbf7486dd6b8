/*
 * Text box with a settable Text, a RaiseCompleted method, and Completed and TextChanged events
 * that are marked obsolete.
 */
using System;

namespace MiriTro.Interfaces
{
    public interface IMiriTroTextBox : IMiriTroViewObject
    {
        [Obsolete("should change this to properties instead")]
        event EventHandler Completed;

        [Obsolete("should change this to properties instead")]
        event EventHandler TextChanged;

        string Text { get; set; }

        void RaiseCompleted();
    }
}
