// Stand-in for UniTask (Cysharp.Threading.Tasks): awaitables over Task that continue on the loop's SynchronizationContext.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate }

    [AsyncMethodBuilder(typeof(UniTaskBuilder))]
    public readonly struct UniTask
    {
        /// <summary>
        /// Being backed by a Task, this can be awaited any number of times, whereas a real UniTask
        /// may be awaited only once.
        /// </summary>
        internal readonly Task task;

        public UniTask(Task task) { this.task = task; }

        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        public static UniTask CompletedTask => default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        /// <summary>Continues in the next frame of the loop (or throws once the token is cancelled).</summary>
        public static async UniTask Yield(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>Waits frames until the delay has passed in game time (or unscaled time).</summary>
        public static async UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            // delayTiming is ignored and each step waits one loop frame; a negative delay returns
            // at once here, where UniTask throws.
            float waited = 0f;
            while (waited < millisecondsDelay / 1000f)
            {
                await Yield(cancellationToken);
                waited += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            }
        }

        /// <summary>Work for the thread pool: the stand-in, single-threaded, does it at once and continues in the next frame,
        /// when the pool's result would be back on the loop.</summary>
        public static async UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            var result = func();
            await Yield(cancellationToken);
            return result;
        }

        public static UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default) =>
            new UniTask(RunOnThreadPool(() => { action(); return true; }, configureAwait, cancellationToken).task);
    }

    [AsyncMethodBuilder(typeof(UniTaskBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Task<T> task;

        public UniTask(Task<T> task) { this.task = task; }

        public TaskAwaiter<T> GetAwaiter() => (task ?? Task.FromResult(default(T))).GetAwaiter();
    }

    [AsyncMethodBuilder(typeof(UniTaskVoidBuilder))]
    public readonly struct UniTaskVoid
    {
        internal readonly Task task;

        public UniTaskVoid(Task task) { this.task = task; }
    }

    public static class UniTaskExtensions
    {
        public static Task AsTask(this UniTask task) => task.task ?? Task.CompletedTask;

        public static Task<T> AsTask<T>(this UniTask<T> task) => task.task ?? Task.FromResult(default(T));

        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true) => new UniTask(task);

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true) => new UniTask<T>(task);

        /// <summary>Lets the caller stop waiting when the token is cancelled; the work itself goes on.</summary>
        public static async UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            var source = task.AsTask();
            if (!cancellationToken.CanBeCanceled) return await source;
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
                if (await Task.WhenAny(source, cancelled.Task) != source) throw new OperationCanceledException(cancellationToken);
            return await source;
        }

        /// <summary>Fire and forget: a failure other than cancellation goes to the log.</summary>
        public static void Forget(this UniTask task) => Observe(task.AsTask());

        public static void Forget<T>(this UniTask<T> task) => Observe(task.AsTask());

        /// <summary>
        /// An exception in an async UniTaskVoid method reaches the log here only through Forget,
        /// while UniTask's own builder publishes it as soon as the method fails.
        /// </summary>
        public static void Forget(this UniTaskVoid task) => Observe(task.task ?? Task.CompletedTask);

        private static async void Observe(Task task)
        {
            try { await task; }
            catch (OperationCanceledException) { }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>Lets "async UniTask" methods run on the framework's task builder (the compiler wants these members on each builder type).</summary>
    public struct UniTaskBuilder
    {
        private AsyncTaskMethodBuilder _inner;

        public static UniTaskBuilder Create() => new UniTaskBuilder { _inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(_inner.Task);
        public void Start<TMachine>(ref TMachine machine) where TMachine : IAsyncStateMachine => _inner.Start(ref machine);
        public void SetStateMachine(IAsyncStateMachine machine) => _inner.SetStateMachine(machine);
        public void SetResult() => _inner.SetResult();
        public void SetException(Exception exception) => _inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : INotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitOnCompleted(ref awaiter, ref machine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : ICriticalNotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
    }

    public struct UniTaskBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> _inner;

        public static UniTaskBuilder<T> Create() => new UniTaskBuilder<T> { _inner = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(_inner.Task);
        public void Start<TMachine>(ref TMachine machine) where TMachine : IAsyncStateMachine => _inner.Start(ref machine);
        public void SetStateMachine(IAsyncStateMachine machine) => _inner.SetStateMachine(machine);
        public void SetResult(T result) => _inner.SetResult(result);
        public void SetException(Exception exception) => _inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : INotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitOnCompleted(ref awaiter, ref machine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : ICriticalNotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
    }

    public struct UniTaskVoidBuilder
    {
        private AsyncTaskMethodBuilder _inner;

        public static UniTaskVoidBuilder Create() => new UniTaskVoidBuilder { _inner = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => new UniTaskVoid(_inner.Task);
        public void Start<TMachine>(ref TMachine machine) where TMachine : IAsyncStateMachine => _inner.Start(ref machine);
        public void SetStateMachine(IAsyncStateMachine machine) => _inner.SetStateMachine(machine);
        public void SetResult() => _inner.SetResult();
        public void SetException(Exception exception) => _inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : INotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitOnCompleted(ref awaiter, ref machine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TMachine>(ref TAwaiter awaiter, ref TMachine machine)
            where TAwaiter : ICriticalNotifyCompletion where TMachine : IAsyncStateMachine => _inner.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
    }
}
