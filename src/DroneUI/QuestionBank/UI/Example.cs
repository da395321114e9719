/*
 * Opens and closes the question bank UI for an outside entry page, and forwards exam history
 * queries to a DroneQuestionPracticeController. Every public open method ends in Open. Open
 * receives a binding built from live values: the GameManager active code, the device identifier,
 * the platform and device names, and the request base URL. It swaps the entry panel out for the
 * question bank root, then asks the controller to start study or assessment mode, and undoes the
 * swap on failure. Uninit does the same reverse swap. LastError and
 * LastStatisticsUsedLocalFallback are overwritten by each call, and they are how callers read why
 * the latest operation failed or where statistics came from.
 */
using Drone;
using UnityEngine;
using JALSALOR.Foundation;

namespace DroneUI.QuestionBank.UI
{
    [DisallowMultipleComponent]
    public sealed class Example : MonoBehaviour
    {
        [SerializeField, Tooltip("整套题库 UI 的根节点。外部调用时会先激活该节点。")]
        private GameObject questionBankUiRoot;

        [SerializeField, Tooltip("外部系统提供的理论学习和理论考核入口页面。进入题库时隐藏，退出题库时显示。")]
        private GameObject externalEntryPanel;

        [SerializeField, Tooltip("题库 UI 中的 DroneQuestionPracticeController。")]
        private DroneQuestionPracticeController practiceController;

        /// <summary>
        /// Starts with five empty strings so the field is never null before
        /// RefreshEvrenoBindingData first replaces it.
        /// </summary>
        private EvrenoBindingData evrenoBindingData =
            new EvrenoBindingData(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

        /// <summary>
        /// Cleared at the start of Open, Uninit and statistics queries; set to a message when the
        /// controller is missing or a controller call reports an error.
        /// </summary>
        public string LastError { get; private set; }
        /// <summary>
        /// Reset to false at the start of each statistics query and copied from the controller only
        /// when the success callback runs.
        /// </summary>
        public bool LastStatisticsUsedLocalFallback { get; private set; }

        public void OpenConfiguredTheoryStudy()
        {
            // Rebuilds the cached binding first so it and its log line reflect the current
            // GameManager and device state, not values from an earlier call.
            RefreshEvrenoBindingData();
            if (!OpenTheoryStudy(evrenoBindingData))
            {
                // Failures are only logged here; callers of these void entry points can see the
                // outcome only through LastError.
                EvrenoBankLog.Error("入口打开", LastError, this);
            }
        }

        public void OpenConfiguredTheoryAssessment()
        {
            RefreshEvrenoBindingData();
            if (!OpenTheoryAssessment(evrenoBindingData))
            {
                EvrenoBankLog.Error("入口打开", LastError, this);
            }
        }

        public bool OpenTheoryStudy(string activeCode, string machineCode, string deviceType, string deviceName,
            string serverBaseUrl = null)
        {
            return OpenTheoryStudy(CreateBinding(activeCode, machineCode, deviceType, deviceName, serverBaseUrl));
        }

        public bool OpenTheoryAssessment(string activeCode, string machineCode, string deviceType, string deviceName,
            string serverBaseUrl = null)
        {
            return OpenTheoryAssessment(CreateBinding(activeCode, machineCode, deviceType, deviceName, serverBaseUrl));
        }

        public bool OpenTheoryStudy(EvrenoBindingData binding)
        {
            // Only deviceType and deviceName are read from the argument, each null-guarded, before
            // CreateBinding builds the binding Open receives; false selects study mode.
            return Open(CreateBinding(null, null,
                binding != null ? binding.deviceType : null,
                binding != null ? binding.deviceName : null, null), false);
        }

        public bool OpenTheoryAssessment(EvrenoBindingData binding)
        {
            // Same path as OpenTheoryStudy except that true selects assessment mode in Open.
            return Open(CreateBinding(null, null,
                binding != null ? binding.deviceType : null,
                binding != null ? binding.deviceName : null, null), true);
        }

        public void GetExamHistoryStatistics(string serverBaseUrl,
            System.Action<EvrenoExamStatisticsRecord> success, System.Action<string> failure = null)
        {
            LastError = string.Empty;
            LastStatisticsUsedLocalFallback = false;
            EvrenoBankLog.Info("入口汇总", "收到查询请求：" + EvrenoBankLog.Identity(GetActiveCode(), GetMachineCode()) +
                "，服务器地址=" + GetServerBaseUrl(), this);
            // A missing controller fails synchronously: LastError is set and the failure callback,
            // if given, runs before returning.
            if (practiceController == null)
            {
                LastError = "未绑定 DroneQuestionPracticeController";
                EvrenoBankLog.Error("入口汇总", "查询失败：" + LastError, this);
                if (failure != null)
                {
                    failure(LastError);
                }

                return;
            }

            // Results arrive through callbacks whose timing is up to the controller; the query
            // identity uses the same active code, device identifier and base URL getters as the
            // binding.
            practiceController.GetExamHistoryStatistics(GetActiveCode(), GetMachineCode(), GetServerBaseUrl(),
                delegate (EvrenoExamStatisticsRecord statistics)
                {
                    // Even on success LastError takes the controller's last history error, so it
                    // may be non-empty alongside returned statistics.
                    LastError = practiceController.LastExamHistoryError;
                    LastStatisticsUsedLocalFallback = practiceController.LastExamHistoryUsedLocalFallback;
                    var source = LastStatisticsUsedLocalFallback ? "本地" : "服务端";
                    EvrenoBankLog.Info("入口汇总", "查询完成：数据来源=" + source +
                        "，完成数=" + statistics.completedCount +
                        "，通过数=" + statistics.passedCount +
                        "，未通过数=" + statistics.failedCount +
                        "，通过率=" + statistics.passRate +
                        "，错误=" + EvrenoBankLog.Value(LastError), this);
                    if (success != null)
                    {
                        success(statistics);
                    }
                },
                delegate (string message)
                {
                    // A null message becomes an empty string so LastError stays non-null.
                    LastError = message ?? string.Empty;
                    EvrenoBankLog.Warning("入口汇总", "触发失败回调：错误=" + EvrenoBankLog.Value(LastError) +
                        "，使用本地回退=" + LastStatisticsUsedLocalFallback, this);
                    if (failure != null)
                    {
                        failure(LastError);
                    }
                });
        }

        void Awake()
        {
        }

        public void GetExamHistoryStatistics(System.Action<EvrenoExamStatisticsRecord> success,
            System.Action<string> failure = null)
        {
            GetExamHistoryStatistics(null, success, failure);
        }

        private string GetActiveCode()
        {
            // Empty string when the GameManager singleton is absent or its active code is null, so
            // logging and binding code never receive null here.
            return MonoSingleton<GameManager>.Instance != null
                ? MonoSingleton<GameManager>.Instance.evreNoActiveCode ?? string.Empty
                : string.Empty;
        }

        private string GetMachineCode()
        {
            return DeviceInfoUtility.DeviceUniqueIdentifier ?? string.Empty;
        }

        private static string GetServerBaseUrl()
        {
            return RequestConfig.GetBaseUrl();
        }

        private void RefreshEvrenoBindingData()
        {
            // Device type and device name are both filled with the platform name here, whereas
            // CreateBinding uses DeviceInfoUtility.DeviceName for the name.
            evrenoBindingData = new EvrenoBindingData(GetActiveCode(), GetMachineCode(),
                DeviceInfoUtility.PlatformName, DeviceInfoUtility.PlatformName, GetServerBaseUrl());
            EvrenoBankLog.Info("入口绑定", "绑定信息已刷新：" +
                EvrenoBankLog.Identity(evrenoBindingData.activeCode, evrenoBindingData.machineCode) +
                "，设备类型=" + EvrenoBankLog.Value(evrenoBindingData.deviceType) +
                "，设备名称=" + EvrenoBankLog.Value(evrenoBindingData.deviceName) +
                "，服务器地址=" + EvrenoBankLog.Value(evrenoBindingData.serverBaseUrl), this);
        }

        /// <summary>
        /// Reverses the visibility swap made by Open, skipping any reference left unassigned.
        /// </summary>
        public void Uninit()
        {
            LastError = string.Empty;
            if (questionBankUiRoot != null)
            {
                questionBankUiRoot.SetActive(false);
            }

            if (externalEntryPanel != null)
            {
                externalEntryPanel.SetActive(true);
            }
        }

        private bool Open(EvrenoBindingData binding, bool assessment)
        {
            LastError = string.Empty;
            EvrenoBankLog.Info("入口打开", "收到打开请求：模式=" + (assessment ? "理论考核" : "理论学习") +
                "，绑定数据为空=" + (binding == null) +
                "，题库界面根节点=" + (questionBankUiRoot == null ? "空" : questionBankUiRoot.name) +
                "，题库界面已激活=" + (questionBankUiRoot != null && questionBankUiRoot.activeInHierarchy) +
                "，" +
                EvrenoBankLog.Identity(binding != null ? binding.activeCode : null,
                    binding != null ? binding.machineCode : null), this);
            // Checked before touching any GameObject, so a missing controller leaves both panels
            // as they were.
            if (practiceController == null)
            {
                LastError = "未绑定 DroneQuestionPracticeController";
                EvrenoBankLog.Error("入口打开", "打开失败：" + LastError, this);
                return false;
            }

            // Panels are switched before initialization, so the root is already active while the
            // controller initializes.
            if (externalEntryPanel != null)
            {
                externalEntryPanel.SetActive(false);
            }

            if (questionBankUiRoot != null)
            {
                questionBankUiRoot.SetActive(true);
            }

            var initialized = assessment
                ? practiceController.InitializeTheoryAssessment(binding)
                : practiceController.InitializeTheoryStudy(binding);
            // On failure the error comes from the controller and the panels are switched back,
            // restoring the pre-call layout when both references are set.
            if (!initialized)
            {
                LastError = practiceController.LastInitializationError;
                EvrenoBankLog.Error("入口打开", "打开失败：模式=" + (assessment ? "理论考核" : "理论学习") +
                    "，错误=" + LastError, this);
                if (questionBankUiRoot != null)
                {
                    questionBankUiRoot.SetActive(false);
                }

                if (externalEntryPanel != null)
                {
                    externalEntryPanel.SetActive(true);
                    return initialized;
                }
            }
            else
            {
                EvrenoBankLog.Info("入口打开", "打开成功：模式=" + (assessment ? "理论考核" : "理论学习") +
                    "，题库界面已激活=" + (questionBankUiRoot != null && questionBankUiRoot.activeInHierarchy), this);
            }

            return initialized;
        }

        private EvrenoBindingData CreateBinding(string activeCode, string machineCode, string deviceType, string deviceName,
            string serverBaseUrl)
        {
            // Every field comes from the live getters: active code, device identifier, platform
            // name, device name and request base URL.
            return new EvrenoBindingData(GetActiveCode(), GetMachineCode(), DeviceInfoUtility.PlatformName,
                DeviceInfoUtility.DeviceName, GetServerBaseUrl());
        }
    }
}
