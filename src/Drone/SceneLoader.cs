/*
 * Runs at most one scene transition at a time. Load checks and sets the static isLoading gate,
 * then starts LoadRoutine on the persistent GameManager so the coroutine survives the scene swap.
 * The routine loads the target with LoadSceneAsync and can hold activation until a time measured
 * from the transition start. When progress stops moving it escalates: first it force-releases
 * every recorded operation, then after the timeout it switches synchronously with LoadScene. Each
 * operation it creates goes into outstandingOperations so later transitions and rescues can
 * release leftovers together, and LoadRoutine's finally calls EndLoading to reopen the gate when
 * the routine finishes or throws.
 */
using System.Collections;
using System.Collections.Generic;
using Drone;
using UnityEngine;
using UnityEngine.SceneManagement;
using JALSALOR.Foundation;
namespace Drone
{
    /// <summary>
    /// 加载整个新的场景
    /// </summary>
    public static class SceneLoader
    {
        /// <summary>
        /// The operation of the current transition, set once LoadSceneAsync returns one and cleared
        /// by EndLoading and HardRecover; while it is null, the ignored-request log reports
        /// progress as 0 and BuildDiagnostics prints &lt;null&gt;.
        /// </summary>
        public static AsyncOperation pendingOperation;

        /// <summary>
        /// 当前被按住（allowSceneActivation=false）等待延时放行的异步操作。
        /// </summary>
        public static AsyncOperation heldOperation;

        /// <summary>
        /// 转场过程中创建、尚未完成的全部异步操作，用于统一放行与诊断。
        /// </summary>
        public static List<AsyncOperation> outstandingOperations = new List<AsyncOperation>();

        /// <summary>
        /// 异步转场诊断日志开关。
        /// 真机（鸿蒙）上 Console 看不到 adb logcat 的 Debug 级别，因此需要用肉眼可见的日志来定位卡死环节。
        /// 排查完成后如需静音可置为 false。
        /// </summary>
        public static bool enableDiagnosticLog = true;

        /// <summary>
        /// 转场总超时（秒）。
        /// 异步加载有 90% 的固有停顿点（需要 activate 的步骤是主线程同步工作，进度条会冻住），
        /// 这个时长必须覆盖低端机最慢的那一步，否则会被误判为卡死。
        /// </summary>
        public static float timeoutSeconds = 90f;

        /// <summary>
        /// 进度停滞超过这么久（秒）时，强制放行手里所有被按住的异步操作。
        /// </summary>
        public static float holdReleaseTimeoutSeconds = 60f;

        /// <summary>
        /// 转场截止时间之外额外留出的宽限（秒），超出后新的转场请求会强制重置转场状态。
        /// </summary>
        public static float leaseGraceSeconds = 30f;

        /// <summary>
        /// 进度没有变化但切场景又迟迟不完成时，每隔这么久打印一次诊断快照。
        /// 这是最关键的一条日志：在真机 Console 上就能看到「卡在什么状态上不动」。
        /// </summary>
        public static float stallLogInterval = 3f;

        /// <summary>
        /// ★ 北极星指标：当前转场已持续多久（秒）。
        /// 卡转圈时没有任何日志能区分「真卡死」和「在稳定推进」，
        /// 这个值持续增大 + 目标场景迟迟刷不出来才是真正的症状。
        /// </summary>
        public static float loadingStartRealtime;

        /// <summary>
        /// 本次转场的目标场景名，供诊断输出使用。
        /// </summary>
        public static string loadingSceneName;

        /// <summary>
        /// 当前是否正处在一次转场流程中。
        /// 用于拒绝重入：转场过程里连点按钮、或物理引擎的接触回调连打两枪，都会把流程卡死。
        /// </summary>
        public static bool isLoading;

        /// <summary>
        /// 转场门禁误报次数。
        /// </summary>
        public static int ignoredRequestCount;

        /// <summary>
        /// 本次转场的延时停留时长（秒）。
        /// </summary>
        public static float currentHoldSeconds;

        /// <summary>
        /// 本次转场的截止时间（realtimeSinceStartup）。
        /// </summary>
        public static float loadingDeadlineRealtime;

        /// <summary>
        /// 让异步加载器「亮出」多少比例的进度。
        /// allowSceneActivation==false 时 LoadSceneAsync 的进度被永久封在 0.9，
        /// 订阅 CAC 播完成事件去触发切场景，场景加载却要先等 Unity 准备好 90% 的数据。
        /// 因此需要换算一下：把 90% 视为 1.0，让加载页的表现和正常情况一致。
        /// </summary>
        public const float asyncProgressCap = 0.9f;

        /// <summary>
        /// 转场专用的常驻宿主。
        /// 不能用调用方自己的 MonoBehaviour：转场过程中会执行 SceneManager.LoadScene(Single)，
        /// Single 模式会销毁非 DontDestroyOnLoad 的对象，宿主一死协程就会被 Unity 静默丢弃，
        /// 流程当场断掉（症状：桌面按钮点了没反应、控制面板停止旋转、加载页永不消失）。
        /// </summary>
        private static MonoBehaviour GetHost()
        {
            // Only the manager singleton can serve as host; no fallback object is created here, so
            // without it every transition is refused.
            if (MonoSingleton<GameManager>.isExists && MonoSingleton<GameManager>.Instance != null)
            {
                return MonoSingleton<GameManager>.Instance;
            }

            Debug.LogError("[SceneLoader] GameManager 单例不存在，找不到常驻宿主，转场无法进行。");
            return null;
        }

        /// <summary>
        /// 启动一次场景异步加载。
        /// 重入直接忽略，并把本次请求写入诊断日志而不是静默丢弃，方便在真机上肉眼观察。
        /// </summary>
        public static void Load(string sceneName, LoadingView loadingView = null, float holdSeconds = 0f)
        {
            // 按住时长非法时归零。
            if (float.IsNaN(holdSeconds) || holdSeconds < 0f) holdSeconds = 0f;
            // Time.realtimeSinceStartup 全程正常前进（不受 timeScale 影响），不能依赖 Time.timeScale 判断。
            if (isLoading && Time.realtimeSinceStartup > loadingDeadlineRealtime + leaseGraceSeconds)
            {
                // The deadline already includes one grace period and this check adds a second one:
                // with hold 5 s, timeout 90 s and grace 30 s, a transition started at t=0 gets
                // deadline 125 and is only reset by a request arriving after t=155.
                Debug.LogWarning($"[SceneLoader] 上一次转场（{loadingSceneName}）超时未收尾，强制重置转场状态。");
                // Only the flag is cleared; the earlier coroutine is not stopped here, and this
                // request then proceeds as a new transition.
                isLoading = false;
            }

            if (isLoading)
            {
                // Counts rejected requests for the whole session; nothing in this class resets it.
                ignoredRequestCount++;
                // Progress is shown on the loading-page scale, so a raw 0.45 divided by the 0.9
                // cap prints as 50%.
                Debug.LogWarning($"[SceneLoader] 转场进行中，本次请求被忽略：{sceneName}" +
                                 $"（当前转场：{loadingSceneName}，已持续 {Time.realtimeSinceStartup - loadingStartRealtime:F2}s，" +
                                 $"进度 {(pendingOperation == null ? 0f : pendingOperation.progress / asyncProgressCap):P0}" +
                                 (heldOperation != null ? "，正处在延时停留中" : "") + "，" +
                                 $"累计忽略次数 {ignoredRequestCount}）");
                return;
            }

            // The host is resolved before the gate is set, so a missing manager returns with
            // isLoading still false and a later request can try again.
            MonoBehaviour host = GetHost();
            if (host == null) return;

            // The gate is set synchronously, so a second call in the same frame, such as from a
            // double tap or two contact callbacks, is already rejected.
            isLoading = true;
            loadingSceneName = sceneName;
            loadingStartRealtime = Time.realtimeSinceStartup;

            currentHoldSeconds = holdSeconds;
            // A non-positive timeoutSeconds adds nothing. Example: start 100, hold 5, timeout 90
            // and grace 30 give a deadline of 225.
            loadingDeadlineRealtime = loadingStartRealtime + holdSeconds + (timeoutSeconds > 0f ? timeoutSeconds : 0f) + leaseGraceSeconds;
            if (enableDiagnosticLog && holdSeconds > 0f)
            {
                // 把“按住不放”的意图写进日志。
                Debug.Log($"[SceneLoader] 收到延时转场请求：{sceneName}。" +
                          $"加载到 100% 后会按住到 t≈{holdSeconds:F1}s（相对本次转场开始）再放行；" +
                          $"主动停留期间不会触发停滞/超时兜底，最早 {holdSeconds + Mathf.Max(0f, timeoutSeconds):F0}s 才可能被兜底介入。");
            }

            try
            {
                // StartCoroutine runs the routine up to its first yield before returning, so the
                // cleanup, loading-page setup and the LoadSceneAsync call all happen inside this
                // call.
                host.StartCoroutine(LoadRoutine(sceneName, loadingView, holdSeconds));
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[SceneLoader] 启动转场协程失败（宿主 GameManager 可能已停用或销毁）：{ex}");
                // Reopens the gate so the next request is not rejected as re-entry after a start
                // that never ran.
                EndLoading();
            }
        }

        /// <summary>
        /// 强制放行「当前手里正攥着的异步操作」。
        /// </summary>
        /// <remarks>
        /// 这是在引擎调度层面的硬解冻：不问队列里谁是谁、不问是谁个是谁，
        /// 只要没激活就立刻放行，让加载队列恢复调度。
        /// 作用对象包含：模型正在预加载的目标场景 op、以及更关键的——阻塞在队列最前面、
        /// 永远不会完成的那个“挡路 op”。
        /// </remarks>
        public static int ReleaseAllOutstanding(string reason)
        {
            // Counts only operations switched by this call; the list is not pruned here, so
            // finished entries stay until PruneOutstanding runs.
            int released = 0;
            for (int i = 0; i < outstandingOperations.Count; i++)
            {
                AsyncOperation op = outstandingOperations[i];
                // Null, finished or already released operations are skipped, so calling this again
                // releases nothing new and returns 0.
                if (op == null || op.isDone || op.allowSceneActivation) continue;

                // Setting allowSceneActivation to true lets an operation parked at 0.9 activate
                // and complete.
                op.allowSceneActivation = true;
                released++;

                if (enableDiagnosticLog)
                {
                    Debug.LogWarning($"[SceneLoader] 强制放行一个被按住的异步操作：" +
                                     $"progress={op.progress:F3}, isDone={op.isDone}（原因：{reason}）。");
                }
            }

            // Cleared whether or not anything was released, because the held operation is
            // registered in outstandingOperations before it is held.
            heldOperation = null;
            if (released == 0 && enableDiagnosticLog)
            {
                Debug.LogWarning($"[SceneLoader] 尝试解冻加载队列，但手里没有被按住的异步操作（原因：{reason}）。" +
                                 "若此时进度仍为 0，说明堵点不是 SceneLoader 创建的 op。");
            }
            return released;
        }

        /// <summary>
        /// 打印当前 SceneManager 里「实际加载着的场景」清单。
        /// </summary>
        /// <remarks>
        /// 这是现在最关键的一份证物：它直指卡死根因的真相。
        /// 如果引擎里同名的目标场景同时出现了两份（或更多），就等于铁证
        /// 「上一次加载残留了一个未完成的异步操作永久卡住了队列」。
        /// </remarks>
        public static string BuildLoadedSceneList()
        {
            int sceneCount = SceneManager.sceneCount;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append($"  · 已加载场景清单（sceneCount={sceneCount}）：");

            int realSceneCount = 0;
            int duplicateTargetCount = 0;
            string duplicateNames = "";

            for (int i = 0; i < sceneCount; i++)
            {
                Scene s = SceneManager.GetSceneAt(i);
                string name = s.name;
                sb.Append($"\n      [{i}] {name}  buildIndex={s.buildIndex}  isLoaded={s.isLoaded}  rootCount={s.rootCount}  isValid={s.IsValid()}");

                // DontDestroyOnLoad 是引擎自建的容器场景，不是加载队列的一部分，单独统计。
                if (name == "DontDestroyOnLoad") continue;
                // Every listed scene except the one named DontDestroyOnLoad counts as a real
                // scene.
                realSceneCount++;

                // Counts every entry named like the target, even a single one; a count of 0
                // triggers the not-scheduled hint further down.
                if (!string.IsNullOrEmpty(loadingSceneName) && name == loadingSceneName) duplicateTargetCount++;
                // Each scene is compared with all earlier indices and a name is recorded at most
                // once; for scenes Main, Level, Level the result is "Level", found when i reaches
                // 2.
                for (int j = 0; j < i; j++)
                {
                    if (SceneManager.GetSceneAt(j).name == name && duplicateNames.IndexOf(name) < 0)
                    {
                        duplicateNames = duplicateNames.Length == 0 ? name : duplicateNames + ", " + name;
                    }
                }
            }

            sb.Append($"\n  · 判定提示：真实场景数（不含 DontDestroyOnLoad）= {realSceneCount}");
            if (duplicateTargetCount == 0)
            {
                sb.Append($"\n      → 目标场景 {loadingSceneName} 完全不在场景列表中：说明本次加载【根本没被引擎调度】" +
                          $"—— 队列前方存在一个永远不完成的 AsyncOperation。");
            }
            if (!string.IsNullOrEmpty(duplicateNames))
            {
                sb.Append($"\n      → 发现同名场景重复：{duplicateNames} —— 典型的「上一次加载没走完、有 op 泄漏卡住队列」特征。");
            }

            return sb.ToString();
        }

        /// <summary>
        /// 收集一次完整的诊断快照。
        /// 只读信息，不改变任何状态，可以在转场过程中随时调用。
        /// </summary>
        public static string BuildDiagnostics()
        {
            Scene active = SceneManager.GetActiveScene();
            AsyncOperation op = pendingOperation;
            string opInfo = op == null ? "<null>" : $"progress={op.progress:F3}, isDone={op.isDone}, allowSceneActivation={op.allowSceneActivation}";

            // CanStreamedLevelBeLoaded is only queried for a non-empty name; otherwise false is
            // reported.
            bool targetLoadable = !string.IsNullOrEmpty(loadingSceneName) && Application.CanStreamedLevelBeLoaded(loadingSceneName);

            // Elapsed time is printed as 0 when no transition is running.
            return $"  · 目标场景：{(string.IsNullOrEmpty(loadingSceneName) ? "<无>" : loadingSceneName)}\n" +
                   $"  · 转场中：{isLoading}，已持续 {(isLoading ? Time.realtimeSinceStartup - loadingStartRealtime : 0f):F1}s\n" +
                   $"  · 挂起的异步操作：{opInfo}\n" +
                   $"  · 手里攥着的未完成 op：{BuildOutstandingList()}\n" +
                   $"  · 被按住的 op：{(heldOperation == null ? "<无>" : $"progress={heldOperation.progress:F3}")}\n" +
                   $"  · 本次延时停留：{(currentHoldSeconds <= 0f ? "<无>" : $"{currentHoldSeconds:F1}s（主动停留期间不计停滞/超时）")}\n" +
                   $"  · Time.timeScale：{Time.timeScale}，Time.realtimeSinceStartup：{Time.realtimeSinceStartup:F1}s\n" +
                   $"  · 当前活动场景：{active.name}（buildIndex={active.buildIndex}, isLoaded={active.isLoaded}, isValid={active.IsValid()}）\n" +
                   $"  · Build Settings 场景数 sceneCountInBuildSettings：{SceneManager.sceneCountInBuildSettings}，" +
                   $"backgroundLoadingPriority：{Application.backgroundLoadingPriority}，runInBackground：{Application.runInBackground}\n" +
                   $"  · 目标场景能否被加载：{targetLoadable}（注意：Editor 内该 API 恒为 false，只有真机日志里的值才有意义）\n" +
                   BuildLoadedSceneList();
        }

        /// <summary>
        /// Drops null and finished operations so the list holds only ones that might still need
        /// releasing, and forgets the held operation once it is done.
        /// </summary>
        private static void PruneOutstanding()
        {
            // Walks backwards so RemoveAt does not shift an unvisited element into the current
            // index.
            for (int i = outstandingOperations.Count - 1; i >= 0; i--)
            {
                AsyncOperation op = outstandingOperations[i];
                if (op == null || op.isDone) outstandingOperations.RemoveAt(i);
            }

            if (heldOperation != null && heldOperation.isDone)
            {
                heldOperation = null;
            }
        }

        /// <summary>可变形态的逐项清单，写日志时用。</summary>
        public static string BuildOutstandingList()
        {
            // With one entry the result reads "1 个" followed by a line such as "[0]
            // progress=0.900, isDone=False, allowSceneActivation=False".
            if (outstandingOperations.Count == 0) return "0 个";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append($"{outstandingOperations.Count} 个");
            for (int i = 0; i < outstandingOperations.Count; i++)
            {
                AsyncOperation op = outstandingOperations[i];
                if (op == null)
                {
                    sb.Append($"\n      [{i}] <已被销毁>");
                }
                else
                {
                    sb.Append($"\n      [{i}] progress={op.progress:F3}, isDone={op.isDone}, allowSceneActivation={op.allowSceneActivation}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drives the inner enumerator by hand so the finally runs EndLoading when the routine ends
        /// normally, leaves early or throws while advancing; EndLoading only resets fields, so
        /// running it after the inner routine already did changes nothing further.
        /// </summary>
        private static IEnumerator LoadRoutine(string sceneName, LoadingView loadingView, float holdSeconds)
        {
            IEnumerator inner = LoadRoutineInternal(sceneName, loadingView, holdSeconds);
            try
            {
                while (inner.MoveNext()) yield return inner.Current;
            }
            finally
            {
                EndLoading();
            }
        }

        private static IEnumerator LoadRoutineInternal(string sceneName, LoadingView loadingView, float holdSeconds)
        {
            // Local start time; the stall, hold and timeout checks below measure from here, not
            // from loadingStartRealtime.
            float startRealtime = Time.realtimeSinceStartup;

            // Leftovers from earlier transitions are pruned and then released, so they can finish
            // instead of holding up the new load.
            PruneOutstanding();
            ReleaseAllOutstanding("本次转场开始前的残留 op");

            // Checked after the cleanup but before the loading view is shown, so CloseLoading here
            // only hides it.
            if (string.IsNullOrEmpty(sceneName))
            {
                Debug.LogError("[SceneLoader] 目标场景名为空，转场中止。请检查调用方传入的场景名（例如 GameManager.Instance.mainSceneName）。");
                CloseLoading(loadingView);
                EndLoading();
                yield break;
            }

            if (loadingView != null)
            {
                // Reset before showing so the page does not open on the previous transition's
                // value.
                loadingView.ResetProgress();
                loadingView.Show(true, null);
            }
            else if (enableDiagnosticLog)
            {
                Debug.LogWarning($"[SceneLoader] 转场 {sceneName} 时未绑定 LoadingView，加载过程将没有界面反馈（不影响加载本身）。");
            }

            if (enableDiagnosticLog)
            {
                Debug.Log($"[SceneLoader] 开始转场：{sceneName}\n{BuildDiagnostics()}");
            }

            AsyncOperation operation;
            try
            {
                // Called with the default mode, which replaces the currently loaded scenes.
                operation = SceneManager.LoadSceneAsync(sceneName);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[SceneLoader] LoadSceneAsync(\"{sceneName}\") 抛出异常：{ex}");
                CloseLoading(loadingView);
                EndLoading();
                yield break;
            }

            // LoadSceneAsync 返回 null 最常见的原因就是该场景没有被加进 Build Settings
            // （或者加进去了但没有勾选 enabled）。这类错误 Unity 不会报任何异常，属于静默失败。
            if (operation == null)
            {
                Debug.LogError($"[SceneLoader] LoadSceneAsync(\"{sceneName}\") 返回 null。" +
                               $"最常见原因是该场景没有加入 Build Settings，或加进去了但没勾选（enabled）。" +
                               $"当前 Build Settings 场景数：{SceneManager.sceneCountInBuildSettings}。" +
                               $"能否被加载：{Application.CanStreamedLevelBeLoaded(sceneName)}");
                // Each early exit closes the view and ends the transition itself; LoadRoutine's
                // finally repeats EndLoading.
                CloseLoading(loadingView);
                EndLoading();
                yield break;
            }

            // Registered before any hold so ReleaseAllOutstanding can always reach it, including
            // from a later transition.
            pendingOperation = operation;
            outstandingOperations.Add(operation);

            // ── 延时转场机制 ──
            bool holdEnabled = holdSeconds > 0f;
            if (holdEnabled)
            {
                // A held operation stops at progress 0.9 until it is released below, by the stall
                // rescue or by a hard recovery.
                operation.allowSceneActivation = false;
                heldOperation = operation;
                if (enableDiagnosticLog)
                {
                    Debug.Log($"[SceneLoader] {sceneName} 已按住（allowSceneActivation=false），" +
                              $"等它加载到 100% 后停留 {holdSeconds:F2}s 再放行。");
                }
            }

            // Starting at -1 makes the first frame count as a change, which pushes the initial
            // value to the view and restarts the stall clock.
            float lastProgress = -1f;
            float lastProgressRealtime = startRealtime;
            float nextStallLogRealtime = startRealtime + stallLogInterval;

            float lastFrameRealtime = startRealtime;
            // Seconds spent in the active hold, subtracted from the elapsed time before the
            // timeout check.
            float exemptSeconds = 0f;
            bool holdStarted = false;
            // The release time is absolute from the routine's start: with a 3 s hold, a load that
            // reaches 0.9 at 1 s waits until 3 s, while one that reaches 0.9 at 5 s is released on
            // that same frame.
            float holdDeadline = holdSeconds > 0f ? startRealtime + holdSeconds : 0f;
            bool stallRescueTried = false;
            bool hardRecovered = false;
            
            while (!operation.isDone)
            {
                float now = Time.realtimeSinceStartup;
                // Frame time in real seconds, used only to accumulate exemptSeconds.
                float frameDelta = now - lastFrameRealtime;
                lastFrameRealtime = now;

                // Rescales to the page: raw 0.45 shows as 0.5 and 0.9 shows as 1.
                float displayProgress = Mathf.Clamp01(operation.progress / asyncProgressCap);
                if (!Mathf.Approximately(displayProgress, lastProgress))
                {
                    lastProgress = displayProgress;
                    lastProgressRealtime = now;
                    nextStallLogRealtime = now + stallLogInterval;
                    // Any change re-arms the one-shot stall rescue for the next stall.
                    stallRescueTried = false;
                    if (loadingView != null) loadingView.SetProgress(displayProgress);
                }

                if (holdEnabled)
                {
                    // Unity AsyncOperation 须等 progress>=0.9 后才会响应 allowSceneActivation 的放行指令，
                    // 因此必须把「进度表现为 100%」与「真正放行切场」分开：
                    //   1. 一旦真实进度已到 100%：把加载页顶成 100%（视觉结算）；
                    //   2. 清零「卡住计时起点」—— 此后的等待属于主动停留，不再算「进度卡死」；
                    //   3. 到达计划放行时间才真正放行。
                    if (!holdStarted && operation.progress >= asyncProgressCap)
                    {
                        holdStarted = true;
                        if (loadingView != null) loadingView.SetProgress(1f);
                        // Restarts the stall clock so loading time before reaching 0.9 does not
                        // count against the hold.
                        lastProgressRealtime = now;
                        nextStallLogRealtime = now + stallLogInterval;
                        if (enableDiagnosticLog)
                        {
                            Debug.Log($"[SceneLoader] {sceneName} 已加载到 100%，" +
                                      $"停留到 t={holdDeadline - startRealtime:F2}s（相对转场开始）后放行。");
                        }
                    }
                    // Can fire on the same frame as the block above when the load reaches 0.9
                    // after the planned release time.
                    if (holdStarted && now >= holdDeadline)
                    {
                        // From here on the hold block is skipped, and frames fall through to the
                        // stall and timeout checks while the scene activates.
                        holdEnabled = false;
                        operation.allowSceneActivation = true;
                        heldOperation = null;
                        if (enableDiagnosticLog) Debug.Log($"[SceneLoader] {sceneName} 停留结束，已放行切场景。");
                    }
                    if (holdEnabled && holdStarted && now < holdDeadline)
                    {
                        // Only frames between reaching 0.9 and the release time are exempt; before
                        // reaching 0.9 a held load faces the stall and timeout checks like any
                        // other.
                        exemptSeconds += frameDelta;
                        // 停留期间进度本就不再变化；抬高日志触发点，避免把「主动等待」误记成「进度停滞」。
                        nextStallLogRealtime = now + stallLogInterval;
                        yield return null;
                        continue;
                    }
                }

                // Time since the displayed progress last changed or the stall clock was last
                // restarted.
                float stalledFor = now - lastProgressRealtime;

                // Throttled to one snapshot per stallLogInterval; with the default 3 s, a stall
                // that began at t=0 logs at about 3, 6 and 9 s.
                if (enableDiagnosticLog && stalledFor >= stallLogInterval && now >= nextStallLogRealtime)
                {
                    nextStallLogRealtime = now + stallLogInterval;
                    Debug.LogWarning($"[SceneLoader] 进度停滞 {stalledFor:F1}s。\n{BuildDiagnostics()}");
                }

                // Rescue ① runs once per stall and is off when holdReleaseTimeoutSeconds is not
                // positive; with the default 60 s it fires after a full minute without a progress
                // change.
                if (!stallRescueTried && holdReleaseTimeoutSeconds > 0f && stalledFor >= holdReleaseTimeoutSeconds)
                {
                    stallRescueTried = true;
                    // Ends any pending hold, since ReleaseAllOutstanding also releases the held
                    // operation.
                    if (holdEnabled) holdEnabled = false;
                    Debug.LogError($"[SceneLoader] 转场 {sceneName} 停滞 {stalledFor:F1}s" +
                                   $"（阈值 {holdReleaseTimeoutSeconds:F0}s），触发兜底①：强制放行手里所有被按住的异步操作。\n{BuildDiagnostics()}");
                    ReleaseAllOutstanding($"停滞超过 {holdReleaseTimeoutSeconds:F0}s");
                    yield return null;
                    continue;
                }

                // Example: with timeout 90 s and 6 s of exempt hold time, the hard switch happens
                // only after about 96 s of wall time.
                float effectiveElapsed = (now - startRealtime) - exemptSeconds;
                if (timeoutSeconds > 0f && effectiveElapsed > timeoutSeconds)
                {
                    Debug.LogError($"[SceneLoader] 转场 {sceneName} 有效耗时 {effectiveElapsed:F0}s" +
                                   $"（已扣除主动停留 {exemptSeconds:F0}s），超过上限 {timeoutSeconds:F0}s，" +
                                   "触发兜底②：同步 LoadScene 硬切（会把队列里所有待处理的异步操作一并顶掉）。\n" + BuildDiagnostics());
                    // HardRecover closes the view and clears the operation bookkeeping; break then
                    // leaves the loop so the code after it can end the transition.
                    HardRecover(sceneName, loadingView);
                    hardRecovered = true;
                    break;
                }

                yield return null;
            }

            if (hardRecovered)
            {
                EndLoading();
                yield break;
            }

            // 正常放行路径：progress 将停在 0.9，只有放行后再等 2 秒。
            if (!operation.isDone)
            {
                ReleaseAllOutstanding("转场收尾前的最后一次放行");
                // Waits at most 2 real seconds after the final release, then judges the result
                // whatever state the operation is in.
                float rescueDeadline = Time.realtimeSinceStartup + 2f;
                while (!operation.isDone && Time.realtimeSinceStartup < rescueDeadline)
                {
                    yield return null;
                }
            }

            // 收尾阶段还要把转场标志清掉，否则一次收尾意外会让后续所有转场永久失效。
            bool loadSucceeded = operation.isDone &&
                                 string.Equals(SceneManager.GetActiveScene().name, sceneName, System.StringComparison.Ordinal);

            // Success needs both a finished operation and an active scene with exactly the
            // requested name; both branches close the loading view so it cannot stay on screen.
            if (loadSucceeded)
            {
                CloseLoading(loadingView);
                if (enableDiagnosticLog)
                {
                    Debug.Log($"[SceneLoader] 转场完成：{sceneName}，耗时 {Time.realtimeSinceStartup - startRealtime:F2}s。");
                }
            }
            else
            {
                Debug.LogError($"[SceneLoader] 转场未生效！请求场景：{sceneName}，当前活动场景：{SceneManager.GetActiveScene().name}，" +
                               $"operation.isDone={operation.isDone}，operation.progress={operation.progress:F3}，" +
                               $"allowSceneActivation={operation.allowSceneActivation}。\n" +
                               $"{BuildDiagnostics()}\n" +
                               "加载页将被关闭，避免永久遮挡界面。");
                CloseLoading(loadingView);
            }

            EndLoading();
        }

        /// <summary>兜底②：同步硬切。会顶掉队列里所有待处理的异步操作。</summary>
        private static void HardRecover(string sceneName, LoadingView loadingView)
        {
            // Releases held operations first, then swaps synchronously with LoadScene in its
            // default single mode.
            ReleaseAllOutstanding("兜底② 硬切前的最后一次放行");
            try
            {
                SceneManager.LoadScene(sceneName);
                Debug.LogWarning($"[SceneLoader] 兜底② 已同步硬切到 {sceneName}，实际活动场景：{SceneManager.GetActiveScene().name}。");
            }
            catch (System.Exception ex)
            {
                // A failed synchronous load is only logged; the bookkeeping below is still cleared
                // and the caller still ends the transition.
                Debug.LogError($"[SceneLoader] 兜底② 同步加载 {sceneName} 也失败了：{ex}");
            }
            // Forgets every recorded operation, including ones that have not finished.
            outstandingOperations.Clear();
            heldOperation = null;
            pendingOperation = null;
            CloseLoading(loadingView);
        }

        private static void CloseLoading(LoadingView loadingView)
        {
            // A null view is accepted for transitions started without a loading page.
            if (loadingView == null) return;
            loadingView.Show(false, null);
        }

        /// <summary>转场生命周期的统一收尾点。</summary>
        private static void EndLoading()
        {
            // Pruning keeps unfinished operations in the list so the next transition can release
            // them; heldOperation is left alone unless it is already done.
            PruneOutstanding();
            pendingOperation = null;
            loadingSceneName = null;
            isLoading = false;
        }
    }
}
