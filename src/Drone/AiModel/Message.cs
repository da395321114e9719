using System;

namespace Drone.AiModel
{
    /// <summary>
    /// 对话中的一条消息（role: system / user / assistant）。
    /// 字段名即接口的 JSON 键。
    /// </summary>
    [Serializable]
    public class Message
    {
        public string role;
        public string content;
    }
}
