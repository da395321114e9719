/*
 * Wraps common timing patterns as coroutines started on a given MonoBehaviour. They step through
 * an array with a gap, run an action after a delay or on the next frame, wait until a condition
 * holds, repeat while it holds, or keep at most one coroutine per handle. Public methods start an
 * iterator and return the Coroutine so callers can stop it, and the coroutine stops with that
 * MonoBehaviour. Most waits use real time, ignoring Time.timeScale, except the one in
 * ExecuteUntilByGap.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public static class CoroutineExtensions
    {
        /// <summary>
        /// 固定间隔时长执行 某方法
        /// </summary>
        public static Coroutine ExecuteForWithGap<T>(this MonoBehaviour m, T[] array,
            UnityAction<T> action, float gap, Action finish)
        {
            // finish runs only after every element has been handed to action and the last gap has
            // elapsed.
            return m.StartCoroutine(ExecuteForThenFinishIE(array, action, gap, finish));
        }

        private static IEnumerator ExecuteForThenFinishIE<T>(T[] array, UnityAction<T> action, float gap,
            Action finish)
        {
            // Yielding an IEnumerator makes Unity run the nested iteration to completion before
            // the next line; e.g. three items with gap 0.5 run at 0, 0.5 and 1.0 seconds, and
            // finish follows at 1.5.
            yield return ExecuteForIE(array, action, gap);
            finish?.Invoke();
        }

        public static IEnumerator ExecuteForIE<T>(T[] array, UnityAction<T> action, float gap)
        {
            var i = 0;
            // An empty array skips the loop and ends at once; a null array throws on Length.
            while (i < array.Length)
            {
                action?.Invoke(array[i]);

                // The wait follows every element, the last one included, so the loop takes
                // array.Length × gap seconds.
                yield return new WaitForSecondsRealtime(gap);
                i++;
            }
        }


        /// <summary>
        /// 获取一个IEnumerator，其作用为在指定时间后执行某方法
        /// </summary>
        /// <returns>The execute real time delay IE.</returns>
        /// <param name="action">执行的方法.</param>
        /// <param name="delaytimer">等待时间.</param>
        public static Coroutine ExecuteRealTimeDelay(this MonoBehaviour m, UnityAction action, float delaytimer)
        {
            return m.StartCoroutine(ExecuteRealTimeDelayIE(action, delaytimer));
        }

        public static IEnumerator ExecuteRealTimeDelayIE(UnityAction action, float delaytimer)
        {
            // This is a real-time wait, so a game paused with timeScale 0 still fires the action
            // on time.
            yield return new WaitForSecondsRealtime(delaytimer);
            action?.Invoke();
        }

        /// <summary>
        /// 执行某方法直到满足某条件
        /// </summary>
        /// <param name="action">执行方法.</param>
        /// <param name="condition">判断条件.</param>
        /// <param name="framewidth">Framewidth.默认0.2f</param>
        public static Coroutine ExecuteUnitilInFrameWidth(this MonoBehaviour m, UnityAction action,
            Func<bool> condition, float framewidth = 0.2f)
        {
            return m.StartCoroutine(ExecuteUntilCoroutineWidthFrame(action, condition, framewidth));
        }

        /// <summary>
        /// 执行某方法直到满足某条件
        /// </summary>
        /// <param name="action">执行方法.</param>
        /// <param name="condition">判断条件.</param>
        /// <param name="gap">等待时间（各检测条件之间）.</param>
        public static Coroutine ExecuteUntilByGap(this MonoBehaviour m, UnityAction action, Func<bool> condition,
            float gap)
        {
            return m.StartCoroutine(ExecuteUntilCoroutineWidthGap(action, condition, gap));
        }

        /// <summary>
        /// 执行某方法直到满足某条件
        /// </summary>
        /// <param name="action">执行方法.</param>
        /// <param name="condition">判断条件.</param>
        public static Coroutine ExecuteUntil(this MonoBehaviour m, UnityAction action, Func<bool> condition)
        {
            return m.StartCoroutine(ExecuteUntilCoroutine(action, condition));
        }

        private static IEnumerator ExecuteUntilCoroutineWidthGap(UnityAction action, Func<bool> condition,
            float gap = 1)
        {
            while (true)
            {
                // The condition is checked before the first wait, so if it already holds the
                // action runs synchronously inside StartCoroutine.
                if (condition.Invoke()) break;
                // This is a scaled WaitForSeconds, unlike the other helpers here, so pausing with
                // timeScale 0 stalls the polling.
                yield return new WaitForSeconds(gap);
            }

            action?.Invoke();
        }

        /// <summary>
        /// Shared yield instructions that callers can yield repeatedly instead of allocating a new
        /// one each time.
        /// </summary>
        public static WaitForSeconds oneSecondWait = new WaitForSeconds(1);
        public static WaitForSeconds halfSecondWait = new WaitForSeconds(0.5f);
        public static WaitForEndOfFrame endOfFrameWait = new WaitForEndOfFrame();
        public static WaitForSeconds twoSecondWait = new WaitForSeconds(2);

        private static IEnumerator ExecuteUntilCoroutine(UnityAction action, Func<bool> condition)
        {
            yield return new WaitUntil(condition);
            // There is no null check here, so action must be non-null; WaitUntil re-tests the
            // condition every frame.
            action.Invoke();
        }

        private static IEnumerator ExecuteUntilCoroutineWidthFrame(UnityAction action, Func<bool> condition,
            float framewidth)
        {
            while (!condition.Invoke()) yield return new WaitForSecondsRealtime(framewidth);
            // Reached once condition returns true; like the gap variant, the action runs
            // immediately if the condition already holds.
            action?.Invoke();
        }

        /// <summary>
        /// 当满足条件时执行
        /// </summary>
        /// <param name="m">M.</param>
        /// <param name="Actdo">执行的方法.</param>
        /// <param name="waitGap">每次执行方法的间隔时长</param>
        /// <param name="condition">条件.</param>
        public static Coroutine ExecuteWhile(this MonoBehaviour m, UnityAction Actdo, float waitGap,
            Func<bool> condition)
        {
            return m.StartCoroutine(ExecuteWhileIE(Actdo, waitGap, condition));
        }

        private static IEnumerator ExecuteWhileIE(UnityAction Actdo, float waitGap, Func<bool> condition)
        {
            // The condition is tested before each call, so a false condition at start means action
            // never runs; e.g. with gap 1 and a condition true for 2.5 s, action runs at 0, 1 and
            // 2.
            while (condition.Invoke())
            {
                Actdo?.Invoke();
                yield return new WaitForSecondsRealtime(waitGap);
            }
        }

        /// <summary>
        /// 开启一个IE   如果上一个IE存在   会立刻终止上一个IE  并开启新的IE
        /// </summary>
        /// <param name="m">MonoBehaviour</param>
        /// <param name="Handler">上一个IE</param>
        /// <param name="IE">下个IE</param>
        public static void StartSingleIE(this MonoBehaviour m, ref Coroutine Handler, IEnumerator IE)
        {
            // The new coroutine starts and runs to its first yield before the old one in Handler
            // is stopped.
            StartSingleCoroutin(m, ref Handler, m.StartCoroutine(IE));
        }


        /// <summary>
        /// 开启一个协程   如果上一个协程存在   会立刻终止上一个协程  并开启新的协程
        /// </summary>
        /// <param name="m">MonoBehaviour</param>
        /// <param name="Handler">上一个协程</param>
        /// <param name="IE">下个协程</param>
        public static void StartSingleCoroutin(this MonoBehaviour m, ref Coroutine Handler, Coroutine IE)
        {
            // The old coroutine is stopped through m, so it must have been started on this same
            // MonoBehaviour; Handler then takes the new value even if it is null.
            if (Handler != null) m.StopCoroutine(Handler);
            Handler = IE;
        }

        /// <summary>
        /// 结束一个IE   如果它存在   会立刻终止它
        /// </summary>
        /// <param name="m">MonoBehaviour.</param>
        /// <param name="Handler">IE Coroutine.</param>
        public static void EndSingleCoroutin(this MonoBehaviour m, ref Coroutine Handler)
        {
            if (Handler != null)
            {
                m.StopCoroutine(Handler);
                // Clearing the reference lets later null checks and StartSingle calls see that
                // nothing is running.
                Handler = null;
            }
        }

        /// <summary>
        /// 延时执行
        /// </summary>
        /// <param name="m">M.</param>
        /// <param name="action">Action.</param>
        /// <param name="seconds">Seconds.</param>
        public static Coroutine ExecuteLater(this MonoBehaviour m, UnityAction action, float seconds)
        {
            return m.StartCoroutine(ExecuteLaterCoroutine(action, seconds));
        }

        private static IEnumerator ExecuteLaterCoroutine(UnityAction action, float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            action?.Invoke();
        }

        /// <summary>
        /// 下一帧执行
        /// </summary>
        /// <param name="m">M.</param>
        /// <param name="action">Action.</param>
        public static Coroutine ExecuteNextFrame(this MonoBehaviour m, UnityAction action)
        {
            return m.StartCoroutine(IENextFrame(() => { action?.Invoke(); }));
        }

        private static IEnumerator IENextFrame(UnityAction action)
        {
            // yield null resumes on the next frame, after that frame's Update.
            yield return null;
            action?.Invoke();
        }
    }
}
