/*
 * Sleep blocks the calling thread; Start queues the action on the thread pool without waiting for
 * it, and nothing here catches an exception the action throws.
 */
using System;
using System.Threading;
using MiriTro.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Shared.Services.ThreadingService))]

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
