/*
 * Serializable shape for one streamed chunk; choices starts as an empty list rather than null, and
 * each entry's delta is a Message.
 */
using System;
using System.Collections.Generic;

namespace Drone.AiModel
{
    /// <summary>
    /// 流式回复的一段（每行 "data: {...}"）：choices[0].delta 带本段的角色与新增文字。
    /// </summary>
    [Serializable]
    public class AiModelReplyData
    {
        public List<Choice> choices = new List<Choice>();

        [Serializable]
        public class Choice
        {
            public Message delta;
        }
    }
}
