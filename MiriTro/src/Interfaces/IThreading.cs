/*
 * Sleeps for a given number of milliseconds or starts an Action.
 */
using System;

namespace MiriTro.Interfaces
{
    public interface IThreading
    {
        void Sleep(int milliseconds);
        void Start(Action action);
    }
}
