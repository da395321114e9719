/*
 * Keeps finished exam attempts in a local repository and pushes them to a backend keyed by machine
 * code, then pulls remote history and totals back. `ConfigureBinding` and `ConfigureServer` must
 * run before saving or syncing, because every path checks the bound codes and the address. A sync
 * is a coroutine whose handle in `syncCoroutine` also acts as the busy flag. It uploads pending
 * attempts in batches with backoff retries, marks the acknowledged IDs as synced, then downloads
 * remote attempts the repository lacks. Statistics requests wait for any running sync, run their
 * own sync and query remote totals, falling back to local totals when offline or on failure.
 * `LastError` is shared state: the sync steps write it, and their callers read it to decide the
 * outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DroneUI.QuestionBank
{
    /// <summary>
    /// 协调考核历史的本地存储与后端同步。
    /// </summary>
    public sealed class EvrenoExamHistoryCoordinator : MonoBehaviour
    {
        /// <summary>查询界面未提交服务器地址时使用的默认地址。</summary>
        public const string DefaultStatisticsServerBaseUrl = "http://localhost:8180";

        /// <summary>
        /// Passed as the limit to `GetPending`, so each upload call sends at most this many
        /// attempts.
        /// </summary>
        [Header("Synchronization")]
        [SerializeField, Range(1, 20)]
        [Tooltip("每次上传的待同步考核场次数。后端上限为 20。")]
        private int syncBatchSize = 20;

        [SerializeField]
        [Tooltip("组件启用且绑定信息完整时自动尝试同步。")]
        private bool syncOnEnable = true;

        /// <summary>
        /// Each batch gets `uploadRetryCount + 1` upload attempts in total; the default of 2 allows
        /// 3.
        /// </summary>
        [SerializeField, Range(0, 5)]
        [Tooltip("上传失败后的自动重试次数。每次重试前采用指数退避等待。")]
        private int uploadRetryCount = 2;

        /// <summary>
        /// With a value of 1, the wait is 1 s before the first retry and 2 s before the second.
        /// </summary>
        [SerializeField, Min(0.1f)]
        [Tooltip("上传失败后的首次重试等待秒数，后续每次翻倍。")]
        private float retryBaseDelaySeconds = 1f;

        [SerializeField, Range(1, 100)]
        [Tooltip("拉取远端考核历史时的分页大小。")]
        private int historyPageSize = 50;

        /// <summary>
        /// The binding and address fields are not serialized by Unity, so they start empty and are
        /// set only through `ConfigureBinding` and `ConfigureServer`.
        /// </summary>
        [NonSerialized] private string activeCode;
        [NonSerialized] private string machineCode;
        [NonSerialized] private string deviceType;
        [NonSerialized] private string deviceName;
        [NonSerialized] private string serverBaseUrl;
        /// <summary>
        /// Created on first use through `Repository`; read it through that property, not directly.
        /// </summary>
        private EvrenoExamHistoryRepository repository;
        /// <summary>
        /// Cached for `serverBaseUrl`. `ConfigureServer` clears it so the next sync builds a client
        /// for the new address.
        /// </summary>
        private EvrenoExamHistoryClient client;
        /// <summary>
        /// Non-null while a sync coroutine runs; other coroutines yield on it to wait for that
        /// sync.
        /// </summary>
        private Coroutine syncCoroutine;
        /// <summary>
        /// `default` means no start was recorded; `TrySaveCompleted` then uses the completion time
        /// as the start.
        /// </summary>
        private DateTime assessmentStartedUtc;

        /// <summary>当前绑定的 EVRENO 激活码。</summary>
        public string ActiveCode => activeCode ?? string.Empty;

        /// <summary>当前绑定的机器码。</summary>
        public string MachineCode => machineCode ?? string.Empty;

        /// <summary>当前主控设备类型。</summary>
        public string DeviceType => deviceType ?? string.Empty;

        /// <summary>当前主控设备主机名。</summary>
        public string DeviceName => deviceName ?? string.Empty;

        /// <summary>当前后端地址，不包含末尾斜杠。</summary>
        public string ServerBaseUrl => serverBaseUrl ?? string.Empty;

        /// <summary>激活码和机器码是否已配置。</summary>
        public bool IsBindingConfigured =>
            !string.IsNullOrWhiteSpace(activeCode) &&
            !string.IsNullOrWhiteSpace(machineCode);

        /// <summary>
        /// Creates the repository with a null argument on first access.
        /// </summary>
        private EvrenoExamHistoryRepository Repository => repository ??= new EvrenoExamHistoryRepository(null);

        /// <summary>
        /// Includes attempts from every active code, not only the bound one.
        /// </summary>
        public IReadOnlyList<EvrenoExamAttemptRecord> LocalAttempts => Repository.Attempts;
        /// <summary>
        /// Written by save, sync, download and statistics code; each sync run clears it first, so a
        /// non-empty value after a run means that run failed.
        /// </summary>
        public string LastError { get; private set; }
        public bool LastStatisticsUsedLocalFallback { get; private set; }
        public bool IsSyncing => syncCoroutine != null;

        /// <summary>
        /// 返回当前激活码下的本地考核记录，按完成时间倒序排列。
        /// 若没有本机记录，则视为没有考核记录并返回空列表。
        /// </summary>
        public IReadOnlyList<EvrenoExamAttemptRecord> CurrentCodeAttempts =>
            Repository.Attempts
                .Where(item => string.Equals(item.activeCode, activeCode, StringComparison.Ordinal))
                .OrderByDescending(item => item.completedTime, StringComparer.Ordinal)
                .ToArray();

        /// <summary>
        /// 读取当前绑定激活码的本地考核统计。
        /// </summary>
        /// <returns>包含通过数、完成数和通过率的统计记录。</returns>
        public EvrenoExamStatisticsRecord GetLocalStatistics()
        {
            // If no binding is set, `activeCode` may be null here.
            return Repository.GetStatistics(activeCode);
        }

        /// <summary>考核记录变化时触发。</summary>
        public event Action HistoryChanged;
        /// <summary>同步失败时触发。</summary>
        public event Action<string> SynchronizationFailed;

        private void OnEnable()
        {
            // An automatic sync on enable only happens if the binding and server were configured
            // before this component was enabled.
            EvrenoBankLog.Info("历史协调器", $"组件已启用：启用时同步={syncOnEnable}，绑定已配置={IsBindingConfigured}，服务器地址={EvrenoBankLog.Value(serverBaseUrl)}，{EvrenoBankLog.Identity(activeCode, machineCode)}", this);
            if (syncOnEnable && IsBindingConfigured && !string.IsNullOrWhiteSpace(serverBaseUrl))
            {
                StartSynchronization();
            }
        }

        private void OnDisable()
        {
            // Unity stops this component's coroutines when its GameObject is deactivated (not when
            // only the component is disabled), so the handle is dropped to let a later enable start
            // a new sync.
            if (!gameObject.activeInHierarchy) syncCoroutine = null;
        }

        /// <summary>设置本次考核使用的 EVRENO 绑定信息。</summary>
        public void ConfigureBinding(string newActiveCode, string newMachineCode, string newDeviceType, string newDeviceName)
        {
            // Trimming and turning null into empty keeps the ordinal comparisons in
            // `CurrentCodeAttempts` consistent, and whitespace-only codes leave
            // `IsBindingConfigured` false.
            activeCode = (newActiveCode ?? string.Empty).Trim();
            machineCode = (newMachineCode ?? string.Empty).Trim();
            deviceType = (newDeviceType ?? string.Empty).Trim();
            deviceName = (newDeviceName ?? string.Empty).Trim();
            EvrenoBankLog.Info("历史协调器", $"绑定信息已配置：{EvrenoBankLog.Identity(activeCode, machineCode)}，设备类型={EvrenoBankLog.Value(deviceType)}，设备名称={EvrenoBankLog.Value(deviceName)}", this);
        }

        /// <summary>设置考核历史服务器地址。</summary>
        public void ConfigureServer(string newServerBaseUrl)
        {
            serverBaseUrl = (newServerBaseUrl ?? string.Empty).Trim().TrimEnd('/');
            client = null;
            EvrenoBankLog.Info("历史协调器", $"服务器已配置：服务器地址={EvrenoBankLog.Value(serverBaseUrl)}", this);
        }

        /// <summary>记录一次新考核开始时间。</summary>
        public void NotifyAssessmentStarted()
        {
            assessmentStartedUtc = DateTime.UtcNow;
            EvrenoBankLog.Info("历史协调器", $"考核已开始：{EvrenoBankLog.Identity(activeCode, machineCode)}", this);
        }

        /// <summary>
        /// 保存已结算的考核结果。
        /// </summary>
        /// <param name="result">考核结果。</param>
        /// <param name="questionBank">题库仓库。</param>
        /// <param name="error">失败原因。</param>
        /// <returns>true 表示保存成功。</returns>
        public bool TrySaveCompleted(
            PracticeResult result,
            QuestionBankRepository questionBank,
            out string error)
        {
            error = string.Empty;
            if (!IsBindingConfigured)
            {
                error = "CAAC绑定信息未配置，考核历史未保存";
                EvrenoBankLog.Warning("考核历史", $"跳过保存：错误={error}，{EvrenoBankLog.Identity(activeCode, machineCode)}", this);
                return false;
            }

            try
            {
                var completedAt = DateTime.UtcNow;
                // If `NotifyAssessmentStarted` was not called, the saved start equals the
                // completion time, giving a zero duration.
                var startedAt = assessmentStartedUtc == default ? completedAt : assessmentStartedUtc;
                Repository.SaveCompleted(
                    result,
                    questionBank,
                    activeCode,
                    machineCode,
                    deviceType,
                    deviceName,
                    startedAt,
                    completedAt);
                // Reset after a successful save so the next attempt cannot reuse this start time.
                assessmentStartedUtc = default;
                HistoryChanged?.Invoke();
                EvrenoBankLog.Info("考核历史", $"保存完成：{EvrenoBankLog.Identity(activeCode, machineCode)}，本地记录数={Repository.Attempts.Count}", this);
                return true;
            }
            catch (Exception exception)
            {
                // A repository exception is reported through both the out parameter and
                // `LastError`.
                error = exception.Message;
                LastError = error;
                EvrenoBankLog.Error("考核历史", $"保存失败：错误={error}，异常={exception}", this);
                return false;
            }
        }

        /// <summary>启动协程，将待同步考核历史提交到后端。</summary>
        public void StartSynchronization()
        {
            // Refuses to start a second concurrent sync, and refuses to start without a binding or
            // an address.
            if (syncCoroutine != null ||
                !IsBindingConfigured ||
                string.IsNullOrWhiteSpace(serverBaseUrl))
            {
                EvrenoBankLog.Warning("历史同步", $"跳过启动：正在同步={syncCoroutine != null}，绑定已配置={IsBindingConfigured}，服务器地址={EvrenoBankLog.Value(serverBaseUrl)}，{EvrenoBankLog.Identity(activeCode, machineCode)}", this);
                return;
            }

            client ??= new EvrenoExamHistoryClient(serverBaseUrl);
            EvrenoBankLog.Info("历史同步", $"同步已开始：服务器地址={serverBaseUrl}，批次大小={syncBatchSize}，重试次数={uploadRetryCount}，{EvrenoBankLog.Identity(activeCode, machineCode)}", this);
            // The parameterless `SynchronizePending` clears this handle itself when it finishes.
            syncCoroutine = StartCoroutine(SynchronizePending());
        }

        /// <summary>
        /// 立即同步待同步考核历史，完成后报告是否仍有待同步记录。
        /// </summary>
        public IEnumerator SynchronizeNow(Action<bool, string> completed)
        {
            if (!IsBindingConfigured)
            {
                completed?.Invoke(false, "CAAC绑定信息未配置，成绩已保存在本机");
                yield break;
            }

            if (string.IsNullOrWhiteSpace(serverBaseUrl))
            {
                completed?.Invoke(false, "未配置后端地址，成绩已保存在本机并等待同步");
                yield break;
            }

            // Waits for any running sync first. A new run then starts, so attempts saved after the
            // earlier run began are also uploaded.
            if (syncCoroutine != null)
            {
                yield return syncCoroutine;
            }

            StartSynchronization();
            if (syncCoroutine != null)
            {
                yield return syncCoroutine;
            }

            // Checks with a limit of 1 whether any pending attempt remains; none left means
            // success. Otherwise the last error is reported, or a generic message if none was set.
            var hasPending = Repository.GetPending(
                activeCode,
                machineCode,
                1).Count > 0;
            var failureMessage = hasPending
                ? string.IsNullOrWhiteSpace(LastError)
                    ? "成绩同步未完成，已保存在本机等待重试"
                    : LastError
                : string.Empty;
            completed?.Invoke(!hasPending, failureMessage);
        }

        /// <summary>
        /// 同步后向远端请求当前机器码的考核汇总。
        /// </summary>
        public void RequestStatistics(
            Action<EvrenoExamStatisticsRecord> success,
            Action<string> failure)
        {
            // Uses the currently bound codes and address.
            RequestStatistics(activeCode, machineCode, serverBaseUrl, success, failure);
        }

        public void RequestStatistics(
            string requestedActiveCode,
            string requestedMachineCode,
            string requestedServerBaseUrl,
            Action<EvrenoExamStatisticsRecord> success,
            Action<string> failure)
        {
            // Both outcome fields are reset per request, so they describe only this request.
            LastError = string.Empty;
            LastStatisticsUsedLocalFallback = false;
            EvrenoBankLog.Info("考核汇总", $"收到查询请求：{EvrenoBankLog.Identity(requestedActiveCode, requestedMachineCode)}，服务器地址={EvrenoBankLog.Value(requestedServerBaseUrl)}，网络状态={Application.internetReachability}", this);

            var currentActiveCode = (requestedActiveCode ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(currentActiveCode))
            {
                LastError = "CAAC激活码不能为空";
                failure?.Invoke(LastError);
                EvrenoBankLog.Warning("考核汇总", $"查询被拒绝：错误={LastError}", this);
                return;
            }

            // The offline check comes before the machine-code check, so an offline request with
            // only an active code still gets local totals. Both `success` and `failure` are
            // invoked in that case.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                LastError = "当前未联网，已使用本地考核汇总";
                LastStatisticsUsedLocalFallback = true;
                success?.Invoke(Repository.GetStatistics(currentActiveCode));
                failure?.Invoke(LastError);
                EvrenoBankLog.Warning("考核汇总", $"未联网，已回退本地汇总：{EvrenoBankLog.Identity(currentActiveCode, requestedMachineCode)}，本地汇总={FormatStatistics(Repository.GetStatistics(currentActiveCode))}", this);
                return;
            }

            var currentMachineCode = (requestedMachineCode ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(currentMachineCode))
            {
                LastError = "CAAC机器码不能为空";
                failure?.Invoke(LastError);
                EvrenoBankLog.Warning("考核汇总", $"查询被拒绝：错误={LastError}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
                return;
            }

            // A blank address falls back to `DefaultStatisticsServerBaseUrl`.
            var queryBaseUrl = ResolveStatisticsServerBaseUrl(requestedServerBaseUrl);
            // Only absolute http or https addresses are accepted. For example, "localhost:8180" is
            // rejected because its scheme parses as "localhost".
            if (!Uri.TryCreate(queryBaseUrl, UriKind.Absolute, out var queryUri) ||
                (queryUri.Scheme != Uri.UriSchemeHttp && queryUri.Scheme != Uri.UriSchemeHttps))
            {
                LastError = "CAAC后端地址无效";
                failure?.Invoke(LastError);
                EvrenoBankLog.Warning("考核汇总", $"查询被拒绝：错误={LastError}，服务器地址={queryBaseUrl}", this);
                return;
            }

            // The cached client is reused only when the query address equals the configured one,
            // ignoring case. Any other address gets a fresh client that is not cached.
            var statisticsClient = string.Equals(
                queryBaseUrl,
                serverBaseUrl,
                StringComparison.OrdinalIgnoreCase)
                ? client ??= new EvrenoExamHistoryClient(queryBaseUrl)
                : new EvrenoExamHistoryClient(queryBaseUrl);
            // The handle is not stored here; `SynchronizeAndRequestStatistics` publishes its own
            // inner sync handle.
            StartCoroutine(SynchronizeAndRequestStatistics(
                statisticsClient,
                currentActiveCode,
                currentMachineCode,
                success,
                failure));
            EvrenoBankLog.Info("考核汇总", $"联网查询流程已开始：服务器地址={queryBaseUrl}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
        }

        /// <summary>
        /// 在取消激活前将考核历史同步到后端。
        /// </summary>
        public IEnumerator SynchronizeBeforeDeactivation(
            Action<bool, string> completed)
        {
            // With no binding, the result is success with an empty message, so deactivation is not
            // blocked.
            if (!IsBindingConfigured)
            {
                completed?.Invoke(true, string.Empty);
                yield break;
            }

            // Unlike `SynchronizeNow`, a missing address here returns a message specific to
            // deactivation.
            if (string.IsNullOrWhiteSpace(serverBaseUrl))
            {
                completed?.Invoke(
                    false,
                    "未配置后端地址，无法在取消激活前同步考核历史");
                yield break;
            }

            // Runs `SynchronizeNow` as a nested coroutine and passes `completed` through
            // unchanged.
            yield return SynchronizeNow(completed);
        }

        public static string ResolveStatisticsServerBaseUrl(
            string requestedServerBaseUrl)
        {
            // Trims the address and removes trailing slashes exactly as `ConfigureServer` does, so
            // equal addresses compare equal in `RequestStatistics`.
            return string.IsNullOrWhiteSpace(requestedServerBaseUrl)
                ? DefaultStatisticsServerBaseUrl
                : requestedServerBaseUrl.Trim().TrimEnd('/');
        }

        private IEnumerator SynchronizePending()
        {
            // Cleared first so the checks below see only errors from this run.
            LastError = string.Empty;
            EvrenoBankLog.Info("历史同步", $"进入待同步记录处理：{EvrenoBankLog.Identity(activeCode, machineCode)}", this);
            yield return SynchronizePending(client, activeCode, machineCode);
            // The handle is cleared before the events fire, so a handler can start a new sync.
            syncCoroutine = null;

            if (string.IsNullOrEmpty(LastError))
            {
                HistoryChanged?.Invoke();
            }
            else
            {
                SynchronizationFailed?.Invoke(LastError);
            }

            EvrenoBankLog.Info("历史同步", $"同步结束：是否成功={string.IsNullOrEmpty(LastError)}，错误={EvrenoBankLog.Value(LastError)}，{EvrenoBankLog.Identity(activeCode, machineCode)}", this);
        }

        /// <summary>
        /// Upload loop shared by the started sync and the statistics flow. It stops when nothing is
        /// pending, when a batch fails every attempt, or when the server acknowledges none.
        /// </summary>
        private IEnumerator SynchronizePending(
            EvrenoExamHistoryClient synchronizationClient,
            string currentActiveCode,
            string currentMachineCode)
        {
            while (true)
            {
                // Each pass re-reads pending attempts, because the previous pass marked its
                // acknowledged attempts as synced.
                var pending = Repository.GetPending(
                    currentActiveCode,
                    currentMachineCode,
                    syncBatchSize);
                EvrenoBankLog.Info("历史同步", $"批次检查完成：待同步记录数={pending.Count}，批次大小={syncBatchSize}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
                if (pending.Count == 0)
                {
                    break;
                }

                var succeeded = false;
                var error = string.Empty;
                IReadOnlyList<string> acknowledged = Array.Empty<string>();
                // For example, with 2 retries the loop makes attempts at retry 0, 1 and 2, and
                // exits early once an upload succeeds.
                for (var retry = 0; retry <= uploadRetryCount && !succeeded; retry++)
                {
                    if (retry > 0)
                    {
                        // Exponential backoff: base × 2^(retry − 1), so with a base of 1 the waits
                        // are 1 s, 2 s, 4 s.
                        var delay = retryBaseDelaySeconds * Mathf.Pow(2f, retry - 1);
                        EvrenoBankLog.Warning("历史同步", $"准备重试：当前重试={retry}/{uploadRetryCount}，等待秒数={delay:F2}，记录数={pending.Count}", this);
                        // Real time is used, so a paused or scaled `Time.timeScale` does not
                        // stretch the wait.
                        yield return new WaitForSecondsRealtime(delay);
                    }

                    // Reset per attempt, so after the loop `error` holds the last attempt's
                    // message.
                    error = string.Empty;
                    // The success callback records the acknowledged IDs and ends the retry loop;
                    // the error callback only stores the message.
                    yield return synchronizationClient.Sync(
                        currentMachineCode,
                        pending,
                        ids =>
                        {
                            acknowledged = ids;
                            succeeded = true;
                        },
                        message => error = message);
                }

                if (!succeeded)
                {
                    // The whole batch is marked failed with the last error. Setting `LastError`
                    // also skips the remote download below.
                    var attemptIds = new List<string>();
                    for (var index = 0; index < pending.Count; index++)
                    {
                        attemptIds.Add(pending[index].attemptId);
                    }

                    Repository.MarkSyncFailed(attemptIds, error);
                    LastError = error;
                    EvrenoBankLog.Error("历史同步", $"批次同步失败：记录数={pending.Count}，错误={error}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
                    break;
                }

                EvrenoBankLog.Info("历史同步", $"批次已确认：提交记录数={pending.Count}，服务端确认记录数={acknowledged.Count}", this);
                // Only acknowledged IDs are marked synced; any others stay pending for the next
                // pass.
                Repository.MarkSynced(acknowledged);
                // With zero acknowledgements the same batch would be fetched again forever, so the
                // loop stops.
                if (acknowledged.Count == 0)
                {
                    break;
                }
            }

            if (string.IsNullOrEmpty(LastError))
            {
                // Remote history is pulled only after every upload succeeded.
                yield return DownloadRemoteHistory(synchronizationClient, currentActiveCode, currentMachineCode);
            }
            EvrenoBankLog.Info("历史同步", $"上传阶段完成：错误={EvrenoBankLog.Value(LastError)}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
        }

        private IEnumerator SynchronizeAndRequestStatistics(
            EvrenoExamHistoryClient statisticsClient,
            string currentActiveCode,
            string currentMachineCode,
            Action<EvrenoExamStatisticsRecord> completed,
            Action<string> failure)
        {
            // Waits for a sync already running, so two syncs do not upload the same pending
            // attempts.
            if (syncCoroutine != null)
            {
                yield return syncCoroutine;
            }

            LastError = string.Empty;
            var statisticsSync = StartCoroutine(SynchronizePending(
                statisticsClient,
                currentActiveCode,
                currentMachineCode));
            // Publishing the handle makes `StartSynchronization` refuse to start, and lets other
            // callers wait on this sync.
            syncCoroutine = statisticsSync;
            yield return statisticsSync;
            // The handle is cleared only if it still refers to this sync.
            if (syncCoroutine == statisticsSync)
            {
                syncCoroutine = null;
            }

            // On a sync failure, local totals go to `completed` and the message goes to `failure`,
            // and `SynchronizationFailed` is raised; no remote query is made.
            if (!string.IsNullOrEmpty(LastError))
            {
                LastStatisticsUsedLocalFallback = true;
                LastError = string.IsNullOrWhiteSpace(LastError)
                    ? "同步考核历史失败，已使用本地记录"
                    : $"同步考核历史失败：{LastError}；已使用本地记录";
                SynchronizationFailed?.Invoke(LastError);
                completed?.Invoke(Repository.GetStatistics(currentActiveCode));
                failure?.Invoke(LastError);
                EvrenoBankLog.Warning("考核汇总", $"同步失败，已回退本地汇总：错误={LastError}，本地汇总={FormatStatistics(Repository.GetStatistics(currentActiveCode))}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
                yield break;
            }

            // Raised after a successful sync, before the totals query, since the download may have
            // merged new attempts.
            HistoryChanged?.Invoke();
            EvrenoExamStatisticsRecord remoteStatistics = null;
            var requestError = string.Empty;
            yield return statisticsClient.GetStatistics(
                currentMachineCode,
                value => remoteStatistics = value,
                message => requestError = message);

            // A null result counts as failure whatever the error callback reported, and local
            // totals are returned instead.
            if (remoteStatistics == null)
            {
                LastStatisticsUsedLocalFallback = true;
                LastError = string.IsNullOrWhiteSpace(requestError)
                    ? "查询在线考核汇总失败，已使用本地记录"
                    : $"查询在线考核汇总失败：{requestError}；已使用本地记录";
                completed?.Invoke(Repository.GetStatistics(currentActiveCode));
                failure?.Invoke(LastError);
                EvrenoBankLog.Warning("考核汇总", $"远端查询失败，已回退本地汇总：错误={LastError}，本地汇总={FormatStatistics(Repository.GetStatistics(currentActiveCode))}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
                yield break;
            }

            LastError = string.Empty;
            LastStatisticsUsedLocalFallback = false;
            EvrenoBankLog.Info("考核汇总", $"远端查询成功：{FormatStatistics(remoteStatistics)}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
            completed?.Invoke(remoteStatistics);
        }

        /// <summary>
        /// Pages through the remote history from page 1. Full details are fetched only for attempts
        /// the repository does not already contain, and each is merged as soon as it arrives, so a
        /// later failure keeps earlier merges.
        /// </summary>
        private IEnumerator DownloadRemoteHistory(
            EvrenoExamHistoryClient historyClient,
            string currentActiveCode,
            string currentMachineCode)
        {
            var pageNum = 1;
            long loaded = 0;
            while (true)
            {
                EvrenoExamHistoryPage page = null;
                var error = string.Empty;
                yield return historyClient.GetHistory(
                    currentMachineCode,
                    pageNum,
                    historyPageSize,
                    value => page = value,
                    message => error = message);
                if (page == null)
                {
                    LastError = error;
                    EvrenoBankLog.Error("远端历史下载", $"历史分页查询失败：页码={pageNum}，错误={error}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
                    yield break;
                }

                var rows = page.rows ?? new List<EvrenoExamAttemptRecord>();
                EvrenoBankLog.Info("远端历史下载", $"历史分页查询成功：页码={pageNum}，本页记录数={rows.Count}，总记录数={page.total}，已读取数={loaded}，{EvrenoBankLog.Identity(currentActiveCode, currentMachineCode)}", this);
                for (var index = 0; index < rows.Count; index++)
                {
                    var summary = rows[index];
                    // Null rows and attempts already stored locally are skipped without a detail
                    // request.
                    if (summary == null || Repository.Contains(summary.attemptId))
                    {
                        continue;
                    }

                    EvrenoExamAttemptRecord detail = null;
                    yield return historyClient.GetDetail(
                        currentMachineCode,
                        summary.attemptId,
                        value => detail = value,
                        message => error = message);
                    if (detail == null)
                    {
                        LastError = error;
                        EvrenoBankLog.Error("远端历史下载", $"考核详情查询失败：考核记录ID={summary.attemptId}，错误={error}", this);
                        yield break;
                    }

                    // Overwritten with the bound code so that the code-filtered views and
                    // statistics include downloaded attempts.
                    detail.activeCode = currentActiveCode;
                    Repository.MergeRemote(new[] { detail });
                }

                loaded += rows.Count;
                // For example, with a total of 120 and a page size of 50, the counts after each
                // page are 50, 100 and 120, so paging stops after page 3. An empty page also stops
                // the loop if the total is never reached.
                if (rows.Count == 0 || loaded >= page.total)
                {
                    break;
                }
                pageNum += 1;
            }
        }

        /// <summary>
        /// Used only for log messages; a null record is shown as a placeholder.
        /// </summary>
        private static string FormatStatistics(EvrenoExamStatisticsRecord statistics)
        {
            return statistics == null
                ? "<空>"
                : $"完成数={statistics.completedCount}，通过数={statistics.passedCount}，未通过数={statistics.failedCount}，通过率={statistics.passRate}";
        }
    }
}
