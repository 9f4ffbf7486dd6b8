/*
 * Runs at most one asynchronous action at a time. A call that arrives while another is running
 * returns at once without running its action; it does not wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro.Utilities
{
    public class TaskSynchronizer : IDisposable
    {
        private readonly Disposer _disposer = new Disposer();

        private SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        private async Task<bool> Enter(CancellationToken cancellationToken)
        {
            // A zero timeout makes this a non-blocking try, where false means busy. A token that
            // is already cancelled makes WaitAsync throw OperationCanceledException.
            return(await _semaphore.WaitAsync(millisecondsTimeout: 0, cancellationToken));
        }

        private void Leave()
        {
            _semaphore.Release();
        }

        public async Task Execute(Func<Task> action, CancellationToken cancellationToken = default)
        {
            if (!await Enter(cancellationToken))
                return;

            try
            {
                // A null task counts as a finished action; the finally releases the slot even when
                // the action throws.
                var task = action.Invoke();

                if (task != null)
                    await task;
            }
            finally
            {
                Leave();
            }
        }

        public void Dispose()
        {
            if (!_disposer.Dispose(this))
                return;

            Helpers.Release(ref _semaphore);
        }
    }
}
