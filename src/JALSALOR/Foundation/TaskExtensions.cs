/*
 * Wraps Tasks as IEnumerators for Unity coroutines. Each step yields until the task completes, and
 * a faulted task's AggregateException is then rethrown with its original stack trace.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace JALSALOR.Foundation
{
    public static class TaskExtensions
    {
        public static IEnumerator AsIEnumerator(this Task task)
        {
            while (!task.IsCompleted)
                yield return null;

            if (task.IsFaulted)
                ExceptionDispatchInfo.Capture(task.Exception).Throw();
        }

        public static IEnumerator<T> AsIEnumerator<T>(this Task<T> task)
        {
            while (!task.IsCompleted)
                yield return default(T);

            if (task.IsFaulted)
                ExceptionDispatchInfo.Capture(task.Exception).Throw();

            // The generic form yields default(T) while waiting, then yields the result as the
            // final element.
            yield return task.Result;
        }
    }
}
