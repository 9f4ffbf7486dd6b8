using System;
using System.Threading;
using MiriTro.Interfaces;

namespace ZalreBex.Shared.Services
{
    public class ThreadingService : IThreading
    {
        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public void Start(Action action)
        {
            ThreadPool.QueueUserWorkItem((o) => action());
        }
    }
}
