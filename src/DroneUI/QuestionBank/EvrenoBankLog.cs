/*
 * Central logging helper for the question-bank flows. Info, Warning and Error forward to Unity's
 * Debug log with a common prefix, a stage tag and the active scene name. All three are silenced
 * together by Enabled. The string helpers show blank values as a visible marker and shorten server
 * responses so callers can put them inside messages.
 */
namespace DroneUI.QuestionBank
{
    /// <summary>
    /// 维护 EVRENO 题库登录、激活码绑定、历史记录和网络同步链路的统一调试日志。
    /// </summary>
    public static class EvrenoBankLog
    {
        /// <summary>
        /// EVRENO 题库相关日志的统一前缀。
        /// </summary>
        public const string Prefix = "【EVRENOBank】";

        /// <summary>
        /// 获取或设置是否输出 EVRENO 题库调试日志。发布时可在应用启动阶段关闭。
        /// </summary>
        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// 输出帮助定位流程的普通日志。
        /// </summary>
        public static void Info(string stage, string message, UnityEngine.Object context = null)
        {
            // Checked first so that a disabled log does no scene lookup or formatting.
            if (!Enabled)
            {
                return;
            }

            UnityEngine.Debug.Log(Format(stage, message), context);
        }

        /// <summary>
        /// 输出可能影响业务流程但仍可继续执行的警告日志。
        /// </summary>
        public static void Warning(string stage, string message, UnityEngine.Object context = null)
        {
            if (!Enabled)
            {
                return;
            }

            UnityEngine.Debug.LogWarning(Format(stage, message), context);
        }

        /// <summary>
        /// 输出导致当前流程失败的错误日志。
        /// </summary>
        public static void Error(string stage, string message, UnityEngine.Object context = null)
        {
            if (!Enabled)
            {
                return;
            }

            UnityEngine.Debug.LogError(Format(stage, message), context);
        }


        /// <summary>
        /// 生成统一的账号设备日志标识，避免不同模块出现不一致的调试描述。
        /// </summary>
        public static string Identity(string activeCode, string machineCode)
        {
            return $"激活码={Value(activeCode)}, 机器码={Value(machineCode)}";
        }

        /// <summary>
        /// 将空白字符串转换为明确的日志标记。
        /// </summary>
        public static string Value(string value)
        {
            // Null, empty or whitespace-only input becomes "<空>"; anything else is trimmed, so "
            // A1 " is logged as "A1".
            return string.IsNullOrWhiteSpace(value) ? "<空>" : value.Trim();
        }

        /// <summary>
        /// 将服务器响应压缩为一行文本，并限制最大长度，防止完整题库记录或错误页面刷屏。
        /// </summary>
        public static string ResponseSummary(string response, int maximumLength = 500)
        {
            // Only null or empty input is marked here, so unlike Value, a whitespace-only response
            // passes through.
            if (string.IsNullOrEmpty(response))
            {
                return "<空>";
            }

            // Each CR and each LF becomes one space, so the length is unchanged. With the default
            // limit, a 600-character reply keeps its first 500 characters plus a suffix stating
            // 600.
            var summary = response.Replace('\r', ' ').Replace('\n', ' ');
            return summary.Length <= maximumLength
                ? summary
                : $"{summary.Substring(0, maximumLength)}...(共 {summary.Length} 个字符)";
        }

        private static string Format(string stage, string message)
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            // When there is no valid active scene, the scene tag shows "<无>".
            var sceneName = scene.IsValid() ? scene.name : "<无>";
            return $"{Prefix}[{stage}][场景={sceneName}] {message}";
        }
    }
}
