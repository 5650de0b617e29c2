// Stands in for the Windows Phone platform: Windows.Foundation async operations, and the await
// helpers that the phone keeps in System.WindowsRuntimeSystemExtensions.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error
    }

    public delegate void AsyncOperationWithProgressCompletedHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, AsyncStatus asyncStatus);

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction
    {
        AsyncStatus Status { get; }
        void Close();
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        TResult GetResults();
        void Close();
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        AsyncStatus Status { get; }
        AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }
        TResult GetResults();
        void Close();
    }

    /// <summary>
    /// One operation of the stand-in: it wraps a task that runs on a thread of its own, so it goes
    /// on while the library's polling loops hold the pool's threads; a quick one (that never waits
    /// on the network) has finished when it is returned. A failed task reads as Error.
    /// The Completed handler runs once: at once when the task has already finished, otherwise on
    /// the operation's thread when it finishes.
    /// </summary>
    internal sealed class TaskOperation<TResult> : IAsyncAction, IAsyncOperation<TResult>, IAsyncOperationWithProgress<TResult, uint>
    {
        private readonly Task<TResult> task;
        private AsyncOperationWithProgressCompletedHandler<TResult, uint> completed;

        internal TaskOperation(Func<TResult> work, bool quick = false)
        {
            if (!quick)
            {
                this.task = System.Threading.Tasks.Task.Factory.StartNew(work, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                return;
            }
            try
            {
                this.task = System.Threading.Tasks.Task.FromResult(work());
            }
            catch (Exception e)
            {
                this.task = System.Threading.Tasks.Task.FromException<TResult>(e);
            }
        }

        internal Task<TResult> Task => this.task;

        public AsyncStatus Status
        {
            get
            {
                if (this.task.IsFaulted)
                {
                    // Reading the exception marks it as seen, so no unobserved-task event follows.
                    GC.KeepAlive(this.task.Exception);
                    return AsyncStatus.Error;
                }
                if (this.task.IsCanceled)
                {
                    return AsyncStatus.Canceled;
                }
                return this.task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;
            }
        }

        public AsyncOperationWithProgressCompletedHandler<TResult, uint> Completed
        {
            get => this.completed;
            set
            {
                this.completed = value;
                if (value == null)
                {
                    return;
                }
                if (this.task.IsCompleted)
                {
                    value(this, this.Status);
                    return;
                }
                this.task.ContinueWith(t => this.Raise(value), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }
        }

        public TResult GetResults() => this.task.GetAwaiter().GetResult();

        public void Close()
        {
        }

        private void Raise(AsyncOperationWithProgressCompletedHandler<TResult, uint> handler)
        {
            // An exception left on the operation's thread would end the process.
            try
            {
                handler(this, this.Status);
            }
            catch (Exception)
            {
            }
        }
    }
}

namespace System
{
    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) => ((Task)((TaskOperation<bool>)source).Task).GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => ((TaskOperation<TResult>)source).Task.GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source) => ((TaskOperation<TResult>)(object)source).Task.GetAwaiter();
    }
}
