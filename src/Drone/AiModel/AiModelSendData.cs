/*
 * Chat request body whose defaults ask for streamed replies from a fixed instruct model, with an
 * empty message list to append to.
 */
using System;
using System.Collections.Generic;

namespace Drone.AiModel
{
    /// <summary>
    /// 对话请求体，由 JsonUtility 序列化后发送；模型与是否流式在 Inspector 中设置。
    /// </summary>
    [Serializable]
    public class AiModelSendData
    {
        public string model = "Qwen/Qwen2-7B-Instruct";
        public List<Message> messages = new List<Message>();
        public bool stream = true;
    }
}
