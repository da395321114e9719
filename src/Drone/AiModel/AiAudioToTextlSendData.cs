/*
 * Serializable upload payload; model starts as a fixed speech recognition model name unless the
 * caller replaces it.
 */
using System;

namespace Drone.AiModel
{
    /// <summary>
    /// 语音转文字的上传内容：model 为识别模型，file 为录音文件路径（只用于文件名与类型），data 为录音字节。
    /// </summary>
    [Serializable]
    public class AiAudioToTextlSendData
    {
        public string model = "FunAudioLLM/SenseVoiceSmall";
        public string file;
        public byte[] data;
    }
}
