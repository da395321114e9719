/*
 * Builds text for logging that describes the calling thread and the thread pool's minimum and
 * maximum worker and I/O thread counts.
 */
using System.Threading;

namespace JALSALOR.Foundation
{
    public static class ThreadUtil
    {
        /// <summary>
        /// 获取当前线程的描述
        /// </summary>
        public static string CurrThreadDes(int index = 0)
        {
            // The index is only echoed at the front to tag the line; the values describe whichever
            // thread runs this method.
            return $"{index} run on Thread id :{Thread.CurrentThread.ManagedThreadId},is threadPool:{Thread.CurrentThread.IsThreadPoolThread}"
               + $",is Backgound:{Thread.CurrentThread.IsBackground}";
        }

        /// <summary>
        /// 获取当前进程线程池的描述
        /// </summary>
        public static string ThreadPoolDes()
        {
            ThreadPool.GetMaxThreads(out int maxWorkThreadCount, out int maxIOThreadCount);
            ThreadPool.GetMinThreads(out int minWorkThreadCount, out int minIOThreadCount);
            return $"maxWorkThreadCount:{maxWorkThreadCount}, maxIOThreadCount:{maxIOThreadCount}, minWorkThreadCount:{minWorkThreadCount}, minIOThreadCount:{minIOThreadCount}";
        }
    }
}
